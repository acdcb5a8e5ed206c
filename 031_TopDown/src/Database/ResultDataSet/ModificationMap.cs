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
            CompositeId().KeyProperty(x => x.ModificationSetId, k => k.ColumnName("ModificationSetId").Access.BackingField())
                         .KeyProperty(x => x.ModificationId, k => k.ColumnName("Id").Access.BackingField());

            // Cascade.SaveUpdate means saving or updating a modification does the same to its
            // referenced type; deleting it leaves the shared type in place.
            References(x => x.ModType).Column("ModificationTypeId").Cascade.SaveUpdate();
            Map(x => x.Name).Access.BackingField();
            Map(x => x.Formula).Access.BackingField();
            Map(x => x.AverageMass).Column("MassAverage").Access.BackingField();
            Map(x => x.MonoisotopicMass).Column("MassMonoisotopic").Access.BackingField();
            Map(x => x.AllowedTermini).Column("Terminus").CustomType<EnumType<TopDownProteomics.Biochemistry.ModificationTerminalSpecificity>>().Access.BackingField();
            Not.LazyLoad();
        }
    }
}
