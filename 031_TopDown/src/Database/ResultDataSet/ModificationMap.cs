using FluentNHibernate.Mapping;
using NHibernate.Type;
using TopDown.Biochemistry;

namespace TopDown.Database.ResultDataSet
{
    /// <summary>
    /// Modification nh map
    /// </summary>
    public sealed class ModificationMap : ClassMap<Modification>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModificationMap"/> class.
        /// </summary>
        public ModificationMap()
        {
            Table("Modification");
            // A modification id is only unique within its set; the key is the pair
            // (ModificationSetId, Id), so the same Id may recur across sets.
            CompositeId().KeyReference(x => x.ModificationSet, "ModificationSetId")
                         .KeyProperty(x => x.Id, "Id");

            // Cascade.All means saving, updating or deleting a modification does the same to its
            // referenced type, even when other modifications share that type.
            References(x => x.ModificationType).Column("ModificationTypeId").Cascade.All();
            // Indexed because modifications are looked up by this term.
            Map(x => x.SwissprotTerm).Index("idx_modification_swissprotterm");
            Map(x => x.Name);
            // Definition text beyond 500 characters or comments beyond 1000 do not fit these
            // columns.
            Map(x => x.Definition).Length(500);
            Map(x => x.Comment).Length(1000);
            Map(x => x.DiffAverage);
            Map(x => x.DiffMonoisotopic);
            Map(x => x.DiffFormula);
            Map(x => x.Formula);
            Map(x => x.MassAverage);
            Map(x => x.MassMonoisotopic);
            // The Origin property is stored in a column named AminoAcid.
            Map(x => x.Origin).Column("AminoAcid");
            Map(x => x.Source).CustomType<EnumType<ModificationSource>>();
            Map(x => x.Terminus).CustomType<EnumType<Terminus>>();
            Map(x => x.FormalCharge);
            Map(x => x.IsObsolete);
            Map(x => x.IsSnp);
            Map(x => x.IsRemoval);
            Not.LazyLoad();
        }
    }
}
