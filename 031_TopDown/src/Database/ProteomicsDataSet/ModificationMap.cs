/*
 * Maps Modification to the Modification table with a composite key made of its set and its own Id,
 * so one Id may recur across modification sets. Masses, formulas and flags are plain columns,
 * while the source and terminus enums go through NHibernate's EnumType.
 */
using System;
using System.Linq;
using NHibernate.Type;
using FluentNHibernate.Mapping;
using TopDown.Biochemistry;

namespace TopDown.Database.ProteomicsDataSet
{
    public sealed class ModificationMap: ClassMap<Modification>
    {
        public ModificationMap()
        {
            Table("Modification");
            // The key order is set first, then Id. ModificationRolePairMap refers to a
            // modification through ModificationSetId and ModificationId in that order, so the two
            // maps must change together.
            CompositeId()
                .KeyReference(x => x.ModificationSet, "ModificationSetId")
                .KeyProperty(x => x.Id, "Id");
            // Cascade.SaveUpdate saves the referenced type along with the modification.
            References(x => x.ModificationType).Column("ModificationTypeId").Cascade.SaveUpdate();
            // The named index is created when the schema is generated from these maps.
            Map(x => x.SwissprotTerm).Index("idx_modification_swissprotterm");
            Map(x => x.Name);
            // Lengths size the generated columns: 500 for Definition, 1000 for Comment.
            Map(x => x.Definition).Length(500);
            Map(x => x.Comment).Length(1000);
            Map(x => x.DiffAverage);
            Map(x => x.DiffMonoisotopic);
            Map(x => x.DiffFormula);
            Map(x => x.Formula);
            Map(x => x.MassAverage);
            Map(x => x.MassMonoisotopic);
            // Origin is stored in a column named AminoAcid.
            Map(x => x.Origin)
                .Column("AminoAcid");
            Map(x => x.Source)
                .CustomType<EnumType<ModificationSource>>();
            Map(x => x.Terminus)
                .CustomType<EnumType<Terminus>>();
            Map(x => x.FormalCharge);
            Map(x => x.IsObsolete);
            Map(x => x.IsSnp);
            Map(x => x.IsRemoval);
            Map(x => x.Tier);
            Not.LazyLoad();
        }
    }
}
