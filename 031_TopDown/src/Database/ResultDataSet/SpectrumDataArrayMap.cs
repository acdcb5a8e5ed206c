/*
 * Maps spectrum data arrays, each row holding one Data value for a spectrum with its array type,
 * compression and binary data type, and maps the link between scan headers and spectra.
 */
using FluentNHibernate.Mapping;
using TopDown.Database.NHibernateEntities;

namespace TopDown.Database.ResultDataSet
{
    internal sealed class SpectrumDataArrayMap : ClassMap<SpectrumDataArrayNh>
    {
        public SpectrumDataArrayMap()
        {
            Table("SpectrumDataArray");
            Id(x => x.Id).GeneratedBy.HiLo("100");
            References(x => x.Spectrum).Column("SpectrumId").Index("spectrumdata_spectrum_index");
            // These enum columns carry no Not.Nullable, unlike the enum columns in the other maps,
            // so they may be null.
            Map(x => x.DataArrayType).CustomType<NHibernate.Type.EnumType<DataArrayType>>();
            Map(x => x.Data);
            Map(x => x.Compression).CustomType<NHibernate.Type.EnumType<InstrumentData.Compression>>();
            Map(x => x.BinaryDataType).CustomType<NHibernate.Type.EnumType<MassSpectrometry.BinaryDataType>>();
            Not.LazyLoad();
        }
    }

    internal sealed class ScanHeaderToSpectrumMap : ClassMap<ScanHeaderToSpectrumNh>
    {
        public ScanHeaderToSpectrumMap()
        {
            Table("ScanHeaderToSpectrum");
            Id(x => x.Id).GeneratedBy.HiLo("100");
            // ScanHeaderId is a plain id column, while Spectrum is a reference loaded eagerly
            // rather than through a proxy.
            Map(x => x.ScanHeaderId).Index("ScanHeaderToSpectrum_ScanHeader_Index").Not.Nullable();
            References<SpectrumNh>(x => x.Spectrum).Column("SpectrumId").Index("ScanHeaderToSpectrum_Spectrum_Index").Not.LazyLoad();
            Not.LazyLoad();
        }
    }
}
