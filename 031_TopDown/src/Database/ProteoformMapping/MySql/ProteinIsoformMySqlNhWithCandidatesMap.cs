/*
 * Extends the MySQL isoform mapping so that features and candidate sequences load eagerly with the
 * isoform. Both collections are joined on IsoformId.
 */
using TopDown.Database.CandidateWarehouse;
using FluentNHibernate.Mapping;

namespace TopDown.Database.ProteoformMapping.MySql
{
    public class ProteinIsoformMySqlNhWithCandidatesMap : ProteinIsoformMySqlNhMap
    {
        #region Public Constructors

        public ProteinIsoformMySqlNhWithCandidatesMap()
        {
            HasMany<IsoformProteinFeatureNh>(x => x.Features)
                .KeyColumn("IsoformId")
                .Fetch.Subselect()
                .Not.LazyLoad();
            // Only candidate sequences cascade, so they are saved, updated and deleted along with
            // the isoform. Features have no cascade and must be saved on their own.
            HasMany<CandidateIsoformSequenceNh>(x => x.CandidateIsoformSequences)
                .KeyColumn("IsoformId")
                .Cascade.All()
                .Fetch.Subselect()
                .Not.LazyLoad();
        }
        #endregion Public Constructors
    }
}
