/*
 * Maps references to ProteinFeatureType into a lookup table named after the type. Ids are assigned
 * in code rather than generated, and each row stores a Name.
 */
using FluentNHibernate.Mapping;
using TopDown.Proteomics;

namespace TopDown.Database.ProteoformMapping
{
    public sealed class ProteinFeatureTypeMap : ClassMap<Reference<ProteinFeatureType>>
    {
        public ProteinFeatureTypeMap()
        {
            Table(typeof(ProteinFeatureType).Name);

            Id(loanType => loanType.Id).GeneratedBy.Assigned();
            Map(loanType => loanType.Name);
        }
    }
}
