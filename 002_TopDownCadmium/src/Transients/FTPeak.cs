/*
 * Describes one Fourier-transform peak: its complex spectrum section, apex intensity, noise
 * figures, signal-to-noise ratio, m/z and frequency. Width bounds are found lazily from the
 * section magnitudes and then cached, and Hz and Mz can be recomputed from a fractional bin
 * position using the scan's frequency step and calibration constants.
 */
using System.Numerics;
using MathNet.Numerics.Statistics;

namespace TopDown.Cadmium.Transients;

public class FTPeak
{
    public int IonNumber { get; set; }
    
    public float Mz { get; set; }
    public float Hz { get; set; }
    public FTSection FTSection { get; set; }
    public double NoiseMed { get; set; }
    public double NoiseMad { get; set; }
    public double ApexY { get; set; }
    
    public int FTSectionOffset { get; set; }
    public float SNR { get; set; }
    
    /// <summary>
    /// Mapping of overlapping peaks, where key is the IonNumber of the overlapping peak, and the Tuple index is the index within the overlapping peaks actual FT section, and the double the Y-intensity at that index.
    /// </summary>
    public ICollection<Tuple<int, double>>? OtherPeaksInSection { get; set; }

    private Tuple<int?, int?>? _peakBoundaries;
    /// <summary>
    /// The bounds are computed on the first call from whatever FTSection holds at that moment and
    /// reused afterwards, so later changes to FTSection do not refresh them.
    /// </summary>
    public Tuple<int?, int?> get_peak_boundaries()
    {
        if (_peakBoundaries == null)
        {
            var apexIndex = (int)FTSection.ApexIndex;
            _peakBoundaries = get_peak_boundaries(FTSection.Section, apexIndex);
        }
        return _peakBoundaries;
    }
    
    private Tuple<int?, int?> get_peak_boundaries(Complex[] peakSection, int apex_index, double peak_width_relative_height = 0.25)
    {
        double[] peakSectionMagnitudeData = new double[peakSection.Length];
        for (int i = 0; i < peakSection.Length; i++)
        {
            peakSectionMagnitudeData[i] = peakSection[i].Magnitude;
        }
        // The range covers apex-1 through apex+1, so the reference height is the largest of the
        // three points around the apex; a height of 100 with the default 0.25 gives a threshold of
        // 25.
        var max = peakSectionMagnitudeData[(apex_index-1)..(apex_index+2)].Max();
        double threshold = peak_width_relative_height * max;

        // Walking right from apex+1 stops at the first point at or below the threshold, and that
        // index becomes the right bound; reaching the last point while still above it yields null.
        // The left walk mirrors this.
        int? i0 = apex_index + 1;
        while (peakSectionMagnitudeData[i0.Value] > threshold)
        {
            if (i0 == peakSectionMagnitudeData.Length - 1)
            {
                i0 = null;
                break;
            }
            i0 = i0 + 1;
        }

        int? i1 = apex_index - 1;
        while (peakSectionMagnitudeData[i1.Value] > threshold)
        {
            if (i1 == 0)
            {
                i1 = null;
                break;
            }
            i1 = i1 - 1;
        }

        return new Tuple<int?, int?>(i1, i0);
    }
    
    internal void UpdateHz(TransientInfo info, double _ff)
    {
        Hz = (float)(1000 * info.DeltaFrequencyKhz * _ff);
    }
    
    internal void UpdateMz(TransientInfo info, double _ff)
    {
        var xy = Math.Pow(info.DeltaFrequencyKhz * _ff, 2);
        this.Mz = (float)((info.CalB + (info.CalC / xy))/xy);
    }
}
