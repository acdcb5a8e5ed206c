using FluentNHibernate.Mapping;
using TopDown.Database.NHibernateEntities;

namespace TopDown.Database.ResultDataSet
{
    /// <summary>
    /// Common mass map for nh
    /// </summary>
    internal sealed class CommonMassMap : ClassMap<CommonMass>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommonMassMap"/> class.
        /// </summary>
        public CommonMassMap()
        {
            // Common masses load eagerly and store only their monoisotopic and average values.
            Id(x => x.Id);
            Map(x => x.MonoisotopicMass);
            Map(x => x.AverageMass);
            Not.LazyLoad();
        }
    }
}
