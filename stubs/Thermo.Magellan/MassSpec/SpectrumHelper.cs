// Stand-in for the nodes' host program SDK (Thermo.Magellan.MassSpec): sums and base peaks of spectra, written from the 008 nodes' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thermo.Magellan.MassSpec
{
    public static class SpectrumHelper
    {
        /// <summary>The sum of the centroid intensities, or of the profile when there are no centroids.</summary>
        public static double RetrieveTotalIntensity(MassSpectrum spectrum)
        {
            if (spectrum.PeakCentroids.Count > 0)
                return spectrum.PeakCentroids.Sum(x => x.Intensity);
            return spectrum.ProfilePoints.Sum(x => x.Intensity);
        }

        /// <summary>The most intense centroid, or null when there is none.</summary>
        public static MassCentroid FindBasePeak(MassSpectrum spectrum)
        {
            MassCentroid best = null;
            foreach (var c in spectrum.PeakCentroids)
                if (best == null || c.Intensity > best.Intensity)
                    best = c;
            return best;
        }
    }
}
