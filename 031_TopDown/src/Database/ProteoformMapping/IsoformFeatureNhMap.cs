/*
 * Maps isoform features to the IsoformFeature table, with HiLo ids and an indexed IsoformId
 * foreign key back to the owning isoform.
 */
using FluentNHibernate.Mapping;
using NHibernate.Type;
using TopDown.Proteomics;

namespace TopDown.Database.ProteoformMapping
{
    public sealed class IsoformFeatureNhMap : ClassMap<IsoformProteinFeatureNh>
    {
        #region Public Constructors

        public IsoformFeatureNhMap()
        {
            Table("IsoformFeature");

            // IsoformId is the key column that both WithCandidates isoform maps use for Features,
            // so the rows written here are what those collections load.
            References(x => x.Isoform)
                .Column("IsoformId")
                .Index("IDX_IsoformFeature_Isoform");

            Id(x => x.Id).GeneratedBy.HiLo("100");
            // Type may not be null. FeatureId, IsoformAccessionFilter and IsAlwaysPresent have no
            // column, so they are not saved.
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
