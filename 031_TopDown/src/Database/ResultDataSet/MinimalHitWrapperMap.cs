/*
 * Maps hits to the Hit table and the link between hits and spectra to HitToSpectrum. Each hit
 * references its result set, data file and chemical proteoform, and each link row holds one
 * spectrum and one hit, both indexed.
 */
using FluentNHibernate.Mapping;
using TopDown.Database.NHibernateEntities;
using TopDown.Database.ProteoformMapping;

namespace TopDown.Database.ResultDataSet
{
    internal sealed class MinimalHitWrapperMap : ClassMap<MinimalHitWrapperNh>
    {
        public MinimalHitWrapperMap()
        {
            Table("Hit");
            Id(x => x.Id).GeneratedBy.HiLo("100");
            References(x => x.ResultSet).Column("ResultSetId");
            References(x => x.DataFile).Column("DataFileId");

            // Only this reference and ScoreForDecoy get indexes on Hit; ResultSetId and DataFileId
            // do not.
            References(x => x.ChemicalProteoform).Column("ChemicalProteoformId").Index("idx_hit_chemicalProteoformId");

            Map(x => x.ScoreForDecoy).Index("idx_hit_scoreForDecoy");
            Map(x => x.ObservedPrecursorMass);
            Not.LazyLoad();
        }
    }

    internal sealed class MinimalHitToSpectrumMap : ClassMap<MinimalHitToSpectrumNh>
    {
        public MinimalHitToSpectrumMap()
        {
            Table("HitToSpectrum");
            Id(x => x.Id).GeneratedBy.HiLo("100");

            References(x => x.Spectrum).Column("SpectrumId").Index("idx_minimalHitToSpectrum_spectrum");
            References(x => x.MinimalHitWrapper).Column("HitId").Index("idx_minimalHitToSpectrum_hit");

            Not.LazyLoad();
        }
    }
}
