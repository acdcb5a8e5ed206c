/*
 * Maps AminoAcid eagerly, with ids set by the code rather than generated; loaded values go into
 * backing fields, so the entity needs no public setters.
 */
using System;
using FluentNHibernate.Mapping;
using TopDown.Biochemistry;

namespace TopDown.Database.ProteomicsDataSet
{
    public sealed class AminoAcidMap : ClassMap<AminoAcid>
    {
        public AminoAcidMap()
        {
            // Id and ExtendedSymbol use read-only access: they are saved from the getter but never
            // assigned when a row loads.
            Id(x => x.Id).Access.ReadOnly().GeneratedBy.Assigned();
            Map(x => x.Name).Access.BackingField();
            Map(x => x.Symbol).Access.BackingField();
            Map(x => x.ExtendedSymbol).Access.ReadOnly();
            Map(x => x.MonoisotopicMass).Access.BackingField();
            Map(x => x.AverageMass).Access.BackingField();
            Map(x => x.Formula).Access.BackingField().Not.Nullable();
            Not.LazyLoad();
        }
    }
}
