using FluentNHibernate.Mapping;

using NHibernate.Type;
using TopDown.Database.NHibernateEntities;
using TopDown.InstrumentData;

namespace TopDown.Database.ResultDataSet
{
    /// <summary>
    /// Converts a spectrum into its database mapping
    /// </summary>
    internal sealed class SpectrumMap : ClassMap<SpectrumNh>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SpectrumMap"/> class.
        /// </summary>
        public SpectrumMap()
        {
            Table("Spectrum");
            // HiLo hands out spectrum ids in blocks of about 100.
            Id(x => x.Id).GeneratedBy.HiLo("100");
            Map(x => x.FragmentationMethodId);
            Map(x => x.Level);
            // Detection type must be set; a null value fails on insert.
            Map(x => x.DetectionType).CustomType<EnumType<DetectionType>>().Not.Nullable();
            // Inverse means the scan header side owns the ScanHeaderToSpectrum link rows; changing
            // only this collection writes no links. Saves cascade to headers, deletes do not.
            HasManyToMany(x => x.ScanHeaders)
                .Table("ScanHeaderToSpectrum")
                .ParentKeyColumn("SpectrumId")
                .ChildKeyColumn("ScanHeaderId").Not.LazyLoad().Fetch.Subselect().Cascade.SaveUpdate().Inverse();

            // Data arrays load eagerly for all spectra in one subselect; with no cascade they must
            // be saved separately.
            HasMany(x => x.DataArrays).KeyColumn("SpectrumId")
                .Fetch.Subselect().Not.LazyLoad();

            Not.LazyLoad();
        }
    }
}
