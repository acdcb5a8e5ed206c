/*
 * Builds and maintains the per-residue annotation state behind a protein sequence display. For
 * each residue of an isoform or proteoform it creates an AminoAcidViewModel, seeds it with the
 * candidate modifications for that residue letter, and applies either modifications read from the
 * input or selections carried over from the previous build. The results are recorded as names and
 * brushes in SequenceDisplayAminoAcidInfo entries, which are published together through
 * SequenceDisplayInfo. CurrentAminoAcidViewModels survives between builds and is the source for
 * that carry-over. The SelectedAminoAcid and SelectedTerminus setters swap the per-position view
 * model, rebuild the selection lists and copy per-letter variant flags into the Enabled and
 * Include properties. The Include setters add or remove variants, then recompute the brush and
 * ProteoformCount.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using ToolTip = System.Windows.Controls.ToolTip;
using Label = System.Windows.Controls.Label;
using System.Windows.Media;
using TopDown.FragmentMap.ViewModels;
using TopDown.Tools;
using TopDownProteomics.Proteomics;
using TopDownProteomics.Proteomics.PTMs;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;
using TopDown.Proteomics;
using TopDown.Biochemistry;
using TopDownProteomics.Extensions;
using System.Numerics;
using System.Windows.Interop;
using TopDown.IO.UniProt;

namespace TopDown.Annotator.Shared.ViewModels
{
    /// <summary>
    /// Abstract MVVM Light view model that holds the per-residue and per-terminus annotation state
    /// for a sequence display. Callers supply the sequence, the modification inputs and the
    /// per-letter candidate dictionaries, then call one of the two Set...SequenceDisplayInfo
    /// methods. Every notifying property below follows the same pattern: the setter returns early
    /// when the value is unchanged, otherwise it stores the value and raises PropertyChanged with
    /// the matching name constant.
    /// </summary>
    public abstract class BaseProteinAnnotatorViewModel : ViewModelBase
    {
        public HashSet<string> Proforma { get; set; }
        /// <summary>
        /// One view model per residue, indexed by 0-based position. It is recreated on every build,
        /// read by the SelectedAminoAcid setter through IonNumber - 1, and walked by
        /// UpdateProteoformCount to compute the proteoform count.
        /// </summary>
        public AminoAcidViewModel[] AminoAcidViewModels { get; set; }
        /// <summary>
        /// Persists across builds. It is allocated only while null, so its length is fixed by the
        /// first build. A non-null slot makes the next build carry that residue's selections over
        /// instead of reading the input modifications for it.
        /// </summary>
        public AminoAcidViewModel[] CurrentAminoAcidViewModels { get; set; }
        /// <summary>
        /// View model for the N-terminus. Only SetProteoformViewModelSequenceDisplayInfo creates
        /// it, seeding it from the N-terminal candidate dictionary. The SelectedTerminus setter
        /// picks it when the selected entry's Terminus is N.
        /// </summary>
        public AminoAcidViewModel NTermAminoAcidViewModel { get; set; }
        /// <summary>
        /// View model for the C-terminus, built from the last residue's letter key with the
        /// C-terminal candidate dictionary. The SelectedTerminus setter picks it for any terminus
        /// entry that is not N.
        /// </summary>
        public AminoAcidViewModel CTermAminoAcidViewModel { get; set; }
        public ICollection<IProteinFeature> CurrentProteinFeatures { get; set; }

        /// <summary>
        /// Rebuilds the display for an isoform. For each residue it resolves the residue through
        /// the provider and seeds the candidate modifications. It then applies either the isoform's
        /// own point features (when no earlier view model is stored for that slot) or the stored
        /// selections, and finally stores the brush. Any exception stops the build and is reported
        /// in three message boxes; SequenceDisplayInfo keeps its previous value in that case. The
        /// dictionary must hold a list for every letter key that occurs in the sequence.
        /// </summary>
        public void SetIsoformViewModelSequenceDisplayInfo(IProteinIsoform isoform, ICoreInformationProvider _provider, Dictionary<int, List<PointModificationRoleViewModel>> _all_mods_per_amino_acid, bool applyGlobalIsSelectedState)
        {
            try
            {
                #region Load Modifications From Core Provider

                // One display entry per residue. All entries are published together at the end, so
                // a failure part way through does not replace SequenceDisplayInfo, although the
                // view model arrays have already been changed.
                var sequenceDisplayAminoAcidInfos = new SequenceDisplayAminoAcidInfo[isoform.Sequence.Length];

                // Range features are built only while the list is null. A later rebuild keeps the
                // existing list and does not read the isoform's range features again.
                if (RangeModificationViewModels == null)
                {
                    SetRangeModificationViewModels();
                }

                // Recreated on every build, unlike CurrentAminoAcidViewModels below, whose earlier
                // contents are needed for carry-over.
                AminoAcidViewModels = new AminoAcidViewModel[isoform.Sequence.Length];
                if (CurrentAminoAcidViewModels == null) { CurrentAminoAcidViewModels = new AminoAcidViewModel[isoform.Sequence.Length]; }

                // Fills every slot with a placeholder so that nothing reading the array while the
                // main loop runs meets a null entry. The main loop then replaces each slot with
                // that residue's final view model.
                for (int j = 0; j < isoform.Sequence.Length; j++)
                {
                    var obj = new AminoAcidViewModel();
                    AminoAcidViewModels[j] = obj;
                }

                for (int i = 0; i < isoform.Sequence.Length; i++)
                {
                    // The provider maps the sequence character to a residue. The residue's Symbol
                    // supplies the display text and the letter key for candidate lookups in the
                    // loaders.
                    IResidue residue = _provider.GetResidue(isoform.Sequence[i]);
                    // Display positions are 1-based (i + 1). The SelectedAminoAcid setter maps
                    // IonNumber back with IonNumber - 1.
                    sequenceDisplayAminoAcidInfos[i] = new SequenceDisplayAminoAcidInfo(residue, i + 1);

                    var aminoAcidViewModel = new AminoAcidViewModel();
                    aminoAcidViewModel.Symbol = residue.Symbol.ToString();
                    aminoAcidViewModel.Index = i;
                    // Receives the residue's own symbol before any input variant is applied. The
                    // variant branch of LoadModificationsFromInputFile repeats this call after
                    // CheckSNP.
                    aminoAcidViewModel.DisableSNP(aminoAcidViewModel.Symbol);

                    // Maps an uppercase letter to a 0-based dictionary key: 'A' (65) gives 0, 'C'
                    // gives 2, 'M' gives 12. A lowercase or non-letter character gives a key
                    // outside 0..25, for example 'a' gives 32, and the dictionary lookup then
                    // fails unless that key exists.
                    var index = (char)isoform.Sequence[i] - 65;

                    // Must run before either loader, because it creates ModificationLists and the
                    // point role list that the loaders select into. applyGlobalIsSelectedState
                    // decides whether candidates switched on globally start out selected.
                    AddPossibleModifications(index, aminoAcidViewModel, _all_mods_per_amino_acid, applyGlobalIsSelectedState);

                    // A null slot means no earlier build stored this position, so the isoform's
                    // features are applied. Otherwise the previous view model's selections are
                    // carried over, and the isoform's features are not read for this residue.
                    if (CurrentAminoAcidViewModels[i] == null)
                    {
                        LoadModificationsFromInputFile(isoform, aminoAcidViewModel, sequenceDisplayAminoAcidInfos, i, _provider, _all_mods_per_amino_acid);
                    }
                    else
                    {
                        // Old and new models are paired by position only; the loader takes the new
                        // residue's letter for its candidate lookups.
                        LoadModificationsFromStoredAnimoAcidsViewModels(CurrentAminoAcidViewModels[i], aminoAcidViewModel, sequenceDisplayAminoAcidInfos, i, _provider, _all_mods_per_amino_acid);
                    }

                    // Stored for the next build's carry-over step.
                    CurrentAminoAcidViewModels[i] = aminoAcidViewModel;
                    // Goes through the property setter for each residue. The setter fills missing
                    // collections, seeds SelectedModificationsCollection and calls SetSNPs. Any
                    // Include flag that differs from the copied value then runs AddSNP or
                    // RemoveSNP and HandleSNPChanged.
                    SelectedAminoAcidViewModel = aminoAcidViewModel;
                    // Recomputed after loading, from this residue's own view model. The result
                    // therefore reflects every selected point role, variant list and selected
                    // custom entry, and it replaces any brush the loaders wrote from another view
                    // model.
                    sequenceDisplayAminoAcidInfos[i].ModificationBrush = GetLinearGradientBrush(aminoAcidViewModel);
                    AminoAcidViewModels[i] = aminoAcidViewModel;

                    // A fresh empty role view model. The queued action makes it
                    // SelectedModificationRoleViewModel when it runs.
                    PointModificationRoleViewModel currentViewModel = new PointModificationRoleViewModel();
                    // The lambda reads SelectedAminoAcidViewModel when it executes, not when it is
                    // created.
                    System.Action action = (() =>
                    {
                        SelectedAminoAcidViewModel.ModificationsForSelection = new ObservableCollection<PointModificationRoleViewModel>();
                        SelectedAminoAcidViewModel.ModificationsForSelection.AddRange(SelectedAminoAcidViewModel.ModificationLists.PointModificationRoleViewModels);
                        SelectedModificationRoleViewModel = currentViewModel;
                    });
                    // Without a WPF Application the action runs inline, immediately. Otherwise
                    // BeginInvoke queues it on the dispatcher. When this method runs on the UI
                    // thread, every queued action therefore executes after the loop, and each one
                    // sees the last residue's view model.
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.BeginInvoke(action);
                    }
                    else
                    {
                        action();
                    }
                }

                // Wraps the filled entries. The termini are not set up on this path; only the
                // proteoform build creates terminal view models.
                var sequenceDisplayInfo = new SequenceDisplayInfo() { Sequence = sequenceDisplayAminoAcidInfos };

                // A new ObservableCollection copy of RangeModificationViewModels. Assigning it
                // replaces the old selection list, so bindings see a change.
                RangeModificationsForSelection = new ObservableCollection<RangeModificationViewModel>();
                RangeModificationsForSelection.AddRange(RangeModificationViewModels);

                SequenceDisplayInfo = sequenceDisplayInfo;
                #endregion
            }
            catch (Exception e)
            {
                // The message, the stack trace and a generic note are shown one after another.
                // Nothing is rethrown, so the caller gets no sign that the build failed.
                MessageBox.Show(e.Message);
                MessageBox.Show(e.StackTrace);

                MessageBox.Show("Error setting Sequence Display Info");
            }
        }

        /// <summary>
        /// Rebuilds the display for a proteoform given as a plain sequence with indexed
        /// modifications, disulfide features and optional terminal modifications. Per residue it
        /// follows the isoform build, except that first-build residues take their modifications
        /// from the modifications collection, and that step is skipped when the collection is null.
        /// After the loop it builds the N- and C-terminal view models from the first and last
        /// residue letters. An empty sequence throws at sequence[0] and only the generic message is
        /// shown.
        /// </summary>
        public void SetProteoformViewModelSequenceDisplayInfo(string sequence, ICollection<IIndexedModificationIdentifier> modifications, ICollection<IProteinFeature> disulfides, ICoreInformationProvider _provider, Dictionary<int, List<PointModificationRoleViewModel>> _all_mods_per_amino_acid, Dictionary<int, List<PointModificationRoleViewModel>> _all_mods_per_n_term_amino_acid, Dictionary<int, List<PointModificationRoleViewModel>> _all_mods_per_c_term_amino_acid, bool applyGlobalIsSelectedState = false, ICollection<IModificationIdentifier> nTermMods = null, ICollection<IModificationIdentifier> cTermMods = null)
        {
            try
            {
                #region Load Modifications From Core Provider

                // Entries are published only at the end, as in the isoform build.
                var sequenceDisplayAminoAcidInfos = new SequenceDisplayAminoAcidInfo[sequence.Length];

                // On the first build only, range view models come from the disulfide argument
                // rather than from ProteinAnnotatorProteinIsoform.
                if (RangeModificationViewModels == null)
                {
                    SetProteoformRangeModificationViewModels(disulfides);
                }

                AminoAcidViewModels = new AminoAcidViewModel[sequence.Length];
                // Same persistence rule as the isoform build: the array is allocated once and
                // reused by later builds.
                if (CurrentAminoAcidViewModels == null) { CurrentAminoAcidViewModels = new AminoAcidViewModel[sequence.Length]; }

                for (int j = 0; j < sequence.Length; j++)
                {
                    var obj = new AminoAcidViewModel();
                    AminoAcidViewModels[j] = obj;
                }

                for (int i = 0; i < sequence.Length; i++)
                {
                    IResidue residue = _provider.GetResidue(sequence[i]);
                    sequenceDisplayAminoAcidInfos[i] = new SequenceDisplayAminoAcidInfo(residue, i + 1);

                    var aminoAcidViewModel = new AminoAcidViewModel();
                    aminoAcidViewModel.Symbol = residue.Symbol.ToString();
                    aminoAcidViewModel.Index = i;
                    aminoAcidViewModel.DisableSNP(aminoAcidViewModel.Symbol);

                    // Same letter-to-key mapping: 'S' (83) gives 18.
                    var index = (char)sequence[i] - 65;

                    // applyGlobalIsSelectedState defaults to false here, so unless the caller
                    // asks, every seeded candidate starts unselected.
                    AddPossibleModifications(index, aminoAcidViewModel, _all_mods_per_amino_acid, applyGlobalIsSelectedState);

                    // With no stored view model and a null modifications collection, the residue
                    // keeps only the candidates seeded above.
                    if (CurrentAminoAcidViewModels[i] == null)
                    {
                        if (modifications != null)
                        {
                            // Only identifiers whose Index equals i are applied; the loader scans
                            // the whole collection for each residue.
                            LoadProteoformModificationsFromInputFile(modifications, aminoAcidViewModel, sequenceDisplayAminoAcidInfos, i, _provider, _all_mods_per_amino_acid);
                        }
                       
                    }
                    else
                    {
                        LoadModificationsFromStoredAnimoAcidsViewModels(CurrentAminoAcidViewModels[i], aminoAcidViewModel, sequenceDisplayAminoAcidInfos, i, _provider, _all_mods_per_amino_acid);
                    }

                    CurrentAminoAcidViewModels[i] = aminoAcidViewModel;
                    // Same setter side effects as in the isoform build; they run once per residue.
                    SelectedAminoAcidViewModel = aminoAcidViewModel;
                    sequenceDisplayAminoAcidInfos[i].ModificationBrush = GetLinearGradientBrush(aminoAcidViewModel);
                    AminoAcidViewModels[i] = aminoAcidViewModel;

                    PointModificationRoleViewModel currentViewModel = new PointModificationRoleViewModel();
                    
                    System.Action action = (() =>
                    {
                        SelectedAminoAcidViewModel.ModificationsForSelection = new ObservableCollection<PointModificationRoleViewModel>();
                        SelectedAminoAcidViewModel.ModificationsForSelection.AddRange(SelectedAminoAcidViewModel.ModificationLists.PointModificationRoleViewModels);
                        SelectedModificationRoleViewModel = currentViewModel;
                    });
                    // Same dispatcher rule as in the isoform build: the queued actions run later
                    // and see the last assigned SelectedAminoAcidViewModel.
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.BeginInvoke(action);
                    }
                    else
                    {
                        action();
                    }

                    
                }

                var sequenceDisplayInfo = new SequenceDisplayInfo() { Sequence = sequenceDisplayAminoAcidInfos };
                // The range selection list is refreshed from RangeModificationViewModels after all
                // residues are done.
                RangeModificationsForSelection = new ObservableCollection<RangeModificationViewModel>();
                RangeModificationsForSelection.AddRange(RangeModificationViewModels);


                // The N-terminus gets its own view model. It is seeded from the N-terminal
                // dictionary using the first residue's key, computed with the same char-to-key
                // mapping, for example 'M' gives 12.
                NTermAminoAcidViewModel = new AminoAcidViewModel();
                IResidue nTermResidue = _provider.GetResidue(sequence[0]);

                // The char subtraction yields an int key directly, so no cast is needed.
                AddPossibleModifications(sequence[0] - 65, NTermAminoAcidViewModel, _all_mods_per_n_term_amino_acid, applyGlobalIsSelectedState);

                if (nTermMods != null)
                {
                    // The candidate list for the first residue's key is passed directly. The
                    // terminal display entry, sequenceDisplayInfo.NTerminus, receives the matched
                    // names and brush.
                    LoadProteoformTerminalModificationsFromInputFile(nTermMods, NTermAminoAcidViewModel, sequenceDisplayAminoAcidInfos, _provider, _all_mods_per_n_term_amino_acid[sequence[0] - 65], sequenceDisplayInfo.NTerminus);
                }
                

                // Same steps for the C-terminus using the last residue. For a one-residue
                // sequence, both termini use the same letter key but different dictionaries.
                CTermAminoAcidViewModel = new AminoAcidViewModel();
                IResidue cTermResidue = _provider.GetResidue(sequence[sequence.Length - 1]);
                
                AddPossibleModifications(sequence[sequence.Length - 1] - 65, CTermAminoAcidViewModel, _all_mods_per_c_term_amino_acid, applyGlobalIsSelectedState);

                if (cTermMods != null)
                {
                    LoadProteoformTerminalModificationsFromInputFile(cTermMods, CTermAminoAcidViewModel, sequenceDisplayAminoAcidInfos, _provider, _all_mods_per_c_term_amino_acid[sequence[sequence.Length - 1] - 65], sequenceDisplayInfo.CTerminus);
                }
                

                // Published only after both termini are set up.
                SequenceDisplayInfo = sequenceDisplayInfo;
                // The setter returns early for an unchanged value, so this second assignment
                // raises no further notification.
                SequenceDisplayInfo = sequenceDisplayInfo;
                #endregion
            }
            catch (Exception)
            {
                // Only a generic message is shown here; unlike the isoform build, no exception
                // details are displayed.
                MessageBox.Show("Error setting Sequence Display Info");
            }
        }

        /// <summary>
        /// Builds range entries from ProteinAnnotatorProteinIsoform, so that property must be set
        /// before the isoform build first runs. Only range features (start differs from end) are
        /// considered. Valid ranges become RangeModificationViewModel objects with 1-based bounds
        /// and are sorted by type name into EndogenousCleavages or DisulfideBonds. Those two
        /// collections are created only when null, so repeated calls append to them.
        /// </summary>
        private void SetRangeModificationViewModels()
        {
            // Always reset to a new list, which also stops the build methods from calling this
            // again.
            RangeModificationViewModels = new List<RangeModificationViewModel>();

            if (EndogenousCleavages == null) { EndogenousCleavages = new ObservableCollection<RangeModificationViewModel>(); }
            if (DisulfideBonds == null) { DisulfideBonds = new ObservableCollection<RangeModificationViewModel>(); }

            // With no features, only the empty collections are set up.
            if (ProteinAnnotatorProteinIsoform.Features != null)
            {
                foreach (IProteinFeature feature in ProteinAnnotatorProteinIsoform.Features)
                {
                    // Equal start and end marks a point feature; those are handled per residue by
                    // LoadModificationsFromInputFile.
                    if (feature.StartIndex != feature.EndIndex)
                    {
                        // Ranges that start below 0, run backwards, or end past the sequence
                        // length are reported and skipped, while an end equal to the length
                        // passes. For a 100-residue sequence, 10..100 is kept and 10..101 is
                        // skipped.
                        if (feature.StartIndex < 0 || feature.StartIndex > feature.EndIndex || feature.EndIndex > ProteinAnnotatorProteinIsoform.Sequence.Length)
                        {
                            // One message box per skipped feature, naming the accession.
                            MessageBox.Show("Range Feature for " + ProteinAnnotatorProteinIsoform.AccessionNumber + " skipped because of problem with indexes");
                            continue;
                        }

                        // Bounds become 1-based, so a feature at 0..4 is stored as 1..5. Every
                        // entry gets the Region type; the feature's own type survives only in the
                        // SwissProt text and the descriptions.
                        RangeModificationViewModel rangeModificationViewModel = new RangeModificationViewModel()
                        {
                            SwissProt = feature.Type.ToString(),
                            ProteinFeatureTypeDescription = feature.Type == ProteinFeatureType.Disulfide ? "Disulfide Bond" : feature.Type.ToString(),
                            UniprotFeatureTypeDescription = feature.Type.ToString(),
                            StartIndex = feature.StartIndex + 1,
                            EndIndex = feature.EndIndex + 1,
                            ProteinFeatureType = ProteinFeatureType.Region,
                            UniprotFeatureType = UniprotFeatureType.region
                        };

                        // Routing compares the enum name text held in SwissProt, so these strings
                        // must match ProteinFeatureType member names exactly. Types matching
                        // neither group are built but not added to either collection.
                        if (rangeModificationViewModel.SwissProt == "Signal" || rangeModificationViewModel.SwissProt == "Chain" || rangeModificationViewModel.SwissProt == "Peptide" || rangeModificationViewModel.SwissProt == "Transit" || rangeModificationViewModel.SwissProt == "Propep" || rangeModificationViewModel.SwissProt == "EndogenousCleavage")
                        {
                            EndogenousCleavages.Add(rangeModificationViewModel);
                        }
                        // Also matched on the enum name text in SwissProt, not on the description
                        // string set above.
                        if (rangeModificationViewModel.SwissProt == "DisulfideBond")
                        {
                            DisulfideBonds.Add(rangeModificationViewModel);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Proteoform variant of the range setup. It takes features from the argument instead of
        /// the isoform property, checks bounds without a sequence-length limit, and collects only
        /// disulfide entries. EndogenousCleavages is created when null but is not filled here.
        /// </summary>
        private void SetProteoformRangeModificationViewModels(ICollection<IProteinFeature> modifications)
        {
            RangeModificationViewModels = new List<RangeModificationViewModel>();

            if (EndogenousCleavages == null) { EndogenousCleavages = new ObservableCollection<RangeModificationViewModel>(); }
            if (DisulfideBonds == null) { DisulfideBonds = new ObservableCollection<RangeModificationViewModel>(); }

            // A null feature collection leaves the range list empty.
            if (modifications != null)
            {
                foreach (IProteinFeature feature in modifications)
                {
                    if (feature.StartIndex != feature.EndIndex)
                    {
                        // Only negative starts and reversed ranges are rejected. The warning text
                        // still reads the accession from ProteinAnnotatorProteinIsoform.
                        if (feature.StartIndex < 0 || feature.StartIndex > feature.EndIndex)
                        {
                            MessageBox.Show("Range Feature for " + ProteinAnnotatorProteinIsoform.AccessionNumber + " skipped because of problem with indexes");
                            continue;
                        }

                        RangeModificationViewModel rangeModificationViewModel = new RangeModificationViewModel()
                        {
                            SwissProt = feature.Type.ToString(),
                            ProteinFeatureTypeDescription = feature.Type == ProteinFeatureType.Disulfide ? "Disulfide Bond" : feature.Type.ToString(),
                            UniprotFeatureTypeDescription = feature.Type.ToString(),
                            StartIndex = feature.StartIndex + 1,
                            EndIndex = feature.EndIndex + 1,
                            ProteinFeatureType = ProteinFeatureType.Region,
                            UniprotFeatureType = UniprotFeatureType.region
                        };

                        if (rangeModificationViewModel.SwissProt == "DisulfideBond")
                        {
                            DisulfideBonds.Add(rangeModificationViewModel);
                        }
                    }

                }
            }

            
        }

        /// <summary>
        /// Seeds one view model with the candidate modifications for a residue key. Non-custom
        /// candidates are copied into fresh PointModificationRoleViewModel objects, so selecting on
        /// one residue does not flip IsSelected on the shared dictionary entries. Candidates whose
        /// set id contains "Custom" go into the custom collections instead. A missing key throws
        /// from the dictionary indexer, which the calling build reports.
        /// </summary>
        private void AddPossibleModifications(int index, AminoAcidViewModel aminoAcidViewModel, Dictionary<int, List<PointModificationRoleViewModel>> _all_mods_per_amino_acid, bool applyGlobalIsSelectedState)
        {
            // Shared candidate list for this key; it is only read here, never modified.
            List<PointModificationRoleViewModel> _possibleModifications = _all_mods_per_amino_acid[index];
            // The build methods pass brand-new view models, so these lists are normally created
            // here. The point, variant and custom lists are created together whenever the point
            // list is missing.
            if (aminoAcidViewModel.ModificationLists == null) { aminoAcidViewModel.ModificationLists = new IndexModifications(); }


            if (aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels == null)
            {
                aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels = new List<PointModificationRoleViewModel>();
                aminoAcidViewModel.ModificationLists.SingleNucleotidePolymorphisms = new List<SingleNucleotidePolymorphism>();
                aminoAcidViewModel.ModificationLists.CustomModifications = new List<CustomModificationViewModel>();
            }

            // Copies are collected first and swapped in at the end, and only when at least one
            // exists.
            List<PointModificationRoleViewModel> _possibleModificationsCopy = new List<PointModificationRoleViewModel>();

            foreach (var possibleModification in _possibleModifications)
            {
                // The test is a substring match, so both "CustomMass" and "CustomFormula" take the
                // custom branch, as does any other set id containing that text.
                if (!possibleModification.Modification.ModificationSetId.Contains("Custom"))
                {

                    //Check Global Selection
                    if (possibleModification.GlobalIsSelectedState == "On" & applyGlobalIsSelectedState)
                    {
                        // A copy starts selected only when the candidate's GlobalIsSelectedState
                        // is "On" and applyGlobalIsSelectedState is true. Both sides are evaluated
                        // with the non-short-circuit &, which here gives the same result as &&.
                        // For example, state "On" with the flag false gives an unselected copy.
                        _possibleModificationsCopy.Add(new PointModificationRoleViewModel()
                        {
                            Modification = possibleModification.Modification,
                            IsSelected = true,
                            IsEnabled = true,
                            IsAlwaysPresentIsEnabled = true
                        });
                    }
                    else
                    {
                        // Every other candidate is copied unselected but enabled, so it still
                        // appears as a choice.
                        _possibleModificationsCopy.Add(new PointModificationRoleViewModel()
                        {
                            Modification = possibleModification.Modification,
                            IsSelected = false,
                            IsEnabled = true,
                            IsAlwaysPresentIsEnabled = true
                        });
                    }
                }
                else
                {
                    //Check Global Selection
                    if (possibleModification.GlobalIsSelectedState == "On" & applyGlobalIsSelectedState)
                    {
                        // A preselected custom candidate needs all three custom collections, so
                        // any that are missing are created here.
                        if (aminoAcidViewModel.CustomModificationCollection == null) { aminoAcidViewModel.CustomModificationCollection = new ObservableCollection<CustomModificationViewModel>(); }
                        if (aminoAcidViewModel.SelectedCustomModificationCollection == null) { aminoAcidViewModel.SelectedCustomModificationCollection = new ObservableCollection<CustomModificationViewModel>(); }
                        if (aminoAcidViewModel.ModificationLists.CustomModifications == null) { aminoAcidViewModel.ModificationLists.CustomModifications = new List<CustomModificationViewModel>(); }

                        //Custom Formula
                        if (possibleModification.Modification.ModificationSetId == "CustomFormula")
                        {
                            // Cast to the concrete Modification so that Formula can be read. The
                            // description shows the formula and its monoisotopic delta mass
                            // rounded to 3 decimals; a delta of 15.99491 shows as 15.995.
                            Modification modification = (Modification)possibleModification.Modification;
                            var customModificationViewModel = new CustomModificationViewModel()
                            {
                                IsSelected = true,
                                IsEnabled = true,
                                IsAlwaysPresentIsEnabled = true,
                                ModName = possibleModification.Modification.Name,
                                ModDescription = $"{modification.Formula} ({Math.Round(modification.GetDeltaMass(MassType.Monoisotopic), 3)})",
                                Formula = modification.Formula
                            };
                            // The same object goes into the bound collection and the per-residue
                            // custom list.
                            aminoAcidViewModel.CustomModificationCollection.Add(customModificationViewModel);
                            aminoAcidViewModel.ModificationLists.CustomModifications.Add(customModificationViewModel);
                            // Recounted after each add, over everything selected in
                            // CustomModificationCollection.
                            aminoAcidViewModel.SelectedCustomModificationCollectionCount = aminoAcidViewModel.CustomModificationCollection.Where(x => x.IsSelected == true).Count();
                            // A separate copy goes into the selected collection, so the selected
                            // list and the main collection hold different objects for the same
                            // candidate.
                            aminoAcidViewModel.SelectedCustomModificationCollection.Add(new CustomModificationViewModel()
                            {
                                IsSelected = true,
                                IsEnabled = true,
                                IsAlwaysPresentIsEnabled = true,
                                ModName = possibleModification.Modification.Name,
                                ModDescription = $"{modification.Formula} ({Math.Round(modification.GetDeltaMass(MassType.Monoisotopic), 3)})",
                                Formula = modification.Formula
                            });
                        }
                        else //Custom Mass
                        {
                            // A custom-mass candidate carries only a mass: both the average and
                            // monoisotopic fields take the monoisotopic delta, and the description
                            // is the raw number without rounding.
                            var customModificationViewModel = new CustomModificationViewModel()
                                {
                                    AveMass = possibleModification.Modification.GetDeltaMass(MassType.Monoisotopic),
                                    MonoMass = possibleModification.Modification.GetDeltaMass(MassType.Monoisotopic),
                                    IsSelected = true,
                                    IsEnabled = true,
                                    IsAlwaysPresentIsEnabled = true,
                                    ModName = possibleModification.Modification.Name,
                                    ModDescription = $"{possibleModification.Modification.GetDeltaMass(MassType.Monoisotopic)}"
                                };
                            aminoAcidViewModel.CustomModificationCollection.Add(customModificationViewModel);
                            aminoAcidViewModel.ModificationLists.CustomModifications.Add(customModificationViewModel);
                            aminoAcidViewModel.SelectedCustomModificationCollectionCount = aminoAcidViewModel.CustomModificationCollection.Where(x => x.IsSelected == true).Count();
                            // As with formulas, the selected collection gets its own copy rather
                            // than the same object.
                            aminoAcidViewModel.SelectedCustomModificationCollection.Add(new CustomModificationViewModel()
                            {
                                AveMass = possibleModification.Modification.GetDeltaMass(MassType.Monoisotopic),
                                MonoMass = possibleModification.Modification.GetDeltaMass(MassType.Monoisotopic),
                                IsSelected = true,
                                IsEnabled = true,
                                IsAlwaysPresentIsEnabled = true,
                                ModName = possibleModification.Modification.Name,
                                ModDescription = $"{possibleModification.Modification.GetDeltaMass(MassType.Monoisotopic)}"
                            });
                        }                            
                    }
                    else
                    {
                        //Custom Formula
                        if (possibleModification.Modification.ModificationSetId == "CustomFormula")
                        {
                            // Unselected formula candidate: added to the main and per-residue
                            // custom lists, but not to the selected collection.
                            Modification modification = (Modification)possibleModification.Modification;
                            var customModificationViewModel = new CustomModificationViewModel()
                            {
                                IsSelected = false,
                                IsEnabled = true,
                                IsAlwaysPresentIsEnabled = true,
                                ModName = possibleModification.Modification.Name,
                                ModDescription = $"{modification.Formula} ({Math.Round(modification.GetDeltaMass(MassType.Monoisotopic), 3)})",
                                Formula = modification.Formula
                            };
                            // The main collection is created lazily on this path, because the
                            // preselected branch is the only other place in this method that
                            // creates it.
                            if (aminoAcidViewModel.CustomModificationCollection == null) { aminoAcidViewModel.CustomModificationCollection = new ObservableCollection<CustomModificationViewModel>(); }
                            aminoAcidViewModel.CustomModificationCollection.Add(customModificationViewModel);
                            aminoAcidViewModel.ModificationLists.CustomModifications.Add(customModificationViewModel);
                            aminoAcidViewModel.SelectedCustomModificationCollectionCount = aminoAcidViewModel.CustomModificationCollection.Where(x => x.IsSelected == true).Count();
                        }
                        else //Custom Mass
                        {
                            // Unselected mass candidate, handled like the formula case but
                            // described by its mass.
                            var customModificationViewModel = new CustomModificationViewModel()
                            {
                                AveMass = possibleModification.Modification.GetDeltaMass(MassType.Monoisotopic),
                                MonoMass = possibleModification.Modification.GetDeltaMass(MassType.Monoisotopic),
                                IsSelected = false,
                                IsEnabled = true,
                                IsAlwaysPresentIsEnabled = true,
                                ModName = possibleModification.Modification.Name,
                                ModDescription = $"{possibleModification.Modification.GetDeltaMass(MassType.Monoisotopic)}"
                            };
                            if (aminoAcidViewModel.CustomModificationCollection == null) { aminoAcidViewModel.CustomModificationCollection = new ObservableCollection<CustomModificationViewModel>(); }

                            aminoAcidViewModel.CustomModificationCollection.Add(customModificationViewModel);
                            aminoAcidViewModel.ModificationLists.CustomModifications.Add(customModificationViewModel);
                            aminoAcidViewModel.SelectedCustomModificationCollectionCount = aminoAcidViewModel.CustomModificationCollection.Where(x => x.IsSelected == true).Count();
                        }
                    }
                }
            }

            //Has Modifications
            if (_possibleModificationsCopy.Count > 0)
            {
                // When at least one non-custom copy exists, all three per-residue lists are
                // replaced with new ones and the point list is filled with the copies.
                // SelectedModificationsCollectionCount then counts the preselected copies, so two
                // copies with one switched on give 1.
                aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels = new List<PointModificationRoleViewModel>();
                aminoAcidViewModel.ModificationLists.SingleNucleotidePolymorphisms = new List<SingleNucleotidePolymorphism>();
                aminoAcidViewModel.ModificationLists.CustomModifications = new List<CustomModificationViewModel>();
                
                aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels.AddRange(_possibleModificationsCopy);

                aminoAcidViewModel.SelectedModificationsCollectionCount = aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels.Where(x => x.IsSelected == true).Count();
                
            }
        }

        /// <summary>
        /// Applies the isoform's point features for one 0-based residue index. Modified residues
        /// are matched by set id and modification id against the residue's candidates and selected.
        /// Custom masses and formulas become selected custom entries that replace any entry with
        /// the same mass or formula. Sequence variants are handed to CheckSNP. Each branch has its
        /// own try/catch, so one bad feature is reported and the remaining features are still
        /// applied; selection counts are refreshed at the end.
        /// </summary>
        private void LoadModificationsFromInputFile(IProteinIsoform isoform, AminoAcidViewModel aminoAcidViewModel, SequenceDisplayAminoAcidInfo[] sequence, int index, ICoreInformationProvider _provider, Dictionary<int, List<PointModificationRoleViewModel>> _all_mods_per_amino_acid)
        {
            try
            {
                // With no features, only the counts at the end are refreshed.
                if (isoform.Features != null)
                {
                    foreach (IProteinFeature feature in isoform.Features)
                    {
                        // A point feature has equal start and end indices that equal this 0-based
                        // index. A feature at 5..5 therefore applies to the sixth residue, shown
                        // as position 6.
                        bool isPointModification = feature.StartIndex == feature.EndIndex && (feature.StartIndex == index || feature.EndIndex == index);
                        bool isModifiedResidue = feature.Type == ProteinFeatureType.ModifiedResidue;
                        bool isCustomMass = feature.Type == ProteinFeatureType.CustomMass;
                        bool isCustomFormula = feature.Type == ProteinFeatureType.CustomFormula;
                        bool isMonomerSubstitution = feature.Type == ProteinFeatureType.SequenceVariant;
                        // Only the modified-residue and custom-mass branches check for a set id.
                        bool hasModificationSetId = feature.ModificationSetId != null;

                        if (isPointModification && isModifiedResidue)
                        {
                            try
                            {
                                // Guards for models not seeded by AddPossibleModifications; after
                                // seeding these lists already exist.
                                if (aminoAcidViewModel.ModificationLists == null) { aminoAcidViewModel.ModificationLists = new IndexModifications(); }
                                if (aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels == null) { aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels = new List<PointModificationRoleViewModel>(); }
                            }
                            catch (Exception e)
                            {
                                MessageBox.Show("null check");
                                MessageBox.Show(e.Message);
                                MessageBox.Show(e.StackTrace);
                            }

                            try
                            {
                                // Candidates are looked up by the residue symbol's letter key and
                                // matched on both set id and modification id. FirstOrDefault gives
                                // null when the input names a modification not offered for this
                                // residue, and then nothing is selected.
                                var possibleModifications = _all_mods_per_amino_acid[sequence[index].Residue.Symbol - 65];
                                var pointModification = possibleModifications.Where(x => x.Modification.ModificationSetId == feature.ModificationSetId && x.Modification.ModificationId == feature.ModificationId).FirstOrDefault();
                                if (hasModificationSetId && pointModification != null)
                                {
                                    try
                                    {
                                        // Selects the point role of the same name unless its
                                        // candidate is globally "Off", sets its always-present
                                        // flag from the feature, and writes the names and brush to
                                        // the display entry.
                                        SetSequenceDisplayAminoAcidInfoBackgroundBrush(aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels, possibleModifications, pointModification.Modification, sequence[index], feature.IsAlwaysPresent);
                                    }
                                    catch (Exception e)
                                    {
                                        MessageBox.Show("Modification-SetSequenceDisplayAminoAcidInfoBackgroundBrush");
                                        MessageBox.Show(e.Message);
                                        MessageBox.Show(e.StackTrace);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                MessageBox.Show("isPointModification && isModifiedResidue");
                                MessageBox.Show(e.Message);
                                MessageBox.Show(e.StackTrace);
                            }
                        }

                        if (isPointModification && isCustomMass)
                        {
                            try
                            {
                                if (aminoAcidViewModel.ModificationLists == null) { aminoAcidViewModel.ModificationLists = new IndexModifications(); }
                                if (aminoAcidViewModel.ModificationLists.CustomModifications == null) { aminoAcidViewModel.ModificationLists.CustomModifications = new List<CustomModificationViewModel>(); }
                                
                                if (aminoAcidViewModel.CustomModificationCollection == null) { aminoAcidViewModel.CustomModificationCollection = new ObservableCollection<CustomModificationViewModel>(); }
                                if (aminoAcidViewModel.SelectedCustomModificationCollection == null) { aminoAcidViewModel.SelectedCustomModificationCollection = new ObservableCollection<CustomModificationViewModel>(); }

                                // A custom mass read from the input starts selected and enabled,
                                // with the always-present flag taken from the feature.
                                CustomModificationViewModel customModificationViewModel = new CustomModificationViewModel();
                                // ReplacementSequence carries the mass as text and is parsed with
                                // the invariant culture, so "15.995" reads as 15.995 on any system
                                // locale. Text that is not a number throws, and this branch's
                                // catch reports it.
                                customModificationViewModel.AveMass = Convert.ToDouble(feature.ReplacementSequence, System.Globalization.CultureInfo.InvariantCulture);
                                customModificationViewModel.MonoMass = Convert.ToDouble(feature.ReplacementSequence, System.Globalization.CultureInfo.InvariantCulture);
                                customModificationViewModel.Formula = "";
                                customModificationViewModel.ModDescription = $"{customModificationViewModel.MonoMass}";
                                // The feature description is preferred; otherwise the mass text
                                // becomes the name.
                                customModificationViewModel.ModName = feature.Description ?? customModificationViewModel.ModDescription ?? "";
                                customModificationViewModel.IsAlwaysPresent = feature.IsAlwaysPresent;
                                customModificationViewModel.IsEnabled = true;
                                customModificationViewModel.IsSelected = true;
                                customModificationViewModel.IsAlwaysPresentIsEnabled = true;
                                customModificationViewModel.IsLockedImage = "Images/Unlock_16x.png";


                                // Rebuilt with the new entry first, followed by every existing
                                // entry of a different mass. A repeated mass therefore replaces
                                // the old entry instead of duplicating it. For example, existing
                                // 42.0 and 15.995 plus a new 15.995 give 15.995 (new), then 42.0.
                                // The mass comparison uses exact double equality.
                                List<CustomModificationViewModel> updatedModificationCollection = new List<CustomModificationViewModel>();
                                updatedModificationCollection.Add(customModificationViewModel);
                                foreach (CustomModificationViewModel modificationViewModel in aminoAcidViewModel.ModificationLists.CustomModifications)
                                {
                                    if (modificationViewModel.MonoMass != customModificationViewModel.MonoMass)
                                    {
                                        updatedModificationCollection.Add(modificationViewModel);
                                    }
                                }
                                // Cleared and refilled in place, so the same list object stays
                                // referenced by ModificationLists.
                                aminoAcidViewModel.ModificationLists.CustomModifications.Clear();
                                aminoAcidViewModel.ModificationLists.CustomModifications.AddRange(updatedModificationCollection);

                                // The same replace-by-mass step for the bound collection.
                                ObservableCollection<CustomModificationViewModel> updatedCustomModificationCollection = new ObservableCollection<CustomModificationViewModel>();
                                updatedCustomModificationCollection.Add(customModificationViewModel);
                                foreach (CustomModificationViewModel modificationViewModel in aminoAcidViewModel.CustomModificationCollection)
                                {
                                    if (modificationViewModel.MonoMass != customModificationViewModel.MonoMass)
                                    {
                                        updatedCustomModificationCollection.Add(modificationViewModel);
                                    }
                                }
                                aminoAcidViewModel.CustomModificationCollection.Clear();
                                aminoAcidViewModel.CustomModificationCollection.AddRange(updatedCustomModificationCollection);

                                // And for the selected collection, so all three lists hold the new
                                // entry once and in first place.
                                ObservableCollection<CustomModificationViewModel> updatedSelectedtModificationCollection = new ObservableCollection<CustomModificationViewModel>();
                                updatedSelectedtModificationCollection.Add(customModificationViewModel);
                                foreach (CustomModificationViewModel modificationViewModel in aminoAcidViewModel.SelectedCustomModificationCollection)
                                {
                                    if (modificationViewModel.MonoMass != customModificationViewModel.MonoMass)
                                    {
                                        updatedSelectedtModificationCollection.Add(modificationViewModel);
                                    }
                                }
                                aminoAcidViewModel.SelectedCustomModificationCollection.Clear();
                                aminoAcidViewModel.SelectedCustomModificationCollection.AddRange(updatedSelectedtModificationCollection);


                                // The provider resolves the feature to a modification. Only when
                                // the feature also has a set id is that modification matched by
                                // name against the point roles, selecting a role of the same name.
                                var modification = _provider.GetModification(feature);
                                var possibleModifications = _all_mods_per_amino_acid[sequence[index].Residue.Symbol - 65];
                                if (hasModificationSetId && modification != null)
                                {
                                    SetSequenceDisplayAminoAcidInfoBackgroundBrush(aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels, possibleModifications, modification, sequence[index], feature.IsAlwaysPresent);
                                }
                            }
                            catch (Exception e)
                            {
                                MessageBox.Show("isPointModification && isCustomMod");
                                MessageBox.Show(e.Message);
                                MessageBox.Show(e.StackTrace);
                            }
                        }

                        if (isPointModification && isCustomFormula)
                        {
                            try
                            {
                                if (aminoAcidViewModel.ModificationLists == null) { aminoAcidViewModel.ModificationLists = new IndexModifications(); }
                                if (aminoAcidViewModel.ModificationLists.CustomModifications == null) { aminoAcidViewModel.ModificationLists.CustomModifications = new List<CustomModificationViewModel>(); }

                                if (aminoAcidViewModel.CustomModificationCollection == null) { aminoAcidViewModel.CustomModificationCollection = new ObservableCollection<CustomModificationViewModel>(); }
                                if (aminoAcidViewModel.SelectedCustomModificationCollection == null) { aminoAcidViewModel.SelectedCustomModificationCollection = new ObservableCollection<CustomModificationViewModel>(); }

                                CustomModificationViewModel customModificationViewModel = new CustomModificationViewModel();
                                // The formula text comes from ReplacementSequence. Parsing it
                                // through the provider gives the monoisotopic mass shown in the
                                // description, rounded to 3 decimals. A formula the parser rejects
                                // throws and is reported by this branch.
                                customModificationViewModel.Formula = feature.ReplacementSequence;
                                customModificationViewModel.ModDescription = $"{customModificationViewModel.Formula} ({Math.Round(ChemicalFormula.ParseString(customModificationViewModel.Formula.AsSpan(), _provider).GetMass(MassType.Monoisotopic), 3)})";
                                // Name falls back to the formula-and-mass description when the
                                // feature has none.
                                customModificationViewModel.ModName = feature.Description ?? customModificationViewModel.ModDescription ?? "";
                                customModificationViewModel.IsAlwaysPresent = feature.IsAlwaysPresent;
                                customModificationViewModel.IsEnabled = true;
                                customModificationViewModel.IsSelected = true;
                                customModificationViewModel.IsAlwaysPresentIsEnabled = true;
                                customModificationViewModel.IsLockedImage = "Images/Unlock_16x.png";


                                // Same replace-first step as for masses, keyed by exact formula
                                // text, so "C2H2O" and "H2C2O" count as different entries.
                                List<CustomModificationViewModel> updatedModificationCollection = new List<CustomModificationViewModel>();
                                updatedModificationCollection.Add(customModificationViewModel);
                                foreach (CustomModificationViewModel modificationViewModel in aminoAcidViewModel.ModificationLists.CustomModifications)
                                {
                                    if (modificationViewModel.Formula != customModificationViewModel.Formula)
                                    {
                                        updatedModificationCollection.Add(modificationViewModel);
                                    }
                                }
                                // In-place refill keeps the list object that ModificationLists
                                // already holds.
                                aminoAcidViewModel.ModificationLists.CustomModifications.Clear();
                                aminoAcidViewModel.ModificationLists.CustomModifications.AddRange(updatedModificationCollection);

                                ObservableCollection<CustomModificationViewModel> updatedCustomModificationCollection = new ObservableCollection<CustomModificationViewModel>();
                                updatedCustomModificationCollection.Add(customModificationViewModel);
                                foreach (CustomModificationViewModel modificationViewModel in aminoAcidViewModel.CustomModificationCollection)
                                {
                                    if (modificationViewModel.Formula != customModificationViewModel.Formula)
                                    {
                                        updatedCustomModificationCollection.Add(modificationViewModel);
                                    }
                                }
                                aminoAcidViewModel.CustomModificationCollection.Clear();
                                aminoAcidViewModel.CustomModificationCollection.AddRange(updatedCustomModificationCollection);

                                ObservableCollection<CustomModificationViewModel> updatedSelectedtModificationCollection = new ObservableCollection<CustomModificationViewModel>();
                                updatedSelectedtModificationCollection.Add(customModificationViewModel);
                                foreach (CustomModificationViewModel modificationViewModel in aminoAcidViewModel.SelectedCustomModificationCollection)
                                {
                                    if (modificationViewModel.Formula != customModificationViewModel.Formula)
                                    {
                                        updatedSelectedtModificationCollection.Add(modificationViewModel);
                                    }
                                }
                                aminoAcidViewModel.SelectedCustomModificationCollection.Clear();
                                aminoAcidViewModel.SelectedCustomModificationCollection.AddRange(updatedSelectedtModificationCollection);


                                IModification modification = null;
                                var possibleModifications = _all_mods_per_amino_acid[sequence[index].Residue.Symbol - 65];
                                if (hasModificationSetId && modification != null)
                                {
                                    SetSequenceDisplayAminoAcidInfoBackgroundBrush(aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels, possibleModifications, modification, sequence[index], feature.IsAlwaysPresent);
                                }
                            }
                            catch (Exception e)
                            {
                                MessageBox.Show("isPointModification && isCustomMod");
                                MessageBox.Show(e.Message);
                                MessageBox.Show(e.StackTrace);
                            }
                        }

                        if (isPointModification && isMonomerSubstitution)
                        {
                            try
                            {
                                if (aminoAcidViewModel.ModificationLists == null) { aminoAcidViewModel.ModificationLists = new IndexModifications(); }
                                if (aminoAcidViewModel.ModificationLists.SingleNucleotidePolymorphisms == null) { aminoAcidViewModel.ModificationLists.SingleNucleotidePolymorphisms = new List<SingleNucleotidePolymorphism>(); }

                                // CheckSNP receives the replacement text. The residue's own symbol
                                // is then passed to DisableSNP, and the brush is recomputed so
                                // that the display entry reflects the updated lists at once.
                                aminoAcidViewModel.CheckSNP(feature.ReplacementSequence);
                                aminoAcidViewModel.DisableSNP(sequence[index].Residue.Symbol.ToString());
                                sequence[index].ModificationBrush = GetLinearGradientBrush(aminoAcidViewModel);
                            }
                            catch (Exception e)
                            {
                                MessageBox.Show("isPointModification && isMonomerSubstitution");
                                MessageBox.Show(e.Message);
                                MessageBox.Show(e.StackTrace);
                            }
                        }
                    }
                }

                try
                {
                    // Counts are recomputed once, after all features, so they include every
                    // selection made above.
                    if (aminoAcidViewModel.ModificationLists != null && aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels != null)
                    {
                        aminoAcidViewModel.SelectedModificationsCollectionCount = aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels.Where(x => x.IsSelected == true).Count();
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show("aminoAcidViewModel.ModificationLists");
                    MessageBox.Show(e.Message);
                    MessageBox.Show(e.StackTrace);
                }

                try
                {
                    // SelectedCustomModificationCollectionCount counts selected entries in the
                    // main bound collection, not in the selected collection.
                    if (aminoAcidViewModel.CustomModificationCollection != null)
                    {
                        aminoAcidViewModel.SelectedCustomModificationCollectionCount = aminoAcidViewModel.CustomModificationCollection.Where(x => x.IsSelected == true).Count();
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show("aminoAcidViewModel.CustomModificationCollection");
                    MessageBox.Show(e.Message);
                    MessageBox.Show(e.StackTrace);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Error LoadingModifications From Input File1");
                MessageBox.Show(e.Message);
                MessageBox.Show(e.StackTrace);
            }
        }

        /// <summary>
        /// Applies terminal modification identifiers to a terminus view model. Each identifier is
        /// resolved with TryGetModification. If the terminal candidate list has an entry with the
        /// same set id and modification id, the role of that name is selected. Otherwise custom
        /// masses and formulas become selected custom entries, and identifiers with any other set
        /// id are ignored. Errors are reported per identifier and the loop continues.
        /// </summary>
        private void LoadProteoformTerminalModificationsFromInputFile(ICollection<IModificationIdentifier> modifications, AminoAcidViewModel aminoAcidViewModel, SequenceDisplayAminoAcidInfo[] sequence, ICoreInformationProvider _provider, List<PointModificationRoleViewModel> mods, SequenceDisplayTerminusInfo terminusInfo)
        {
            try
            {
                foreach (var feature in modifications)
                {
                    try
                    {
                        // The terminal view model has already been seeded, so these guards
                        // normally find the lists present.
                        if (aminoAcidViewModel.ModificationLists == null) { aminoAcidViewModel.ModificationLists = new IndexModifications(); }

                        if (aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels == null) { aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels = new List<PointModificationRoleViewModel>(); }

                        if (aminoAcidViewModel.ModificationLists.CustomModifications == null) { aminoAcidViewModel.ModificationLists.CustomModifications = new List<CustomModificationViewModel>(); }

                        if (aminoAcidViewModel.CustomModificationCollection == null) { aminoAcidViewModel.CustomModificationCollection = new ObservableCollection<CustomModificationViewModel>(); }

                        try
                        {
                            // The returned flag is not consulted; mod is read only in the
                            // unmatched branch below.
                            feature.TryGetModification(out var mod);
                            
                            // Matched on set id and modification id, the same key the residue
                            // loaders use.
                            var pointMod = mods.Where(x => x.Modification.ModificationSetId == feature.ModificationSetId && x.Modification.ModificationId == feature.ModificationId).FirstOrDefault();
                            if (pointMod != null)
                            {
                                // isAlwaysPresent is passed as false, so a matched terminal role
                                // is never marked always present here.
                                SetSequenceDisplayTerminusInfoBackgroundBrush(aminoAcidViewModel, mods, pointMod.Modification, terminusInfo, false);
                            }
                            else
                            {
                                if (mod.ModificationSetId == "CustomMass")
                                {
                                    // Exact monoisotopic delta used both as the duplicate key and
                                    // as the stored value.
                                    double mass = mod.GetDeltaMass(MassType.Monoisotopic);
                                    // When an entry with exactly the same mass already exists, it
                                    // is replaced by a new entry placed first. Otherwise the new
                                    // entry is appended to both lists.
                                    if (aminoAcidViewModel.CustomModificationCollection.Where(x => x.MonoMass == mass).Count() > 0)
                                    {
                                        CustomModificationViewModel customModificationViewModel = new CustomModificationViewModel();
                                        customModificationViewModel.MonoMass = mod.GetDeltaMass(MassType.Monoisotopic);
                                        customModificationViewModel.ModName = mod.Name ?? "";
                                        customModificationViewModel.ModDescription = $"{customModificationViewModel.MonoMass}";
                                        customModificationViewModel.IsSelected = true;
                                        customModificationViewModel.IsEnabled = true;

                                        ObservableCollection<CustomModificationViewModel> updatedCustomModificationCollection = new ObservableCollection<CustomModificationViewModel>();
                                        updatedCustomModificationCollection.Add(customModificationViewModel);
                                        foreach (CustomModificationViewModel modificationViewModel in aminoAcidViewModel.CustomModificationCollection)
                                        {
                                            if (modificationViewModel.MonoMass != mass)
                                            {
                                                updatedCustomModificationCollection.Add(modificationViewModel);
                                            }
                                        }
                                        // The collection property is given a new collection object
                                        // instead of being cleared in place.
                                        aminoAcidViewModel.CustomModificationCollection = updatedCustomModificationCollection;

                                        List<CustomModificationViewModel> updatedModificationCollection = new List<CustomModificationViewModel>();
                                        updatedModificationCollection.Add(customModificationViewModel);
                                        foreach (CustomModificationViewModel modificationViewModel in aminoAcidViewModel.ModificationLists.CustomModifications)
                                        {
                                            if (modificationViewModel.MonoMass != mass)
                                            {
                                                updatedModificationCollection.Add(modificationViewModel);
                                            }
                                        }
                                        // The per-residue list is replaced the same way, so both
                                        // lists hold the new entry first and no earlier entry of
                                        // the same mass.
                                        aminoAcidViewModel.ModificationLists.CustomModifications = updatedModificationCollection;
                                    }
                                    else
                                    {
                                        CustomModificationViewModel customModificationViewModel = new CustomModificationViewModel();
                                        customModificationViewModel.MonoMass = mod.GetDeltaMass(MassType.Monoisotopic);
                                        customModificationViewModel.ModName = mod.Name ?? "";
                                        customModificationViewModel.ModDescription = $"{customModificationViewModel.MonoMass}";
                                        customModificationViewModel.IsSelected = true;
                                        customModificationViewModel.IsEnabled = true;
                                        // The same object is appended to the bound collection and
                                        // the per-residue list. The selected custom collection is
                                        // not touched on this path.
                                        aminoAcidViewModel.CustomModificationCollection.Add(customModificationViewModel);
                                        aminoAcidViewModel.ModificationLists.CustomModifications.Add(customModificationViewModel);
                                    }

                                    // A null argument matches no point role. This call therefore
                                    // only resets the terminus modification list to empty and
                                    // recomputes its brush, and it does so only when the view
                                    // model has at least one point role.
                                    SetSequenceDisplayTerminusInfoBackgroundBrush(aminoAcidViewModel, mods, null, terminusInfo, false);                                   
                                }
                                else if (mod.ModificationSetId == "CustomFormula")
                                {
                                    // Compared by the formula string the modification produces;
                                    // GetChemicalFormulaString is called again for every
                                    // comparison in this block.
                                    if (aminoAcidViewModel.CustomModificationCollection.Where(x => x.Formula == mod.GetChemicalFormula().GetChemicalFormulaString()).Count() > 0)
                                    {
                                        CustomModificationViewModel customModificationViewModel = new CustomModificationViewModel();
                                        customModificationViewModel.Formula = mod.GetChemicalFormula().GetChemicalFormulaString();
                                        customModificationViewModel.ModName = mod.Name ?? "";
                                        // This description shows the unrounded mass, whereas the
                                        // isoform loader rounds to 3 decimals.
                                        customModificationViewModel.ModDescription = $"{customModificationViewModel.Formula} ({ChemicalFormula.ParseString(customModificationViewModel.Formula.AsSpan(), _provider).GetMass(MassType.Monoisotopic)})";
                                        customModificationViewModel.IsSelected = true;
                                        customModificationViewModel.IsEnabled = true;

                                        ObservableCollection<CustomModificationViewModel> updatedCustomModificationCollection = new ObservableCollection<CustomModificationViewModel>();
                                        updatedCustomModificationCollection.Add(customModificationViewModel);
                                        foreach (CustomModificationViewModel modificationViewModel in aminoAcidViewModel.CustomModificationCollection)
                                        {
                                            if (modificationViewModel.Formula != mod.GetChemicalFormula().GetChemicalFormulaString())
                                            {
                                                updatedCustomModificationCollection.Add(modificationViewModel);
                                            }
                                        }
                                        aminoAcidViewModel.CustomModificationCollection = updatedCustomModificationCollection;

                                        List<CustomModificationViewModel> updatedModificationCollection = new List<CustomModificationViewModel>();
                                        updatedModificationCollection.Add(customModificationViewModel);
                                        foreach (CustomModificationViewModel modificationViewModel in aminoAcidViewModel.ModificationLists.CustomModifications)
                                        {
                                            if (modificationViewModel.Formula != mod.GetChemicalFormula().GetChemicalFormulaString())
                                            {
                                                updatedModificationCollection.Add(modificationViewModel);
                                            }
                                        }
                                        aminoAcidViewModel.ModificationLists.CustomModifications = updatedModificationCollection;
                                    }
                                    else
                                    {
                                        CustomModificationViewModel customModificationViewModel = new CustomModificationViewModel();
                                        customModificationViewModel.Formula = mod.GetChemicalFormula().GetChemicalFormulaString();
                                        customModificationViewModel.ModName = mod.Name ?? "";
                                        // A newly appended formula entry uses the bare formula as
                                        // its description.
                                        customModificationViewModel.ModDescription = customModificationViewModel.Formula ?? "";
                                        customModificationViewModel.IsSelected = true;
                                        customModificationViewModel.IsEnabled = true;
                                        aminoAcidViewModel.CustomModificationCollection.Add(customModificationViewModel);
                                        aminoAcidViewModel.ModificationLists.CustomModifications.Add(customModificationViewModel);
                                    }
                                    // As for custom masses, null matches nothing and only
                                    // refreshes the terminus entry.
                                    SetSequenceDisplayTerminusInfoBackgroundBrush(aminoAcidViewModel, mods, null, terminusInfo, false);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show("TryGetModification");
                            MessageBox.Show(e.Message);
                            MessageBox.Show(e.StackTrace);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("feature");
                        MessageBox.Show(e.Message);
                        MessageBox.Show(e.StackTrace);
                    }
                }

                try
                {
                    // Counts are refreshed once, after all identifiers are processed.
                    if (aminoAcidViewModel.ModificationLists != null && aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels != null)
                    {
                        aminoAcidViewModel.SelectedModificationsCollectionCount = aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels.Where(x => x.IsSelected == true).Count();
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show("aminoAcidViewModel.ModificationLists");
                    MessageBox.Show(e.Message);
                    MessageBox.Show(e.StackTrace);
                }

                try
                {
                    if (aminoAcidViewModel.CustomModificationCollection != null)
                    {
                        aminoAcidViewModel.SelectedCustomModificationCollectionCount = aminoAcidViewModel.CustomModificationCollection.Where(x => x.IsSelected == true).Count();
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show("CustomModificationCollection");
                    MessageBox.Show(e.Message);
                    MessageBox.Show(e.StackTrace);
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Error LoadingModifications From Input File2");
            }
        }

        /// <summary>
        /// Applies the indexed modifications whose Index equals this 0-based position to one
        /// residue. Per identifier the logic mirrors the terminal loader, but it uses the residue's
        /// candidates and the residue's display entry. An identifier with Index 0 applies to the
        /// first residue. The whole collection is scanned for every residue, so the cost grows with
        /// residues times modifications.
        /// </summary>
        private void LoadProteoformModificationsFromInputFile(ICollection<IIndexedModificationIdentifier> modifications, AminoAcidViewModel aminoAcidViewModel, SequenceDisplayAminoAcidInfo[] sequence, int index,  ICoreInformationProvider _provider, Dictionary<int, List<PointModificationRoleViewModel>> _all_mods_per_amino_acid)
        {
            try
            {
                foreach (var feature in modifications)
                {
                    try
                    {
                        // Index is compared with the 0-based loop position, unlike the 1-based
                        // positions on display entries.
                        if (feature.Index == index)
                        {
                            if (aminoAcidViewModel.ModificationLists == null) { aminoAcidViewModel.ModificationLists = new IndexModifications(); }

                            if (aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels == null) { aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels = new List<PointModificationRoleViewModel>(); }

                            if (aminoAcidViewModel.ModificationLists.CustomModifications == null) { aminoAcidViewModel.ModificationLists.CustomModifications = new List<CustomModificationViewModel>(); }

                            if (aminoAcidViewModel.CustomModificationCollection == null) { aminoAcidViewModel.CustomModificationCollection = new ObservableCollection<CustomModificationViewModel>(); }

                            // Candidate list for this residue's letter key, for example 'S' gives
                            // 18.
                            var possibleModifications = _all_mods_per_amino_acid[sequence[index].Residue.Symbol - 65];
                            try
                            {
                                // Only the unmatched branch reads mod; the returned flag is not
                                // checked.
                                feature.TryGetModification(out var mod);
                                
                                var pointMod = possibleModifications.Where(x => x.Modification.ModificationSetId == feature.ModificationSetId && x.Modification.ModificationId == feature.ModificationId).FirstOrDefault();
                                if (pointMod != null)
                                {
                                    // Passing false clears the always-present flag on the selected
                                    // role.
                                    SetSequenceDisplayAminoAcidInfoBackgroundBrush(aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels, possibleModifications, pointMod.Modification, sequence[index], false);
                                }
                                else 
                                {
                                    if (mod.ModificationSetId == "CustomMass")
                                    {
                                        double mass = mod.GetDeltaMass(MassType.Monoisotopic);
                                        // Same exact-mass test as the terminal loader: an existing
                                        // entry of equal mass is replaced by the new one placed
                                        // first.
                                        if (aminoAcidViewModel.CustomModificationCollection.Where(x => x.MonoMass == mass).Count() > 0)
                                        {
                                            CustomModificationViewModel customModificationViewModel = new CustomModificationViewModel();
                                            customModificationViewModel.MonoMass = mod.GetDeltaMass(MassType.Monoisotopic);
                                            customModificationViewModel.ModName = mod.Name ?? "";
                                            customModificationViewModel.ModDescription = $"{customModificationViewModel.MonoMass}";
                                            customModificationViewModel.IsSelected = true;
                                            customModificationViewModel.IsEnabled = true;

                                            ObservableCollection<CustomModificationViewModel> updatedCustomModificationCollection = new ObservableCollection<CustomModificationViewModel>();
                                            updatedCustomModificationCollection.Add(customModificationViewModel);
                                            foreach (CustomModificationViewModel modificationViewModel in aminoAcidViewModel.CustomModificationCollection)
                                            {
                                                if (modificationViewModel.MonoMass != mass)
                                                {
                                                    updatedCustomModificationCollection.Add(modificationViewModel);
                                                }
                                            }
                                            // The bound collection property is assigned a new
                                            // object rather than being cleared.
                                            aminoAcidViewModel.CustomModificationCollection = updatedCustomModificationCollection;

                                            List<CustomModificationViewModel> updatedModificationCollection = new List<CustomModificationViewModel>();
                                            updatedModificationCollection.Add(customModificationViewModel);
                                            foreach (CustomModificationViewModel modificationViewModel in aminoAcidViewModel.ModificationLists.CustomModifications)
                                            {
                                                if (modificationViewModel.MonoMass != mass)
                                                {
                                                    updatedModificationCollection.Add(modificationViewModel);
                                                }
                                            }
                                            aminoAcidViewModel.ModificationLists.CustomModifications = updatedModificationCollection;
                                        }
                                        else
                                        {
                                            CustomModificationViewModel customModificationViewModel = new CustomModificationViewModel();
                                            customModificationViewModel.MonoMass = mod.GetDeltaMass(MassType.Monoisotopic);
                                            customModificationViewModel.ModName = mod.Name ?? "";
                                            customModificationViewModel.ModDescription = $"{customModificationViewModel.MonoMass}";
                                            customModificationViewModel.IsSelected = true;
                                            customModificationViewModel.IsEnabled = true;
                                            // No equal mass exists, so the new entry is appended
                                            // to both lists.
                                            aminoAcidViewModel.CustomModificationCollection.Add(customModificationViewModel);
                                            aminoAcidViewModel.ModificationLists.CustomModifications.Add(customModificationViewModel);
                                        }

                                        // With null, no role matches. The display entry's
                                        // modification list is reset to empty, when the residue
                                        // has at least one point role, and its brush is
                                        // recomputed.
                                        SetSequenceDisplayAminoAcidInfoBackgroundBrush(aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels, possibleModifications, null, sequence[index], false);
                                    }
                                    else if (mod.ModificationSetId == "CustomFormula")
                                    {
                                        // Duplicate check by the formula text the modification
                                        // produces.
                                        if (aminoAcidViewModel.CustomModificationCollection.Where(x => x.Formula == mod.GetChemicalFormula().GetChemicalFormulaString()).Count() > 0)
                                        {
                                            CustomModificationViewModel customModificationViewModel = new CustomModificationViewModel();
                                            customModificationViewModel.Formula = mod.GetChemicalFormula().GetChemicalFormulaString();
                                            customModificationViewModel.ModName = mod.Name ?? "";
                                            // Unrounded monoisotopic mass in this description.
                                            customModificationViewModel.ModDescription = $"{customModificationViewModel.Formula} ({ChemicalFormula.ParseString(customModificationViewModel.Formula.AsSpan(), _provider).GetMass(MassType.Monoisotopic)})";
                                            customModificationViewModel.IsSelected = true;
                                            customModificationViewModel.IsEnabled = true;

                                            ObservableCollection<CustomModificationViewModel> updatedCustomModificationCollection = new ObservableCollection<CustomModificationViewModel>();
                                            updatedCustomModificationCollection.Add(customModificationViewModel);
                                            foreach (CustomModificationViewModel modificationViewModel in aminoAcidViewModel.CustomModificationCollection)
                                            {
                                                if (modificationViewModel.Formula != mod.GetChemicalFormula().GetChemicalFormulaString())
                                                {
                                                    updatedCustomModificationCollection.Add(modificationViewModel);
                                                }
                                            }
                                            aminoAcidViewModel.CustomModificationCollection = updatedCustomModificationCollection;

                                            List<CustomModificationViewModel> updatedModificationCollection = new List<CustomModificationViewModel>();
                                            updatedModificationCollection.Add(customModificationViewModel);
                                            foreach (CustomModificationViewModel modificationViewModel in aminoAcidViewModel.ModificationLists.CustomModifications)
                                            {
                                                if (modificationViewModel.Formula != mod.GetChemicalFormula().GetChemicalFormulaString())
                                                {
                                                    updatedModificationCollection.Add(modificationViewModel);
                                                }
                                            }
                                            aminoAcidViewModel.ModificationLists.CustomModifications = updatedModificationCollection;
                                        }
                                        else
                                        {
                                            CustomModificationViewModel customModificationViewModel = new CustomModificationViewModel();
                                            customModificationViewModel.Formula = mod.GetChemicalFormula().GetChemicalFormulaString();
                                            customModificationViewModel.ModName = mod.Name ?? "";
                                            customModificationViewModel.IsSelected = true;
                                            customModificationViewModel.IsEnabled = true;
                                            aminoAcidViewModel.CustomModificationCollection.Add(customModificationViewModel);
                                            aminoAcidViewModel.ModificationLists.CustomModifications.Add(customModificationViewModel);
                                        }
                                        // Same null call as in the mass case; it clears the
                                        // entry's list and refreshes the brush.
                                        SetSequenceDisplayAminoAcidInfoBackgroundBrush(aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels, possibleModifications, null, sequence[index], false);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                MessageBox.Show("TryGetModification");
                                MessageBox.Show(e.Message);
                                MessageBox.Show(e.StackTrace);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("feature");
                        MessageBox.Show(e.Message);
                        MessageBox.Show(e.StackTrace);
                    }
                }

                try
                {
                    if (aminoAcidViewModel.ModificationLists != null && aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels != null)
                    {
                        // Counts are recomputed after every identifier for this position has been
                        // applied.
                        aminoAcidViewModel.SelectedModificationsCollectionCount = aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels.Where(x => x.IsSelected == true).Count();
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show("aminoAcidViewModel.ModificationLists");
                    MessageBox.Show(e.Message);
                    MessageBox.Show(e.StackTrace);
                }

                try
                {
                    if (aminoAcidViewModel.CustomModificationCollection != null)
                    {
                        aminoAcidViewModel.SelectedCustomModificationCollectionCount = aminoAcidViewModel.CustomModificationCollection.Where(x => x.IsSelected == true).Count();
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show("CustomModificationCollection");
                    MessageBox.Show(e.Message);
                    MessageBox.Show(e.StackTrace);
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Error LoadingModifications From Input File2");
            }
        }

        /// <summary>
        /// Restores one residue from the view model stored at the same position by the previous
        /// build. Selected point roles that are still candidates for the residue are reselected
        /// with their always-present flag. Variant lists are shared from the old model when
        /// non-empty, and custom entries from the new and old models are merged without duplicates.
        /// Positions are matched by index only; the old model's letter is not compared with the new
        /// one.
        /// </summary>
        private void LoadModificationsFromStoredAnimoAcidsViewModels(AminoAcidViewModel currentAminoAcidViewModel, AminoAcidViewModel aminoAcidViewModel, SequenceDisplayAminoAcidInfo[] sequence, int index, ICoreInformationProvider _provider, Dictionary<int, List<PointModificationRoleViewModel>> _all_mods_per_amino_acid)
        {
            try
            {
                // Candidates come from the new residue's letter key, so a stored modification not
                // offered for the new letter is not restored.
                var possibleModifications = _all_mods_per_amino_acid[sequence[index].Residue.Symbol - 65];
                if (currentAminoAcidViewModel.ModificationLists != null)
                {
                    if (currentAminoAcidViewModel.ModificationLists.PointModificationRoleViewModels != null)
                    {
                        try
                        {
                            // For each selected stored role, every candidate with the same set id
                            // and modification id triggers the helper, which selects the new role
                            // of the same name.
                            foreach (var modification in currentAminoAcidViewModel.ModificationLists.PointModificationRoleViewModels)
                            {
                                if (modification.IsSelected == true)
                                {
                                    foreach (var newMod in possibleModifications)
                                    {
                                        if (newMod.Modification.ModificationSetId == modification.Modification.ModificationSetId && newMod.Modification.ModificationId == modification.Modification.ModificationId)
                                        {
                                            // Relies on the new model's point list created by
                                            // AddPossibleModifications, which the build methods
                                            // call before this method.
                                            SetSequenceDisplayAminoAcidInfoBackgroundBrush(aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels, possibleModifications, modification.Modification, sequence[index], modification.IsAlwaysPresent);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            MessageBox.Show("Error loading stored PTMs.");
                        }
                    }

                    try
                    {
                        if (currentAminoAcidViewModel.ModificationLists.SingleNucleotidePolymorphisms != null && currentAminoAcidViewModel.ModificationLists.SingleNucleotidePolymorphisms.Count > 0)
                        {
                            // Assigned by reference, so the old and new view models share the same
                            // variant list and selected variant collection afterwards.
                            aminoAcidViewModel.ModificationLists.SingleNucleotidePolymorphisms = currentAminoAcidViewModel.ModificationLists.SingleNucleotidePolymorphisms;
                            aminoAcidViewModel.SelectedSNPsCollection = currentAminoAcidViewModel.SelectedSNPsCollection;
                        }
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Error loading stored SNPs.");
                    }

                    try
                    {
                        // Custom entries are deduplicated by monoisotopic mass when one is set,
                        // otherwise by formula text, and the first one seen wins. Sources are read
                        // in this order: the new model's selected entries, the old model's
                        // entries, then the new model's entries. For example, new selected 15.995,
                        // old 15.995 and "C2H2O", and new 42.0 give 15.995 (from the new selected
                        // list), "C2H2O", 42.0.
                        HashSet<double> previouslySeenModsMonoMasses = new HashSet<double>();
                        HashSet<string> previouslySeenModsFormulasStrings = new HashSet<string>();
                        List<CustomModificationViewModel> combinedSelectedModifications = new List<CustomModificationViewModel>();

                        if (aminoAcidViewModel.SelectedCustomModificationCollection != null && aminoAcidViewModel.SelectedCustomModificationCollection.Count > 0)
                        {
                            foreach (CustomModificationViewModel modification in aminoAcidViewModel.SelectedCustomModificationCollection)
                            {
                                // MonoMass is nullable; a null mass falls back to the formula key.
                                if (modification.MonoMass != null)
                                {
                                    if (!previouslySeenModsMonoMasses.Contains((double)modification.MonoMass))
                                    {
                                        previouslySeenModsMonoMasses.Add((double)modification.MonoMass);
                                        combinedSelectedModifications.Add(modification);
                                    }
                                }
                                else
                                {
                                    if (!previouslySeenModsFormulasStrings.Contains(modification.Formula))
                                    {
                                        previouslySeenModsFormulasStrings.Add(modification.Formula);
                                        combinedSelectedModifications.Add(modification);
                                    }
                                }
                                
                            }
                        }

                        // Old entries added here keep their own IsSelected state, which decides
                        // below whether they reach the selected collection.
                        if (currentAminoAcidViewModel.CustomModificationCollection != null && currentAminoAcidViewModel.CustomModificationCollection.Count > 0)
                        {
                            foreach (CustomModificationViewModel modification in currentAminoAcidViewModel.CustomModificationCollection)
                            {
                                if (modification.MonoMass != null)
                                {
                                    if (!previouslySeenModsMonoMasses.Contains((double)modification.MonoMass))
                                    {
                                        previouslySeenModsMonoMasses.Add((double)modification.MonoMass);
                                        combinedSelectedModifications.Add(modification);
                                    }
                                }
                                else
                                {
                                    if (!previouslySeenModsFormulasStrings.Contains(modification.Formula))
                                    {
                                        previouslySeenModsFormulasStrings.Add(modification.Formula);
                                        combinedSelectedModifications.Add(modification);
                                    }
                                }
                                
                            }
                        }

                        if (aminoAcidViewModel.CustomModificationCollection != null && aminoAcidViewModel.CustomModificationCollection.Count > 0)
                        {
                            foreach (CustomModificationViewModel modification in aminoAcidViewModel.CustomModificationCollection)
                            {
                                if (modification.MonoMass != null)
                                {
                                    if (!previouslySeenModsMonoMasses.Contains((double)modification.MonoMass))
                                    {
                                        previouslySeenModsMonoMasses.Add((double)modification.MonoMass);
                                        combinedSelectedModifications.Add(modification);
                                    }
                                }
                                else
                                {
                                    if (!previouslySeenModsFormulasStrings.Contains(modification.Formula))
                                    {
                                        previouslySeenModsFormulasStrings.Add(modification.Formula);
                                        combinedSelectedModifications.Add(modification);
                                    }
                                }
                            }
                        }


                        // Every branch ends with the merged list. A non-empty collection is
                        // refilled in place, while an empty or missing one is replaced by a new
                        // object.
                        if (aminoAcidViewModel.CustomModificationCollection != null)
                        {
                            if (aminoAcidViewModel.CustomModificationCollection.Count > 0)
                            {
                                aminoAcidViewModel.CustomModificationCollection.Clear();
                                aminoAcidViewModel.CustomModificationCollection.AddRange(combinedSelectedModifications);
                            }
                            else
                            {
                                aminoAcidViewModel.CustomModificationCollection = new ObservableCollection<CustomModificationViewModel>();
                                aminoAcidViewModel.CustomModificationCollection.AddRange(combinedSelectedModifications);
                            }
                        }
                        else
                        {
                            aminoAcidViewModel.CustomModificationCollection = new ObservableCollection<CustomModificationViewModel>();
                            aminoAcidViewModel.CustomModificationCollection.AddRange(combinedSelectedModifications);
                        }

                        // The selected collection receives only those merged entries whose
                        // IsSelected is true.
                        if (aminoAcidViewModel.SelectedCustomModificationCollection != null)
                        {
                            if (aminoAcidViewModel.SelectedCustomModificationCollection.Count > 0)
                            {
                                aminoAcidViewModel.SelectedCustomModificationCollection.Clear();
                                aminoAcidViewModel.SelectedCustomModificationCollection.AddRange(combinedSelectedModifications.Where(x => x.IsSelected));
                            }
                            else
                            {
                                aminoAcidViewModel.SelectedCustomModificationCollection = new ObservableCollection<CustomModificationViewModel>();
                                aminoAcidViewModel.SelectedCustomModificationCollection.AddRange(combinedSelectedModifications.Where(x => x.IsSelected));
                            }
                        }
                        else
                        {
                            aminoAcidViewModel.SelectedCustomModificationCollection = new ObservableCollection<CustomModificationViewModel>();
                            aminoAcidViewModel.SelectedCustomModificationCollection.AddRange(combinedSelectedModifications.Where(x => x.IsSelected));
                        }
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Error loading stored Custom Modifications.");
                    }

                }
            }
            catch (Exception)
            {
                MessageBox.Show("Error loading stored point features.");
            }

            // Counts are refreshed even when the stored model had no lists or an error was
            // reported above.
            if (aminoAcidViewModel.ModificationLists != null && aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels != null)
            {
                aminoAcidViewModel.SelectedModificationsCollectionCount = aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels.Where(x => x.IsSelected == true).Count();
            }

            if (aminoAcidViewModel.CustomModificationCollection != null) { aminoAcidViewModel.SelectedCustomModificationCollectionCount = aminoAcidViewModel.CustomModificationCollection.Where(x => x.IsSelected == true).Count(); }
        }

        /// <summary>
        /// Called by each Include setter after a variant is added or removed. It refreshes the
        /// selected residue's brush from SelectedAminoAcidViewModel, then recomputes
        /// ProteoformCount. With no selected display entry, only the count is updated.
        /// </summary>
        private void HandleSNPChanged()
        {
            if (SelectedAminoAcid != null)
            {
                SelectedAminoAcid.ModificationBrush = GetLinearGradientBrush(SelectedAminoAcidViewModel);
            }

            UpdateProteoformCount();
        }

        /// <summary>
        /// Public entry point for the residue branch; the SelectedAminoAcid setter calls it after
        /// setting the view model field.
        /// </summary>
        public void HandleSelectionAminoAcidChanged()
        {
            HandleSelectionTerminusOrAminoAcidChanged();
        }

        /// <summary>
        /// Refreshes the selection panel for the current terminus or residue. It makes sure the
        /// view model's collections exist, rebuilds ModificationsForSelection from the point roles,
        /// refills SelectedModificationsCollection with the selected ones, copies variant flags
        /// through SetSNPs, and refreshes the range list and brush. With no view model selected, it
        /// sets RangeModificationsForSelection to null and returns.
        /// </summary>
        private void HandleSelectionTerminusOrAminoAcidChanged(bool isTerminus = false)
        {
            if (isTerminus)
            {
                //--build list of possible PTMs for this position
                ObservableCollection<PointModificationRoleViewModel> availableModifications = new ObservableCollection<PointModificationRoleViewModel>();


                // Terminal view models exist only after the proteoform build, so after an isoform
                // build this branch finds none and clears the range list.
                if (SelectedTerminusViewModel == null) { RangeModificationsForSelection = null; return; }

                availableModifications = new ObservableCollection<PointModificationRoleViewModel>();

                if (SelectedTerminusViewModel.ModificationLists == null) { SelectedTerminusViewModel.ModificationLists = new IndexModifications(); }
                if (SelectedTerminusViewModel.SelectedModificationsCollection == null) { SelectedTerminusViewModel.SelectedModificationsCollection = new ObservableCollection<PointModificationRoleViewModel>(); }
                if (SelectedTerminusViewModel.CustomModificationCollection == null) { SelectedTerminusViewModel.CustomModificationCollection = new ObservableCollection<CustomModificationViewModel>(); }
                if (SelectedTerminusViewModel.SelectedCustomModificationCollection == null) { SelectedTerminusViewModel.SelectedCustomModificationCollection = new ObservableCollection<CustomModificationViewModel>(); }
                if (SelectedTerminusViewModel.GlycanModificationCollection == null) { SelectedTerminusViewModel.GlycanModificationCollection = new ObservableCollection<GlycanModification>(); }


                // The panel list is a new ObservableCollection holding the same role objects, so
                // toggling a role here changes the view model's own roles.
                availableModifications.AddRange(SelectedTerminusViewModel.ModificationLists.PointModificationRoleViewModels);

                SelectedTerminusViewModel.ModificationsForSelection = availableModifications;

                // Cleared and refilled in place, so the SelectedModificationsCollection object
                // bound to the view is kept.
                SelectedTerminusViewModel.SelectedModificationsCollection.Clear();
                SelectedTerminusViewModel.SelectedModificationsCollection.AddRange(availableModifications.Where(x => x.IsSelected == true));

                // SetSNPs copies from SelectedAminoAcidViewModel, not from the terminus model, so
                // the variant flags shown here are those of the most recently selected residue.
                SetSNPs();

                //--build available range modification viewmodels
                if (RangeModificationViewModels != null)
                {
                    // A fresh copy on each selection change, taken from the shared range list.
                    RangeModificationsForSelection = new ObservableCollection<RangeModificationViewModel>();
                    RangeModificationsForSelection.AddRange(RangeModificationViewModels);
                }

                
                // SelectedTerminus is non-null here, because this branch is reached only from that
                // property's setter after its null check.
                SelectedTerminus.ModificationBrush = GetLinearGradientBrush(SelectedTerminusViewModel);
            }
            else
            {
                //--build list of possible PTMs for this position
                ObservableCollection<PointModificationRoleViewModel> availableModifications = new ObservableCollection<PointModificationRoleViewModel>();


                // No residue view model: the range list is cleared and nothing else changes.
                if (SelectedAminoAcidViewModel == null) { RangeModificationsForSelection = null; return; }

                availableModifications = new ObservableCollection<PointModificationRoleViewModel>();

                if (SelectedAminoAcidViewModel.ModificationLists == null) { SelectedAminoAcidViewModel.ModificationLists = new IndexModifications(); }
                if (SelectedAminoAcidViewModel.SelectedModificationsCollection == null) { SelectedAminoAcidViewModel.SelectedModificationsCollection = new ObservableCollection<PointModificationRoleViewModel>(); }
                if (SelectedAminoAcidViewModel.CustomModificationCollection == null) { SelectedAminoAcidViewModel.CustomModificationCollection = new ObservableCollection<CustomModificationViewModel>(); }
                if (SelectedAminoAcidViewModel.SelectedCustomModificationCollection == null) { SelectedAminoAcidViewModel.SelectedCustomModificationCollection = new ObservableCollection<CustomModificationViewModel>(); }
                if (SelectedAminoAcidViewModel.GlycanModificationCollection == null) { SelectedAminoAcidViewModel.GlycanModificationCollection = new ObservableCollection<GlycanModification>(); }


                availableModifications.AddRange(SelectedAminoAcidViewModel.ModificationLists.PointModificationRoleViewModels);

                SelectedAminoAcidViewModel.ModificationsForSelection = availableModifications;

                SelectedAminoAcidViewModel.SelectedModificationsCollection.Clear();
                // Only roles currently marked selected appear in the selected collection, in the
                // order of the point list.
                SelectedAminoAcidViewModel.SelectedModificationsCollection.AddRange(availableModifications.Where(x => x.IsSelected == true));

                SetSNPs();

                //--build available range modification viewmodels
                if (RangeModificationViewModels != null)
                {
                    RangeModificationsForSelection = new ObservableCollection<RangeModificationViewModel>();
                    RangeModificationsForSelection.AddRange(RangeModificationViewModels);
                }

                // Requires a selected display entry; the SelectedAminoAcid setter calls this only
                // after its own null check.
                SelectedAminoAcid.ModificationBrush = GetLinearGradientBrush(SelectedAminoAcidViewModel);
            }
        }

        /// <summary>
        /// Turns modification colours into hard-edged bands across a linear gradient. With n
        /// entries the stops sit at 1/n, 2/n, and so on up to 1, while a single entry sits at 0.5.
        /// An extra stop of the next colour is placed 0.001 after each boundary, so colours switch
        /// abruptly. Entries without a colour are skipped but still count toward n. Colours are hex
        /// digits given without the leading '#'.
        /// </summary>
        public Brush GetLinearGradientBrush(Collection<IModification> modifications)
        {
            var myLinearGradientBrush = new LinearGradientBrush();
            myLinearGradientBrush.GradientStops = new GradientStopCollection();

            GradientStopCollection myGradientStopCollection = new GradientStopCollection();

            double offset = 0.5;
            // For example, 4 entries give an offset of 0.25 and stops at 0.25, 0.5, 0.75 and 1.0.
            // Zero entries give an infinite offset, but no stops are created, so the brush is
            // empty.
            if (modifications.Count() != 1)
            {
                offset = 1.0 / modifications.Count;
            }

            List<GradientStop> gradientStops = new List<GradientStop>();
            int modCount = 0;
            foreach (var modification in modifications)
            {
                if (!string.IsNullOrEmpty(modification.ModificationType.Color))
                {
                    var color = ColorConverter.ConvertFromString("#" + modification.ModificationType.Color);
                    // A null conversion result ends the method with null instead of a brush.
                    if (color == null) { return null; }

                    // modCount advances only for coloured entries, so skipped entries leave no gap
                    // between bands.
                    GradientStop g = new GradientStop((Color)color, offset * (modCount + 1));
                    gradientStops.Add(g);
                    modCount++;
                }
            }

            // For colours A, B and C at 0.333, 0.667 and 1.0, this adds B at 0.334 and C at 0.668.
            // Ordered by offset, the gradient shows A up to 0.333, then B up to 0.667, then C.
            for (int i = 0; i < gradientStops.Count - 1; i++)
            {
                myGradientStopCollection.Add(new GradientStop() { Color = gradientStops[i + 1].Color, Offset = gradientStops[i].Offset + 0.001 });
            }

            // The boundary stops are added first and the originals after them.
            myGradientStopCollection.AddRange(gradientStops);
            myLinearGradientBrush.GradientStops = myGradientStopCollection;

            return myLinearGradientBrush;
        }

        /// <summary>
        /// Collects distinct colours for a view model: each selected point role's type colour, a
        /// fixed variant colour when the variant list is non-empty, and a fixed custom colour when
        /// any custom entry is selected. The HashSet collapses duplicates, so two selected roles of
        /// the same colour give one band. A null view model gives a brush with no stops. Bands are
        /// then built as in the collection overload, in the set's enumeration order.
        /// </summary>
        public Brush GetLinearGradientBrush(AminoAcidViewModel aminoAcidViewModel)
        {
            HashSet<string> colors = new HashSet<string>();
            if (aminoAcidViewModel != null)
            {
                if (aminoAcidViewModel.ModificationLists != null)
                {
                    if (aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels != null && aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels.Count > 0)
                    {
                        foreach (var modification in aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels)
                        {
                            // A role whose type has no colour adds null or empty text. That text
                            // still counts toward the band width but is skipped when stops are
                            // built.
                            if (modification.IsSelected) { colors.Add(modification.Modification.ModificationType.Color); }
                        }
                    }

                    if (aminoAcidViewModel.ModificationLists.SingleNucleotidePolymorphisms != null && aminoAcidViewModel.ModificationLists.SingleNucleotidePolymorphisms.Count > 0)
                    {
                        //amino acid view model will only contain SNPs if it has been seleceted - if yes add color associated with SNP to gradient brush
                        colors.Add("09C");
                    }

                    if (aminoAcidViewModel.CustomModificationCollection != null)
                    {
                        // One fixed colour stands for all selected custom entries, however many
                        // there are.
                        if (aminoAcidViewModel.CustomModificationCollection.Where(x => x.IsSelected == true).Count() > 0)
                        {
                            // Fixed three-digit hex colour code for selected custom modifications.
                            colors.Add("F90");
                        }
                    }
                }
            }

            var myLinearGradientBrush = new LinearGradientBrush();
            myLinearGradientBrush.GradientStops = new GradientStopCollection();

            GradientStopCollection myGradientStopCollection = new GradientStopCollection();

            double offset = 0.5;
            // For example, one role colour plus the variant code give two colours, an offset of
            // 0.5, stops at 0.5 and 1.0, and the second colour repeated at 0.501.
            if (colors.Count() != 1)
            {
                offset = 1.0 / colors.Count;
            }

            List<GradientStop> gradientStops = new List<GradientStop>();
            int modCount = 0;
            foreach (var modification in colors)
            {
                if (!string.IsNullOrEmpty(modification))
                {
                    var color = ColorConverter.ConvertFromString("#" + modification);
                    if (color == null) { return null; }

                    GradientStop g = new GradientStop((Color)color, offset * (modCount + 1));
                    gradientStops.Add(g);
                    modCount++;
                }
            }

            for (int i = 0; i < gradientStops.Count - 1; i++)
            {
                myGradientStopCollection.Add(new GradientStop() { Color = gradientStops[i + 1].Color, Offset = gradientStops[i].Offset + 0.001 });
            }

            myGradientStopCollection.AddRange(gradientStops);
            myLinearGradientBrush.GradientStops = myGradientStopCollection;

            return myLinearGradientBrush;

        }

        /// <summary>
        /// For each point role of the terminus whose name equals castEquivalentModification's name,
        /// ignoring case, it searches the candidate list for the same name. The first such
        /// candidate that is not globally "Off" makes the role selected and sets its always-present
        /// flag; an "Off" candidate leaves the role as it was. Selected matches are written to the
        /// terminus display entry along with a brush from the terminus view model.
        /// </summary>
        private void SetSequenceDisplayTerminusInfoBackgroundBrush(AminoAcidViewModel aminoAcidViewModel, List<PointModificationRoleViewModel> modificationRolesListForPosition, IModification castEquivalentModification, SequenceDisplayTerminusInfo terminusInfo, bool isAlwaysPresent)
        {
            try
            {
                List<PointModificationRoleViewModel> matchedModifications = new List<PointModificationRoleViewModel>();
                foreach (var fileMod in aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels)
                {
                    // ToLower comparison makes "Abc" and "abc" match. A null
                    // castEquivalentModification matches nothing.
                    if (castEquivalentModification != null && fileMod.Modification.Name.ToLower() == castEquivalentModification.Name.ToLower())
                    {
                        foreach (PointModificationRoleViewModel modificationRoleViewModel in modificationRolesListForPosition)
                        {
                            if (fileMod.Modification.Name.ToLower() == modificationRoleViewModel.Modification.Name.ToLower())
                            {
                                if (modificationRoleViewModel.GlobalIsSelectedState != "Off")
                                {
                                    fileMod.IsSelected = true;
                                    fileMod.IsAlwaysPresent = isAlwaysPresent;
                                    // The search stops at the first candidate with the same name,
                                    // whichever way its global state decides.
                                    break;
                                }
                                else
                                {
                                    //selected amino acid view model should contain the mod - but the mod should be set to disabled
                                    break;
                                }
                            }
                        }

                        // A role that was already selected before this call is collected too, even
                        // when its candidate is "Off".
                        if (fileMod.IsSelected)
                        {
                            matchedModifications.Add(fileMod);
                        }
                    }

                    // Rewritten for every role visited, so its final value holds all matches found
                    // over the whole loop. With no roles, the display entry is not touched.
                    terminusInfo.Modifications = new List<IHasName>();
                    terminusInfo.Modifications.AddRange(matchedModifications.Select(x => x.Modification));
                    terminusInfo.ModificationBrush = GetLinearGradientBrush(aminoAcidViewModel);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Error SetSequenceDisplayAminoAcidInfoBackgroundBrush");
                MessageBox.Show(e.Message);
                MessageBox.Show(e.StackTrace);
            }
        }

        /// <summary>
        /// Same name matching as the terminus helper, applied to a residue's roles and display
        /// entry. The brush comes from SelectedAminoAcidViewModel; during the build loops that
        /// property is assigned only after loading, and the loops then overwrite ModificationBrush
        /// from the residue's own model.
        /// </summary>
        private void SetSequenceDisplayAminoAcidInfoBackgroundBrush(List<PointModificationRoleViewModel> fileModificationRolesListForPosition, List<PointModificationRoleViewModel> modificationRolesListForPosition, IModification castEquivalentModification, SequenceDisplayAminoAcidInfo sequenceDisplayAminoAcidInfo, bool isAlwaysPresent)
        {
            try
            {
                List<PointModificationRoleViewModel> matchedModifications = new List<PointModificationRoleViewModel>();
                foreach (var fileMod in fileModificationRolesListForPosition)
                {
                    if (castEquivalentModification != null && fileMod.Modification.Name.ToLower() == castEquivalentModification.Name.ToLower())
                    {
                        foreach (PointModificationRoleViewModel modificationRoleViewModel in modificationRolesListForPosition)
                        {
                            if (fileMod.Modification.Name.ToLower() == modificationRoleViewModel.Modification.Name.ToLower())
                            {
                                if (modificationRoleViewModel.GlobalIsSelectedState != "Off")
                                {
                                    fileMod.IsSelected = true;
                                    fileMod.IsAlwaysPresent = isAlwaysPresent;
                                    break;
                                }
                                else
                                {
                                    //selected amino acid view model should contain the mod - but the mod should be set to disabled
                                    break;
                                }
                            }
                        }

                        if (fileMod.IsSelected)
                        {
                            matchedModifications.Add(fileMod);
                        }
                    }

                    // As in the terminus helper, the list is rebuilt on every role visited and
                    // ends holding all matches.
                    sequenceDisplayAminoAcidInfo.Modifications = new List<IHasName>();
                    sequenceDisplayAminoAcidInfo.Modifications.AddRange(matchedModifications.Select(x => x.Modification));
                    sequenceDisplayAminoAcidInfo.ModificationBrush = GetLinearGradientBrush(SelectedAminoAcidViewModel);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Error SetSequenceDisplayAminoAcidInfoBackgroundBrush");
                MessageBox.Show(e.Message);
                MessageBox.Show(e.StackTrace);
            }
        }

        /// <summary>
        /// Copies each letter's enabled and included variant flags from SelectedAminoAcidViewModel
        /// into this view model's properties for binding. The Enabled setters only notify. Each
        /// Include assignment goes through its setter, so a flag that differs from the current
        /// value also calls AddSNP or RemoveSNP for that letter on the same view model, followed by
        /// HandleSNPChanged. SelectedAminoAcidViewModel must be non-null.
        /// </summary>
        protected void SetSNPs()
        {
            EnabledASNP = SelectedAminoAcidViewModel.EnabledASNP;
            EnabledCSNP = SelectedAminoAcidViewModel.EnabledCSNP;
            EnabledDSNP = SelectedAminoAcidViewModel.EnabledDSNP;
            EnabledESNP = SelectedAminoAcidViewModel.EnabledESNP;
            EnabledFSNP = SelectedAminoAcidViewModel.EnabledFSNP;
            EnabledGSNP = SelectedAminoAcidViewModel.EnabledGSNP;
            EnabledHSNP = SelectedAminoAcidViewModel.EnabledHSNP;
            EnabledISNP = SelectedAminoAcidViewModel.EnabledISNP;
            EnabledKSNP = SelectedAminoAcidViewModel.EnabledKSNP;
            EnabledLSNP = SelectedAminoAcidViewModel.EnabledLSNP;
            EnabledMSNP = SelectedAminoAcidViewModel.EnabledMSNP;
            EnabledNSNP = SelectedAminoAcidViewModel.EnabledNSNP;
            EnabledOSNP = SelectedAminoAcidViewModel.EnabledOSNP;
            EnabledPSNP = SelectedAminoAcidViewModel.EnabledPSNP;
            EnabledQSNP = SelectedAminoAcidViewModel.EnabledQSNP;
            EnabledRSNP = SelectedAminoAcidViewModel.EnabledRSNP;
            EnabledSSNP = SelectedAminoAcidViewModel.EnabledSSNP;
            EnabledTSNP = SelectedAminoAcidViewModel.EnabledTSNP;
            EnabledUSNP = SelectedAminoAcidViewModel.EnabledUSNP;
            EnabledVSNP = SelectedAminoAcidViewModel.EnabledVSNP;
            EnabledWSNP = SelectedAminoAcidViewModel.EnabledWSNP;
            EnabledYSNP = SelectedAminoAcidViewModel.EnabledYSNP;
            // From here on, each flag that changes also recomputes the residue brush and
            // ProteoformCount through its setter.
            IncludeASNP = SelectedAminoAcidViewModel.IncludeASNP;
            IncludeCSNP = SelectedAminoAcidViewModel.IncludeCSNP;
            IncludeDSNP = SelectedAminoAcidViewModel.IncludeDSNP;
            IncludeESNP = SelectedAminoAcidViewModel.IncludeESNP;
            IncludeFSNP = SelectedAminoAcidViewModel.IncludeFSNP;
            IncludeGSNP = SelectedAminoAcidViewModel.IncludeGSNP;
            IncludeHSNP = SelectedAminoAcidViewModel.IncludeHSNP;
            IncludeISNP = SelectedAminoAcidViewModel.IncludeISNP;
            IncludeKSNP = SelectedAminoAcidViewModel.IncludeKSNP;
            IncludeLSNP = SelectedAminoAcidViewModel.IncludeLSNP;
            IncludeMSNP = SelectedAminoAcidViewModel.IncludeMSNP;
            IncludeNSNP = SelectedAminoAcidViewModel.IncludeNSNP;
            IncludeOSNP = SelectedAminoAcidViewModel.IncludeOSNP;
            IncludePSNP = SelectedAminoAcidViewModel.IncludePSNP;
            IncludeQSNP = SelectedAminoAcidViewModel.IncludeQSNP;
            IncludeRSNP = SelectedAminoAcidViewModel.IncludeRSNP;
            IncludeSSNP = SelectedAminoAcidViewModel.IncludeSSNP;
            IncludeTSNP = SelectedAminoAcidViewModel.IncludeTSNP;
            IncludeUSNP = SelectedAminoAcidViewModel.IncludeUSNP;
            IncludeVSNP = SelectedAminoAcidViewModel.IncludeVSNP;
            IncludeWSNP = SelectedAminoAcidViewModel.IncludeWSNP;
            IncludeYSNP = SelectedAminoAcidViewModel.IncludeYSNP;
        }

        /// <summary>
        /// Counts the proteoforms the current choices can form. Each residue contributes 1 plus its
        /// selected, not-always-present point roles and custom entries, and these factors are
        /// multiplied together. The combined number of variant entries plus one multiplies the
        /// result when any exist, and a leading 'M' doubles it. For example, M with one optional
        /// modification and S with two, plus one variant, give 2 × 3 × 2 × 2 = 24.
        /// </summary>
        public void UpdateProteoformCount()
        {
            // BigInteger keeps large products exact, for example 300 residues with two options
            // each give 2^300.
            BigInteger count = 1;
            BigInteger singleNucleotidePolymorphismCount = 0; //add total snps

            foreach (var aminoAcidViewModel in AminoAcidViewModels)
            {
                // Residues without lists are skipped and contribute a factor of 1. The variant
                // list must exist, because its Count is read below.
                if(aminoAcidViewModel.ModificationLists != null && aminoAcidViewModel != null)
                {
                        // Selections marked always present are excluded from the factor.
                        BigInteger amnioAcidCount = aminoAcidViewModel.ModificationLists.PointModificationRoleViewModels.Where(x => x.IsSelected && !x.IsAlwaysPresent).Count();

                        // The +1 counts the unmodified option for this residue.
                        amnioAcidCount += 1;
                        // Custom entries that are selected and not always present add further
                        // options at the same position.
                        if (aminoAcidViewModel.CustomModificationCollection != null) { amnioAcidCount += aminoAcidViewModel.CustomModificationCollection.Where(x => x.IsSelected && !x.IsAlwaysPresent).Count(); }

                        count *= amnioAcidCount;

                        if (aminoAcidViewModel.ModificationLists.SingleNucleotidePolymorphisms.Count > 0)
                        {
                        // Variant entries are summed over all residues rather than multiplied per
                        // residue.
                        singleNucleotidePolymorphismCount += aminoAcidViewModel.ModificationLists.SingleNucleotidePolymorphisms.Count;
                        }

                }
            }

            //add mods for possible snps
            if (singleNucleotidePolymorphismCount > 0)
            {
                // All variants across the sequence are pooled into one factor: three variants
                // anywhere give ×4.
                count *= (singleNucleotidePolymorphismCount + 1);
            }

            if(AminoAcidViewModels != null)
            {
                if(AminoAcidViewModels[0] != null)
                {
                    // A leading 'M' doubles the count, so 12 becomes 24.
                    ProteoformCount = AminoAcidViewModels[0].Symbol == "M" ? count * 2 : count;
                }
                else
                {
                    // A null first entry leaves the count as computed.
                    ProteoformCount = count;
                }
            }
            else
            {
                if (!String.IsNullOrWhiteSpace(Sequence))
                {
                    if (Sequence.Length > 0)
                    {
                        count = Sequence[0] == 'M' ? count * 2 : count;
                    }
                }
                else
                {
                    ProteoformCount = count;
                }
            }
        }

        /// <summary>
        /// The <see cref="Mass" /> property's name.
        /// </summary>
        public const string MassPropertyName = "Mass";

        /// <summary>
        /// Backing field for Mass; the setter raises PropertyChanged only on a real change.
        /// </summary>
        private double _mass;


        /// <summary>
        /// Gets the Mass property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public double Mass
        {
            get
            {
                return _mass;
            }

            set
            {
                if (_mass == value)
                {
                    return;
                }

                _mass = value;
                RaisePropertyChanged(MassPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="Sequence" /> property's name.
        /// </summary>
        public const string SequencePropertyName = "Sequence";

        /// <summary>
        /// Backing field for the plain sequence text; UpdateProteoformCount checks it for a leading
        /// 'M'.
        /// </summary>
        private string _sequence;

        /// <summary>
        /// Gets the Sequence property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string Sequence
        {
            get
            {
                return _sequence;
            }

            set
            {
                if (_sequence == value)
                {
                    return;
                }

                _sequence = value;
                RaisePropertyChanged(SequencePropertyName);
            }
        }


        /// <summary>
        /// The <see cref="ShowTerminus" /> property's name.
        /// </summary>
        public const string ShowTerminusPropertyName = "ShowTerminus";

        /// <summary>
        /// Follows SelectedTerminus: set true when a terminus is selected and false when the
        /// selection is cleared.
        /// </summary>
        private bool _showTerminus;

        /// <summary>
        /// Gets the ShowTerminus property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool ShowTerminus
        {
            get
            {
                return _showTerminus;
            }

            set
            {
                if (_showTerminus == value)
                {
                    return;
                }

                _showTerminus = value;
                RaisePropertyChanged(ShowTerminusPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="SelectedTerminus" /> property's name.
        /// </summary>
        public const string SelectedTerminusPropertyName = "SelectedTerminus";

        /// <summary>
        /// Display entry of the selected terminus. Setting it drives the terminus panel and clears
        /// the residue selection.
        /// </summary>
        private SequenceDisplayTerminusInfo _selectedTerminus;

        /// <summary>
        /// Gets the SelectedTerminus property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public SequenceDisplayTerminusInfo SelectedTerminus
        {
            get
            {
                return _selectedTerminus;
            }

            // Selecting a terminus picks NTermAminoAcidViewModel or CTermAminoAcidViewModel by the
            // entry's Terminus, clears the residue selection and refreshes the panel. All four
            // selection notifications are raised at the end, because backing fields were changed
            // directly.
            set
            {
                if (_selectedTerminus == value)
                {
                    return;
                }

                _selectedTerminus = value;
                // Clearing only hides the terminus panel and returns without notifying; the
                // SelectedAminoAcid setter clears this and raises the notification itself. The
                // early return also stops the two setters from calling each other repeatedly.
                if (_selectedTerminus == null) { ShowTerminus = false; return; }

                ShowTerminus = true;

                // The field is set directly, so the SelectedTerminusViewModel setter's collection
                // setup and its SetSNPs call are skipped.
                // HandleSelectionTerminusOrAminoAcidChanged creates the collections it needs.
                _selectedTerminusViewModel = _selectedTerminus.Terminus == Terminus.N ? NTermAminoAcidViewModel : CTermAminoAcidViewModel;
                // Takes the null path of the residue setter, which only hides the residue panel.
                SelectedAminoAcid = null;
                HandleSelectionTerminusOrAminoAcidChanged(true);
                
                RaisePropertyChanged(SelectedTerminusPropertyName);
                RaisePropertyChanged(SelectedTerminusViewModellPropertyName);
                RaisePropertyChanged(SelectedAminoAcidPropertyName);
                RaisePropertyChanged(SelectedAminoAcidViewModelPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="SelectedTerminusViewModel" /> property's name.
        /// </summary>
        public const string SelectedTerminusViewModellPropertyName = "SelectedTerminusViewModel";

        /// <summary>
        /// Terminal view model shown in the panel, assigned through the SelectedTerminus setter or
        /// the property below.
        /// </summary>
        private AminoAcidViewModel _selectedTerminusViewModel;

        /// <summary>
        /// Gets the SelectedTerminusViewModel property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public AminoAcidViewModel SelectedTerminusViewModel
        {
            get
            {
                return _selectedTerminusViewModel;
            }

            // The value must be non-null. The setter fills every missing collection, seeds
            // SelectedModificationsCollection from the selected point roles when it is empty, and
            // copies variant flags through SetSNPs.
            set
            {
                if (_selectedTerminusViewModel == value)
                {
                    return;
                }

                if (_selectedTerminusViewModel != null) { _selectedTerminusViewModel = null; }

                _selectedTerminusViewModel = value;

                if (_selectedTerminusViewModel.SelectedModificationsCollection == null) { _selectedTerminusViewModel.SelectedModificationsCollection = new ObservableCollection<PointModificationRoleViewModel>(); }
                if (_selectedTerminusViewModel.ModificationLists == null) { _selectedTerminusViewModel.ModificationLists = new IndexModifications(); }
                if (_selectedTerminusViewModel.ModificationLists.PointModificationRoleViewModels == null) { _selectedTerminusViewModel.ModificationLists.PointModificationRoleViewModels = new List<PointModificationRoleViewModel>(); }
                if (_selectedTerminusViewModel.ModificationLists.SingleNucleotidePolymorphisms == null) { _selectedTerminusViewModel.ModificationLists.SingleNucleotidePolymorphisms = new List<SingleNucleotidePolymorphism>(); }
                if (_selectedTerminusViewModel.CustomModificationCollection == null) { _selectedTerminusViewModel.CustomModificationCollection = new ObservableCollection<CustomModificationViewModel>(); }
                if (_selectedTerminusViewModel.SelectedCustomModificationCollection == null) { _selectedTerminusViewModel.SelectedCustomModificationCollection = new ObservableCollection<CustomModificationViewModel>(); }
                if (_selectedTerminusViewModel.SelectedSNPsCollection == null) { _selectedTerminusViewModel.SelectedSNPsCollection = new ObservableCollection<SingleNucleotidePolymorphism>(); }
                if (_selectedTerminusViewModel.GlycanModificationCollection == null) { _selectedTerminusViewModel.GlycanModificationCollection = new ObservableCollection<GlycanModification>(); }

                // Seeding happens only for an empty collection, so an existing selection list is
                // kept as it is.
                if (_selectedTerminusViewModel.SelectedModificationsCollection.Count == 0 && _selectedTerminusViewModel.ModificationLists.PointModificationRoleViewModels.Count > 0)
                {
                    foreach (PointModificationRoleViewModel modification in _selectedTerminusViewModel.ModificationLists.PointModificationRoleViewModels)
                    {
                        if (modification.IsSelected == true)
                        {
                            _selectedTerminusViewModel.SelectedModificationsCollection.Add(modification);
                        }
                    }
                }

                // Variant flags come from SelectedAminoAcidViewModel, not from the terminus model
                // assigned here.
                SetSNPs();

                RaisePropertyChanged(SelectedTerminusViewModellPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="ShowAminoAcid" /> property's name.
        /// </summary>
        public const string ShowAminoAcidPropertyName = "ShowAminoAcid";

        /// <summary>
        /// Follows SelectedAminoAcid: true while a residue is selected.
        /// </summary>
        private bool _showAminoAcid;

        /// <summary>
        /// Gets the ShowAminoAcid property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool ShowAminoAcid
        {
            get
            {
                return _showAminoAcid;
            }

            set
            {
                if (_showAminoAcid == value)
                {
                    return;
                }

                _showAminoAcid = value;
                RaisePropertyChanged(ShowAminoAcidPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="SelectedAminoAcid" /> property's name.
        /// </summary>
        public const string SelectedAminoAcidPropertyName = "SelectedAminoAcid";

        /// <summary>
        /// Display entry of the selected residue. Its IonNumber picks the matching residue view
        /// model.
        /// </summary>
        private SequenceDisplayAminoAcidInfo _selectedAminoAcid;

        /// <summary>
        /// Gets the SelectedAminoAcid property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public SequenceDisplayAminoAcidInfo SelectedAminoAcid
        {
            get
            {
                return _selectedAminoAcid;
            }

            // Picking a residue maps its IonNumber to AminoAcidViewModels[IonNumber - 1], so
            // IonNumber 1 selects the first residue. It clears any terminus selection and
            // refreshes the panel. Fields are set directly, so all four notifications are raised
            // at the end.
            set
            {
                if (_selectedAminoAcid == value)
                {
                    return;
                }

                _selectedAminoAcid = value;

                // Clearing hides the residue panel and returns. The view model field keeps its
                // last value, which SetSNPs still reads.
                if (_selectedAminoAcid == null) { ShowAminoAcid = false; return; }

                ShowAminoAcid = true;
                // Sets the field, not the property, so the view model setter's setup does not run.
                // HandleSelectionAminoAcidChanged creates the needed collections and calls SetSNPs
                // instead.
                _selectedAminoAcidViewModel = AminoAcidViewModels[_selectedAminoAcid.IonNumber - 1];

                // Takes the null path of SelectedTerminus, which hides the terminus panel without
                // further calls.
                SelectedTerminus = null;
                HandleSelectionAminoAcidChanged();

                RaisePropertyChanged(SelectedTerminusPropertyName);
                RaisePropertyChanged(SelectedTerminusViewModellPropertyName);
                RaisePropertyChanged(SelectedAminoAcidPropertyName);
                RaisePropertyChanged(SelectedAminoAcidViewModelPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="SelectedAminoAcidViewModel" /> property's name.
        /// </summary>
        public const string SelectedAminoAcidViewModelPropertyName = "SelectedAminoAcidViewModel";

        private AminoAcidViewModel _selectedAminoAcidViewModel;

        /// <summary>
        /// Gets the SelectedAminoAcidViewModel property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public AminoAcidViewModel SelectedAminoAcidViewModel
        {
            get
            {
                return _selectedAminoAcidViewModel;
            }
            // The value must be non-null. The setter fills missing collections, seeds
            // SelectedModificationsCollection from the selected roles when it is empty, and copies
            // variant flags. The build loops assign this property for every residue.
            set
            {
                if (_selectedAminoAcidViewModel == value)
                {
                    return;
                }

                if (_selectedAminoAcidViewModel != null) { _selectedAminoAcidViewModel = null; }

                _selectedAminoAcidViewModel = value;

                if (_selectedAminoAcidViewModel.SelectedModificationsCollection == null) { _selectedAminoAcidViewModel.SelectedModificationsCollection = new ObservableCollection<PointModificationRoleViewModel>(); }
                if (_selectedAminoAcidViewModel.ModificationLists == null) { _selectedAminoAcidViewModel.ModificationLists = new IndexModifications(); }
                if (_selectedAminoAcidViewModel.ModificationLists.PointModificationRoleViewModels == null) { _selectedAminoAcidViewModel.ModificationLists.PointModificationRoleViewModels = new List<PointModificationRoleViewModel>(); }
                if (_selectedAminoAcidViewModel.ModificationLists.SingleNucleotidePolymorphisms == null) { _selectedAminoAcidViewModel.ModificationLists.SingleNucleotidePolymorphisms = new List<SingleNucleotidePolymorphism>(); }
                if (_selectedAminoAcidViewModel.CustomModificationCollection == null) { _selectedAminoAcidViewModel.CustomModificationCollection = new ObservableCollection<CustomModificationViewModel>(); }
                if (_selectedAminoAcidViewModel.SelectedCustomModificationCollection == null) { _selectedAminoAcidViewModel.SelectedCustomModificationCollection = new ObservableCollection<CustomModificationViewModel>(); }
                if (_selectedAminoAcidViewModel.SelectedSNPsCollection == null) { _selectedAminoAcidViewModel.SelectedSNPsCollection = new ObservableCollection<SingleNucleotidePolymorphism>(); }
                if (_selectedAminoAcidViewModel.GlycanModificationCollection == null) { _selectedAminoAcidViewModel.GlycanModificationCollection = new ObservableCollection<GlycanModification>(); }

                // Seeds the selection list once; later edits to it are kept on the next assignment
                // of the same model.
                if (_selectedAminoAcidViewModel.SelectedModificationsCollection.Count == 0 && _selectedAminoAcidViewModel.ModificationLists.PointModificationRoleViewModels.Count > 0)
                {
                    foreach (PointModificationRoleViewModel modification in _selectedAminoAcidViewModel.ModificationLists.PointModificationRoleViewModels)
                    {
                        if (modification.IsSelected == true)
                        {
                            _selectedAminoAcidViewModel.SelectedModificationsCollection.Add(modification);
                        }
                    }
                }

                //only sets enabled/selected state for variants on selected amino acid 
                SetSNPs();

                RaisePropertyChanged(SelectedAminoAcidViewModelPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="SelectedModificationRoleViewModel" /> property's name.
        /// </summary>
        public const string SelectedModificationRoleViewModelPropertyName = "SelectedModificationRoleViewModel";

        /// <summary>
        /// Role view model shown as the current choice. The build loops set it to a fresh empty
        /// role through the queued action.
        /// </summary>
        private PointModificationRoleViewModel _selectedModificationRoleViewModel;

        /// <summary>
        /// Gets the SelectedModificationRoleViewModel property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public PointModificationRoleViewModel SelectedModificationRoleViewModel
        {
            get
            {
                return _selectedModificationRoleViewModel;
            }

            set
            {
                if (_selectedModificationRoleViewModel == value)
                {
                    return;
                }
                _selectedModificationRoleViewModel = value;
                RaisePropertyChanged(SelectedModificationRoleViewModelPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="SequenceDisplayInfo" /> property's name.
        /// </summary>
        public const string SequenceDisplayInfoPropertyName = "SequenceDisplayInfo";

        /// <summary>
        /// Holds the display entries published by the build methods. Replacing it notifies
        /// bindings; changes made to entries inside it do not pass through this setter.
        /// </summary>
        private SequenceDisplayInfo sequenceDisplayInfo;

        /// <summary>
        /// Gets the SequenceDisplayInfo property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public SequenceDisplayInfo SequenceDisplayInfo
        {
            get
            {
                return sequenceDisplayInfo;
            }

            set
            {
                if (sequenceDisplayInfo == value)
                {
                    return;
                }

                sequenceDisplayInfo = value;
                RaisePropertyChanged(SequenceDisplayInfoPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="EnabledASNP" /> property's name.
        /// </summary>
        public const string EnabledASNPPropertyName = "EnabledASNP";
        /// <summary>
        /// Defaults to true; SetSNPs overwrites it with the selected residue's flag. Unlike the
        /// Include properties, the setter only raises PropertyChanged.
        /// </summary>
        private bool _enabledASNP = true;

        public bool EnabledASNP
        {
            get
            {
                return _enabledASNP;
            }

            set
            {
                if (_enabledASNP == value)
                {
                    return;
                }

                _enabledASNP = value;
                RaisePropertyChanged(EnabledASNPPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="EnabledCSNP" /> property's name.
        /// </summary>
        public const string EnabledCSNPPropertyName = "EnabledCSNP"; 

        /// <summary>
        /// Defaults to true and is mirrored from the selected residue by SetSNPs.
        /// </summary>
        private bool _enabledCSNP = true;

        public bool EnabledCSNP
        {
            get
            {
                return _enabledCSNP;
            }

            set
            {
                if (_enabledCSNP == value)
                {
                    return;
                }

                _enabledCSNP = value;

                RaisePropertyChanged(EnabledCSNPPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="EnabledDSNP" /> property's name.
        /// </summary>
        public const string EnabledDSNPPropertyName = "EnabledDSNP";

        /// <summary>
        /// Defaults to true and is mirrored from the selected residue by SetSNPs.
        /// </summary>
        private bool _enabledDSNP = true;

        public bool EnabledDSNP
        {
            get
            {
                return _enabledDSNP;
            }

            set
            {
                if (_enabledDSNP == value)
                {
                    return;
                }

                _enabledDSNP = value;

                RaisePropertyChanged(EnabledDSNPPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="EnabledESNP" /> property's name.
        /// </summary>
        public const string EnabledESNPPropertyName = "EnabledESNP";

        /// <summary>
        /// Defaults to true and is mirrored from the selected residue by SetSNPs.
        /// </summary>
        private bool _enabledESNP = true;

        public bool EnabledESNP
        {
            get
            {
                return _enabledESNP;
            }

            set
            {
                if (_enabledESNP == value)
                {
                    return;
                }

                _enabledESNP = value;

                RaisePropertyChanged(EnabledESNPPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="EnabledFSNP" /> property's name.
        /// </summary>
        public const string EnabledFSNPPropertyName = "EnabledFSNP";

        /// <summary>
        /// Defaults to true and is mirrored from the selected residue by SetSNPs.
        /// </summary>
        private bool _enabledFSNP = true;

        public bool EnabledFSNP
        {
            get
            {
                return _enabledFSNP;
            }

            set
            {
                if (_enabledFSNP == value)
                {
                    return;
                }

                _enabledFSNP = value;

                RaisePropertyChanged(EnabledFSNPPropertyName);
            }
        }

        /// <summary>
        /// TThe <see cref="EnabledGSNP" /> property's name.
        /// </summary>
        public const string EnabledGSNPPropertyName = "EnabledGSNP";

        /// <summary>
        /// Defaults to true and is mirrored from the selected residue by SetSNPs.
        /// </summary>
        private bool _enableGSNP = true;

        public bool EnabledGSNP
        {
            get
            {
                return _enableGSNP;
            }

            set
            {
                if (_enableGSNP == value)
                {
                    return;
                }

                _enableGSNP = value;

                RaisePropertyChanged(EnabledGSNPPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="EnabledHSNP" /> property's name.
        /// </summary>
        public const string EnabledHSNPPropertyName = "EnabledHSNP";

        /// <summary>
        /// Defaults to true and is mirrored from the selected residue by SetSNPs.
        /// </summary>
        private bool _enabledHSNP = true;

        public bool EnabledHSNP
        {
            get
            {
                return _enabledHSNP;
            }

            set
            {
                if (_enabledHSNP == value)
                {
                    return;
                }

                _enabledHSNP = value;

                RaisePropertyChanged(EnabledHSNPPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="EnabledISNP" /> property's name.
        /// </summary>
        public const string EnabledISNPPropertyName = "EnabledISNP";

        /// <summary>
        /// Defaults to true and is mirrored from the selected residue by SetSNPs.
        /// </summary>
        private bool _enabledISNP = true;

        public bool EnabledISNP
        {
            get
            {
                return _enabledISNP;
            }

            set
            {
                if (_enabledISNP == value)
                {
                    return;
                }

                _enabledISNP = value;

                RaisePropertyChanged(EnabledISNPPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="EnabledKSNP" /> property's name.
        /// </summary>
        public const string EnabledKSNPPropertyName = "EnabledKSNP";

        /// <summary>
        /// Defaults to true and is mirrored from the selected residue by SetSNPs.
        /// </summary>
        private bool _enabledKSNP = true;

        public bool EnabledKSNP
        {
            get
            {
                return _enabledKSNP;
            }

            set
            {
                if (_enabledKSNP == value)
                {
                    return;
                }

                _enabledKSNP = value;

                RaisePropertyChanged(EnabledKSNPPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="EnabledLSNP" /> property's name.
        /// </summary>
        public const string EnabledLSNPPropertyName = "EnabledLSNP";

        /// <summary>
        /// Defaults to true and is mirrored from the selected residue by SetSNPs.
        /// </summary>
        private bool _enableLSNP = true;

        public bool EnabledLSNP
        {
            get
            {
                return _enableLSNP;
            }

            set
            {
                if (_enableLSNP == value)
                {
                    return;
                }

                _enableLSNP = value;

                RaisePropertyChanged(EnabledLSNPPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="EnabledMSNP" /> property's name.
        /// </summary>
        public const string EnabledMSNPPropertyName = "EnabledMSNP";

        /// <summary>
        /// Defaults to true and is mirrored from the selected residue by SetSNPs.
        /// </summary>
        private bool _enabledMSNP = true;

        public bool EnabledMSNP
        {
            get
            {
                return _enabledMSNP;
            }

            set
            {
                if (_enabledMSNP == value)
                {
                    return;
                }

                _enabledMSNP = value;

                RaisePropertyChanged(EnabledMSNPPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="EnabledNSNP" /> property's name.
        /// </summary>
        public const string EnabledNSNPPropertyName = "EnabledNSNP";

        /// <summary>
        /// Defaults to true and is mirrored from the selected residue by SetSNPs.
        /// </summary>
        private bool _enabledNSNP = true;

        public bool EnabledNSNP
        {
            get
            {
                return _enabledNSNP;
            }

            set
            {
                if (_enabledNSNP == value)
                {
                    return;
                }

                _enabledNSNP = value;

                RaisePropertyChanged(EnabledNSNPPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="EnabledOSNP" /> property's name.
        /// </summary>
        public const string EnabledOSNPPropertyName = "EnabledOSNP";

        /// <summary>
        /// Defaults to true and is mirrored from the selected residue by SetSNPs.
        /// </summary>
        private bool _enabledOSNP = true;

        public bool EnabledOSNP
        {
            get
            {
                return _enabledOSNP;
            }

            set
            {
                if (_enabledOSNP == value)
                {
                    return;
                }

                _enabledOSNP = value;

                RaisePropertyChanged(EnabledOSNPPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="EnabledPSNP" /> property's name.
        /// </summary>
        public const string EnabledPSNPPropertyName = "EnabledPSNP";

        /// <summary>
        /// Defaults to true and is mirrored from the selected residue by SetSNPs.
        /// </summary>
        private bool _enablePSNP = true;

        public bool EnabledPSNP
        {
            get
            {
                return _enablePSNP;
            }

            set
            {
                if (_enablePSNP == value)
                {
                    return;
                }

                _enablePSNP = value;

                RaisePropertyChanged(EnabledPSNPPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="EnabledQSNP" /> property's name.
        /// </summary>
        public const string EnabledQSNPPropertyName = "EnabledQSNP";

        /// <summary>
        /// Defaults to true and is mirrored from the selected residue by SetSNPs.
        /// </summary>
        private bool _enabledQSNP = true;

        public bool EnabledQSNP
        {
            get
            {
                return _enabledQSNP;
            }

            set
            {
                if (_enabledQSNP == value)
                {
                    return;
                }

                _enabledQSNP = value;

                RaisePropertyChanged(EnabledQSNPPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="EnabledRSNP" /> property's name.
        /// </summary>
        public const string EnabledRSNPPropertyName = "EnabledRSNP";

        /// <summary>
        /// Defaults to true and is mirrored from the selected residue by SetSNPs.
        /// </summary>
        private bool _enabledRSNP = true;

        public bool EnabledRSNP
        {
            get
            {
                return _enabledRSNP;
            }

            set
            {
                if (_enabledRSNP == value)
                {
                    return;
                }

                _enabledRSNP = value;

                RaisePropertyChanged(EnabledRSNPPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="EnabledSSNP" /> property's name.
        /// </summary>
        public const string EnabledSSNPPropertyName = "EnabledSSNP";

        /// <summary>
        /// Defaults to true and is mirrored from the selected residue by SetSNPs.
        /// </summary>
        private bool _enabledSSNP = true;

        public bool EnabledSSNP
        {
            get
            {
                return _enabledSSNP;
            }

            set
            {
                if (_enabledSSNP == value)
                {
                    return;
                }

                _enabledSSNP = value;

                RaisePropertyChanged(EnabledSSNPPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="EnabledTSNP" /> property's name.
        /// </summary>
        public const string EnabledTSNPPropertyName = "EnabledTSNP";

        /// <summary>
        /// Defaults to true and is mirrored from the selected residue by SetSNPs.
        /// </summary>
        private bool _enabledTSNP = true;

        public bool EnabledTSNP
        {
            get
            {
                return _enabledTSNP;
            }

            set
            {
                if (_enabledTSNP == value)
                {
                    return;
                }

                _enabledTSNP = value;

                RaisePropertyChanged(EnabledTSNPPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="EnabledUSNP" /> property's name.
        /// </summary>
        public const string EnabledUSNPPropertyName = "EnabledUSNP";

        /// <summary>
        /// Defaults to true and is mirrored from the selected residue by SetSNPs.
        /// </summary>
        private bool _enabledUSNP = true;

        public bool EnabledUSNP
        {
            get
            {
                return _enabledUSNP;
            }

            set
            {
                if (_enabledUSNP == value)
                {
                    return;
                }

                _enabledUSNP = value;

                RaisePropertyChanged(EnabledUSNPPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="EnabledVSNP" /> property's name.
        /// </summary>
        public const string EnabledVSNPPropertyName = "EnabledVSNP";

        /// <summary>
        /// Defaults to true and is mirrored from the selected residue by SetSNPs.
        /// </summary>
        private bool _enabledVSNP = true;

        public bool EnabledVSNP
        {
            get
            {
                return _enabledVSNP;
            }

            set
            {
                if (_enabledVSNP == value)
                {
                    return;
                }

                _enabledVSNP = value;

                RaisePropertyChanged(EnabledVSNPPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="EnabledWSNP" /> property's name.
        /// </summary>
        public const string EnabledWSNPPropertyName = "EnabledWSNP";

        /// <summary>
        /// Defaults to true and is mirrored from the selected residue by SetSNPs.
        /// </summary>
        private bool _enabledWSNP = true;

        public bool EnabledWSNP
        {
            get
            {
                return _enabledWSNP;
            }

            set
            {
                if (_enabledWSNP == value)
                {
                    return;
                }

                _enabledWSNP = value;

                RaisePropertyChanged(EnabledWSNPPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="EnabledYSNP" /> property's name.
        /// </summary>
        public const string EnabledYSNPPropertyName = "EnabledYSNP";

        /// <summary>
        /// Defaults to true and is mirrored from the selected residue by SetSNPs.
        /// </summary>
        private bool _enabledYSNP = true;

        public bool EnabledYSNP
        {
            get
            {
                return _enabledYSNP;
            }

            set
            {
                if (_enabledYSNP == value)
                {
                    return;
                }

                _enabledYSNP = value;

                RaisePropertyChanged(EnabledYSNPPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="IncludeASNP" /> property's name.
        /// </summary>
        public const string IncludeASNPPropertyName = "IncludeASNP";

        private bool _includeASNP;


        /// <summary>
        /// Gets the IncludeASNP property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IncludeASNP
        {
            get
            {
                return _includeASNP;
            }

            // Toggling mirrors the flag to SelectedAminoAcidViewModel and adds or removes an "A"
            // variant at that model's Index and Symbol. It then notifies and refreshes the brush
            // and count through HandleSNPChanged. For a residue at Index 4 with Symbol "S",
            // setting true calls AddSNP(4, "S", "A"). A selected residue view model is required;
            // this also runs when SetSNPs copies a differing flag.
            set
            {
                if (_includeASNP == value)
                {
                    return;
                }

                _includeASNP = value;
                SelectedAminoAcidViewModel.IncludeASNP = value;
                if (_includeASNP)
                {
                    SelectedAminoAcidViewModel.AddSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "A");
                }
                else
                {
                    SelectedAminoAcidViewModel.RemoveSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "A");
                }
                RaisePropertyChanged(IncludeASNPPropertyName);
                HandleSNPChanged();
            }
        }

        /// <summary>
        /// The <see cref="IncludeCSNP" /> property's name.
        /// </summary>
        public const string IncludeCSNPPropertyName = "IncludeCSNP";

        private bool _includeCSNP;

        /// <summary>
        /// Gets the IncludeCSNP property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IncludeCSNP
        {
            get
            {
                return _includeCSNP;
            }

            // Same steps for a "C" variant: the flag is mirrored, AddSNP or RemoveSNP is called,
            // then HandleSNPChanged runs.
            set
            {
                if (_includeCSNP == value)
                {
                    return;
                }

                _includeCSNP = value;

                SelectedAminoAcidViewModel.IncludeCSNP = value;
                if (_includeCSNP)
                {
                    SelectedAminoAcidViewModel.AddSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "C");
                   
                }
                else
                {
                    SelectedAminoAcidViewModel.RemoveSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "C");
                }
                RaisePropertyChanged(IncludeCSNPPropertyName);
                HandleSNPChanged();
            }
        }

        /// <summary>
        /// The <see cref="IncludeDSNP" /> property's name.
        /// </summary>
        public const string IncludeDSNPPropertyName = "IncludeDSNP";

        private bool _includeDSNP;

        /// <summary>
        /// Gets the IncludeDSNP property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IncludeDSNP
        {
            get
            {
                return _includeDSNP;
            }

            // Same steps for a "D" variant on the selected residue.
            set
            {
                if (_includeDSNP == value)
                {
                    return;
                }

                _includeDSNP = value;

                SelectedAminoAcidViewModel.IncludeDSNP = value;
                if (_includeDSNP)
                {
                    SelectedAminoAcidViewModel.AddSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "D");
                }
                else
                {
                    SelectedAminoAcidViewModel.RemoveSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "D");
                }
                RaisePropertyChanged(IncludeDSNPPropertyName);
                HandleSNPChanged();
            }
        }

        /// <summary>
        /// THe <see cref="IncludeESNP" /> property's name.
        /// </summary>
        public const string IncludeESNPPropertyName = "IncludeESNP";

        private bool _includeESNP;

        /// <summary>
        /// Gets the IncludeESNP property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IncludeESNP
        {
            get
            {
                return _includeESNP;
            }

            // Same steps for an "E" variant; the brush and count are refreshed last.
            set
            {
                if (_includeESNP == value)
                {
                    return;
                }

                _includeESNP = value;

                SelectedAminoAcidViewModel.IncludeESNP = value;
                if (_includeESNP)
                {
                    SelectedAminoAcidViewModel.AddSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "E");
                }
                else
                {
                    SelectedAminoAcidViewModel.RemoveSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "E");
                }

                RaisePropertyChanged(IncludeESNPPropertyName);
                HandleSNPChanged();
            }
        }

        /// <summary>
        /// The <see cref="IncludeFSNP" /> property's name.
        /// </summary>
        public const string IncludeFSNPPropertyName = "IncludeFSNP";

        private bool _includeFSNP;


        /// <summary>
        /// Gets the IncludeFSNP property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IncludeFSNP
        {
            get
            {
                return _includeFSNP;
            }

            // Same steps for an "F" variant on the selected residue.
            set
            {
                if (_includeFSNP == value)
                {
                    return;
                }

                _includeFSNP = value;
                SelectedAminoAcidViewModel.IncludeFSNP = value;
                if (_includeFSNP)
                {
                    SelectedAminoAcidViewModel.AddSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "F");
                }
                else
                {
                    SelectedAminoAcidViewModel.RemoveSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "F");
                }

                RaisePropertyChanged(IncludeFSNPPropertyName);
                HandleSNPChanged();
            }
        }

        /// <summary>
        /// The <see cref="IncludeGSNP" /> property's name.
        /// </summary>
        public const string IncludeGSNPPropertyName = "IncludeGSNP";

        private bool _includeGSNP;

        /// <summary>
        /// Gets the IncludeGSNP property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IncludeGSNP
        {
            get
            {
                return _includeGSNP;
            }

            // Same steps for a "G" variant on the selected residue.
            set
            {
                if (_includeGSNP == value)
                {
                    return;
                }

                _includeGSNP = value;

                SelectedAminoAcidViewModel.IncludeGSNP = value;
                if (_includeGSNP)
                {
                    SelectedAminoAcidViewModel.AddSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "G");
                }
                else
                {
                    SelectedAminoAcidViewModel.RemoveSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "G");
                }

                RaisePropertyChanged(IncludeGSNPPropertyName);
                HandleSNPChanged();
            }
        }

        /// <summary>
        /// The <see cref="IncludeHSNP" /> property's name.
        /// </summary>
        public const string IncludeHSNPPropertyName = "IncludeHSNP";

        private bool _includeHSNP;

        /// <summary>
        /// Gets the IncludeHSNP property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IncludeHSNP
        {
            get
            {
                return _includeHSNP;
            }

            // Same steps for an "H" variant on the selected residue.
            set
            {
                if (_includeHSNP == value)
                {
                    return;
                }

                _includeHSNP = value;

                SelectedAminoAcidViewModel.IncludeHSNP = value;
                if (_includeHSNP)
                {
                    SelectedAminoAcidViewModel.AddSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "H");
                }
                else
                {
                    SelectedAminoAcidViewModel.RemoveSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "H");
                }
                RaisePropertyChanged(IncludeHSNPPropertyName);
                HandleSNPChanged();
            }
        }

        /// <summary>
        /// The <see cref="IncludeISNP" /> property's name.
        /// </summary>
        public const string IncludeISNPPropertyName = "IncludeISNP";

        private bool _includeISNP;

        /// <summary>
        /// Gets the IncludeISNP property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IncludeISNP
        {
            get
            {
                return _includeISNP;
            }

            // Same steps for an "I" variant on the selected residue.
            set
            {
                if (_includeISNP == value)
                {
                    return;
                }

                _includeISNP = value;

                SelectedAminoAcidViewModel.IncludeISNP = value;
                if (_includeISNP)
                {
                    SelectedAminoAcidViewModel.AddSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "I");
                }
                else
                {
                    SelectedAminoAcidViewModel.RemoveSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "I");
                }
                RaisePropertyChanged(IncludeISNPPropertyName);
                HandleSNPChanged();
            }
        }

        /// <summary>
        /// The <see cref="IncludeKSNP" /> property's name.
        /// </summary>
        public const string IncludeKSNPPropertyName = "IncludeKSNP";

        private bool _includeKSNP;

        /// <summary>
        /// Gets the IncludeKSNP property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IncludeKSNP
        {
            get
            {
                return _includeKSNP;
            }

            // Same steps for a "K" variant on the selected residue.
            set
            {
                if (_includeKSNP == value)
                {
                    return;
                }

                _includeKSNP = value;

                SelectedAminoAcidViewModel.IncludeKSNP = value;
                if (_includeKSNP)
                {
                    SelectedAminoAcidViewModel.AddSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "K");
                }
                else
                {
                    SelectedAminoAcidViewModel.RemoveSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "K");
                }

                RaisePropertyChanged(IncludeKSNPPropertyName);
                HandleSNPChanged();
            }
        }

        /// <summary>
        /// The <see cref="IncludeLSNP" /> property's name.
        /// </summary>
        public const string IncludeLSNPPropertyName = "IncludeLSNP";

        private bool _includeLSNP;

        /// <summary>
        /// Gets the IncludeLSNP property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IncludeLSNP
        {
            get
            {
                return _includeLSNP;
            }

            // Same steps for an "L" variant on the selected residue.
            set
            {
                if (_includeLSNP == value)
                {
                    return;
                }

                _includeLSNP = value;

                SelectedAminoAcidViewModel.IncludeLSNP = value;
                if (_includeLSNP)
                {
                    SelectedAminoAcidViewModel.AddSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "L");
                }
                else
                {
                    SelectedAminoAcidViewModel.RemoveSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "L");
                }

                RaisePropertyChanged(IncludeLSNPPropertyName);
                HandleSNPChanged();
            }
        }

        /// <summary>
        /// The <see cref="IncludeMSNP" /> property's name.
        /// </summary>
        public const string IncludeMSNPPropertyName = "IncludeMSNP";

        private bool _includeMSNP;

        /// <summary>
        /// Gets the IncludeMSNP property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IncludeMSNP
        {
            get
            {
                return _includeMSNP;
            }

            // Same steps for an "M" variant. This changes the variant factor of ProteoformCount;
            // only a leading 'M' in the sequence affects the doubling.
            set
            {
                if (_includeMSNP == value)
                {
                    return;
                }

                _includeMSNP = value;

                SelectedAminoAcidViewModel.IncludeMSNP = value;
                if (_includeMSNP)
                {
                    SelectedAminoAcidViewModel.AddSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "M");
                }
                else
                {
                    SelectedAminoAcidViewModel.RemoveSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "M");
                }

                RaisePropertyChanged(IncludeMSNPPropertyName);
                HandleSNPChanged();
            }
        }

        /// <summary>
        /// The <see cref="IncludeNSNP" /> property's name.
        /// </summary>
        public const string IncludeNSNPPropertyName = "IncludeNSNP";

        private bool _includeNSNP;


        /// <summary>
        /// Gets the IncludeNSNP property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IncludeNSNP
        {
            get
            {
                return _includeNSNP;
            }

            // Same steps for an "N" variant on the selected residue.
            set
            {
                if (_includeNSNP == value)
                {
                    return;
                }

                _includeNSNP = value;
                SelectedAminoAcidViewModel.IncludeNSNP = value;
                if (_includeNSNP)
                {
                    SelectedAminoAcidViewModel.AddSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "N");
                }
                else
                {
                    SelectedAminoAcidViewModel.RemoveSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "N");
                }

                RaisePropertyChanged(IncludeNSNPPropertyName);
                HandleSNPChanged();
            }
        }

        /// <summary>
        /// The <see cref="IncludeOSNP" /> property's name.
        /// </summary>
        public const string IncludeOSNPPropertyName = "IncludeOSNP";

        private bool _includeOSNP;

        /// <summary>
        /// Gets the IncludeOSNP property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IncludeOSNP
        {
            get
            {
                return _includeOSNP;
            }

            // Same steps for an "O" variant on the selected residue.
            set
            {
                if (_includeOSNP == value)
                {
                    return;
                }

                _includeOSNP = value;

                SelectedAminoAcidViewModel.IncludeOSNP = value;
                if (_includeOSNP)
                {
                    SelectedAminoAcidViewModel.AddSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "O");
                }
                else
                {
                    SelectedAminoAcidViewModel.RemoveSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "O");
                }

                RaisePropertyChanged(IncludeOSNPPropertyName);
                HandleSNPChanged();
            }
        }

        /// <summary>
        /// The <see cref="IncludePSNP" /> property's name.
        /// </summary>
        public const string IncludePSNPPropertyName = "IncludePSNP";

        private bool _includePSNP;

        /// <summary>
        /// Gets the IncludePSNP property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IncludePSNP
        {
            get
            {
                return _includePSNP;
            }

            // Same steps for a "P" variant on the selected residue.
            set
            {
                if (_includePSNP == value)
                {
                    return;
                }

                _includePSNP = value;

                SelectedAminoAcidViewModel.IncludePSNP = value;
                if (_includePSNP)
                {
                    SelectedAminoAcidViewModel.AddSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "P");
                }
                else
                {
                    SelectedAminoAcidViewModel.RemoveSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "P");
                }

                RaisePropertyChanged(IncludePSNPPropertyName);
                HandleSNPChanged();
            }
        }

        /// <summary>
        /// The <see cref="IncludeQSNP" /> property's name.
        /// </summary>
        public const string IncludeQSNPPropertyName = "IncludeQSNP";

        private bool _includeQSNP;

        /// <summary>
        /// Gets the IncludeQSNP property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IncludeQSNP
        {
            get
            {
                return _includeQSNP;
            }

            // Same steps for a "Q" variant on the selected residue.
            set
            {
                if (_includeQSNP == value)
                {
                    return;
                }

                _includeQSNP = value;

                SelectedAminoAcidViewModel.IncludeQSNP = value;
                if (_includeQSNP)
                {
                    SelectedAminoAcidViewModel.AddSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "Q");
                }
                else
                {
                    SelectedAminoAcidViewModel.RemoveSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "Q");
                }
                RaisePropertyChanged(IncludeQSNPPropertyName);
                HandleSNPChanged();
            }
        }

        /// <summary>
        /// The <see cref="IncludeRSNP" /> property's name.
        /// </summary>
        public const string IncludeRSNPPropertyName = "IncludeRSNP";

        private bool _includeRSNP;

        /// <summary>
        /// Gets the IncludeRSNP property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IncludeRSNP
        {
            get
            {
                return _includeRSNP;
            }

            // Same steps for an "R" variant on the selected residue.
            set
            {
                if (_includeRSNP == value)
                {
                    return;
                }

                _includeRSNP = value;

                SelectedAminoAcidViewModel.IncludeRSNP = value;
                if (_includeRSNP)
                {
                    SelectedAminoAcidViewModel.AddSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "R");
                }
                else
                {
                    SelectedAminoAcidViewModel.RemoveSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "R");
                }

                RaisePropertyChanged(IncludeRSNPPropertyName);
                HandleSNPChanged();
            }
        }

        /// <summary>
        /// The <see cref="IncludeSSNP" /> property's name.
        /// </summary>
        public const string IncludeSSNPPropertyName = "IncludeSSNP";

        private bool _includeSSNP;


        /// <summary>
        /// Gets the IncludeSSNP property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IncludeSSNP
        {
            get
            {
                return _includeSSNP;
            }

            // Same steps for an "S" variant on the selected residue.
            set
            {
                if (_includeSSNP == value)
                {
                    return;
                }

                _includeSSNP = value;
                SelectedAminoAcidViewModel.IncludeSSNP = value;
                if (_includeSSNP)
                {
                    SelectedAminoAcidViewModel.AddSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "S");
                }
                else
                {
                    SelectedAminoAcidViewModel.RemoveSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "S");
                }

                RaisePropertyChanged(IncludeSSNPPropertyName);
                HandleSNPChanged();
            }
        }

        /// <summary>
        /// The <see cref="IncludeTSNP" /> property's name.
        /// </summary>
        public const string IncludeTSNPPropertyName = "IncludeTSNP";

        private bool _includeTSNP;

        /// <summary>
        /// Gets the IncludeTSNP property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IncludeTSNP
        {
            get
            {
                return _includeTSNP;
            }

            // Same steps for a "T" variant on the selected residue.
            set
            {
                if (_includeTSNP == value)
                {
                    return;
                }

                _includeTSNP = value;

                SelectedAminoAcidViewModel.IncludeTSNP = value;
                if (_includeTSNP)
                {
                    SelectedAminoAcidViewModel.AddSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "T");
                }
                else
                {
                    SelectedAminoAcidViewModel.RemoveSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "T");
                }
                RaisePropertyChanged(IncludeTSNPPropertyName);
                HandleSNPChanged();
            }
        }

        /// <summary>
        /// The <see cref="IncludeUSNP" /> property's name.
        /// </summary>
        public const string IncludeUSNPPropertyName = "IncludeUSNP";

        private bool _includeUSNP;

        /// <summary>
        /// Gets the IncludeUSNP property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IncludeUSNP
        {
            get
            {
                return _includeUSNP;
            }

            // Same steps for a "U" variant on the selected residue.
            set
            {
                if (_includeUSNP == value)
                {
                    return;
                }

                _includeUSNP = value;

                SelectedAminoAcidViewModel.IncludeUSNP = value;
                if (_includeUSNP)
                {
                    SelectedAminoAcidViewModel.AddSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "U");
                }
                else
                {
                    SelectedAminoAcidViewModel.RemoveSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "U");
                }
                RaisePropertyChanged(IncludeUSNPPropertyName);
                HandleSNPChanged();
            }
        }

        /// <summary>
        /// The <see cref="IncludeVSNP" /> property's name.
        /// </summary>
        public const string IncludeVSNPPropertyName = "IncludeVSNP";

        private bool _includeVSNP;


        /// <summary>
        /// Gets the IncludeVSNP property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IncludeVSNP
        {
            get
            {
                return _includeVSNP;
            }

            // Same steps for a "V" variant on the selected residue.
            set
            {
                if (_includeVSNP == value)
                {
                    return;
                }

                _includeVSNP = value;
                SelectedAminoAcidViewModel.IncludeVSNP = value;
                if (_includeVSNP)
                {
                    SelectedAminoAcidViewModel.AddSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "V");
                }
                else
                {
                    SelectedAminoAcidViewModel.RemoveSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "V");
                }
                RaisePropertyChanged(IncludeVSNPPropertyName);
                HandleSNPChanged();
            }
        }

        /// <summary>
        /// The <see cref="IncludeWSNP" /> property's name.
        /// </summary>
        public const string IncludeWSNPPropertyName = "IncludeWSNP";

        private bool _includeWSNP;

        /// <summary>
        /// Gets the IncludeWSNP property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IncludeWSNP
        {
            get
            {
                return _includeWSNP;
            }

            // Same steps for a "W" variant on the selected residue.
            set
            {
                if (_includeWSNP == value)
                {
                    return;
                }

                _includeWSNP = value;
                SelectedAminoAcidViewModel.IncludeWSNP = value;
                if (_includeWSNP)
                {
                    SelectedAminoAcidViewModel.AddSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "W");
                }
                else
                {
                    SelectedAminoAcidViewModel.RemoveSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "W");
                }

                RaisePropertyChanged(IncludeWSNPPropertyName);
                HandleSNPChanged();
            }
        }

        /// <summary>
        /// The <see cref="IncludeYSNP" /> property's name.
        /// </summary>
        public const string IncludeYSNPPropertyName = "IncludeYSNP";

        private bool _includeYSNP;


        /// <summary>
        /// Gets the IncludeYSNP property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IncludeYSNP
        {
            get
            {
                return _includeYSNP;
            }

            // Same steps for a "Y" variant on the selected residue.
            set
            {
                if (_includeYSNP == value)
                {
                    return;
                }

                _includeYSNP = value;
                SelectedAminoAcidViewModel.IncludeYSNP = value;
                if (_includeYSNP)
                {
                    SelectedAminoAcidViewModel.AddSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "Y");
                }
                else
                {
                    SelectedAminoAcidViewModel.RemoveSNP(SelectedAminoAcidViewModel.Index, SelectedAminoAcidViewModel.Symbol, "Y");
                }


                RaisePropertyChanged(IncludeYSNPPropertyName);
                HandleSNPChanged();
            }
        }

        /// <summary>
        /// The <see cref="CanAddCustomMassModification" /> property's name.
        /// </summary>
        public const string CanAddCustomMassModificationPropertyName = "CanAddCustomMassModification";

        private bool _canAddCustomMassModification;

        /// <summary>
        /// Gets the CanAddCustomMassModification property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool CanAddCustomMassModification
        {
            get
            {
                return _canAddCustomMassModification;
            }

            set
            {
                if (_canAddCustomMassModification == value)
                {
                    return;
                }

                _canAddCustomMassModification = value;
                RaisePropertyChanged(CanAddCustomMassModificationPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="ProteoformCount" /> property's name.
        /// </summary>
        public const string ProteoformCountPropertyName = "ProteoformCount";

        private BigInteger _proteoformCount;

        /// <summary>
        /// Gets the ProteoformCount property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public BigInteger ProteoformCount
        {
            get
            {
                return _proteoformCount;
            }

            // Also derives ProteoformDisplayCount. Values below 1000 show in full, and larger ones
            // in a one-decimal exponent form: 999 shows as "999" and 1500 as "1.5 E3".
            set
            {
                if (_proteoformCount == value)
                {
                    return;
                }

                _proteoformCount = value;
                if (_proteoformCount < 1000)
                {
                    ProteoformDisplayCount = _proteoformCount.ToString();
                }
                else
                {
                    ProteoformDisplayCount = _proteoformCount.ToString("0.# E0");
                }
                RaisePropertyChanged(ProteoformCountPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="ProteoformDisplayCount" /> property's name.
        /// </summary>
        public const string ProteoformDisplayCountPropertyName = "ProteoformDisplayCount";

        /// <summary>
        /// Text form of ProteoformCount, written only by that property's setter.
        /// </summary>
        private string _proteoformDisplayCount;

        /// <summary>
        /// Gets the ProteoformDisplayCount property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string ProteoformDisplayCount
        {
            get
            {
                return _proteoformDisplayCount;
            }

            set
            {
                if (_proteoformDisplayCount == value)
                {
                    return;
                }

                _proteoformDisplayCount = value;
                RaisePropertyChanged(ProteoformDisplayCountPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="RangeModificationViewModels" /> property's name.
        /// </summary>
        public const string RangeModificationViewModelsPropertyName = "RangeModificationViewModels";

        /// <summary>
        /// Created by the range setup methods. A non-null value stops the build methods from
        /// recreating it.
        /// </summary>
        private List<RangeModificationViewModel> _rangeModificationViewModels;

        /// <summary>
        /// Gets the RangeModificationViewModels property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public List<RangeModificationViewModel> RangeModificationViewModels
        {
            get
            {
                return _rangeModificationViewModels;
            }

            set
            {
                if (_rangeModificationViewModels == value)
                {
                    return;
                }

                _rangeModificationViewModels = value;
                RaisePropertyChanged(RangeModificationViewModelsPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="RangeModificationsForSelection" /> property's name.
        /// </summary>
        public const string RangeModificationsForSelectionPropertyName = "RangeModificationsForSelection";

        /// <summary>
        /// Rebuilt as a copy of RangeModificationViewModels by the build and selection methods, and
        /// set to null when no view model is selected.
        /// </summary>
        private ObservableCollection<RangeModificationViewModel> _rangeModificationsForSelection;

        /// <summary>
        /// Gets the RangeModificationsForSelection property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<RangeModificationViewModel> RangeModificationsForSelection
        {
            get
            {
                return _rangeModificationsForSelection;
            }

            set
            {
                if (_rangeModificationsForSelection == value)
                {
                    return;
                }

                _rangeModificationsForSelection = value;
                RaisePropertyChanged(RangeModificationsForSelectionPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="EndogenousCleavages" /> property's name.
        /// </summary>
        public const string EndogenousCleavagesPropertyName = "EndogenousCleavages";

        /// <summary>
        /// Filled by SetRangeModificationViewModels. It is created only when null, so repeated
        /// range setups append to it.
        /// </summary>
        private ObservableCollection<RangeModificationViewModel> _endogenousCleavages;

        /// <summary>
        /// Gets the EndogenousCleavages property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<RangeModificationViewModel> EndogenousCleavages
        {
            get
            {
                return _endogenousCleavages;
            }

            set
            {
                if (_endogenousCleavages == value)
                {
                    return;
                }

                _endogenousCleavages = value;
                RaisePropertyChanged(EndogenousCleavagesPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="SelectedEndogenousCleavage" /> property's name.
        /// </summary>
        public const string SelectedEndogenousCleavagePropertyName = "SelectedEndogenousCleavage";

        private RangeModificationViewModel _selectedEndogenousCleavage;

        /// <summary>
        /// Gets the SelectedEndogenousCleavage property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public RangeModificationViewModel SelectedEndogenousCleavage
        {
            get
            {
                return _selectedEndogenousCleavage;
            }

            set
            {
                if (_selectedEndogenousCleavage == value)
                {
                    return;
                }

                _selectedEndogenousCleavage = value;
                RaisePropertyChanged(SelectedEndogenousCleavagePropertyName);
            }
        }

        /// <summary>
        /// The <see cref="DisulfideBonds" /> property's name.
        /// </summary>
        public const string DisulfideBondsPropertyName = "DisulfideBonds";

        /// <summary>
        /// Filled by both range setup methods from entries whose type name is "DisulfideBond". It
        /// is created only when null, so repeated setups append to it.
        /// </summary>
        private ObservableCollection<RangeModificationViewModel> _disulfideBonds;

        /// <summary>
        /// Gets the DisulfideBonds property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<RangeModificationViewModel> DisulfideBonds
        {
            get
            {
                return _disulfideBonds;
            }

            set
            {
                if (_disulfideBonds == value)
                {
                    return;
                }

                _disulfideBonds = value;
                RaisePropertyChanged(DisulfideBondsPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="SelectedDisulfideBond" /> property's name.
        /// </summary>
        public const string SelectedDisulfideBondPropertyName = "SelectedDisulfideBond";

        private RangeModificationViewModel _selectedDisulfideBond;

        /// <summary>
        /// Gets the SelectedDisulfideBond property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public RangeModificationViewModel SelectedDisulfideBond
        {
            get
            {
                return _selectedDisulfideBond;
            }

            set
            {
                if (_selectedDisulfideBond == value)
                {
                    return;
                }

                _selectedDisulfideBond = value;
                RaisePropertyChanged(SelectedDisulfideBondPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="ProteinAnnotatorProteinIsoform" /> property's name.
        /// </summary>
        public const string ProteinAnnotatorProteinIsoformPropertyName = "ProteinAnnotatorProteinIsoform";

        /// <summary>
        /// Source of range features for the isoform path and of the accession shown in range
        /// warnings. It must be set before SetIsoformViewModelSequenceDisplayInfo first runs.
        /// </summary>
        private ProteinIsoform _proteinAnnotatorProteinIsoform;

        /// <summary>
        /// Gets the ProteinAnnotatorProteinIsoform property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ProteinIsoform ProteinAnnotatorProteinIsoform
        {
            get
            {
                return _proteinAnnotatorProteinIsoform;
            }

            set
            {
                if (_proteinAnnotatorProteinIsoform == value)
                {
                    return;
                }

                _proteinAnnotatorProteinIsoform = value;

                RaisePropertyChanged(ProteinAnnotatorProteinIsoformPropertyName);
            }
        }
    }
}
