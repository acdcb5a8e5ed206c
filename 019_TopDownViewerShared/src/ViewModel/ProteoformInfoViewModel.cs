/*
 * Builds a display model of one proteoform search result. It decodes the result's modifications
 * and folds removals at either end into the start and end indices. It then lays the residue
 * sequence out for display and turns the matched fragment ions into per-ion rows, per-name
 * fragments and per-cleavage-site groups. All of this happens once, in Initialize, which the
 * constructor calls; the property setters only store values and raise change notifications. The
 * same object reports its terminal and indexed modifications through the chemical-proteoform
 * interface, and MatchingFragmentGroup collects the fragments that share one cleavage site.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using System;
using TopDown.Biochemistry;
using TopDown.Database;
using TopDown.FragmentMap.ViewModels;
using TopDown.Interfaces;
using TopDown.InstrumentData;
using TopDown.ResultReport;
using TopDown.Tools;
using TopDown.Windows;
using MassDifference = TopDown.Tools.MassDifference;
using ModificationIndexPair = TopDown.Biochemistry.IIndexedModification;
using IModification = TopDown.Biochemistry.IModification;
using MatchingTheoreticalFragment = TopDown.Results.MatchedTheoreticalFragment;
using NeutralMassSummary = TopDown.InstrumentData.NeutralMass;

namespace TopDown.Viewer.Shared.ViewModel
{
    public class ProteoformInfoViewModel : ViewModelBase, Proteomics.IChemicalProteoform
    {
        /// <summary>
        /// The <see cref="ResultInfo" /> property's name.
        /// </summary>
        public const string ResultInfoPropertyName = "ResultInfo";

        /// <summary>
        /// Resolves modifications and residues during Initialize, so it must be assigned before
        /// Initialize runs, as the constructor does.
        /// </summary>
        private readonly ICoreInformationProvider _informationProvider;
        private ProteoformResultInfo _resultInfo;

        #region Observable Properties

        /// <summary>
        /// The <see cref="SequenceDisplayInfo" /> property's name.
        /// </summary>
        public const string SequenceDisplayInfoPropertyName = "SequenceDisplayInfo";

        private SequenceDisplayInfo _sequenceDisplayInfo;

        /// <summary>
        /// The <see cref="NTerminalIonCount" /> property's name.
        /// </summary>
        public const string NTerminalIonCountPropertyName = "NTerminalIonCount";

        private int _nTerminalIonCount;

        /// <summary>
        /// The <see cref="CTerminalIonCount" /> property's name.
        /// </summary>
        public const string CTerminalIonCountPropertyName = "CTerminalIonCount";

        private int _cTerminalIonCount;

        /// <summary>
        /// The <see cref="NTerminalModification" /> property's name.
        /// </summary>
        public const string NTerminalModificationPropertyName = "NTerminalModification";

        private IModification _nTerminalModification;

        /// <summary>
        /// The <see cref="CTerminalModification" /> property's name.
        /// </summary>
        public const string CTerminalModificationPropertyName = "CTerminalModification";

        private IModification _cTerminalModification;

        /// <summary>
        /// Holds every hash modification that is not a resolved removal, in hash order and without
        /// terminal ones; the interface's Modifications returns it, and it stays null when the
        /// constructor gets a null result.
        /// </summary>
        private ICollection<IIndexedModificationIdentifier> _indexedModifications;
        #endregion

        public ProteoformInfoViewModel(ProteoformResultInfo resultInfo, ICoreInformationProvider informationProvider)
        {
            // The provider is assigned first because Initialize reads it.
            _informationProvider = informationProvider;
            ResultInfo = resultInfo;
            // With a null result nothing is built: the counts stay zero and the collections and
            // indices keep their defaults. Members that read ResultInfo directly, such as HashCode
            // or BestScore, then have no result to read.
            if (resultInfo != null)
                Initialize(resultInfo);
        }

        /// <summary>
        /// Runs once per instance. Setting ResultInfo later does not call it again, so the
        /// sequence, counts and matches keep describing the first result.
        /// </summary>
        private void Initialize(ProteoformResultInfo resultInfo)
        {
            var startIndex = resultInfo.StartIndex;
            var endIndex = resultInfo.EndIndex;
            // Decoded from the result's hash string; when this is null, only terminal
            // modifications can be recorded.
            var mods = ProteomicsUtilityExtended.CreateModificationsFromHash(resultInfo.HashCode, _informationProvider);
            // allmods feeds the public Modifications property, while _indexedModifications feeds
            // the interface and leaves out removals and terminal modifications.
            var allmods = new List<ModificationIndexPair>(); //including terminal mods
            _indexedModifications = new List<IIndexedModificationIdentifier>();

            if (mods != null)
            {
                foreach (var mod in mods)
                {
                    // A removal at the current start or end shrinks the range instead of being
                    // kept, e.g. start 0, end 99 and a removal at 0 give start 1. The comparison
                    // uses the index already moved, so removals at 0 and then 1 trim both only in
                    // that order. A removal inside the range goes only into allmods, and a
                    // modification that fails to resolve is handled as a non-removal.
                    if (mod.TryGetModification(out var modification) && modification is Modification { IsRemoval: true })
                    {
                        if (mod.Index == startIndex)
                            startIndex++;
                        else if (mod.Index == endIndex)
                            endIndex--;
                        else
                            allmods.Add(mod);
                    }
                    else
                    {
                        allmods.Add(mod);
                        _indexedModifications.Add(mod);
                    }
                }
            }

            // Terminal ids are looked up in the PSI-MOD namespace; the N-terminal entry is placed
            // at index 0 and the C-terminal one at endIndex, after any trimming above.
            if (resultInfo.NTerminalModificationId != null)
            {
                IModification nTmod = _informationProvider.GetModification(new ModificationIdentifier("PSI-MOD", resultInfo.NTerminalModificationId.Value));
                NTerminalModification = nTmod;
                allmods.Add(new IndexedModification(nTmod, 0));
            }
            if (resultInfo.CTerminalModificationId != null)
            {
                IModification cTmod = _informationProvider.GetModification(new ModificationIdentifier("PSI-MOD", resultInfo.CTerminalModificationId.Value));
                CTerminalModification = cTmod;
                allmods.Add(new IndexedModification(cTmod, endIndex));
            }

            // Modifications stays null rather than empty when there are no modifications at all.
            if (allmods.Count > 0)
                Modifications = allmods;

            StartIndex = startIndex;
            EndIndex = endIndex;

            // The sequence view gets a fresh decode of every modification in the hash, removals
            // included, not the filtered allmods list.
            var viewModel =PopulateSequenceFromProteoform(resultInfo.Sequence, 
                ProteomicsUtilityExtended.CreateModificationsFromHash(resultInfo.HashCode, _informationProvider), 
                NTerminalModification, CTerminalModification);
            SequenceDisplayInfo = viewModel;

            // Without a matched ion list, ObservedIonMatches, Matches and the sequence's Matches
            // stay unset and both ion counts stay zero.
            if (resultInfo.MatchingFragmentIons != null)
            {
                var matchingFragments = new Dictionary<string, MatchingTheoreticalFragment>();
                var groups = new Dictionary<int, MatchingFragmentGroup>();

                ObservedIonMatches = new ObservableCollection<MatchingIonViewModel>();

                foreach (var ion in resultInfo.MatchingFragmentIons)
                {
                    // Any terminus other than N counts as C-terminal, and each increment goes
                    // through the setter and raises a change notification.
                    if (ion.IonType.Terminus == Terminus.N)
                        NTerminalIonCount++;
                    else
                        CTerminalIonCount++;

                    // The short name followed by the number, e.g. "b" and 12 give "b12"; this name
                    // is the key that merges ions into one fragment.
                    var ionName = ion.IonType.ShortName + ion.IonNumber;

                    // This m/z difference fills the table row. The fragment map below compares
                    // neutral masses that are derived from each m/z and the ion's charge.
                    var diff = Utility.GetMassDifference(ion.TheoreticalMz, ion.ObservedMz);
                    ObservedIonMatches.Add(new MatchingIonViewModel(ion, ionName, diff.Difference, diff.DifferencePpm));

                    //for fragment map
                    var theoMass = Utility.ConvertMzToMass(ion.TheoreticalMz, ion.Charge, true);
                    var obsMass = Utility.ConvertMzToMass(ion.ObservedMz, ion.Charge, true);
                    var massDif = Utility.GetMassDifference(theoMass, obsMass);

                    MatchingTheoreticalFragment fragment;
                    // Ions that share a name reuse one fragment, whose number, cleavage site and
                    // theoretical mass come from the first such ion.
                    if (!matchingFragments.ContainsKey(ionName))
                    {
                        fragment = new MatchingTheoreticalFragment(ionName, ion.IonType)
                        {
                            IonNumber = ion.IonNumber,
                            CleavageSiteIndex = ion.CleavageSiteIndex,
                            TheoreticalMass = theoMass
                        };
                        matchingFragments.Add(ionName, fragment);
                    }
                    else
                    {
                        fragment = matchingFragments[ionName];
                    }

                    // Each observed mass is tagged as an average mass and then added as a match of
                    // the fragment, together with its mass and ppm differences.
                    INeutralMassSummary observed = new NeutralMassSummary
                    {
                        MassType = MassType.Average,
                        Mass = obsMass
                    };

                    fragment.CreateAndAddMatch(TopDown.Search.InferredMassFromSummary.Create(observed), massDif.Difference, massDif.DifferencePpm, 0);
                    // Groups are keyed by cleavage site index, and the first ion at a site creates
                    // its group; the fragment is added once per ion.
                    if (groups.ContainsKey(ion.CleavageSiteIndex))
                    {
                        groups[ion.CleavageSiteIndex].AddMatchingFragment(fragment);
                    }
                    else
                    {
                        var displayInfo = new MatchingFragmentGroup(fragment.CleavageSiteIndex);
                        displayInfo.AddMatchingFragment(fragment);
                        groups.Add(fragment.CleavageSiteIndex, displayInfo);
                    }
                }

                // The sequence view gets one match entry per distinct ion name, and Matches
                // exposes the dictionary's live value collection of groups.
                viewModel.Matches = new ObservableCollection<SequenceDisplayMatchInfo>(matchingFragments.Values.Select(x => new SequenceDisplayMatchInfo(x)));
                Matches = groups.Values;
            }
        }
        /// <summary>
        /// Residues are numbered from 1 for display, but each modification's Index is used directly
        /// as a position in the 0-based list, so an index past the last residue throws
        /// ArgumentOutOfRangeException. When two modifications share an index, the later one
        /// replaces the earlier one.
        /// </summary>
        protected SequenceDisplayInfo PopulateSequenceFromProteoform(string basicSequence, IEnumerable<ModificationIndexPair> modifications,
                IModification nTerminalModification, IModification cTerminalModification)
        {
            var sequenceViewModel = basicSequence.Select((t, i) => new SequenceDisplayAminoAcidInfo(_informationProvider.GetResidue(t), i + 1)).ToList();

            if (modifications != null)
                foreach (var mod in modifications)
                    sequenceViewModel[mod.Index].Modification = mod;

            // The nested NTerminus and CTerminus initializers set Modification on the terminus
            // objects the new SequenceDisplayInfo already holds; they do not create new ones.
            return new SequenceDisplayInfo()
            {
                Sequence = new RangeObservableCollection<SequenceDisplayAminoAcidInfo>(sequenceViewModel),
                NTerminus = { Modification = nTerminalModification },
                CTerminus = { Modification = cTerminalModification }
            };
        }

        #region Properties

        public ProteoformResultInfo ResultInfo
        {
            get
            {
                return _resultInfo;
            }
            // Besides its own name, it raises change notifications for members derived from the
            // result so that bindings re-read them; it does not rebuild anything Initialize
            // produced.
            set
            {
                if (_resultInfo == value)
                    return;
                _resultInfo = value;
                RaisePropertyChanged(ResultInfoPropertyName);
                RaisePropertyChanged(MatchesPropertyName);
                RaisePropertyChanged("BestScore");
                RaisePropertyChanged("MatchingFragmentsExist");
                RaisePropertyChanged(ObservedIonMatchesPropertyName);
                RaisePropertyChanged("TheoreticalMass");
                RaisePropertyChanged("ObservedMass");
                RaisePropertyChanged("HasPrecursor");
            }
        }

        public SequenceDisplayInfo SequenceDisplayInfo
        {
            get => _sequenceDisplayInfo;
            set
            {
                if (_sequenceDisplayInfo == value)
                    return;
                _sequenceDisplayInfo = value;
                RaisePropertyChanged(SequenceDisplayInfoPropertyName);
            }
        }

        public int NTerminalIonCount
        {
            get => _nTerminalIonCount;
            set
            {
                if (_nTerminalIonCount == value)
                    return;
                _nTerminalIonCount = value;
                RaisePropertyChanged(NTerminalIonCountPropertyName);
            }
        }

        public int CTerminalIonCount
        {
            get => _cTerminalIonCount;
            set
            {
                if (_cTerminalIonCount == value)
                    return;
                _cTerminalIonCount = value;
                RaisePropertyChanged(CTerminalIonCountPropertyName);
            }
        }

        public IModification NTerminalModification
        {
            get => _nTerminalModification;
            set
            {
                if (_nTerminalModification == value)
                    return;
                _nTerminalModification = value;
                RaisePropertyChanged(NTerminalModificationPropertyName);
            }
        }

        public IModification CTerminalModification
        {
            get
            {
                return _cTerminalModification;
            }
            set
            {
                if (_cTerminalModification == value)
                    return;
                _cTerminalModification = value;
                RaisePropertyChanged(CTerminalModificationPropertyName);
            }
        }

        /// <summary>
        /// These read ResultInfo without a null check, so they need a result to have been supplied.
        /// </summary>
        public string HashCode => ResultInfo.HashCode;
        public string Sequence => ResultInfo.Sequence;

        /// <summary>
        /// The interface sees each terminal modification wrapped as a terminal-modification
        /// identifier, or null when none was set.
        /// </summary>
        IModificationIdentifier Proteomics.IChemicalProteoform.NTerminalModification
            => NTerminalModification == null ? null : new Results.ProteoformTerminalModification(NTerminalModification);

        IModificationIdentifier Proteomics.IChemicalProteoform.CTerminalModification
            => CTerminalModification == null ? null : new Results.ProteoformTerminalModification(CTerminalModification);
        ICollection<IIndexedModificationIdentifier> Proteomics.IChemicalProteoform.Modifications => _indexedModifications;

        /// <summary>
        /// A null ion list makes the lifted comparison false instead of throwing.
        /// </summary>
        public bool MatchingFragmentsExist => ResultInfo.MatchingFragmentIons?.Count > 0;

        #region Fragment Stuff

        private ObservableCollection<MatchingIonViewModel> _observedIonMatches;
        public const string ObservedIonMatchesPropertyName = "ObservedIonMatches";

        public ObservableCollection<MatchingIonViewModel> ObservedIonMatches
        {
            get => _observedIonMatches;
            set
            {
                if (_observedIonMatches == value)
                    return;
                _observedIonMatches = value;
                RaisePropertyChanged(ObservedIonMatchesPropertyName);
            }
        }

        public const string MatchesPropertyName = "Matches";
        private ICollection<MatchingFragmentGroup> _Matches;

        public ICollection<MatchingFragmentGroup> Matches
        {
            get => _Matches;
            set
            {
                if (_Matches == value)
                    return;
                _Matches = value;
                RaisePropertyChanged(MatchesPropertyName);
            }
        }

        #endregion

        public const string ModificationsPropertyName = "Modifications";
        private IEnumerable<ModificationIndexPair> _modifications;

        public IEnumerable<ModificationIndexPair> Modifications
        {
            get => _modifications;
            set
            {
                // The static object.Equals handles null on either side; for a list it compares
                // references, so a different list with the same items still counts as a change.
                if (Equals(_modifications, value))
                    return;
                _modifications = value;
                RaisePropertyChanged(ModificationsPropertyName);
            }
        }

        public const string StartIndexPropertyName = "StartIndex";

        private int _startIndex;

        public int StartIndex
        {
            get => _startIndex;
            set
            {
                if (_startIndex == value)
                    return;
                _startIndex = value;
                RaisePropertyChanged(StartIndexPropertyName);
            }
        }

        public const string EndIndexPropertyName = "EndIndex";

        private int _endIndex;

        public int EndIndex
        {
            get => _endIndex;
            set
            {
                if (_endIndex == value)
                    return;
                _endIndex = value;
                RaisePropertyChanged(EndIndexPropertyName);
            }
        }

        /// <summary>
        /// Exposes the result's global q-value under this name.
        /// </summary>
        public double BestScore => ResultInfo.GlobalQValue;
        #endregion
    }

    /// <summary>
    /// Gathers the matched fragments at one cleavage site and records which termini they come from;
    /// both flags start false and only ever turn on.
    /// </summary>
    public class MatchingFragmentGroup
    {
        private readonly ICollection<MatchingTheoreticalFragment> _matchingFragments;

        public MatchingFragmentGroup(int index)
        {
            Index = index;
            _matchingFragments = new Collection<MatchingTheoreticalFragment>();
        }

        public int Index { get; private set; }
        public bool ContainsNTerminalFragments { get; private set; }
        public bool ContainsCTerminalFragments { get; private set; }

        public IEnumerable<MatchingTheoreticalFragment> MatchingFragments => _matchingFragments;

        public void AddMatchingFragment(MatchingTheoreticalFragment fragment)
        {
            _matchingFragments.Add(fragment);
            // A terminus that is neither N nor C sets neither flag, unlike the ion counts in
            // Initialize, which treat everything not N as C.
            if (fragment.IonType.Terminus == Terminus.N)
            {
                ContainsNTerminalFragments = true;
            }
            else if (fragment.IonType.Terminus == Terminus.C)
            {
                ContainsCTerminalFragments = true;
            }
        }
    }
}
