/*
 * Maps biological proteoform features to the AppliedSequenceFeature table. Each row gets a HiLo
 * key, an indexed foreign key to its biological proteoform, and one column for each copied feature
 * field.
 */
using System;
using FluentNHibernate.Mapping;
using TopDown.Proteomics;
using NHibernate.Type;

namespace TopDown.Database.ProteoformMapping
{
    public sealed class BiologicalProteoformFeatureNhMap : ClassMap<BiologicalProteoformFeatureNh>
    {
        #region Public Constructors

        public BiologicalProteoformFeatureNhMap()
        {
            Table("AppliedSequenceFeature");

            // HiLo with a max low of 100 lets NHibernate hand out ids in blocks, so it needs no
            // database round trip for each insert.
            Id(x => x.Id).GeneratedBy.HiLo("100");

            References(x => x.BiologicalProteoform)
                .Column("BiologicalProteoformId")
                .Index("IDX_AppliedSequenceFeature_BiologicalProteoform");

            // Type goes through NHibernate's EnumType and may not be null. FeatureId,
            // IsoformAccessionFilter and IsAlwaysPresent from the base class get no column, so
            // they are not saved.
            Map(x => x.Type).CustomType<EnumType<TopDown.Proteomics.ProteinFeatureType>>().Not.Nullable();
            Map(x => x.StartIndex);
            Map(x => x.EndIndex);
            Map(x => x.ReplacementSequence);
            Map(x => x.OriginalType);
            Map(x => x.Description);
            Map(x => x.ModificationSetId);
            Map(x => x.ModificationId);
            Map(x => x.PriorWeight);

            // Loads give the real object instead of a lazy proxy.
            Not.LazyLoad();
        }
        #endregion Public Constructors
    }
}
