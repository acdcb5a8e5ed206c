/*
 * Builds static per-residue tables of modification role view models and handles the buttons that
 * add isoforms and proteoforms or clear proteoforms. LoadAminoAcidModificationRoleListDictionary
 * walks the letters A to Z and gathers modifications from the "Common" and "Uncommon" groups, the
 * PSI-MOD set and the common glycan groups. AddStandardModificationRoleViewModels wraps each
 * modification, and the results are filed into six dictionaries keyed by letter index, split into
 * active or provider and point, N-terminal or C-terminal. Template custom modifications are then
 * merged into the active point table. AddIsoform_OnClick reads that active table and calls Refresh
 * first when the table is empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Numerics;
using System.Windows;
using System.Windows.Controls;
using TopDown.Annotator.Shared.ViewModels;
using TopDown.Annotator.Shared.Dialogs;
using TopDown.Biochemistry;
using TopDown.Tools;
using TopDown.Proteomics;
using TopDown.FragmentMap.ViewModels;
using TopDownProteomics.Biochemistry;

namespace TopDown.Annotator.Shared
{
    /// <summary>
    /// Interaction logic for TDAnnotatorUserControl.xaml
    /// </summary>
    public partial class TDAnnotatorUserControl : UserControl
    {
        #region Private Methods

        /// <summary>
        /// Fills the six per-residue dictionaries under an integer key, where 0 stands for 'A'. The
        /// active lists take only modifications from the named role groups, plus N-linked glycans
        /// on 'N'. The provider point list takes every PSI-MOD modification allowed on the residue,
        /// plus both glycan kinds on 'N'.
        /// </summary>
        private static void LoadAminoAcidModificationRoleListDictionary()
        {
            // Each group is looked up by its exact name, and a name with no matching group is
            // skipped without error.
            string[] roleNames =
            {
                "Common", "Uncommon"
            };

            // The groups are materialized once, so the per-letter lookups inside the loop reuse
            // the same list.
            var modificationGroups = _provider.GetModificationGroups().ToList();
            // This query is deferred, so it is re-evaluated for every letter at the provider point
            // step. Dropping null AllowedResidueSymbols here keeps the later Contains call from
            // running on null.
            var allowedModifications = _provider.GetModifications().Where(x => x.AllowedResidueSymbols != null).Where(
                x => x.ModificationSetId == "PSI-MOD");
            var commonNGlycans = new List<IModification>();
            // When the group is missing, the list stays empty and no glycans are added for 'N'.
            var commonNGlycansGroup = modificationGroups.SingleOrDefault(x => x.Name == "Common N-Linked Glycan");
            if (commonNGlycansGroup != null)
            {
                commonNGlycans = _provider.GetModificationsByGroup(commonNGlycansGroup).ToList();
            }

            var commonOGlycans = new List<IModification>();
            var commonOGlycansGroup = modificationGroups.SingleOrDefault(x => x.Name == "Common O-Linked Glycan");
            if (commonOGlycansGroup != null)
            {
                commonOGlycans = _provider.GetModificationsByGroup(commonOGlycansGroup).ToList();
            }

            // go through the amino acid letters
            for (int a = 0; a < 26; a++)
            {
                // Ambiguity letters get no dictionary entry at all. For example, a = 1 ('B') is
                // never added as a key.
                switch (a)
                {
                    // skip B, J, X, Z since they are ambiguity codes
                    case 1: // B
                    case 9: // J
                    case 23: // X
                    case 25: // Z
                        continue;
                    default:
                        // Adding 65 maps the index onto uppercase ASCII, so a = 0 gives 'A' and a
                        // = 13 gives 'N'.
                        var aminoAcid = (char)(a + 65);
                        // The active lists hold role-group modifications, while the provider lists
                        // hold the wider PSI-MOD and glycan pool.
                        var currentActivePointMods = new List<PointModificationRoleViewModel>();
                        var currentActiveNTermMods = new List<PointModificationRoleViewModel>();
                        var currentActiveCTermMods = new List<PointModificationRoleViewModel>();
                        var currentProviderPointroleMods = new List<PointModificationRoleViewModel>();
                        var currentProviderNTermRoleMods = new List<PointModificationRoleViewModel>();
                        var currentProviderCTermRoleMods = new List<PointModificationRoleViewModel>();
                        foreach (var roleName in roleNames)
                        {
                            // The try covers one role group at a time. A failure shows its message
                            // and moves on to the next group, so a letter can end up with only
                            // part of its active lists.
                            try
                            {
                                var roleModificationGroup = modificationGroups.SingleOrDefault(x => x.Name == roleName);
                                if (roleModificationGroup != null)
                                {
                                    var roleModifications = _provider.GetModificationsByGroup(roleModificationGroup).Where(x => x.AllowedResidueSymbols != null);
                                    // AllowedTermini == 0 means no terminal flag is set, so only
                                    // pure point modifications go here. The terminal filters below
                                    // use HasFlag, so a modification flagged for both ends appears
                                    // in both the N and the C list.
                                    var roleMods = roleModifications.Where(x => x.AllowedResidueSymbols.Contains(aminoAcid) && x.AllowedTermini == 0);
                                    var nterRoleMods = roleModifications.Where(x => x.AllowedTermini.HasFlag(ModificationTerminalSpecificity.NTerminal) && x.AllowedResidueSymbols != null && x.AllowedResidueSymbols.Contains(aminoAcid));
                                    var ctermRoleMods = roleModifications.Where(x => x.AllowedTermini.HasFlag(ModificationTerminalSpecificity.CTerminal) && x.AllowedResidueSymbols != null && x.AllowedResidueSymbols.Contains(aminoAcid));

                                    // There is no de-duplication: a modification present in both
                                    // "Common" and "Uncommon" is wrapped twice for the same
                                    // letter.
                                    AddStandardModificationRoleViewModels(roleMods, currentActivePointMods);
                                    AddStandardModificationRoleViewModels(nterRoleMods, currentActiveNTermMods);
                                    AddStandardModificationRoleViewModels(ctermRoleMods, currentActiveCTermMods);
                                }
                            }
                            catch (Exception ex)
                            {
                                System.Windows.MessageBox.Show(ex.Message);
                            }
                        }
                        // The provider point list is filled after the role loop and comes only
                        // from the PSI-MOD query, not from the role groups.
                        AddStandardModificationRoleViewModels(allowedModifications.Where(x => x.AllowedResidueSymbols.Contains(aminoAcid) && x.AllowedTermini == 0), currentProviderPointroleMods);
                        // Glycans are attached only to 'N'. Even the O-linked glycans are kept
                        // only if they list 'N' among their allowed residues.
                        if (aminoAcid == 'N')
                        {
                            var commonNGlycanPointMods = commonNGlycans.Where(x => x.AllowedResidueSymbols != null && x.AllowedResidueSymbols.Contains(aminoAcid) && x.AllowedTermini == 0);
                            var commonOGlycanPointMods = commonOGlycans.Where(x => x.AllowedResidueSymbols != null && x.AllowedResidueSymbols.Contains(aminoAcid) && x.AllowedTermini == 0);
                            // N-linked glycans go to both the active and the provider lists.
                            // O-linked glycans go only to the provider lists, so they are offered
                            // but not active by default.
                            AddStandardModificationRoleViewModels(commonNGlycanPointMods, currentActivePointMods);
                            AddStandardModificationRoleViewModels(commonNGlycanPointMods, currentProviderPointroleMods);
                            AddStandardModificationRoleViewModels(commonOGlycanPointMods, currentProviderPointroleMods);

                            var commonNGlycansNTermMods = commonNGlycans.Where(x => x.AllowedTermini.HasFlag(ModificationTerminalSpecificity.NTerminal) && x.AllowedResidueSymbols != null && x.AllowedResidueSymbols.Contains(aminoAcid));
                            var commonOGlycansNTermMods = commonOGlycans.Where(x => x.AllowedTermini.HasFlag(ModificationTerminalSpecificity.NTerminal) && x.AllowedResidueSymbols != null && x.AllowedResidueSymbols.Contains(aminoAcid));
                            AddStandardModificationRoleViewModels(commonNGlycansNTermMods, currentActiveNTermMods);
                            AddStandardModificationRoleViewModels(commonNGlycansNTermMods, currentProviderNTermRoleMods);
                            AddStandardModificationRoleViewModels(commonOGlycansNTermMods, currentProviderNTermRoleMods);

                            var commonNGlycansCTermMods = commonNGlycans.Where(x => x.AllowedTermini.HasFlag(ModificationTerminalSpecificity.CTerminal) && x.AllowedResidueSymbols != null && x.AllowedResidueSymbols.Contains(aminoAcid));
                            var commonOGlycansCTermMods = commonOGlycans.Where(x => x.AllowedTermini.HasFlag(ModificationTerminalSpecificity.CTerminal) && x.AllowedResidueSymbols != null && x.AllowedResidueSymbols.Contains(aminoAcid));
                            AddStandardModificationRoleViewModels(commonNGlycansCTermMods, currentActiveCTermMods);
                            AddStandardModificationRoleViewModels(commonNGlycansCTermMods, currentProviderCTermRoleMods);
                            AddStandardModificationRoleViewModels(commonOGlycansCTermMods, currentProviderCTermRoleMods);
                        }
                        // Entries are stored under the integer index, not the character, so
                        // readers must use letter - 65 as the key.
                        _providerFeatureSetModsPerAminoAcid.Add(a, currentProviderPointroleMods);

                        _activeFeatureSetModsPerAminoAcid.Add(a, currentActivePointMods);
                        _providerNTermFeatureSetModsPerAminoAcid.Add(a, currentProviderNTermRoleMods);
                        _activeNTermFeatureSetModsPerAminoAcid.Add(a, currentActiveNTermMods);
                        _providerCTermFeatureSetModsPerAminoAcid.Add(a, currentProviderCTermRoleMods);
                        _activeCTermFeatureSetModsPerAminoAcid.Add(a, currentActiveCTermMods);

                        break;
                }
            }

            // This must follow the loop, because it merges into the active point entries created
            // above and adds new keys only for letters the loop did not fill.
            AddTemplateModificationRoleViewModels();
        }

        /// <summary>
        /// Each modification gets a fresh view model marked "Inherited", appended in input order.
        /// IsSelected is left at its default here, unlike the template path.
        /// </summary>
        private static void AddStandardModificationRoleViewModels(IEnumerable<IModification> roleModifications, List<PointModificationRoleViewModel> modificationRoleViewModels)
        {
            foreach (var roleModification in roleModifications)
            {
                var newMod = new PointModificationRoleViewModel
                {
                    Modification = roleModification,
                    GlobalIsSelectedState = "Inherited"
                };
                modificationRoleViewModels.Add(newMod);
            }
        }
        /// <summary>
        /// Merges template custom modifications into the active point table only; the provider and
        /// terminal tables stay unchanged. A template modification counts as already present when
        /// set id, modification id and name all match an existing entry. Because every template
        /// modification is built with id -999, two templates differ there only by name.
        /// </summary>
        private static void AddTemplateModificationRoleViewModels()
        {
            var templateCustomMods = GetTemplateCustomMods();
            foreach (var mod in templateCustomMods)
            {
                if (_activeFeatureSetModsPerAminoAcid.ContainsKey(mod.Key))
                {
                    foreach (var featureMod in mod.Value)
                    {
                        // check to see if the new mod exists in the active list
                        var exists = false;
                        foreach (var m in _activeFeatureSetModsPerAminoAcid[mod.Key])
                        {
                            if (featureMod.Modification.ModificationSetId == m.Modification.ModificationSetId && featureMod.Modification.ModificationId == m.Modification.ModificationId)
                            {
                                if (featureMod.Modification.Name == m.Modification.Name)
                                {
                                    exists = true;
                                    break;
                                }
                            }
                        }
                        // only add mods that are not yet in the active list
                        if (!exists)
                        {
                            // The entry is appended to the list already stored for that letter, so
                            // the table's list is changed in place.
                            _activeFeatureSetModsPerAminoAcid[mod.Key].Add(featureMod);
                        }
                    }
                }
                else
                {
                    // else add it to the active list
                    _activeFeatureSetModsPerAminoAcid.Add(mod.Key, mod.Value);
                }
            }
        }
        /// <summary>
        /// Produces one view model per custom modification per allowed residue, keyed by residue -
        /// 65. Within a residue, a later modification whose monoisotopic delta mass equals one
        /// already kept is dropped, even if its name differs. For example, two custom modifications
        /// of equal mass both allowed on 'S' leave only the first under key 18.
        /// </summary>
        private static Dictionary<int, List<PointModificationRoleViewModel>> GetTemplateCustomMods()
        {
            var customMods = new Dictionary<int, List<PointModificationRoleViewModel>>();
            // When the utility returns null, the result is an empty dictionary and nothing is
            // merged.
            var listTemplateCustomMods = AnnotatorUtility.GetTemplateCustomModifications();
            if (listTemplateCustomMods != null)
            {
                foreach (var mod in listTemplateCustomMods)
                {
                    foreach (var res in mod.AllowedResidueSymbols)
                    {
                        var aa = res;
                        List<char> residues = new List<char>();
                        residues.Add(aa);
                        // Each wrapped modification is limited to this single residue, uses id
                        // -999 and the "Custom" type, and takes the same mass for both its
                        // monoisotopic and average values. A null name becomes an empty string.
                        var ann = new AnnotatorModification(new Modification(mod.ModificationSet, -999, mod.Name ?? "", mod.Formula, (double)mod.Mass, (double)mod.Mass, residues, 0, new TopDown.Biochemistry.ModificationType(0, "Custom", "ffa500")), aa, 0, 0, 0);
                        ann.MonoisotopicMass = (double)mod.Mass;
                        var newMod = new PointModificationRoleViewModel
                        {
                            Modification = ann.Modification,
                            IsSelected = false,
                            GlobalIsSelectedState = "Inherited"
                        };
                        // The key is derived from the character code, so only uppercase letters
                        // land in the 0 to 25 range that the loader uses.
                        if (customMods.ContainsKey(aa - 65))
                        {
                            if (!customMods[aa - 65].Where(x => x.Modification.GetDeltaMass(TopDownProteomics.Chemistry.MassType.Monoisotopic) == newMod.Modification.GetDeltaMass(TopDownProteomics.Chemistry.MassType.Monoisotopic)).Any())
                            {
                                customMods[aa - 65].Add(newMod);
                            }
                        }
                        else
                        {
                            customMods.Add(aa - 65, new List<PointModificationRoleViewModel> { newMod });
                        }
                    }
                }
            }
            return customMods;
        }
        /// <summary>
        /// Adds a new isoform to the annotator 
        /// </summary>
        public void AddIsoform_OnClick(object sender, RoutedEventArgs e)
        {
            var viewModel = new AddEditDialogViewModel();
            // When GenerateNewIsoform returns null, nothing is added and the selection stays as it
            // was.
            var newIsoform = GenerateNewIsoform(viewModel);
            if (newIsoform != null)
            {
                // A newly added isoform starts with exactly one proteoform count.
                newIsoform.ProteoformCount = BigInteger.One;

                // this is not a fully loaded database, so we may not have modifications, refresh for new ones.
                if (_activeFeatureSetModsPerAminoAcid.Count == 0)
                {
                    Refresh();
                }
                // The last argument tells the display setup whether this isoform's mass lies
                // within CurrentMaxIsoformMass.
                newIsoform.SetIsoformViewModelSequenceDisplayInfo(newIsoform.ProteinAnnotatorProteinIsoform,
                _provider, _activeFeatureSetModsPerAminoAcid,
                (newIsoform.Mass <= CurrentMaxIsoformMass));
                if (IsoformViewModels.Count == 0)
                {
                    IsoformViewModels.Clear();
                    IsoformViewModels = new ObservableCollection<IsoformViewModel>();
                    IsoformViewModels.Add(newIsoform);
                }
                else
                {
                    IsoformViewModels.Add(newIsoform);
                }
                // Selecting the new isoform makes it the target of later proteoform adds and
                // deletes.
                SelectedIsoformViewModel = newIsoform;
            }
        }

        /// <summary>
        /// Adds a new proteoform to the annotator
        /// </summary>
        public void AddProteoform_OnClick(object sender, RoutedEventArgs e)
        {
            // This needs a selected isoform. The range defaults to the whole sequence in 1-based
            // inclusive positions, so a 120-residue sequence gives 1 to 120.
            var viewModel = new AddProteoformViewModel();
            viewModel.StartIndex = 1;
            viewModel.EndIndex = SelectedIsoformViewModel.Sequence.Length;
            viewModel.SequenceDisplayInfo = new SequenceDisplayInfo();
            viewModel.SequenceDisplayInfo.Sequence = new List<SequenceDisplayAminoAcidInfo>();
            for (var i = 0; i < SelectedIsoformViewModel.Sequence.Length; i++)
            {
                // Each residue is shown with its 1-based position, matching StartIndex and
                // EndIndex.
                viewModel.SequenceDisplayInfo.Sequence.Add(new SequenceDisplayAminoAcidInfo(_provider.GetResidue(SelectedIsoformViewModel.Sequence[i]), (i + 1)));
            }
            viewModel.SetInitialSelection();
            var dialog = new AddProteoformDialog()
            {
                DataContext = viewModel,
                Owner = Window.GetWindow(this),
                Resources = Resources
            };
            // A null dialog result counts as a cancel, so nothing is added.
            var flag = dialog.ShowDialog().GetValueOrDefault();
            if (flag == true)
            {
                // The 1-based inclusive range is converted to Substring arguments. For example,
                // StartIndex 3 and EndIndex 7 give Substring(2, 5), which is residues 3 to 7.
                var proteoform = SelectedIsoformViewModel.Sequence.Substring(viewModel.StartIndex - 1, (viewModel.EndIndex - viewModel.StartIndex + 1));
                // Both masses come from the bare residues alone, and the proteoform is created
                // with empty modification and feature lists.
                var proteoformMass = ProteomicsUtilityExtended.GetProteoformMassFromAminoAcids(proteoform.Select(a => _provider.GetResidue(a)).ToArray(), _provider).GetMass(TopDownProteomics.Chemistry.MassType.Monoisotopic);
                var averagemass = ProteomicsUtilityExtended.GetProteoformMassFromAminoAcids(proteoform.Select(a => _provider.GetResidue(a)).ToArray(), _provider).GetMass(TopDownProteomics.Chemistry.MassType.Average);
                var newProteoform = new ProteoformViewModel(new ProformaChemicalProteoform(proteoform, proteoformMass,averagemass,false),proteoform,proteoformMass, averagemass, new List<IIndexedModificationIdentifier>(), new List<IProteinFeature>(), _provider, string.Empty, null, null);
                SelectedIsoformViewModel.ProteoformViewModels.Add(newProteoform);
                    // The isoform's proteoform count is kept equal to its list length after each
                    // add.
                    SetIsoformProteoformCount(SelectedIsoformViewModel.ProteoformViewModels.Count);
                
                SelectedProteoformViewModel = newProteoform;
                // ExpandedProteoformCount follows the list length, so the new row is included in
                // the expanded view.
                SelectedIsoformViewModel.ExpandedProteoformCount = SelectedIsoformViewModel.ProteoformViewModels.Count;
            }
        }

        public void DeleteAllProteoforms_OnClick(object sender, RoutedEventArgs e)
        {
            // Answering No leaves the proteoform list unchanged.
            var result = System.Windows.MessageBox.Show("Do you want to remove all proteoforms associated with this isoform?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (result == MessageBoxResult.Yes)
            {
                SelectedIsoformViewModel.ProteoformViewModels.Clear();
                // After clearing, the count and the expanded count are both reset to the now-zero
                // list length.
                SetIsoformProteoformCount(SelectedIsoformViewModel.ProteoformViewModels.Count);
                SelectedIsoformViewModel.ExpandedProteoformCount = SelectedIsoformViewModel.ProteoformViewModels.Count;
            }
        }

        public void ShowSelectedIsoform_OnClick(object sender, RoutedEventArgs e)
        {
        }

        public void ShowSelectedProteoform_OnClick(object sender, RoutedEventArgs e)
        {
        }

        #endregion

    }
}
