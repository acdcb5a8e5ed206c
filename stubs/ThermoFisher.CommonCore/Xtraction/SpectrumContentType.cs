// Stand-in for the instrument vendor's data SDK (Xtraction): kinds of spectrum handed to or taken from the deisotoper, written from its callers.
namespace ThermoFisher.CommonCore.Xtraction
{
    public enum SpectrumContentType
    {
        Spectrum,
        CentroidedSpectrum,
        ReducedCentroid,
        Profile,
        Centroid,
        Precursor,
        Label
    }
}
