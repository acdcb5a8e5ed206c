/*
 * Represents one msalign spectrum record as a target: a single precursor mass and one set of
 * fragment masses, with file, fraction and scan metadata. Two constructors build it from raw
 * values and wrap the precursor, and in one of them each fragment tuple, in private
 * MsalignInferredMass objects. The third copies from another target after checking that it has
 * exactly one precursor and at most one fragment set. Fragments is normally the same collection
 * held by the sole fragment set, and Precursors is a one-item list holding Precursor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.Search;
using TopDown.SpectralProcessing;
using TopDown.Tools;
using TopDownProteomics.Chemistry;

namespace TopDown.IO.Msalign;

public class MsalignTarget : ITargetWithSource
{
    private  ICollection<IFragmentSetWithSource> _fragmentSets;

    internal MsalignTarget(int id, int fractionId, string filename, ICollection<int> scanNumbers, double? retentionTime, int? level, string? fragmentationMethodId, int? precursorId, ICollection<int>? precursorScanNumbers,
        double precursorMz, int precursorCharge, double precursorMass, double precursorIntensity, IList<Tuple<double, double, int>> fragments)
    {
        Id = id;
        Mz = precursorMz;
        FractionId = fractionId;
        Filename = filename;
        PrecursorId = precursorId;
        PrecursorScanNumbers = precursorScanNumbers;
        // The precursor keeps the given m/z rather than one derived from its mass.
        Precursor = new MsalignInferredMass(precursorMass, precursorIntensity, precursorCharge, precursorMz);
        RetentionTime = retentionTime;
        // Each tuple is read as (mass, intensity, charge) and gets no m/z, so its charge state
        // computes one from mass and charge.
        Fragments = TopDown.Tools.CollectionExtensions.Select<Tuple<double, double, int>, IInferredNeutralMass>(fragments, x => new MsalignInferredMass(x.Item1, x.Item2, x.Item3, null));
        ScanNumbers = scanNumbers;
        FragmentationMethodId = fragmentationMethodId;
        Level = level;
        // The fragment set copies level and method at construction, so setting Level or
        // FragmentationMethodId on the target later does not change it.
        _fragmentSets = new List<IFragmentSetWithSource> { new MsalignFragmentSet(fragmentationMethodId, level, Fragments, scanNumbers, retentionTime) };
        Precursors = new List<IInferredNeutralMass> { Precursor };
    }

    /// <summary>
    /// Takes fragments that are already built and stores that same collection both as Fragments and
    /// in the fragment set.
    /// </summary>
    public MsalignTarget(int id, int fractionId, string filename, ICollection<int> scanNumbers, double? retentionTime, int? level, string? fragmentationMethodId, int? precursorId,
        ICollection<int>? precursorScanNumbers, double precursorMz, int precursorCharge, double precursorMass, double precursorIntensity, ICollection<IInferredNeutralMass> fragments)
    {
        Id = id;
        Mz = precursorMz;
        FractionId = fractionId;
        Filename = filename;
        PrecursorId = precursorId;
        PrecursorScanNumbers = precursorScanNumbers;
        Precursor = new MsalignInferredMass(precursorMass, precursorIntensity, precursorCharge, precursorMz);
        RetentionTime = retentionTime;
        Fragments = fragments;
        ScanNumbers = scanNumbers;
        FragmentationMethodId = fragmentationMethodId;
        Level = level;
        _fragmentSets = new List<IFragmentSetWithSource> { new MsalignFragmentSet(fragmentationMethodId, level, Fragments, scanNumbers, retentionTime) };
        Precursors = new List<IInferredNeutralMass> { Precursor };
    }

    /// <summary>
    /// Rebuilds a target from any ITargetWithSource. The new id, fraction, file name, retention
    /// time, level and precursor id come from the arguments, and everything else comes from the
    /// source.
    /// </summary>
    public MsalignTarget(ITargetWithSource targetWithSource, int id, int fractionId, string filename, double? retentionTime, int? level, int? precursorId)
    {
        Id = id;
        Mz = targetWithSource.Mz;
        FractionId = fractionId;
        Filename = filename;
        PrecursorId = precursorId;
        RetentionTime = retentionTime;
        Level = level;

        // A null Precursors list also fails this check, because null compared with 1 counts as
        // unequal.
        if (targetWithSource.Precursors?.Count != 1)
        {
            throw new TopDownException("Msalign targets must contain 1 precursor.");
        }

        // A null FragmentSets passes here, because a lifted comparison with null is false, and it
        // then falls to the empty branch below.
        if (targetWithSource.FragmentSets?.Count > 1)
        {
            throw new TopDownException("Msalign targets can contain at most 1 fragment set.");
        }

        PrecursorScanNumbers = targetWithSource.PrecursorScanNumbers;
        // Precursor is the sole entry, and Precursors becomes a new array copy of the source list.
        Precursor = targetWithSource.Precursors.First();
        Precursors = targetWithSource.Precursors.ToArray();

        // An empty fragment set list passes the check above and is handled like a missing one.
        if (targetWithSource.FragmentSets?.Count > 0)
        {
            // Scan numbers and the method come from the first fragment set, not from the source
            // target's own properties; null members become empty values.
            _fragmentSets = targetWithSource.FragmentSets;
            Fragments = targetWithSource.FragmentSets.First().Fragments ?? new List<IInferredNeutralMass>();
            ScanNumbers = targetWithSource.FragmentSets.First().ScanNumbers ?? new List<int>();
            FragmentationMethodId = targetWithSource.FragmentSets.First().FragmentationMethodId != null ? targetWithSource.FragmentSets.First().FragmentationMethodId : string.Empty;
        }
        else
        {
            _fragmentSets = new List<IFragmentSetWithSource>();
            Fragments = new List<IInferredNeutralMass>();
            ScanNumbers = new List<int>();
            FragmentationMethodId = string.Empty;
        }
    }

    

    public int Id { get; set; }
    public int FractionId { get; set; }
    public string Filename { get; set; }
    public ICollection<int> ScanNumbers { get; }
    public double? RetentionTime { get; set; }
    public int? Level { get; set; }
    public string FragmentationMethodId { get; set; }
    public int? PrecursorId { get; set; }
    public ICollection<int>? PrecursorScanNumbers { get; set; }
    public IInferredNeutralMass Precursor { get; set; }
    public double Mz { get; set; }
    public ICollection<IInferredNeutralMass> Fragments { get; }
    public ICollection<IFragmentSetWithSource> FragmentSets => _fragmentSets;
    public IList<IInferredNeutralMass> Precursors { get; set; }
    /// <summary>
    /// Builds a new list on each access, so changes made to it do not reach the target.
    /// </summary>
    ICollection<IFragmentSet> ITarget.FragmentSets => _fragmentSets.Cast<IFragmentSet>().ToList();

    /// <summary>
    /// Returns true for every instance.
    /// </summary>
    public bool HasPrecursor()
    {
        return true;
    }

    /// <summary>
    /// Wraps one mass with a single charge state; Score stays 0 and SumIntensity equals Intensity.
    /// </summary>
    private class MsalignInferredMass : IInferredNeutralMass
    {
        public MsalignInferredMass(double mass, double intensity, int charge, double? mz)
        {
            Mass = mass;
            Intensity = intensity;
            ChargeStates = new List<IInferredChargeState>{new MsalignChargeState(mass, intensity, charge, mz)};
        }
        public MsalignInferredMass(double mass, double intensity, IInferredChargeState chargeState)
        {
            Mass = mass;
            Intensity = intensity;
            ChargeStates = new List<IInferredChargeState>{chargeState};
        }

        public double Mass { get; }
        public double Intensity { get; }
        public double SumIntensity => Intensity;
        public double Score { get; }
        public ICollection<IInferredChargeState> ChargeStates { get; }
        MassType IInferredNeutralMass.MassType => MassType.Monoisotopic;

        /// <summary>
        /// Describes one charge state with a single m/z that serves as both the monoisotopic and
        /// the most abundant value. Average m/z is null, the score is fixed at 1 and the scaling
        /// factor is the intensity.
        /// </summary>
        private class MsalignChargeState : IInferredChargeState
        {
            public MsalignChargeState(double mass, double intensity, int charge, double? mz)
            {
                Charge = charge;
                Intensity = intensity;
                //Assume this msalign target is for the entire range of isotopic peaks and Mz was pre-calculated when that spectrum was read in.
                MonoisotopicMz = mz ?? mass.ConvertMassToMz(charge, 1.007276466);
            }

            public int Charge { get; set; }
            public double Intensity { get; set; }
            public double? MonoisotopicMz { get; set; }
            public double? MostAbundantMz => MonoisotopicMz;
            public double? AverageMz => null;
            public double Score => 1;
            public double ScalingFactor => Intensity;
            public double? AppliedPpmShift { get; set; }
        }
    }
}
