/*
 * Adds to the annotator control a PTM filter dialog, a themed dialog factory, an isoform copy
 * routine and a PNG export. Opening the PTM dialog counts residues and single-residue PTM features
 * across all isoforms. It seeds the dialog's view model with per-residue modification lists. On OK
 * it merges the edited lists and sorts them into modifications to add or remove. It then rebuilds
 * each isoform under the mass limit through SetCurrentProteinFeatures and then
 * CopyAfterFeatureEditor, replaces both isoform collections with the result and selects the first
 * isoform.
 */
using Microsoft.Win32;
using Syncfusion.SfSkinManager;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Numerics;
using System.Linq;
using System.Threading;
using TopDown.Annotator.Shared.Dialogs;
using TopDown.Annotator.Shared.ViewModels;
using TopDown.Biochemistry;
using TopDown.FragmentMap;
using TopDown.FragmentMap.Controls;
using TopDown.Proteomics;
using TopDown.Tools;
using TopDown.Windows;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;

namespace TopDown.Annotator.Shared
{
    public partial class TDAnnotatorUserControl
    {
        /// <summary>
        /// Fills a FilterAvailablePtmsViewModel, shows PtmDialog modally, and writes results back
        /// into the control only when the dialog returns true. Each per-residue dictionary is keyed
        /// by the character code minus 65, so an uppercase letter maps to its alphabet position:
        /// 'A' is 0, 'C' is 2, 'S' is 18.
        /// </summary>
        public void OpenPtmDialog_OnClick(object sender, RoutedEventArgs e)
        {
            // All six dictionaries start empty so the fills below can add keys without null
            // checks. MaxIsoformMass carries the current limit into the dialog and, on OK, back
            // out.
            var ptmDialog = new FilterAvailablePtmsViewModel(_provider)
            {
                MaxIsoformMass = CurrentMaxIsoformMass,
                GlobalAminoAcidCounts = new Dictionary<int, int>(),
                CurrentIsoformViewModelModCountPerAminoAcid = new Dictionary<int, Dictionary<string, int>>(),
                EditorProviderFeatureSetModsPerAminoAcid = new Dictionary<int, List<PointModificationRoleViewModel>>(),
                EditorActiveFeatureSetModsPerAminoAcid = new Dictionary<int, List<PointModificationRoleViewModel>>(),
                EditorUpdatesPerAminoAcid = new Dictionary<int, List<PointModificationRoleViewModel>>(),
                EditorAddedPtms = new Dictionary<int, List<PointModificationRoleViewModel>>()
            };

            // With no isoforms, counting is skipped and both count dictionaries stay empty.
            if (IsoformViewModels != null)
            {
                foreach (var ivm in IsoformViewModels)
                {
                    // Every residue of every isoform is tallied, so a letter that occurs 4 times
                    // in one isoform and 6 in another ends with a count of 10.
                    for (int x = 0; x < ivm.ProteinAnnotatorProteinIsoform.Sequence.Length; x++)
                    {
                        if (ptmDialog.GlobalAminoAcidCounts.ContainsKey(ivm.ProteinAnnotatorProteinIsoform.Sequence[x] - 65))
                        {
                            ptmDialog.GlobalAminoAcidCounts[ivm.ProteinAnnotatorProteinIsoform.Sequence[x] - 65]++;
                        }
                        else
                        {
                            ptmDialog.GlobalAminoAcidCounts.Add(ivm.ProteinAnnotatorProteinIsoform.Sequence[x] - 65, 1);
                        }
                    }

                    if (ivm.CurrentProteinFeatures != null)
                    {
                        foreach (var pf in ivm.CurrentProteinFeatures)
                        {
                            // Only single-residue PTM features are counted, per residue letter and
                            // modification name; range features and other types add nothing.
                            if (pf.Length == 1 && pf.Type == ProteinFeatureType.PostTranslationalModification)
                            {
                                // If the provider lookup throws, that feature is skipped and
                                // counting goes on with the next one.
                                try
                                {
                                    var mod = _provider.GetModification(pf);

                                    // A residue letter not yet seen gets a new inner dictionary
                                    // holding this modification at 1. A known letter with a new
                                    // name gets that name at 1. Otherwise the existing count goes
                                    // up by one.
                                    if (!ptmDialog.CurrentIsoformViewModelModCountPerAminoAcid.ContainsKey(ivm.ProteinAnnotatorProteinIsoform.Sequence[pf.StartIndex] - 65))
                                    {
                                        Dictionary<string, int> innerDict = new Dictionary<string, int>();
                                        innerDict.Add(mod.Name, 1);
                                        ptmDialog.CurrentIsoformViewModelModCountPerAminoAcid.Add(ivm.ProteinAnnotatorProteinIsoform.Sequence[pf.StartIndex] - 65, innerDict);
                                    }
                                    else if (!ptmDialog.CurrentIsoformViewModelModCountPerAminoAcid[ivm.ProteinAnnotatorProteinIsoform.Sequence[pf.StartIndex] - 65].ContainsKey(mod.Name))
                                    {
                                        ptmDialog.CurrentIsoformViewModelModCountPerAminoAcid[ivm.ProteinAnnotatorProteinIsoform.Sequence[pf.StartIndex] - 65].Add(mod.Name, 1);
                                    }
                                    else
                                    {
                                        ptmDialog.CurrentIsoformViewModelModCountPerAminoAcid[ivm.ProteinAnnotatorProteinIsoform.Sequence[pf.StartIndex] - 65][mod.Name]++;
                                    }
                                }
                                catch (Exception)
                                {
                                    
                                }
                            }
                        }
                    }
                }
            }
                
            // Provider-level lists are copied into fresh lists, but the view model objects in them
            // are the same instances, so changes the dialog makes to those objects also reach
            // _providerFeatureSetModsPerAminoAcid.
            if (_providerFeatureSetModsPerAminoAcid != null)
            {
                foreach (var kvp in _providerFeatureSetModsPerAminoAcid)
                {
                    ptmDialog.EditorProviderFeatureSetModsPerAminoAcid.Add(kvp.Key, new List<PointModificationRoleViewModel>());

                    foreach (var vm in kvp.Value)
                    {
                        ptmDialog.EditorProviderFeatureSetModsPerAminoAcid[kvp.Key].Add(vm);
                    }
                }
            }

            if (_activeFeatureSetModsPerAminoAcid != null)
            {
                // Active lists, unlike provider lists, get new view model objects, so the dialog
                // edits copies, and the field changes only through the assignment after OK.
                foreach (var kvp in _activeFeatureSetModsPerAminoAcid)
                {
                    ptmDialog.EditorActiveFeatureSetModsPerAminoAcid.Add(kvp.Key, new List<PointModificationRoleViewModel>());

                    foreach (var vm in kvp.Value)
                    {
                        // A modification starts as "On" only when every occurrence of its residue
                        // across all isoforms carries it and its global state was already "On";
                        // otherwise it starts as "Inherited". Example: with 10 serines in total
                        // and 10 features of one modification on serines, the state is "On"; with
                        // 9 it stays "Inherited".
                        string stateString = "Inherited";

                        if (ptmDialog.CurrentIsoformViewModelModCountPerAminoAcid.ContainsKey(kvp.Key) && ptmDialog.CurrentIsoformViewModelModCountPerAminoAcid[kvp.Key].ContainsKey(vm.Modification.Name))
                        {
                            var currentModCountForAA = ptmDialog.CurrentIsoformViewModelModCountPerAminoAcid[kvp.Key][vm.Modification.Name];
                            // This lookup cannot miss: every key in the modification-count
                            // dictionary came from a residue of the same isoforms, so that key was
                            // also added to GlobalAminoAcidCounts.
                            var totalAACountForIsoforms = ptmDialog.GlobalAminoAcidCounts[kvp.Key];

                            if ((currentModCountForAA == totalAACountForIsoforms) && (vm.GlobalIsSelectedState == "On"))
                            {
                                stateString = "On";
                            }
                        }

                        var newVm = new PointModificationRoleViewModel()
                        {
                            Modification = vm.Modification,
                            IsSelected = vm.IsSelected,
                            GlobalIsSelectedState = stateString
                        };

                        ptmDialog.EditorActiveFeatureSetModsPerAminoAcid[kvp.Key].Add(newVm);
                    }
                }
            }

            // LoadTables runs after every dictionary is filled, so the tables it builds see the
            // complete data.
            ptmDialog.LoadTables();

            // Passing the enclosing window makes it the dialog's owner. ShowDialog blocks until
            // the dialog closes and returns true only when it was accepted.
            var dialog = CreateDialog<PtmDialog>(Window.GetWindow(this), ptmDialog);
            bool? dialogOkButtonClicked = dialog.ShowDialog();

            if (dialogOkButtonClicked == true)
            {
                CurrentMaxIsoformMass = ptmDialog.MaxIsoformMass;

                // The edited active lists replace the field wholesale; the added-PTM merge below
                // then writes into these same lists.
                _activeFeatureSetModsPerAminoAcid = ptmDialog.EditorActiveFeatureSetModsPerAminoAcid;

                var newIsoformVms = new ObservableCollection<IsoformViewModel>();
             
                var addMods = new Dictionary<int, List<PointModificationRoleViewModel>>();
                var removeMods = new Dictionary<int, List<PointModificationRoleViewModel>>();

                // Added modifications are merged per residue letter. An entry with the same
                // ModificationSetId and ModificationId as one already in the list is not added
                // again. A letter that has no list yet takes the added list itself.
                foreach (var kvp in ptmDialog.EditorAddedPtms)
                {
                    if (_activeFeatureSetModsPerAminoAcid.ContainsKey(kvp.Key))
                    {
                        foreach (var mod in kvp.Value)
                        {
                            var found = false;
                            foreach (var existingMod in _activeFeatureSetModsPerAminoAcid[kvp.Key])
                            {
                                if (mod.Modification.ModificationSetId == existingMod.Modification.ModificationSetId && mod.Modification.ModificationId == existingMod.Modification.ModificationId)
                                {
                                    found = true;
                                    break;
                                }
                            }

                            if (!found)
                            {
                                _activeFeatureSetModsPerAminoAcid[kvp.Key].Add(mod);
                            }
                        }
                    }
                    else
                    {
                        _activeFeatureSetModsPerAminoAcid.Add(kvp.Key, kvp.Value);
                    }
                }

                // Each active modification is sorted by state: "On" goes to addMods, "Off" goes to
                // removeMods, and any other state, such as "Inherited", goes to neither, so those
                // modifications are not passed on as additions or removals.
                foreach (var kvp in _activeFeatureSetModsPerAminoAcid)
                {
                    foreach (var vm in kvp.Value)
                    {
                        if (vm.GlobalIsSelectedState == "On")
                        {
                            if (addMods.ContainsKey(kvp.Key))
                            {
                                addMods[kvp.Key].Add(vm);
                            }
                            else
                            {
                                addMods.Add(kvp.Key, new List<PointModificationRoleViewModel> { vm, });
                            }
                        }

                        if (vm.GlobalIsSelectedState == "Off")
                        {
                            if (removeMods.ContainsKey(kvp.Key))
                            {
                                removeMods[kvp.Key].Add(vm);
                            }
                            else
                            {
                                removeMods.Add(kvp.Key, new List<PointModificationRoleViewModel> { vm, });
                            }
                        }
                    }
                }

                foreach (var isoformViewModel in IsoformViewModels)
                {
                    var proteinIsoform = new ProteinIsoform(isoformViewModel.Accession, isoformViewModel.ProteinAnnotatorProteinIsoform.ProteinEntry, isoformViewModel.Description, isoformViewModel.Sequence);

                    // Only isoforms whose mass is at most the limit are rebuilt; heavier ones are
                    // passed through as the same object. Example: with a limit of 50000, an
                    // isoform of 49000 is rebuilt and one of 60000 is kept unchanged.
                    if (isoformViewModel.Mass <= CurrentMaxIsoformMass)
                    {
                        // SetCurrentProteinFeatures runs first because CopyAfterFeatureEditor
                        // builds the copy from the isoform's CurrentProteinFeatures and
                        // CurrentAminoAcidViewModels.
                        SetCurrentProteinFeatures(isoformViewModel, addMods, removeMods);
                        var copyAfterFeatureEditor = CopyAfterFeatureEditor(isoformViewModel);

                        // The proteoform count is computed from amino acid view models when the
                        // copy has them, and from its protein features otherwise.
                        if (copyAfterFeatureEditor.AminoAcidViewModels != null)
                        {
                            copyAfterFeatureEditor.SetProteoformCountAfterFeatureEditorAminoAcidViewModels();
                        }
                        else 
                        {
                            copyAfterFeatureEditor.SetProteoformCountAfterFeatureEditorCurrentProteinFeatures();
                        }

                        // The existing proteoform collection is carried over by reference, not
                        // copied. When the copy had none, ExpandedProteoformCount is also set to
                        // the size of that collection.
                        if (isoformViewModel.ProteoformViewModels != null)
                        {
                            if (copyAfterFeatureEditor.ProteoformViewModels != null)
                            {
                                copyAfterFeatureEditor.ProteoformViewModels = isoformViewModel.ProteoformViewModels;
                            }
                            else
                            {
                                copyAfterFeatureEditor.ProteoformViewModels = new ObservableCollection<ProteoformViewModel>();
                                copyAfterFeatureEditor.ProteoformViewModels = isoformViewModel.ProteoformViewModels;
                                copyAfterFeatureEditor.ExpandedProteoformCount = copyAfterFeatureEditor.ProteoformViewModels.Count;
                            }

                        }

                        newIsoformVms.Add(copyAfterFeatureEditor);
                    }
                    else
                    {
                        newIsoformVms.Add(isoformViewModel);
                    }
                }

                // Both old collections are emptied before the swap. The new items live in
                // newIsoformVms, so clearing does not remove them from it.
                IsoformViewModels.Clear();
                _currentIsoformViewModels.Clear();

                // Selection is null if newIsoformVms is empty, which happens when IsoformViewModels
                // had no items. Selection is set again after the swap so it points into the
                // collection now in place.
                SelectedIsoformViewModel = newIsoformVms.FirstOrDefault();

                IsoformViewModels = newIsoformVms;
                _currentIsoformViewModels = newIsoformVms.ToList();

                SelectedIsoformViewModel = IsoformViewModels.FirstOrDefault();
            }

            // The dialog is closed whether or not it was accepted.
            dialog.Close();
        }

        /// <summary>
        /// Creates a window of type T owned by parent, or by the application's main window when
        /// parent is null. The window is centred on that owner, gets the given data context and
        /// takes the owner's Syncfusion theme so it matches. The caller shows and closes it.
        /// </summary>
        public static T CreateDialog<T>(Window parent = null, object dataContext = null) where T : Window, new()
        {
            if (parent == null)
            {
                parent = Application.Current.MainWindow;
            }

            T dialog = new T();
            dialog.Owner = parent;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.DataContext = dataContext;

            Theme theme = SfSkinManager.GetTheme(parent);
            SfSkinManager.SetTheme(dialog, theme);

            return dialog;
        }

        /// <summary>
        /// Builds a new IsoformViewModel for an isoform after feature editing. Its mass is
        /// recomputed from the residues, its protein features are re-created from the source's
        /// CurrentProteinFeatures, and each per-residue view model is rebuilt with new collections
        /// holding copies of the source entries.
        /// </summary>
        private IsoformViewModel CopyAfterFeatureEditor(IsoformViewModel isoformViewModel)
        {
            // Each sequence character is resolved through _provider. The monoisotopic mass
            // computed from those residues is passed to IsoformViewModel.Create below.
            IResidue[] residues = isoformViewModel.Sequence.Select(a => _provider.GetResidue(a)).ToArray();
            double mass = ProteomicsUtilityExtended.GetProteoformMassFromAminoAcids(residues, _provider).GetMass(MassType.Monoisotopic);

            List<IProteinFeature> currentIProteinFeatures = new ();

            // Features of the underlying isoform are re-created and attached to a new
            // ProteinIsoform. A single-position feature needs StartIndex of at least 0 and
            // EndIndex no greater than the residue count. A range needs StartIndex above 0 and
            // EndIndex below the residue count.
            if(isoformViewModel.ProteinAnnotatorProteinIsoform.Features != null)
            {
                foreach(var pf in isoformViewModel.ProteinAnnotatorProteinIsoform.Features)
                {
                    if(pf.StartIndex == pf.EndIndex)
                    {
                        if(pf.StartIndex >= 0 && pf.EndIndex <= residues.Length)
                        {
                            if(pf.Type == ProteinFeatureType.PostTranslationalModification)
                            {
                                currentIProteinFeatures.Add(ProteinFeature.CreatePtm(pf.StartIndex, pf.ModificationSetId, pf.ModificationId, 1.0, null, pf.IsAlwaysPresent));
                            }
                            else if(pf.Type == ProteinFeatureType.SingleNucleotidePolymorphism)
                            {
                                currentIProteinFeatures.Add(ProteinFeature.CreateSnp(pf.StartIndex, pf.ReplacementSequence));
                            }
                            else if(pf.Type == ProteinFeatureType.CustomModificationMass)
                            {
                                currentIProteinFeatures.Add(ProteinFeature.CreateCustomModificationMass(pf.StartIndex, pf.EndIndex, pf.ReplacementSequence, null, pf.IsAlwaysPresent, pf.Description));
                            }
                            else if(pf.Type == ProteinFeatureType.CustomModificationChemicalFormula)
                            {
                                currentIProteinFeatures.Add(ProteinFeature.CreateCustomModificationChemicalFormula(pf.StartIndex, pf.EndIndex, pf.ReplacementSequence, _provider, isoformAccessionFilter: null, pf.IsAlwaysPresent, pf.Description));
                            }
                        }
                    }
                    else if(pf.StartIndex > 0 && pf.EndIndex < residues.Length)
                    {
                        if(pf.Type == ProteinFeatureType.Disulfide)
                        {
                            currentIProteinFeatures.Add(ProteinFeature.CreateDisulfideBond(pf.StartIndex, pf.EndIndex));
                        }
                        else if(pf.Type == ProteinFeatureType.SingleNucleotidePolymorphism)
                        {
                            currentIProteinFeatures.Add(ProteinFeature.CreateSnp(pf.StartIndex, pf.EndIndex, pf.ReplacementSequence));
                        }
                        else
                        {
                            currentIProteinFeatures.Add(ProteinFeature.CreateRangeProteinFeature(pf.StartIndex, pf.EndIndex, pf.Type));
                        }
                    }
                }
            }

            var entry = new ProteinIsoform(isoformViewModel.Accession, isoformViewModel.ProteinEntry, isoformViewModel.Description, isoformViewModel.Sequence);

            entry.Features = currentIProteinFeatures;

            // Create receives the source's ProteinAnnotatorProteinIsoform and the recomputed mass;
            // Accession and Description are then copied from the source view model.
            var afterFeatureEditorIsoformViewModel = IsoformViewModel.Create(isoformViewModel.ProteinAnnotatorProteinIsoform, mass, 100000);
            afterFeatureEditorIsoformViewModel.Accession = isoformViewModel.Accession;
            afterFeatureEditorIsoformViewModel.Description = isoformViewModel.Description;

            List<IProteinFeature> currentViewIProteinFeatures = new List<IProteinFeature>();

            // A null feature list on the source is replaced with an empty one, so the loop below
            // runs and the copy ends up with an empty list; this assignment changes the source
            // object.
            if(isoformViewModel.CurrentProteinFeatures == null)
            {
                isoformViewModel.CurrentProteinFeatures = new List<IProteinFeature>();
            }

            foreach(var pf in isoformViewModel.CurrentProteinFeatures)
            {
                // A single-position feature is kept only when StartIndex is at least 0 and
                // EndIndex is at most the residue count, and only for PTM, SNP, custom mass and
                // custom formula types. Any other single-position type is dropped. Example: for
                // 120 residues, a PTM at 119 is kept and one at -1 is not.
                if(pf.StartIndex == pf.EndIndex)
                {
                    if(pf.StartIndex >= 0 && pf.EndIndex <= residues.Length)
                    {
                        if(pf.Type == ProteinFeatureType.PostTranslationalModification)
                        {
                            currentViewIProteinFeatures.Add(ProteinFeature.CreatePtm(pf.StartIndex, pf.ModificationSetId, pf.ModificationId, 1.0, null, pf.IsAlwaysPresent));
                        }
                        else if(pf.Type == ProteinFeatureType.SingleNucleotidePolymorphism)
                        {
                            currentViewIProteinFeatures.Add(ProteinFeature.CreateSnp(pf.StartIndex, pf.ReplacementSequence));
                        }
                        else if(pf.Type == ProteinFeatureType.CustomModificationMass)
                        {
                            currentViewIProteinFeatures.Add(ProteinFeature.CreateCustomModificationMass(pf.StartIndex, pf.EndIndex, pf.ReplacementSequence, null, pf.IsAlwaysPresent, pf.Description));
                        }
                        else if(pf.Type == ProteinFeatureType.CustomModificationChemicalFormula)
                        {
                            currentViewIProteinFeatures.Add(ProteinFeature.CreateCustomModificationChemicalFormula(pf.StartIndex, pf.EndIndex, pf.ReplacementSequence, _provider, isoformAccessionFilter: null, pf.IsAlwaysPresent, pf.Description));
                        }
                    }
                }
                else if(pf.StartIndex >= 0 && pf.EndIndex < residues.Length)
                {
                    if(pf.Type == ProteinFeatureType.Disulfide)
                    {
                        currentViewIProteinFeatures.Add(ProteinFeature.CreateDisulfideBond(pf.StartIndex, pf.EndIndex));
                    }
                    else if(pf.Type == ProteinFeatureType.SingleNucleotidePolymorphism)
                    {
                        currentViewIProteinFeatures.Add(ProteinFeature.CreateSnp(pf.StartIndex, pf.EndIndex, pf.ReplacementSequence));
                    }
                    else
                    {
                        currentViewIProteinFeatures.Add(ProteinFeature.CreateRangeProteinFeature(pf.StartIndex, pf.EndIndex, pf.Type));
                    }
                }
            }

            afterFeatureEditorIsoformViewModel.CurrentProteinFeatures = currentViewIProteinFeatures;

            // Per-residue view models are copied only when the source has them; otherwise this
            // property of the copy is not assigned here.
            if (isoformViewModel.CurrentAminoAcidViewModels != null)
            {
                // The new array is sized by the sequence length, while the loop runs over the
                // source array and fills positions from 0 up to the source length minus one.
                afterFeatureEditorIsoformViewModel.CurrentAminoAcidViewModels = new AminoAcidViewModel[isoformViewModel.Sequence.Length];

                for(int i = 0; i < isoformViewModel.CurrentAminoAcidViewModels.Length; i++)
                {
                    var aminoAcid = new AminoAcidViewModel();
                    aminoAcid.Symbol = isoformViewModel.CurrentAminoAcidViewModels[i].Symbol;
                    aminoAcid.Index = isoformViewModel.CurrentAminoAcidViewModels[i].Index;

                    // Each copied residue starts with fresh, empty collections and then receives
                    // copies of the source's entries, so later edits to one residue's lists do not
                    // reach the source.
                    aminoAcid.DisableSNP(aminoAcid.Symbol);

                    aminoAcid.SelectedSNPsCollection = new ObservableCollection<SingleNucleotidePolymorphism>();
                    aminoAcid.SelectedModificationsCollection = new ObservableCollection<PointModificationRoleViewModel>();

                    aminoAcid.ModificationLists = new IndexModifications();
                    aminoAcid.ModificationLists.PointModificationRoleViewModels = new List<PointModificationRoleViewModel>();
                    aminoAcid.ModificationLists.SingleNucleotidePolymorphisms = new List<SingleNucleotidePolymorphism>();
                    aminoAcid.ModificationLists.CustomModifications = new List<CustomModificationViewModel>();

                    aminoAcid.CustomModificationCollection = new ObservableCollection<CustomModificationViewModel>();
                    aminoAcid.SelectedCustomModificationCollection = new ObservableCollection<CustomModificationViewModel>();

                    foreach(var pointModification in isoformViewModel.CurrentAminoAcidViewModels[i].ModificationLists.PointModificationRoleViewModels)
                    {
                        // Each modification is looked up again through _provider, while its
                        // selection and enablement flags are copied from the source entry.
                        var ptmModification = _provider.GetModification(pointModification.Modification);
                        var pointModificationNew = new PointModificationRoleViewModel()
                        {
                            Modification = ptmModification,
                            GlobalIsSelectedState = pointModification.GlobalIsSelectedState,
                            IsSelected = pointModification.IsSelected,
                            IsAlwaysPresent = pointModification.IsAlwaysPresent,
                            IsEnabled = pointModification.IsEnabled,
                            IsAlwaysPresentIsEnabled = pointModification.IsAlwaysPresentIsEnabled,
                        };

                        aminoAcid.ModificationLists.PointModificationRoleViewModels.Add(pointModificationNew);

                        // The selected count is recomputed after every add, so after the loop it
                        // equals the number of selected modifications on this residue.
                        aminoAcid.SelectedModificationsCollectionCount = aminoAcid.ModificationLists.PointModificationRoleViewModels.Where(x => x.IsSelected).Count();

                        if (pointModificationNew.IsSelected)
                        {
                            aminoAcid.SelectedModificationsCollection.Add(pointModificationNew);
                        }
                    }

                    // Copied SNPs come only from the source's selected collection, and each copy
                    // goes into both the modification list and the selected collection.
                    if (isoformViewModel.CurrentAminoAcidViewModels[i].SelectedSNPsCollection != null)
                    {
                        foreach(var snp in isoformViewModel.CurrentAminoAcidViewModels[i].SelectedSNPsCollection)
                        {
                            var snpNew = new SingleNucleotidePolymorphism()
                            {
                                Index = snp.Index,
                                OriginalAminoAcid = snp.OriginalAminoAcid,
                                NewAminoAcid = snp.NewAminoAcid
                            };

                            aminoAcid.ModificationLists.SingleNucleotidePolymorphisms.Add(snpNew);
                            aminoAcid.SelectedSNPsCollection.Add(snpNew);
                        }
                    }

                    if (isoformViewModel.CurrentAminoAcidViewModels[i].CustomModificationCollection != null)
                    {
                        // Custom modifications are copied field by field. Selected ones also go
                        // into the selected collection, and the selected count is recomputed after
                        // each add.
                        foreach (var phosloss in isoformViewModel.CurrentAminoAcidViewModels[i].CustomModificationCollection)
                        {
                            var phoslossNew = new CustomModificationViewModel();
                            phoslossNew.AveMass = phosloss.AveMass;
                            phoslossNew.MonoMass = phosloss.MonoMass;
                            phoslossNew.Formula = phosloss.Formula;
                            phoslossNew.ModName = phosloss.ModName;
                            phoslossNew.ModDescription = phosloss.ModDescription;
                            phoslossNew.IsAlwaysPresent = phosloss.IsAlwaysPresent;
                            phoslossNew.IsEnabled = phosloss.IsEnabled;
                            phoslossNew.IsSelected = phosloss.IsSelected;
                            phoslossNew.IsAlwaysPresentIsEnabled = phosloss.IsAlwaysPresentIsEnabled;
                            phoslossNew.IsLockedImage = phosloss.IsLockedImage;

                            if(phoslossNew.IsSelected)
                            {
                                aminoAcid.SelectedCustomModificationCollection.Add(phoslossNew);
                            }

                            aminoAcid.CustomModificationCollection.Add(phoslossNew);

                            aminoAcid.SelectedCustomModificationCollectionCount = aminoAcid.CustomModificationCollection.Where(x => x.IsSelected).Count();
                        }
                    }

                    afterFeatureEditorIsoformViewModel.CurrentAminoAcidViewModels[i] = aminoAcid;

                }
            }


            return afterFeatureEditorIsoformViewModel; 
        }

        /// <summary>
        /// Renders the selected isoform's fragment map to a PNG file chosen by the user; nothing
        /// happens if the save dialog is cancelled.
        /// </summary>
        private void ExportToPng_OnClick(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog()
            {
                Filter = "Portable Network Graphic|*.png",
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                // SequenceDisplayInfo on the selected isoform is replaced by the value
                // CopySequenceDisplayInfoWithBrush returns, before the map binds to it.
                SelectedIsoformViewModel.SequenceDisplayInfo = CopySequenceDisplayInfoWithBrush(SelectedIsoformViewModel.SequenceDisplayInfo);


                // The map is built off screen with a transparent background and a blue brush for
                // fixed modifications; DynamicallySetBindings and AutoColorModifiedResidues are
                // turned off for it.
                var fragmentMapDisplay = new FragmentMapDisplay
                {
                    Background = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Colors
                            .Transparent),
                    VerticalAlignment = VerticalAlignment.Top,
                    FixedModificationBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Blue),
                    DynamicallySetBindings = false,
                    AutoColorModifiedResidues = false,
                };

                // Both bindings use the selected isoform as their source, so the export shows its
                // current sequence display info and items per row.
                fragmentMapDisplay.SetBinding(
                    FragmentMapDisplay.SequenceDisplayInfoProperty,
                    new System.Windows.Data.Binding()
                    {
                        Source = SelectedIsoformViewModel,
                        Path =
                            new PropertyPath(nameof(SelectedIsoformViewModel
                                .SequenceDisplayInfo)),
                    });

                fragmentMapDisplay.SetBinding(
                    FragmentMapDisplay.ItemsPerRowProperty,
                    new System.Windows.Data.Binding()
                    {
                        Source = SelectedIsoformViewModel,
                        Path =
                            new PropertyPath(nameof(SelectedIsoformViewModel
                                .ItemsPerRow)),
                    });

                // The fixed width of 1000 sets where the map wraps. Measure with an unbounded
                // height lets the grid report the height it needs, and Arrange then sizes it to
                // exactly that height; a visual that sits in no window needs this layout pass
                // before it has a size to capture.
                var newGrid = new System.Windows.Controls.Grid() { Width = 1000 };

                newGrid.Children.Add(fragmentMapDisplay);
                newGrid.Measure(new System.Windows.Size(newGrid.Width, double.PositiveInfinity));
                newGrid.Arrange(new Rect(new System.Windows.Size(newGrid.Width, newGrid.DesiredSize.Height)));

                // An empty delegate is run synchronously on the application dispatcher at Send
                // priority, between layout and capture.
                Application.Current.Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Send,
                    new ThreadStart(delegate { }));

                // The laid-out grid, not a window on screen, is saved in PNG format to the path
                // chosen in the save dialog.
                WindowsUtility.SaveScreenShot(
                    newGrid,
                    ImageFormat.PNG,
                    saveFileDialog.FileName,
                    4,
                    100);
            }
        }



    }
}
