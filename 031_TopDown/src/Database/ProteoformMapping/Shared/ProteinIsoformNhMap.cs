using FluentNHibernate.Mapping;
using System;
using TopDown.Chemistry;
using TopDown.Database;
using TopDown.Digestion;

namespace TopDown.Database.ProteoformMapping.Shared
{
    public class ProteinIsoformNhMap : ClassMap<ProteinIsoformNh>
    {
        public ProteinIsoformNhMap()
        {
            Table("Isoform");

            // Ids come from a HiLo generator with a max_lo of 100, so NHibernate can assign ids in
            // memory before insert without a round trip per row.
            Id(x => x.Id).GeneratedBy.HiLo("100");
            // Cascade.SaveUpdate means saving an isoform also saves its referenced entry row;
            // deleting an isoform leaves the shared entry row in place.
            References(x => x.Entry).Column("EntryId").Cascade.SaveUpdate();
            Map(x => x.AccessionNumber);
            Map(x => x.Description);
            // The column is non-nullable with a database default of false, so rows inserted
            // outside NHibernate still get a value.
            Map(x => x.IsSubsequence).Not.Nullable().Default("false");
            Map(x => x.PriorWeight);
            Not.LazyLoad(); // Forces full object load at first access
        }
    }
}
