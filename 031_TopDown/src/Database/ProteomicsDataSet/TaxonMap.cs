/*
 * Maps Taxon eagerly to an Id and a ScientificName column.
 */
using FluentNHibernate.Mapping;
using TopDown.IO;

namespace TopDown.Database.ProteomicsDataSet
{
    public class TaxonMap: ClassMap<Taxon>
    {
        public TaxonMap()
        {
            Id(x => x.Id);
            Map(x => x.ScientificName);
            Not.LazyLoad();
        }
    }
}
