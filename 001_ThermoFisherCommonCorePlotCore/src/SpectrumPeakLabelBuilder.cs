using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using ThermoFisher.CommonCore.Data;
using ThermoFisher.CommonCore.Data.Business;
using ThermoFisher.CommonCore.Data.Interfaces;
using ThermoFisher.CommonCore.MassSpecPlot;
using ThermoFisher.CommonCore.PlotCore.Interfaces;

namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// 	Settings for labelling spectrum peaks.
    /// </summary>
    /// 
    /// <version>4.0</version>
    [Serializable]
    public class SpectrumLabelsControlData : Attribute, ICloneable
    {
        /// <summary>
        /// 	Gets or sets a value indicating whether <see cref="SpecLabelFlags"/> are labelled.
        /// 	true if the special label flags are labelled.
        /// </summary>
        public bool SpecLabelFlags { get; set; }


        /// <summary>
        /// 	Gets or sets a value indicating whether <see cref="LabelMass"/> is
        /// 	displayed for labelled peaks.
        /// </summary>
        public bool LabelMass { get; set; }


        /// <summary>
        /// 	Gets or sets a value indicating whether <see cref="LabelAbundance"/> is
        /// 	displayed for labelled peaks.
        /// </summary>
        public bool LabelAbundance { get; set; }


        /// <summary>
        /// 	Gets or sets a value indicating whether <see cref="LabelWidth"/> is displayed for
        /// 	labelled peaks.
        /// </summary>
        public bool LabelWidth { get; set; }


        /// <summary>
        /// 	Gets or sets a value indicating whether <see cref="LabelNoise"/> is displayed for
        /// 	labelled peaks.
        /// </summary>
        public bool LabelNoise { get; set; }


        /// <summary>
        /// 	Gets or sets a value indicating whether <see cref="LabelBaseline"/> is displayed for
        /// 	labelled peaks.
        /// </summary>
        public bool LabelBaseline { get; set; }


        /// <summary>
        /// 	Gets or sets a value indicating whether <see cref="LabelCharge"/> is displayed for
        /// 	labelled peaks.
        /// </summary>
        public bool LabelCharge { get; set; }

        /// <summary>
        /// Gets or sets the minimum charge (+/-) that will be labelled.
        /// </summary>
        /// <value>The minimum charge to label.</value>
        public int MinimumChargeLabelled { get; set; }

        /// <summary>
        /// 	Gets or sets a value indicating whether <see cref="LabelResolution"/> is displayed for
        /// 	labelled peaks.
        /// </summary>
        public bool LabelResolution { get; set; }

        /// <summary>
        /// 	Gets or sets the mass relative to which peaks are labelled.
        /// </summary>
        public double LabelRelativeToMass { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to label the peak monoisotopic masses.
        /// </summary>
        public bool LabelMonoisotopicMass { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to label the peak species IDs.
        /// </summary>
        public bool LabelSpeciesId { get; set; }

        /// <summary>
        /// Initializes a new instance of the SpectrumLabelsControlData class.
        /// </summary>
        public SpectrumLabelsControlData()
        {
        }

        /// <summary>
        /// Initializes a new instance of the SpectrumLabelsControlData class.
        /// </summary>
        /// <param name="specFlags">if set to <c>true</c> label spectral flags.</param>
        /// <param name="mass">if set to <c>true</c> label mass.</param>
        /// <param name="width">if set to <c>true</c> label width.</param>
        /// <param name="noise">if set to <c>true</c> label noise.</param>
        /// <param name="baseline">if set to <c>true</c> label baseline.</param>
        /// <param name="charge">if set to <c>true</c> label charge.</param>
        /// <param name="resolution">if set to <c>true</c> label resolution.</param>
        /// <param name="relativeToMass">The peak labels are relative to this mass.</param>
        public SpectrumLabelsControlData(bool specFlags, bool mass, bool width, bool noise, bool baseline, bool charge, bool resolution, double relativeToMass)
        {
            SpecLabelFlags = specFlags;
            LabelMass = mass;
            LabelWidth = width;
            LabelNoise = noise;
            LabelBaseline = baseline;
            LabelCharge = charge;
            LabelResolution = resolution;
            LabelRelativeToMass = relativeToMass;
        }

        /// <summary>
        /// Returns a copy of this instance.
        /// </summary>
        /// <returns>A copy of this instance.</returns>
        public object Clone()
        {
            SpectrumLabelsControlData copy = (SpectrumLabelsControlData)MemberwiseClone();
            return copy;
        }
    }

/// <summary>
/// 	A class that enables the creation of labels for plotting spectrum data.
/// </summary>
[System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
public class SpectrumPeakLabelBuilder : IPeakLabelBuilder
{
    private bool _massLabelAdded;

    /// <summary>
    /// 	Gets the label settings to use for the display.
    /// </summary>
    /// <value>The settings.</value>
    public SpectrumLabelsControlData LabelSettings { get; }

    private int _labelDecimals;
    private string _labelFormatForDecimals;

    /// <summary>
    /// 	Gets or sets the label decimals to display.
    /// </summary>
    /// <value>The label decimals.</value>
    public int LabelDecimals
    {
        get { return _labelDecimals; }
        // Rebuilds the composite format string each time the decimals change; a value of 3 gives
        // "{0:F3}", which the mass, width and monoisotopic labels all share.
        set
        {
            _labelDecimals = value;
            StringBuilder temp = new StringBuilder(10);
            temp.Append("{0:F");
            temp.AppendFormat("{0:d}", value);
            temp.Append("}");
            _labelFormatForDecimals = temp.ToString();
        }
    }

    private readonly List<TraceLabels> _rawfileLabelData = new List<TraceLabels>();

    /// <summary>
    /// Initializes a new instance of the SpectrumPeakLabelBuilder class.
    /// </summary>
    public SpectrumPeakLabelBuilder()
    {
        LabelDecimals = 2;
        LabelSettings = new SpectrumLabelsControlData();
    }

    /// <summary>
    /// Builds the flags line for peak i as single characters joined by spaces, in a fixed order:
    /// saturated, fragmented, merged, reference, exception, modified, then cluster top.
    /// flagsLabelled reports how many were added, so the caller can skip the line when it is zero.
    /// </summary>
    private static string GetFlagsLabel(int i, PeakOptions[] flags, IApdPeakAnnotation annotation, out int flagsLabelled)
    {
        string flagString = string.Empty;
        int numLabelled = 0;

        // Adds a separator only between flags, so one flag yields a single character and three
        // yield "a b c" with no leading or trailing space.
        void AddFlag(char flag)
        {
            if (flagString.Length == 0)
            {
                flagString = flagString + flag;
            }
            else
            {
                flagString = flagString + " " + flag;
            }

            numLabelled++;
        }

        if ((flags[i] & PeakOptions.Saturated) > 0)
        {
            AddFlag('ꜱ');
        }

        if ((flags[i] & PeakOptions.Fragmented) > 0)
        {
            AddFlag('ꜰ');
        }

        if ((flags[i] & PeakOptions.Merged) > 0)
        {
            AddFlag('ᴍ');
        }

        if ((flags[i] & PeakOptions.Reference) > 0)
        {
            AddFlag('ʀ');
        }

        if ((flags[i] & PeakOptions.Exception) > 0)
        {
            AddFlag('ᴇ');
        }

        if ((flags[i] & PeakOptions.Modified) > 0)
        {
            AddFlag('#');
        }

        // Cluster top comes from the annotation rather than the flags array, so it is only shown
        // when annotations exist for this peak.
        if (annotation != null && annotation.IsClusterTop)
        {
            AddFlag('ᴛ');
        }

        flagsLabelled = numLabelled;
        return flagString;
    }

    private TextLabelData GetChargeLabel(int i, StringBuilder tempStringBuilder, double[] charges)
    {

        double charge = charges[i];
        tempStringBuilder.Length = 0;
        // Charges whose magnitude is below the minimum give an empty label, which the caller
        // drops; negative charges are compared by size, so -3 passes a minimum of 2.
        if (Math.Abs(charge) >= LabelSettings.MinimumChargeLabelled)
        {
            tempStringBuilder.AppendFormat("z={0:F0}", charge);
        }

        return new TextLabelData(tempStringBuilder.ToString());
    }

    private static TextLabelData GetNoiseLabel(int i, StringBuilder tempStringBuilder, double[] noises)
    {
        double noise = noises[i];
        tempStringBuilder.Length = 0;
        tempStringBuilder.AppendFormat("N={0:F0}", noise);
        return new TextLabelData(tempStringBuilder.ToString());
    }

    private static TextLabelData GetBaselineLabel(int i, StringBuilder tempStringBuilder, double[] baselines)
    {
        double baseline = baselines[i];
        tempStringBuilder.Length = 0;
        tempStringBuilder.AppendFormat("B={0:F0}", baseline);
        return new TextLabelData(tempStringBuilder.ToString());
    }

    private static TextLabelData GetWidthLabel(string labelFormat, double mass, double resolution, StringBuilder tempStringBuilder)
    {
        // Width in milli-mass units is mass over resolution times 1000; for example mass 500 at
        // resolution 100000 gives 5.0 mmu. A zero resolution would divide by zero, so the caller
        // filters it out first.
        double width = 1000.0 * mass / resolution;
        tempStringBuilder.Length = 0;
        tempStringBuilder.AppendFormat("W=" + labelFormat + " mmu", width);
        return new TextLabelData(tempStringBuilder.ToString());
    }

    private static TextLabelData GetResolutionLabel(double resolution, StringBuilder tempStringBuilder)
    {
        double singleResolution = resolution;
        tempStringBuilder.Length = 0;
        tempStringBuilder.AppendFormat("R={0:F0}", singleResolution);

        return new TextLabelData(tempStringBuilder.ToString());
    }

    #region ILabelBuilder Members

    public void ClearLabels()
    {
        _rawfileLabelData.Clear();
    }

    /// <summary>
    ///     Sets label information using the supplied peaks
    /// </summary>
    public void SetLabelData(int traceId, ICentroidStreamAccess labels)
    {
        _rawfileLabelData.Add(new TraceLabels { Peaks = labels, TraceId = traceId });
    }

    public void SetLabelData(int traceId, IExtendedCentroids labels)
    {
        _rawfileLabelData.Add(new TraceLabels { Peaks = labels, TraceId = traceId });
    }

    public PlotSize GetLabelSizeInChars(PlotSize size)
    {
        int height = 0;

        if (LabelSettings.LabelMass)
        {
            height++;
        }

        if (LabelSettings.LabelAbundance)
        {
            height++;
        }

        if (LabelSettings.LabelResolution)
        {
            height++;
        }

        if (LabelSettings.LabelWidth)
        {
            height++;
        }

        if (LabelSettings.LabelBaseline)
        {
            height++;
        }

        if (LabelSettings.LabelNoise)
        {
            height++;
        }

        if (LabelSettings.LabelCharge)
        {
            height++;
        }

        if (LabelSettings.SpecLabelFlags)
        {
            height++;
        }

        if (LabelSettings.LabelMonoisotopicMass)
        {
            height++;
        }

        if (LabelSettings.LabelSpeciesId)
        {
            height++;
        }

        // Width allows the decimal digits plus six characters for the integer part and the decimal
        // point; height counts one text line per enabled label kind.
        int width = LabelDecimals + 6;

        size.Height += height;
        size.Width += width;

        return size;
    }

    public bool HasCustomLabels(int traceId)
    {
        if (_rawfileLabelData != null)
        {
            foreach (TraceLabels traceLabel in _rawfileLabelData)
            {
                if (traceLabel.Peaks != null && traceLabel.TraceId == traceId)
                {
                    // Only the first entry whose TraceId matches is consulted, so a later
                    // SetLabelData for the same trace is never used here or in LabelsForTrace.
                    return traceLabel.Peaks.Masses != null;
                }
            }
        }

        return false;
    }

    private ICentroidStreamAccess LabelsForTrace(int traceId)
    {
        if (_rawfileLabelData != null)
        {
            foreach (TraceLabels traceLabel in _rawfileLabelData)
            {
                if (traceLabel.Peaks != null && traceLabel.TraceId == traceId)
                {
                    return traceLabel.Peaks;
                }
            }
        }

        return null;
    }

    /// <summary>
    ///     Returns an array of text labels, and whether the masses are displayed
    /// </summary>
    /// <param name="traceId">The trace.</param>
    /// <param name="mass">The mass to label.</param>
    /// <param name="testDraw">If <c>true</c>, these labels are test labels used for scaling.</param>
    /// <returns>
    ///     An array of <see cref="TextLabelData"/>
    /// </returns>
    public ReadOnlyCollection<TextLabelData> AddCustomLabels(int traceId, double mass, bool testDraw)
    {
        // Resetting this flag here means each call can add at most one mass label, since
        // AddMassLabel sets it once a mass line has been produced.
        _massLabelAdded = false;

        List<TextLabelData> rawFileLabel = AddRawFileLabelData(LabelsForTrace(traceId), mass);

        return new ReadOnlyCollection<TextLabelData>(rawFileLabel);
    }

    /// <summary>
    /// Gets the points of the replacement labels in the given X range.
    /// </summary>
    /// <param name="traceId">The trace.</param>
    /// <param name="startXRange">The start X range.</param>
    /// <param name="endXRange">The end X range.</param>
    /// <returns>
    /// If not NULL then draw the replacement points: x coordinate is the X range of the replacement
    /// labels and y is the apex intensity.
    /// </returns>
    public DoubleRange[] GetReplacementLabelPoints(int traceId, double startXRange, double endXRange)
    {
        ICentroidStreamAccess rawfileLabelData = LabelsForTrace(traceId);
        if (rawfileLabelData != null && rawfileLabelData.Masses != null)
        {
            int len = rawfileLabelData.Length;
            List<DoubleRange> pointList = new List<DoubleRange>();
            double[] masses = rawfileLabelData.Masses;
            double[] abundances = rawfileLabelData.Intensities;

            for (int i = 0; i < len; i++)
            {
                double rawMass = masses[i];
                // Both ends of the range are inclusive. Each point pairs a mass with its intensity
                // rather than forming a true range.
                if (rawMass >= startXRange && rawMass <= endXRange)
                {
                    pointList.Add(new DoubleRange(rawMass, abundances[i]));
                }
            }

            return pointList.ToArray();
        }

        return null;
    }

    private List<TextLabelData> AddRawFileLabelData(ICentroidStreamAccess rawfileLabelData, double massToLabel)
    {
        List<TextLabelData> labelArray = new List<TextLabelData>();

        StringBuilder tempStringBuilder = new StringBuilder();

        if (rawfileLabelData != null)
        {
            double[] masses = rawfileLabelData.Masses;
            if (masses != null)
            {
                double[] resolutions = rawfileLabelData.Resolutions;
                double[] baselines = rawfileLabelData.Baselines;
                double[] noises = rawfileLabelData.Noises;
                double[] charges = rawfileLabelData.Charges;
                PeakOptions[] flags = rawfileLabelData.Flags;
                double[] abundances = rawfileLabelData.Intensities;

                bool labelResolution = LabelSettings.LabelResolution;
                bool labelWidth = LabelSettings.LabelWidth;
                bool resolutionNeeded = labelWidth || labelResolution;

                IApdPeakAnnotation[] annotations = null;
                IChargeEnvelope[] chargeEnvelopes = null;
                if (rawfileLabelData is IExtendedCentroids extendedPeaks)
                {
                    // Annotations are only used when there is one per mass, so indexing them with
                    // the peak index cannot run past the end; otherwise the monoisotopic, species
                    // and cluster-top labels are all skipped.
                    if (extendedPeaks.Annotations.Length == masses.Length)
                    {
                        annotations = extendedPeaks.Annotations;
                        chargeEnvelopes = extendedPeaks.ChargeEnvelopes;
                    }
                }

                bool labelMonoisotopicMass = LabelSettings.LabelMonoisotopicMass && annotations != null;
                bool labelSpeciesId = LabelSettings.LabelSpeciesId && annotations != null;

                // Binary search requires the masses to be sorted ascending and the mass to match
                // exactly; a mass that is not in the list gives a negative index and no labels at
                // all.
                int index = Array.BinarySearch(masses, massToLabel);

                if (index >= 0)
                {
                    IApdPeakAnnotation annotation = null;
                    IChargeEnvelope chargeEnvelope = null;
                    int chargeEnvelopeIndex = -1;
                    if (annotations != null)
                    {
                        annotation = annotations[index];

                        if (annotation.ChargeEnvelopeIndex.HasValue)
                        {
                            chargeEnvelopeIndex = annotation.ChargeEnvelopeIndex.Value;
                            // A charge envelope index outside the envelope array leaves the
                            // envelope null, which suppresses the monoisotopic label. The species
                            // label still uses the index, because it tests only for a non-negative
                            // value.
                            if (chargeEnvelopeIndex >= 0 && chargeEnvelopeIndex < chargeEnvelopes.Length)
                            {
                                chargeEnvelope = chargeEnvelopes[chargeEnvelopeIndex];
                            }
                        }
                    }

                    TextLabelData newLabel;

                    newLabel = AddMassLabel(massToLabel);

                    if (newLabel != null)
                    {
                        labelArray.Add(newLabel);
                    }

                    if (labelMonoisotopicMass && chargeEnvelope != null)
                    {
                        double weight = chargeEnvelope.MonoisotopicMass;
                        // Monoisotopic masses of 0.5 or less are not labelled, so a zero or unset
                        // mass shows nothing.
                        if (weight > 0.5)
                        {
                            StringBuilder tempText = new StringBuilder(20);

                            // The monoisotopic peak shows "M=value"; other peaks in the envelope
                            // show "(M:value)" in parentheses to point to the envelope's mass.
                            if (annotation.IsMonoisotopic)
                            {
                                tempText.Append("M=");
                                tempText.AppendFormat(_labelFormatForDecimals, weight);
                                newLabel = new TextLabelData(tempText.ToString());
                            }
                            else
                            {
                                tempText.Append("(M:");
                                tempText.AppendFormat(_labelFormatForDecimals, weight);
                                tempText.Append(')');
                                newLabel = new TextLabelData(tempText.ToString());
                            }

                            labelArray.Add(newLabel);
                        }
                    }

                    if (labelSpeciesId && chargeEnvelopeIndex >= 0)
                    {
                        StringBuilder species = new StringBuilder(20);
                        species.Append("S=");
                        // Species numbers are shown one-based, so envelope index 0 appears as
                        // "S=1".
                        species.Append((chargeEnvelopeIndex + 1).ToString());

                        newLabel = new TextLabelData(species.ToString());

                        labelArray.Add(newLabel);
                    }

                    newLabel = AddAbundanceLabel(abundances[index]);

                    if (newLabel != null)
                    {
                        labelArray.Add(newLabel);
                    }

                    // The resolutions array is read only when resolution or width is needed, so it
                    // may be absent when neither is requested.
                    if (resolutionNeeded)
                    {
                        double resolution = resolutions[index];
                        if (labelResolution)
                        {
                            newLabel = GetResolutionLabel(resolution, tempStringBuilder);
                            labelArray.Add(newLabel);
                        }

                        if (labelWidth && resolution != 0)
                        {
                            newLabel = GetWidthLabel(_labelFormatForDecimals, massToLabel, resolution, tempStringBuilder);
                            labelArray.Add(newLabel);
                        }
                    }

                    if (LabelSettings.LabelBaseline)
                    {
                        newLabel = GetBaselineLabel(index, tempStringBuilder, baselines);
                        labelArray.Add(newLabel);
                    }

                    if (LabelSettings.LabelNoise)
                    {
                        newLabel = GetNoiseLabel(index, tempStringBuilder, noises);
                        labelArray.Add(newLabel);
                    }

                    if (LabelSettings.LabelCharge)
                    {
                        newLabel = GetChargeLabel(index, tempStringBuilder, charges);
                        if (newLabel.LabelText.Length > 0)
                        {
                            labelArray.Add(newLabel);
                        }
                    }

                    if (LabelSettings.SpecLabelFlags)
                    {
                        string flagString = GetFlagsLabel(index, flags, annotation, out int numberOfFlagsLabelled);
                        if (numberOfFlagsLabelled > 0)
                        {
                            tempStringBuilder.Length = 0;
                            tempStringBuilder.Append(flagString);
                            // Flags are built with the extra false, false arguments, unlike the
                            // other labels, so they are not treated the same way as the other
                            // label lines.
                            newLabel = new TextLabelData(tempStringBuilder.ToString(), false, false);
                            labelArray.Add(newLabel);
                        }
                    }
                }
            }
        }

        return labelArray;
    }

    private TextLabelData AddMassLabel(double mass)
    {
        TextLabelData text = null;
        if (LabelSettings.LabelMass && !_massLabelAdded)
        {
            StringBuilder tempText = new StringBuilder(20);
            tempText.AppendFormat(_labelFormatForDecimals, mass);
            text = new TextLabelData(tempText.ToString());
            _massLabelAdded = true;
        }

        return text;
    }

    private TextLabelData AddAbundanceLabel(double abundance)
    {
        TextLabelData text = null;
        if (LabelSettings.LabelAbundance)
        {
            // Abundance is shown through BaseFormat with 2 as its second argument instead of the
            // fixed-decimal format that the other labels use.
            BaseFormat baseFormat = new BaseFormat(abundance, 2);
            text = new TextLabelData("A=" + baseFormat.ValueAsString());
        }

        return text;
    }

    public bool LabelAboveGraph()
    {
        int max = 0;
        foreach (TraceLabels rawFile in _rawfileLabelData)
        {
            ICentroidStreamAccess peaks = rawFile?.Peaks;
            if (peaks != null)
            {
                max = Math.Max(max, peaks.Length);
            }
        }

        // Labels go above the graph whenever any stored trace has at least one peak.
        return max > 0;
    }

    public bool ContainsSubscript()
    {
        return false;
    }

    #endregion
}
}
