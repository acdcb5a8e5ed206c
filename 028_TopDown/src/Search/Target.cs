using System.Collections.Generic;
using System.Linq;
using TopDown.InstrumentData;

namespace TopDown
{
    /// <summary>
    /// One precursor m/z of a file with the spectra taken for it and the neutral masses inferred
    /// from them. Each mapping ties a spectrum to one of its masses; level 1 masses are the
    /// precursors and higher levels the fragments.
    /// </summary>
    public class Target
    {
        private readonly List<TargetObservedChargeStateMapping> _mappings = new List<TargetObservedChargeStateMapping>();

        public Target()
        {
        }

        public Target(double mz)
        {
            Mz = mz;
        }

        public int Id { get; set; }

        public double Mz { get; set; }

        public string Comment { get; set; }

        public ProcessingRun ProcessingRun { get; set; }

        public IEnumerable<TargetObservedChargeStateMapping> Mappings
        {
            get { return _mappings; }
        }

        public IEnumerable<INeutralMassSummary> Precursors
        {
            get { return GetNeutralMassesForLevel(1); }
        }

        public IEnumerable<INeutralMassSummary> Fragments
        {
            get { return _mappings.Where(m => m.Spectrum.Level > 1 && m.NeutralMass != null).Select(m => m.NeutralMass).Distinct(); }
        }

        public int FragmentsCount
        {
            get { return Fragments.Count(); }
        }

        /// <summary>
        /// A target made only to carry an id and m/z, e.g. for a row read back by key.
        /// </summary>
        public static Target CreateDummyTarget(int id, double mz)
        {
            return new Target(mz) { Id = id };
        }

        public TargetObservedChargeStateMapping CreateAndAddMapping(ISpectrumSummary spectrum, INeutralMassSummary neutralMass = null, ChargeStateObservation chargeStateObservation = null)
        {
            var mapping = new TargetObservedChargeStateMapping(spectrum, neutralMass, chargeStateObservation);
            _mappings.Add(mapping);
            return mapping;
        }

        public bool HasSpectraOfLevel(int level)
        {
            return _mappings.Any(m => m.Spectrum.Level == level);
        }

        public bool HasPrecursor()
        {
            return Precursors.Any();
        }

        /// <summary>
        /// Spectra in the order they were first mapped, each once.
        /// </summary>
        public IEnumerable<ISpectrumSummary> GetSpectraByLevel(int level)
        {
            return _mappings.Select(m => m.Spectrum).Where(s => s.Level == level).Distinct();
        }

        /// <summary>
        /// Each spectrum once, in the order it was first mapped.
        /// </summary>
        public IEnumerable<ISpectrumSummary> GetSpectra()
        {
            return _mappings.Select(m => m.Spectrum).Distinct();
        }

        /// <summary>
        /// Each mass once, even when it was observed at several charge states.
        /// </summary>
        public IEnumerable<INeutralMassSummary> GetNeutralMasses()
        {
            return _mappings.Where(m => m.NeutralMass != null).Select(m => m.NeutralMass).Distinct();
        }

        /// <summary>
        /// The spectra above MS1, i.e. the fragmentation spectra.
        /// </summary>
        public IEnumerable<ISpectrumSummary> GetFragmentationSpectra()
        {
            return _mappings.Select(m => m.Spectrum).Where(s => s.Level > 1).Distinct();
        }

        public IEnumerable<INeutralMassSummary> GetNeutralMassesForSpectrum(ISpectrumSummary spectrum)
        {
            return _mappings.Where(m => ReferenceEquals(m.Spectrum, spectrum) && m.NeutralMass != null).Select(m => m.NeutralMass).Distinct();
        }

        public IEnumerable<INeutralMassSummary> GetNeutralMassesForLevel(int level)
        {
            return _mappings.Where(m => m.Spectrum.Level == level && m.NeutralMass != null).Select(m => m.NeutralMass).Distinct();
        }

        public void ClearMappingsForLevel(int level)
        {
            _mappings.RemoveAll(m => m.Spectrum.Level == level);
        }

        /// <summary>
        /// A copy that keeps every mapping above level 1 and, of level 1, only those of the given
        /// precursor.
        /// </summary>
        public Target CloneWithDifferentPrecursor(INeutralMassSummary precursor)
        {
            var clone = new Target(Mz) { Id = Id, Comment = Comment };
            clone._mappings.AddRange(_mappings.Where(m => m.Spectrum.Level != 1 || m.NeutralMass == null || ReferenceEquals(m.NeutralMass, precursor)));
            return clone;
        }
    }
}
