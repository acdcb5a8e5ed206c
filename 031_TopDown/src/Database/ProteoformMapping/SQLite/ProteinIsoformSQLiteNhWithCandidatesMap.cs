/*
 * Extends the SQLite isoform mapping so that features and candidate sequences load eagerly by
 * subselect. Both collections are joined on IsoformId.
 */
using FluentNHibernate.Mapping;
using TopDown.Database.CandidateWarehouse;

namespace TopDown.Database.ProteoformMapping.SQLite
{
    public class ProteinIsoformSQLiteNhWithCandidatesMap : ProteinIsoformSQLiteNhMap
    {
        #region Public Constructors

        public ProteinIsoformSQLiteNhWithCandidatesMap()
        {
            HasMany<IsoformProteinFeatureNh>(x => x.Features)
                .KeyColumn("IsoformId")
                .Fetch.Subselect()
                .Not.LazyLoad();
            // Candidate sequences cascade with the isoform. Features do not cascade, so they must
            // be saved separately.
            HasMany<CandidateIsoformSequenceNh>(x => x.CandidateIsoformSequences)
                .KeyColumn("IsoformId")
                .Cascade.All()
                .Fetch.Subselect()
                .Not.LazyLoad();
        }
        #endregion Public Constructors
    }
}
