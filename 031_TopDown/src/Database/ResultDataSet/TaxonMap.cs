using FluentNHibernate.Mapping;
using TopDown.IO;

namespace TopDown.Database.ResultDataSet
{
    /// <summary>
    /// Taxon map for nh
    /// </summary>
    public class TaxonMap : ClassMap<Taxon>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TaxonMap"/> class.
        /// </summary>
        public TaxonMap()
        {
            // Taxa load eagerly; the map stores only the id and scientific name.
            Id(x => x.Id);
            Map(x => x.ScientificName);
            Not.LazyLoad();
        }
    }
}
