/*
 * Maps chemical proteoform features to the ChemicalProteoformFeature table. Rows get HiLo ids and
 * are tied to their proteoform through an indexed ChemicalProteoformId column.
 */
using FluentNHibernate.Mapping;
using NHibernate.Type;
using TopDown.Proteomics;

namespace TopDown.Database.ProteoformMapping
{
    public sealed class ChemicalProteoformFeatureNhMap : ClassMap<ChemicalProteoformFeatureNh>
    {
        #region Public Constructors

        public ChemicalProteoformFeatureNhMap()
        {
            Table("ChemicalProteoformFeature");

            References(x => x.Proteoform)
                .Column("ChemicalProteoformId")
                .Index("IDX_ProteoformFeature_Proteoform");

            Id(x => x.Id).GeneratedBy.HiLo("100");
            // Type may not be null. Features made by ChemicalProteoformFeatureNh.Wrap never set
            // it, so they store the enum's default value. For those rows, StartIndex and EndIndex
            // hold the same position.
            Map(x => x.Type).CustomType<EnumType<TopDown.Proteomics.ProteinFeatureType>>().Not.Nullable();
            Map(x => x.StartIndex);
            Map(x => x.EndIndex);
            Map(x => x.ReplacementSequence);
            Map(x => x.OriginalType);
            Map(x => x.Description);
            Map(x => x.ModificationSetId);
            Map(x => x.ModificationId);
            Map(x => x.PriorWeight);

            Not.LazyLoad();
        }
        #endregion Public Constructors
    }
}
