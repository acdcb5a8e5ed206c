/*
 * Stores key–value metadata rows whose key spans MetadataKey, TableName and ExternalId, so each
 * key holds one Value per table and external id.
 */
using TopDown.Database.ProteomicsDataSet;
using FluentNHibernate.Mapping;

namespace TopDown.Database.ResultDataSet
{
    internal sealed class MetadataMap : ClassMap<Metadata>
    {
        public MetadataMap()
        {
            Table("DbMetadata"); // Metadata is a keyword in some Sql implementations

            CompositeId()
                .KeyProperty(x => x.Key, "MetadataKey")
                .KeyProperty(x => x.TableName)
                .KeyProperty(x => x.ExternalId);

            Map(x => x.Value);

            Not.LazyLoad();
        }
    }
}
