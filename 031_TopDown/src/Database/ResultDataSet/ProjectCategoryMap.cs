using FluentNHibernate.Mapping;
using TopDown.Database.NHibernateEntities;
using TopDown.InstrumentData;

namespace TopDown.Database.ResultDataSet
{
    /// <summary>
    /// Project Category Map for NH
    /// </summary>
    internal sealed class ProjectCategoryMap : ClassMap<ProjectCategory>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectCategoryMap"/> class.
        /// </summary>
        public ProjectCategoryMap()
        {
            // HiLo with max_lo 100 lets one session hand out ids in blocks of about 100 without a
            // round trip per insert.
            Id(x => x.Id).GeneratedBy.HiLo("100");
            Map(x => x.Name);
            Map(x => x.Description);
            // Cascade.None: values must be saved on their own; saving a category leaves its values
            // untouched.
            HasMany(x => x.CategoryValues)
                .KeyColumn("ProjectCategoryId")
                .Cascade.None().Not.LazyLoad();
            Map(x => x.Level);
            Map(x => x.Active);
            Not.LazyLoad();
        }
    }
}
