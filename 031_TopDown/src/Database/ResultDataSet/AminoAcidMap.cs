using FluentNHibernate.Mapping;

using NHibernate;

using TopDown.Biochemistry;
using TopDown.Database.NHibernateEntities;

namespace TopDown.Database.ResultDataSet
{
    /// <summary>
    /// Amino acid map for nh
    /// </summary>
    public sealed class AminoAcidMap : ClassMap<AminoAcid>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AminoAcidMap"/> class.
        /// </summary>
        public AminoAcidMap()
        {
            // Ids are assigned, not generated, so callers must supply a unique id before saving an
            // amino acid.
            Id(x => x.Id).Access.ReadOnly().GeneratedBy.Assigned();
            Map(x => x.Name).Access.BackingField();
            Map(x => x.Symbol).Access.BackingField();
            Map(x => x.ExtendedSymbol).Access.ReadOnly();
            Map(x => x.MonoisotopicMass).Access.BackingField();
            Map(x => x.AverageMass).Access.BackingField();
            // Formula must be set; inserting an amino acid with a null formula fails at the
            // database.
            Map(x => x.Formula).Access.BackingField().Not.Nullable();
            Not.LazyLoad();
        }
    }
}
