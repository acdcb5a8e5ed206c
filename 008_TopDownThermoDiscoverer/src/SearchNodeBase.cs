using System.Collections.Generic;
using System.Globalization;
using Thermo.Magellan.BL.Data;
using Thermo.Magellan.BL.Processing;
using Thermo.Magellan.BL.Processing.Interfaces;
using Thermo.Magellan.MassSpec;
using TopDown.IO;

namespace TopDown.Thermo.Discoverer
{
    /// <summary>
    /// Base of the search nodes: takes the spectra its parent sends, and when the parent is done
    /// identifies them (IdentifyPeptides) and hands the matches to its children.
    /// </summary>
    public abstract class SearchNodeBase : ProcessingNode<PeptideSpectrumMatchesCollection>, IResultsSink<MassSpectrumCollection>
    {
        [StringParameter(Category = "1. Input Data", DisplayName = "Database", Description = "The SQLite proteoform database to be searched.", ValueRequired = true, Position = 0)]
        public StringParameter SQliteDatabase;

        [BooleanParameter(Category = "1. Input Data", DisplayName = "Write PUF File", Description = "Writes the search results to a PUF file in the study folder.", DefaultValue = "true", Position = 20, IsAdvanced = true)]
        public BooleanParameter OutputPuf;

        [StringSelectionParameter(Category = "1. Input Data", DisplayName = "Fragmentation Method", Description = "Overrides the fragmentation method of the spectra.", SelectionValues = new[] { FragmentationMethodType.Auto, FragmentationMethodType.CID, FragmentationMethodType.ECD, FragmentationMethodType.ETD, FragmentationMethodType.HCD }, DefaultValue = FragmentationMethodType.Auto, Position = 21, IsAdvanced = true)]
        public SimpleSelectionParameter<string> FragmentationMethodEnumParameter2;

        [StringSelectionParameter(Category = "4. Multithreading Options", DisplayName = "Processing Thread Count", Description = "Number of threads to use for the search. High = n-1 total logical processors, Medium = n/2 total logical processors, Low 1 logical processor.", SelectionValues = new[] { "High", "Medium", "Low" }, ValueRequired = true, Sorted = false, IsMultiSelect = false, DefaultValue = "High", Position = 41, IsAdvanced = true)]
        public SimpleSelectionParameter<string> MultithreadingOptionsParameter;

        protected readonly CustomDataField m_customDataField = new CustomDataField("Delta M");
        protected readonly CustomDataField cScore_customDataField = new CustomDataField("C-Score");
        protected readonly CustomDataField corrected_da_customDataField = new CustomDataField("Corrected Delta Mass (Da)");
        protected readonly CustomDataField corrected_ppm_customDataField = new CustomDataField("Corrected Delta Mass (ppm)");

        private readonly List<MassSpectrum> _spectra = new List<MassSpectrum>();

        /// <summary>The intact mass type of the spectra being searched (set from the first spectrum).</summary>
        protected MassType PrecursorMassType { get; private set; }

        public void OnResultsSent(IProcessingNode sender, MassSpectrumCollection result)
        {
            lock (_spectra)
                _spectra.AddRange(result);
        }

        public override void OnParentNodeFinished(IProcessingNode sender, ResultsArguments eventArgs)
        {
            var matches = IdentifyPeptides(_spectra, false);
            if (matches != null && matches.Count > 0)
                SendResults(matches);
            FireProcessingFinishedEvent(new ResultsArguments("http://thermo.magellan.com/owl/DataTypes/Psms"));
        }

        /// <summary>
        /// Profile precursor spectra give average intact masses, centroided ones monoisotopic (as the
        /// targets are made).
        /// </summary>
        protected void SetPrecursorMassType(MassSpectrum spectrum)
        {
            PrecursorMassType = spectrum.Precursor.PrecursorSpectrum.HasProfilePoints
                ? MassType.Average
                : MassType.Monoisotopic;
        }

        /// <summary>A tolerance as the PUF analysis writes it: the value, with its unit as an attribute.</summary>
        protected PufSearchParameter CreateToleranceParameter(string name, MassTolerance tolerance)
        {
            var parameter = new PufSearchParameter(name, tolerance.Tolerance.ToString(CultureInfo.InvariantCulture));
            parameter.Attributes.Add(new PufNameValuePair("unit", tolerance.Unit == MassToleranceUnit.Ppm ? "ppm" : "da"));
            return parameter;
        }

        protected PufSearchParameter CreatePtmListParameter(string name, string displayName)
        {
            return new PufSearchParameter(name, displayName);
        }

        protected abstract PeptideSpectrumMatchesCollection IdentifyPeptides(IList<MassSpectrum> spectraSent, bool isDecoy);

        protected abstract void ShowProgressToUser(int current, int total);

        protected abstract MassTolerance GetFragmentTolerance();

        protected abstract libPUF.ISearchParameters CreatePufSearchParameters();

        protected abstract void PopulateAnalysis(PufAnalysis analysis, string databaseName);

        protected abstract CustomDataField GetMCustomDataField();

        protected abstract CustomDataField GetCScoreCustomDataField();

        protected abstract CustomDataField GetCorrectedDaCustomDataField();

        protected abstract CustomDataField GetCorrectedPpmCustomDataField();
    }
}
