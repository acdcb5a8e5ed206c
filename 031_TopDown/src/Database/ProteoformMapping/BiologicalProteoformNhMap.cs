/*
 * Maps biological proteoforms to the BiologicalProteoform table, with indexed foreign keys to the
 * isoform and the chemical proteoform. Applied features load eagerly when the proteoform loads.
 */
using FluentNHibernate.Mapping;

namespace TopDown.Database.ProteoformMapping
{
    public sealed class BiologicalProteoformNhMap : ClassMap<BiologicalProteoformNh>
    {
        #region Public Constructors

        public BiologicalProteoformNhMap()
        {
            Table("BiologicalProteoform");

            Id(x => x.Id).GeneratedBy.HiLo("100");

            References(x => x.Isoform)
                .Index("idx_BiologicalProteoform_IsoformId")
                .Column("IsoformId");

            References(x => x.Proteoform)
                .Index("idx_BiologicalProteoform_ChemicalProteoformId")
                .Column("ChemicalProteoformId");

            Map(x => x.ProteoformRecordNum)
                .Index("idx_ProteoformRecordNum");

            // Sets the column's schema default to false in generated DDL.
            Map(x => x.IsEndogenousCleavage)
                .Default("false");

            Map(x => x.Description);
            Map(x => x.StartIndex);
            Map(x => x.EndIndex);

            // Uses the same BiologicalProteoformId column that the feature map writes. A subselect
            // fetch loads the features of every proteoform from one query in a single extra query,
            // instead of one query for each proteoform.
            HasMany<BiologicalProteoformFeatureNh>(x => x.AppliedSequenceFeatures)
                .KeyColumn("BiologicalProteoformId")
                .Fetch.Subselect()
                .Not.LazyLoad();

            Not.LazyLoad();
        }
        #endregion Public Constructors
    }
}
