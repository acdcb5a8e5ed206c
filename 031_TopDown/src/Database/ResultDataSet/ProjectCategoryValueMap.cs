using FluentNHibernate.Mapping;
using TopDown.Database.NHibernateEntities;
using TopDown.InstrumentData;

namespace TopDown.Database.ResultDataSet
{
    /// <summary>
    /// Project Category Value Map
    /// </summary>
    internal sealed class ProjectCategoryValueMap : ClassMap<ProjectCategoryValue>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectCategoryValueMap"/> class.
        /// </summary>
        public ProjectCategoryValueMap()
        {
            // Ids use the same HiLo scheme as categories, in blocks of about 100.
            Id(x => x.Id).GeneratedBy.HiLo("100");
            Map(x => x.Name);
            Map(x => x.Active);
            // ProjectCategoryId is the same column the category's value collection keys on.
            References(x => x.Category).Column("ProjectCategoryId");
            Not.LazyLoad();
        }
    }
}
