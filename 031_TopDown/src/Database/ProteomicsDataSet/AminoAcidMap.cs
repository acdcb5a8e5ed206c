using System;
using FluentNHibernate.Mapping;
using TopDown.Biochemistry;

namespace TopDown.Database.ProteomicsDataSet
{
    /// <summary>
    /// Ids are assigned by the caller; Formula must not be null, so an amino acid without a formula
    /// fails on insert.
    /// </summary>
    public sealed class AminoAcidMap : ClassMap<AminoAcid>
    {
        public AminoAcidMap()
        {
            Id(x => x.Id).GeneratedBy.Assigned();
            Map(x => x.Name);
            Map(x => x.Symbol);
            Map(x => x.ExtendedSymbol);
            Map(x => x.MonoisotopicMass);
            Map(x => x.AverageMass);
            Map(x => x.Formula).Not.Nullable();
            Not.LazyLoad();
        }
    }
}
