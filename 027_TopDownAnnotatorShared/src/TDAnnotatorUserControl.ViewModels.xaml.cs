/*
 * Handles changes to the isoform list, the proteoform list and the selected proteoform, and builds
 * new isoforms and proteoforms from a dialog. When an isoform collection arrives, the code moves
 * the cached property-changed handler from the old items to the new ones. It then reads
 * single-residue modification features from each isoform into the static
 * _inputFileModsPerAminoAcid map and merges them into _activeFeatureSetModsPerAminoAcid. Last, it
 * replaces the static _currentIsoformViewModels list and selects its first entry. Both maps are
 * keyed by residue letter and shared by every call, so the order matters: feature loading runs
 * before the merge, and the merge runs before selection. The selection callback reads the same
 * maps to build sequence display info and to total proteoform counts over the current isoforms.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Numerics;
using System.Windows;
using System.Windows.Input;
using TopDown.Biochemistry;
using TopDown.Proteomics;
using TopDown.Annotator.Shared.ViewModels;
using Syncfusion.UI.Xaml.Grid;
using TopDown.Annotator.Shared.Dialogs;
using Syncfusion.SfSkinManager;
using TopDownProteomics.Chemistry;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using TopDown.Tools;

namespace TopDown.Annotator.Shared
{
    /// <summary>
    /// Interaction logic for TDAnnotatorUserControl.xaml
    /// </summary>
    public partial class TDAnnotatorUserControl : UserControl
    {
        #region Private Methods

        /// <summary>
        /// Determines what action to take when the dependency property for isoforms changes.
        /// </summary>
        private static void IsoformViewModelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static, so the instance comes from d; every later call that goes
            // through control depends on d being this control type.
            TDAnnotatorUserControl control = d as TDAnnotatorUserControl;
            IList<IsoformViewModel> newIsoforms = e.NewValue as IList<IsoformViewModel>;
            // FirstIsoformViewModels is created on first use.
            if (FirstIsoformViewModels == null)
            {
                FirstIsoformViewModels = [];
            }

            // Snapshots the first non-empty assignment into FirstIsoformViewModels and seeds the
            // current list. If the first assignment is an empty list the count stays 0, so the
            // next assignment is snapshotted instead. Once the snapshot holds items, later
            // assignments leave it alone.
            if (FirstIsoformViewModels.Count == 0)
            {
                FirstIsoformViewModels.AddRange(newIsoforms);
                _currentIsoformViewModels.Clear();
                _currentIsoformViewModels.AddRange(newIsoforms);
            }

            // Everything below runs only when EnsureRequirementsSet returns true. The role-list
            // dictionary is loaded once, and the flag is set only after the load returns.
            if (EnsureRequirementsSet())
            {
                if (!AminoAcidModificationRoleListDictionaryLoaded)
                {
                    LoadAminoAcidModificationRoleListDictionary();
                    AminoAcidModificationRoleListDictionaryLoaded = true;
                }

                // Each nested try reports its own failure in a message box and lets the next step
                // run. One bad step therefore does not stop the later steps.
                try
                {
                    try
                    {
                        try
                        {
                            // Removal works only because GetIsoformPropertyChangedHandler returns
                            // the same cached delegate that was added earlier; a new lambda would
                            // not match and would leave the old subscription in place.
                            if (e.OldValue is IEnumerable<IsoformViewModel> oldIso)
                            {
                                foreach (IsoformViewModel isoform in oldIso)
                                {
                                    isoform.PropertyChanged -= control.GetIsoformPropertyChangedHandler();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            System.Windows.MessageBox.Show("Error while removing handlers.");
                            System.Windows.MessageBox.Show(ex.Message);
                        }

                        try
                        {
                            // Subscribes every isoform in the new value with the shared cached
                            // handler, so later isoform property changes reach this control.
                            if (e.NewValue is IEnumerable<IsoformViewModel> newIso)
                            {
                                foreach (IsoformViewModel isoform in newIso)
                                {
                                    isoform.PropertyChanged += control.GetIsoformPropertyChangedHandler();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            System.Windows.MessageBox.Show("Error while adding handlers.");
                            System.Windows.MessageBox.Show(ex.Message);
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show("Error while editing handlers.");
                        System.Windows.MessageBox.Show(ex.Message);
                    }

                    // Feature loading, merging and selection need an IList. A plain enumerable
                    // gets handlers but none of the steps below.
                    if (e.NewValue is IList<IsoformViewModel> newIsoformViewModels)
                    {
                        try
                        {
                            // A failure on one isoform is reported with its accession number, and
                            // the loop goes on to the next isoform.
                            foreach (IsoformViewModel isoform in newIsoformViewModels)
                            {
                                try
                                {
                                    LoadModificationsFromInputFile(isoform.ProteinAnnotatorProteinIsoform, _provider);
                                }
                                catch (Exception)
                                {
                                    System.Windows.MessageBox.Show("Error loading PTMs from input file: " + isoform.ProteinAnnotatorProteinIsoform.AccessionNumber + ".");
                                }
                            }
                        }
                        catch (Exception)
                        {
                            System.Windows.MessageBox.Show("Error global loading PTMs from input file.");
                        }

                        // For each residue key present in both maps, input-file modifications
                        // missing from the active list are appended to it. Matching uses
                        // ModificationId_ModificationSetId. Example: active list for key 2 holds
                        // "5_1", input list holds "5_1", "7_1", "7_1"; only one "7_1" is appended.
                        foreach (KeyValuePair<int, List<PointModificationRoleViewModel>> kvp in _activeFeatureSetModsPerAminoAcid)
                        {
                            foreach (KeyValuePair<int, List<PointModificationRoleViewModel>> entry in _inputFileModsPerAminoAcid)
                            {
                                if (kvp.Key == entry.Key)
                                {
                                    // mods holds the keys already in the active list; temp keeps
                                    // the first input-file modification for each key, so
                                    // duplicates in the input list collapse.
                                    HashSet<String> mods = new();
                                    Dictionary<String, PointModificationRoleViewModel> temp = new();

                                    foreach (PointModificationRoleViewModel mod in kvp.Value)
                                    {
                                        mods.Add($"{mod.Modification.ModificationId}_{mod.Modification.ModificationSetId}");
                                    }

                                    foreach (PointModificationRoleViewModel mod in entry.Value)
                                    {
                                        if (!temp.ContainsKey($"{mod.Modification.ModificationId}_{mod.Modification.ModificationSetId}"))
                                        {
                                            temp.Add($"{mod.Modification.ModificationId}_{mod.Modification.ModificationSetId}", mod);
                                        }
                                    }

                                    try
                                    {
                                        foreach (var pair in temp)
                                        {
                                            if (!mods.Contains(pair.Key))
                                            {
                                                (kvp.Value).Add(pair.Value);
                                                // Recording the key keeps mods in step with the list
                                                // being extended.
                                                mods.Add(pair.Key);
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        System.Windows.MessageBox.Show("Error adding PTMs to active feature set.");
                                        System.Windows.MessageBox.Show(ex.Message);
                                    }
                                }
                            }
                        }

                        try
                        {
                            // The shared list is cleared and refilled in place rather than
                            // replaced, so anything holding this list object sees the new
                            // contents.
                            _currentIsoformViewModels.Clear();
                            _currentIsoformViewModels.AddRange(newIsoformViewModels);

                            // The grid's selected item is read here, but the value is not used.
                            control.GetSelectedItem();
                            
                            // The first isoform becomes selected. With no isoforms, the global
                            // counts are set to zero, because no selection will recompute them.
                            if (_currentIsoformViewModels.Count > 0)
                            {
                                ((TDAnnotatorUserControl)d).SelectedIsoformViewModel = _currentIsoformViewModels.First();
                            }
                            else
                            {
                                control.SetGlobalProteoformCount(0);
                                control.SetGlobalExpandedProteoformCount(0);
                            }
                        }
                        catch (Exception ex)
                        {
                            System.Windows.MessageBox.Show("Error setting selected isoform.");
                            System.Windows.MessageBox.Show(ex.Message);
                        }
                    }

                    // Set whenever this outer try gets this far, even when inner steps failed and
                    // reported errors.
                    IsoformViewModelsLoaded = true;
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show("Error changing selected isoform.");
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Determines what action to take when the dependency property for selection item properties change.
        /// </summary>
        private static void SelectedProteoformViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // newProteo is null when the selection is cleared; then nothing below runs and the
            // global counts keep their values.
            TDAnnotatorUserControl control = d as TDAnnotatorUserControl;
            ProteoformViewModel newProteo = e.NewValue as ProteoformViewModel;
            try
            {
                if (newProteo != null)
                {
                    // Display info is built lazily on the first selection. It uses the shared
                    // point, N-terminal and C-terminal active feature-set maps, so those maps
                    // should already hold their merged state.
                    if (newProteo.SequenceDisplayInfo == null)
                    {
                        newProteo.SetProteoformViewModelSequenceDisplayInfo(newProteo.Sequence, newProteo.Modifications, newProteo.Disulfides, _provider,
                            _activeFeatureSetModsPerAminoAcid, _activeNTermFeatureSetModsPerAminoAcid, _activeCTermFeatureSetModsPerAminoAcid,
                            false, newProteo.NTermModifications, newProteo.CTermModifications);
                    }

                    // With no selected residue yet, the first residue of the sequence is selected
                    // and stored as the selected amino acid.
                    if (newProteo.SelectedAminoAcid == null)
                    {
                        newProteo.SequenceDisplayInfo.Sequence[0].IsSelected = true;
                        newProteo.SelectedAminoAcid = newProteo.SequenceDisplayInfo.Sequence[0];
                    }
                    else
                    {
                        // IonNumber is 1-based, so it is shifted to a 0-based index; IonNumber 3
                        // reads AminoAcidViewModels[2].
                        AminoAcidViewModel curAminoAcidViewModel = newProteo.AminoAcidViewModels[newProteo.SelectedAminoAcid.IonNumber - 1];

                        // Modifications and custom modifications flagged IsSelected are added
                        // again into the residue's selected collections, so the selection panels
                        // reflect the flags.
                        if (curAminoAcidViewModel.ModificationsForSelection != null)
                        {
                            foreach (PointModificationRoleViewModel mod in curAminoAcidViewModel.ModificationsForSelection)
                            {
                                if (mod.IsSelected)
                                {
                                    curAminoAcidViewModel.SelectedModificationsCollection.Add(mod);
                                }
                            }
                        }

                        if (curAminoAcidViewModel.CustomModificationCollection != null)
                        {
                            foreach (CustomModificationViewModel customMod in curAminoAcidViewModel.CustomModificationCollection)
                            {
                                if (customMod.IsSelected)
                                {
                                    curAminoAcidViewModel.SelectedCustomModificationCollection.Add(customMod);
                                }
                            }
                        }

                        // The loop below recomputes the modification brush for every position and
                        // leaves only IonNumber - 1 selected. It reads AminoAcidViewModels by the
                        // same index, so that list must be at least as long as the displayed
                        // sequence.
                        newProteo.SequenceDisplayInfo.Sequence[0].IsSelected = false;

                        for (int i = 0; i < newProteo.SequenceDisplayInfo.Sequence.Count; i++)
                        {
                            newProteo.SequenceDisplayInfo.Sequence[i].ModificationBrush = newProteo.GetLinearGradientBrush(newProteo.AminoAcidViewModels[i]);
                            if (i == newProteo.SelectedAminoAcid.IonNumber - 1)
                            {
                                newProteo.SequenceDisplayInfo.Sequence[i].IsSelected = true;
                            }
                            else
                            {
                                newProteo.SequenceDisplayInfo.Sequence[i].IsSelected = false;
                            }
                        }
                    }

                    // BigInteger accumulates counts without overflow. ProteoformCount is summed
                    // for every current isoform, while the expanded count adds only built
                    // ProteoformViewModels. Example: counts 10 and 4, where one isoform has 3
                    // built models and the other has null, give 14 and 3.
                    BigInteger globalProteoformCount = 0, globalExpandedProteoformCount = 0;
                    foreach(IsoformViewModel iso in _currentIsoformViewModels)
                    {
                        globalProteoformCount += iso.ProteoformCount;
                        if(iso.ProteoformViewModels != null)
                        {
                            globalExpandedProteoformCount += iso.ProteoformViewModels.Count;
                        }
                    }

                    control.SetGlobalProteoformCount(globalProteoformCount);
                    control.SetGlobalExpandedProteoformCount(globalExpandedProteoformCount);
                }
            }
            catch (Exception)
            {
                // Any failure above lands here and is reported with the proteoform's modification
                // hash.
                System.Windows.MessageBox.Show("Error loading: " + newProteo.ModificationHash);
            }
        }

        /// <summary>
        /// Determines what action to take when the dependency property for proteoforms changes.
        /// </summary>
        private static void ProteoformViewModelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The provider is queried before anything else runs; its return value is not kept.
            _provider.GetModifications();

            TDAnnotatorUserControl control = d as TDAnnotatorUserControl;
            try
            {
                try
                {
                    try
                    {
                        // Same handler swap as in IsoformViewModelsChanged. Old and new values are
                        // matched as isoform enumerables, so values of other types skip these
                        // steps.
                        if (e.OldValue is IEnumerable<IsoformViewModel> oldIso)
                        {
                            foreach (IsoformViewModel isoform in oldIso)
                            {
                                isoform.PropertyChanged -= control.GetIsoformPropertyChangedHandler();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show("Error while removing handlers.");
                        System.Windows.MessageBox.Show(ex.Message);
                    }

                    try
                    {
                        if (e.NewValue is IEnumerable<IsoformViewModel> newIso)
                        {
                            foreach (IsoformViewModel isoform in newIso)
                            {
                                isoform.PropertyChanged += control.GetIsoformPropertyChangedHandler();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show("Error while adding handlers.");
                        System.Windows.MessageBox.Show(ex.Message);
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show("Error while editing handlers.");
                    System.Windows.MessageBox.Show(ex.Message);
                }

                // Same loading, merging and selection as IsoformViewModelsChanged. Unlike that
                // callback, this one does not snapshot FirstIsoformViewModels, does not call
                // EnsureRequirementsSet and does not set IsoformViewModelsLoaded.
                if (e.NewValue is IList<IsoformViewModel> newIsoformViewModels)
                {
                    try
                    {
                        foreach (IsoformViewModel isoform in newIsoformViewModels)
                        {
                            try
                            {
                                LoadModificationsFromInputFile(isoform.ProteinAnnotatorProteinIsoform, _provider);
                            }
                            catch (Exception)
                            {
                                System.Windows.MessageBox.Show("Error loading PTMs from input file: " + isoform.ProteinAnnotatorProteinIsoform.AccessionNumber + ".");
                            }
                        }
                    }
                    catch (Exception)
                    {
                        System.Windows.MessageBox.Show("Error global loading PTMs from input file.");
                    }

                    // Merge by ModificationId_ModificationSetId, identical to the isoform
                    // callback: input-file entries missing from the active list for the same
                    // residue key are appended once.
                    foreach (KeyValuePair<int, List<PointModificationRoleViewModel>> kvp in _activeFeatureSetModsPerAminoAcid)
                    {
                        foreach (KeyValuePair<int, List<PointModificationRoleViewModel>> entry in _inputFileModsPerAminoAcid)
                        {
                            if (kvp.Key == entry.Key)
                            {
                                HashSet<string> mods = new ();
                                Dictionary<string, PointModificationRoleViewModel> temp = new();

                                foreach (PointModificationRoleViewModel mod in kvp.Value)
                                {
                                    mods.Add($"{mod.Modification.ModificationId}_{mod.Modification.ModificationSetId}");
                                }

                                foreach (PointModificationRoleViewModel mod in entry.Value)
                                {
                                    if (!temp.ContainsKey($"{mod.Modification.ModificationId}_{mod.Modification.ModificationSetId}"))
                                    {
                                        temp.Add($"{mod.Modification.ModificationId}_{mod.Modification.ModificationSetId}", mod);
                                    }
                                }

                                try
                                {
                                    foreach (var pair in temp)
                                    {
                                        if (!mods.Contains(pair.Key))
                                        {
                                            (kvp.Value).Add(pair.Value);
                                            mods.Add(pair.Key);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    System.Windows.MessageBox.Show("Error adding PTMs to active feature set.");
                                    System.Windows.MessageBox.Show(ex.Message);
                                }
                            }
                        }
                    }

                    // Shared current list is refilled in place; the first isoform is selected, or
                    // the global counts are zeroed when the list is empty.
                    try
                    {
                        _currentIsoformViewModels.Clear();
                        _currentIsoformViewModels.AddRange(newIsoformViewModels);

                        control.GetSelectedItem();

                        if (_currentIsoformViewModels.Count > 0)
                        {
                            ((TDAnnotatorUserControl)d).SelectedIsoformViewModel = _currentIsoformViewModels.First();
                        }
                        else
                        {
                            control.SetGlobalProteoformCount(0);
                            control.SetGlobalExpandedProteoformCount(0);
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show("Error setting selected isoform.");
                        System.Windows.MessageBox.Show(ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error changing selected isoform.");
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Loads input features for the selected protein.
        /// </summary>
        private static void LoadModificationsFromInputFile(IProteinIsoform isoform, ICoreInformationProvider _provider)
        {
            try 
            {
                // An isoform with null Features adds nothing. Only features that cover one
                // position, have the Modification type, resolve to a modification through the
                // provider and carry a ModificationSetId are used.
                if (isoform.Features != null)
                {
                    foreach (IProteinFeature feature in isoform.Features)
                    {
                        bool singlePoint = feature.StartIndex == feature.EndIndex;
                        bool modification = feature.Type == ProteinFeatureType.Modification;
                        bool hasFeatureSetId = feature.ModificationSetId != null;

                        if (singlePoint && modification)
                        {

                            IModification mod = _provider.GetModification(feature);

                            if (hasFeatureSetId && mod != null)
                            {


                                // The map key is the residue letter's offset from 'A', not the
                                // position; 'C' gives 2 and 'M' gives 12. All positions with the
                                // same residue therefore share one list. StartIndex indexes the
                                // sequence string directly.
                                int aminoAcidSelectionIndex = isoform.Sequence[feature.StartIndex] - 'A';
                                // Input-file entries are marked with the "Inherited" global
                                // selection state.
                                PointModificationRoleViewModel ptmrmvm = new() { Modification = mod, GlobalIsSelectedState = "Inherited" };

                                // The entry is appended to the residue's existing list or starts a
                                // new one. In both branches, an active entry with the same Name is
                                // removed; the callers' merge then appends the input-file entry,
                                // so it takes that entry's place. Single throws if two active
                                // entries share the name, and the outer catch then ends loading
                                // for this isoform.
                                if (_inputFileModsPerAminoAcid.ContainsKey(aminoAcidSelectionIndex))
                                {
                                    _inputFileModsPerAminoAcid[aminoAcidSelectionIndex].Add(ptmrmvm);
                                    if (_activeFeatureSetModsPerAminoAcid.ContainsKey(aminoAcidSelectionIndex) && _activeFeatureSetModsPerAminoAcid[aminoAcidSelectionIndex].Where(r => r.Modification.Name == ptmrmvm.Modification.Name).Any())
                                    {
                                        PointModificationRoleViewModel modificationInActiveSet = _activeFeatureSetModsPerAminoAcid[aminoAcidSelectionIndex].Where(r => r.Modification.Name == ptmrmvm.Modification.Name).Single();
                                        _activeFeatureSetModsPerAminoAcid[aminoAcidSelectionIndex].Remove(modificationInActiveSet);
                                    }
                                }
                                else
                                {
                                    _inputFileModsPerAminoAcid.Add(aminoAcidSelectionIndex, new List<PointModificationRoleViewModel> { ptmrmvm }); 
                                    if (_activeFeatureSetModsPerAminoAcid.ContainsKey(aminoAcidSelectionIndex) && _activeFeatureSetModsPerAminoAcid[aminoAcidSelectionIndex].Where(r => r.Modification.Name == ptmrmvm.Modification.Name).Any())
                                    {
                                        PointModificationRoleViewModel modificationInActiveSet = _activeFeatureSetModsPerAminoAcid[aminoAcidSelectionIndex].Where(r => r.Modification.Name == ptmrmvm.Modification.Name).Single();
                                        _activeFeatureSetModsPerAminoAcid[aminoAcidSelectionIndex].Remove(modificationInActiveSet);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The message interpolates the isoform object itself, so it shows whatever its
                // ToString returns.
                System.Windows.MessageBox.Show($"Error loading features for {isoform}");
            }
        }

        /// <summary>
        /// The lambda is created once and cached in a field, so += and -= in the change callbacks
        /// get the same delegate instance. The closure captures this control.
        /// </summary>
        private PropertyChangedEventHandler GetIsoformPropertyChangedHandler()
        {
            return _isoformViewModelPropertyChangedHandler ??= (s, ev) => IsoformViewModel_PropertyChanged(s, ev, this);
        }

        /// <summary>
        /// Returns the current selection of the main data grid, or whatever the grid reports when
        /// nothing is selected.
        /// </summary>
        public object GetSelectedItem()
        {
            return this.sfDataGrid1.SelectedItem;
        }


        /// <summary>
        /// Creates an Isoform.
        /// </summary>
        private IsoformViewModel GenerateNewIsoform(AddEditDialogViewModel viewModel)
        {
            // Opening the Create a new isoform dialog window from here
            SharedIsoformDialog dialog = CreateDialog<SharedIsoformDialog>(Window.GetWindow(this), viewModel);
            // Only an accepted dialog builds an isoform. Sequence, accession and description are
            // each required; if any is empty, the dialog is closed and null is returned.
            if (dialog.ShowDialog() == true)
            {
                if (string.IsNullOrEmpty(viewModel.Sequence))
                {
                    dialog.Close();
                    return null;
                }

                if (string.IsNullOrEmpty(viewModel.Accession))
                {
                    dialog.Close();
                    return null;
                }

                if (string.IsNullOrEmpty(viewModel.Description))
                {
                    dialog.Close();
                    return null;
                }

                // The accession is passed as both of the entry's first two constructor arguments.
                ProteinEntry proteinEntry = new(viewModel.Accession, viewModel.Accession, viewModel.Description);
                IsoformViewModel ivmOBJ = new ();
                // The sequence is uppercased and all whitespace is removed; " mk lv\n" becomes
                // "MKLV". The cleaned sequence goes to both the isoform model and the view model.
                string seq = Regex.Replace(viewModel.Sequence.ToUpper(), @"\s", string.Empty);
                ProteinIsoform proteinIsoform = new(viewModel.Accession, proteinEntry, viewModel.Description, seq);

                ivmOBJ.Accession = viewModel.Accession;
                ivmOBJ.Description = viewModel.Description;
                ivmOBJ.Sequence = seq;
                ivmOBJ.ProteinEntry = proteinEntry;
                ivmOBJ.ProteinAnnotatorProteinIsoform = proteinIsoform;

                // Each character is resolved to a residue through the provider, and the
                // monoisotopic mass is computed from the whole residue array.
                TopDownProteomics.Biochemistry.IResidue[] residues = ivmOBJ.Sequence.Select(a => _provider.GetResidue(a)).ToArray();
                ivmOBJ.Mass = residues.AsMemory().GetProteoformMassFromAminoAcids(_provider).GetMass(MassType.Monoisotopic);
                // Starts with no terminal modifications and allows custom mass modifications.
                ivmOBJ.SelectedTerminusModsPerIndex = new Dictionary<string, IndexModifications>();
                ivmOBJ.CanAddCustomMassModification = true;

                dialog.Close();

                return ivmOBJ;
            }
            else
            {
                dialog.Close();
                return null;
            }
        }

        /// <summary>
        /// Creates a proteoform.
        /// </summary>
        private ProteoformViewModel GenerateNewProteoform(AddEditDialogViewModel viewModel)
        {
            // Opening the Create a new proteoform dialog window from here
            SharedIsoformDialog dialog = CreateDialog<SharedIsoformDialog>(Window.GetWindow(this), viewModel);
            // Only the sequence is required here; an accepted dialog with an empty sequence closes
            // and returns null.
            if (dialog.ShowDialog() == true)
            {
                if (string.IsNullOrEmpty(viewModel.Sequence))
                {
                    dialog.Close();
                    return null;
                }
                else
                {
                    // Same cleanup as for isoforms: uppercase with all whitespace removed.
                    string seq = Regex.Replace(viewModel.Sequence.ToUpper(), @"\s", string.Empty);
                    
                    // Monoisotopic and average masses are computed separately, each with its own
                    // residue lookup over the cleaned sequence.
                    double monoMass = seq.Select(a => _provider.GetResidue(a)).ToArray().AsMemory().GetProteoformMassFromAminoAcids(_provider).GetMass(MassType.Monoisotopic);
                    double avgMass = seq.Select(a => _provider.GetResidue(a)).ToArray().AsMemory().GetProteoformMassFromAminoAcids(_provider).GetMass(MassType.Average);

                    // The new proteoform starts with empty modification and feature lists and an
                    // empty string for the last argument.
                    return new ProteoformViewModel(new ProformaChemicalProteoform(seq, monoMass, avgMass, false), seq, monoMass, monoMass, new List<IIndexedModificationIdentifier>(),
                            new List<IProteinFeature>(), _provider, string.Empty);
                }
            }
            else
            {
                // A cancelled dialog is closed and yields null.
                dialog.Close();
                return null;
            }
        }
        #endregion Private Methods

        
        /// <summary>
        /// Executes the Clone Isoform command.
        /// </summary>
        private void CopyIsoformCommandAux(IsoformViewModel isoformViewModel)
        {
            // The copy goes into both the bound IsoformViewModels collection and the shared
            // current list, so global counts computed from the current list include it. It is then
            // selected.
            var isoformCopy = CopyIsoformViewModel(isoformViewModel);
            IsoformViewModels.Add(isoformCopy);
            _currentIsoformViewModels.Add(isoformCopy);
            SelectedIsoformViewModel = isoformCopy;
        }
    }
}
