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
            // The stored members are read-only properties, so NHibernate writes their backing fields.
            // Taxa load eagerly; the map stores only the id and scientific name.
            Id(x => x.Id).Access.BackingField();
            Map(x => x.ScientificName).Access.BackingField();
            Not.LazyLoad();
        }
    }
}
