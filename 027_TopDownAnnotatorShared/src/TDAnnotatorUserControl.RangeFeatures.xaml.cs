/*
 * Handles the range-feature and view-mode actions of the annotator control and turns an isoform's
 * edits into a list of protein features. The two add handlers fill a range-modification dialog
 * view model with the selected isoform's residues and show the dialog. They then check the chosen
 * range for duplicates, bounds, cysteine ends and locked point modifications, and add it to the
 * disulfide-bond or endogenous-cleavage collection of _currentIsoformViewModel or
 * SelectedProteoformViewModel and to that model's general and selection lists. Two toggle handlers
 * keep the isoform and proteoform panes mutually exclusive, and two handlers show one shared
 * expansion-parameters view model as editable or read-only. GetCurrentProteinFeatures merges PTMs,
 * ranges, bonds and SNPs into one list, and Batch splits isoforms into fixed-size groups.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TopDown.Annotator.Shared.Dialogs;
using TopDown.Annotator.Shared.ViewModels;
using TopDown.Biochemistry;
using TopDown.FragmentMap.ViewModels;
using TopDown.Proteomics;

namespace TopDown.Annotator.Shared
{
    /// <summary>
    /// Interaction logic for TDAnnotatorUserControl.xaml
    /// </summary>
    public partial class TDAnnotatorUserControl : UserControl
    {
        /// <summary>
        /// Builds a new SequenceDisplayInfo whose residues are fetched again from _provider by
        /// symbol and carry fixed background and modification brushes. Positions are numbered from
        /// 1 in sequence order, so an empty Sequence gives an empty array. Matches is assigned from
        /// the source rather than rebuilt.
        /// </summary>
        public SequenceDisplayInfo CopySequenceDisplayInfoWithBrush(SequenceDisplayInfo sequenceDisplayInfo)
        {
            // The array has the same length as the source sequence, so slot i holds the residue at
            // display position i + 1.
            SequenceDisplayAminoAcidInfo[] sequenceDisplayAminoAcidInfoArray = new SequenceDisplayAminoAcidInfo[sequenceDisplayInfo.Sequence.Count];
            for (int i = 0; i < sequenceDisplayInfo.Sequence.Count; i++)
            {
                // Only the residue symbol is taken from the source entry, so any per-residue state
                // on the source objects is not carried over.
                TopDownProteomics.Biochemistry.IResidue residue = _provider.GetResidue(sequenceDisplayInfo.Sequence[i].Residue.Symbol);
                sequenceDisplayAminoAcidInfoArray[i] = new SequenceDisplayAminoAcidInfo(residue, i + 1);
                var converter = new System.Windows.Media.BrushConverter();
                // The converted values are cast to SolidColorBrush, and that cast throws if the
                // converter returns another brush type.
                var modificationBrush = (System.Windows.Media.SolidColorBrush)converter.ConvertFrom("#aaffcd");
                var backgroundBrush = (System.Windows.Media.SolidColorBrush)converter.ConvertFrom("#ffaaea");
                sequenceDisplayAminoAcidInfoArray[i].BackgroundBrush = backgroundBrush;
                sequenceDisplayAminoAcidInfoArray[i].ModificationBrush = modificationBrush;
            }
            // Only Matches and Sequence are set, so any other property of the source
            // SequenceDisplayInfo keeps the default of a new object.
            SequenceDisplayInfo sequenceDisplayInfoWithBrush = new SequenceDisplayInfo()
            {
                Matches = sequenceDisplayInfo.Matches,
                Sequence = sequenceDisplayAminoAcidInfoArray
            };
            return sequenceDisplayInfoWithBrush;
        }

        public void OnEditIsoformClick(object sender, RoutedEventArgs e)
        {
        }

        public void OnCopyIsoformClick(object sender, RoutedEventArgs e)
        {
        }

        public void OnDeleteIsoformlick(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Offers six range-feature kinds for the selected isoform and, when the dialog returns
        /// true, validates the choice before storing it on _currentIsoformViewModel. The dialog
        /// shows SelectedIsoformViewModel's residues, while the duplicate, bounds and residue
        /// checks read _currentIsoformViewModel. Each failed check shows a message box and adds
        /// nothing.
        /// </summary>
        public void AddRangeFeature_OnClick(object sender, RoutedEventArgs e)
        {
            AddEditRangeModificationNewViewModel addEditRangeModificationViewModel =
                new AddEditRangeModificationNewViewModel();
            // Of these strings only "Disulfide Bond" is compared later, so every other choice is
            // handled as an endogenous cleavage.
            addEditRangeModificationViewModel.RangeFeatures = new ObservableCollection<string>();
            addEditRangeModificationViewModel.RangeFeatures.Add("Disulfide Bond");
            addEditRangeModificationViewModel.RangeFeatures.Add("Signal");
            addEditRangeModificationViewModel.RangeFeatures.Add("Propep");
            addEditRangeModificationViewModel.RangeFeatures.Add("Transit");
            addEditRangeModificationViewModel.RangeFeatures.Add("Chain");
            addEditRangeModificationViewModel.RangeFeatures.Add("Peptide");


            addEditRangeModificationViewModel.SequenceDisplayInfo = new SequenceDisplayInfo();
            addEditRangeModificationViewModel.SequenceDisplayInfo.Sequence = new List<SequenceDisplayAminoAcidInfo>();

            // Each character of the isoform sequence is resolved through _provider and given a
            // 1-based position, which matches the 1-based StartIndex and EndIndex used by the
            // dialog.
            for (int i = 0; i < this.SelectedIsoformViewModel.Sequence.Length; i++)
            {
                addEditRangeModificationViewModel.SequenceDisplayInfo.Sequence.Add(
                    new SequenceDisplayAminoAcidInfo(
                        _provider.GetResidue(this.SelectedIsoformViewModel.Sequence[i]), i + 1));
            }

            // Initial values
            addEditRangeModificationViewModel.StartIndex = 1;
            // The whole sequence is the default range, so for a 150-residue isoform the dialog
            // opens at 1–150.
            addEditRangeModificationViewModel.EndIndex = this.SelectedIsoformViewModel.Sequence.Length;

            // Called after the sequence and the indexes are set, so the initial selection can use
            // both.
            addEditRangeModificationViewModel.SetInitialSelection();

            AddEditRangeModificationNewDialog addEditModificationDialog =
            CreateDialog<AddEditRangeModificationNewDialog>(Window.GetWindow(this),
                addEditRangeModificationViewModel);
            // The dialog shares this control's resource dictionary so it resolves the same keyed
            // resources.
            addEditModificationDialog.Resources = this.Resources;
            // ShowDialog returns a nullable bool, and comparing with true treats both false and
            // null as cancel.
            if (addEditModificationDialog.ShowDialog() == true)
            {
                RangeModificationViewModel rangeModificationViewModel = new RangeModificationViewModel();
                rangeModificationViewModel.StartIndex = 1;
                rangeModificationViewModel.EndIndex = this.SelectedIsoformViewModel.Sequence.Length;
                // SelectedRangeFeature must be non-null once the dialog is accepted, because
                // ToString on null throws.
                string feature = addEditRangeModificationViewModel.SelectedRangeFeature;
                rangeModificationViewModel.SwissProt = feature.ToString();
                // The feature string is mapped to a ProteinFeatureType, and that type, not the
                // string, is what chooses the UniProt type.
                rangeModificationViewModel.ProteinFeatureType = GetProteinFeatureType(feature);
                rangeModificationViewModel.UniprotFeatureType = GetUniProtFeatureType(rangeModificationViewModel.ProteinFeatureType);
                rangeModificationViewModel.ProteinFeatureTypeDescription = feature;
                rangeModificationViewModel.UniprotFeatureTypeDescription = feature;
                     

                // The defaults set just above are replaced here by the indexes chosen in the
                // dialog.
                rangeModificationViewModel.StartIndex = Convert.ToInt32(addEditRangeModificationViewModel.StartIndex);
                rangeModificationViewModel.EndIndex = Convert.ToInt32(addEditRangeModificationViewModel.EndIndex);
                // The duplicate check looks only in the collection of the chosen kind, and only an
                // exact match of both indexes counts. With a bond at 5–40, adding 5–40 is rejected
                // while 5–41 passes.
                bool exists = false;
                if (feature == "Disulfide Bond")
                {
                    foreach (RangeModificationViewModel rangeModification in _currentIsoformViewModel.DisulfideBonds)
                    {
                        if (rangeModification.StartIndex == addEditRangeModificationViewModel.StartIndex &&
                            rangeModification.EndIndex == addEditRangeModificationViewModel.EndIndex)
                        {
                            MessageBox.Show("Cannot add. Range features contains a duplicate disulfide bond.");
                            exists = true;
                            break;
                        }
                    }
                }
                else
                {
                    // Every feature other than a disulfide bond is checked against the endogenous
                    // cleavages, since that is where the non-bond branch stores it.
                    foreach (RangeModificationViewModel rangeModification in _currentIsoformViewModel
                                 .EndogenousCleavages)
                    {
                        if (rangeModification.StartIndex == addEditRangeModificationViewModel.StartIndex &&
                            rangeModification.EndIndex == addEditRangeModificationViewModel.EndIndex)
                        {
                            MessageBox.Show(
                                "Cannot add. Range features contains endogenous cleavage with same start and end indexes.");
                            exists = true;
                            break;
                        }
                    }
                }

                if (!exists)
                {
                    // The range checks run in order and only the first failure is reported. With a
                    // sequence length of 120, a range of 0–130 reports the start index, and a
                    // range of 10–130 reports the end index.
                    if (addEditRangeModificationViewModel.EndIndex < addEditRangeModificationViewModel.StartIndex)
                    {
                        MessageBox.Show("End index cannot be less than start index.");
                    }
                    else if (addEditRangeModificationViewModel.StartIndex < 1)
                    {
                        MessageBox.Show("Start index cannot be less than 1.");
                    }
                    else if (addEditRangeModificationViewModel.EndIndex > _currentIsoformViewModel.Sequence.Length)
                    {
                        MessageBox.Show("End index cannot be greater than isoform sequence length.");
                    }
                    else if (feature == "Disulfide Bond")
                    {
                        // Indexes are 1-based, so the character at index - 1 is tested. Both ends
                        // must be 'C', so a bond from 12 to 45 needs cysteines at string positions
                        // 11 and 44.
                        if (_currentIsoformViewModel.Sequence[addEditRangeModificationViewModel.StartIndex - 1] !=
                            'C'
                            || _currentIsoformViewModel.Sequence[addEditRangeModificationViewModel.EndIndex - 1] !=
                            'C')
                        {
                            MessageBox.Show("Disulfide bonds can only be applied to cysteine residues.");
                        }
                        else
                        {
                            // The view models are looked up with the same 0-based offsets as the
                            // sequence characters, so AminoAcidViewModels must be at least as long
                            // as the sequence.
                            AminoAcidViewModel aa1 = _currentIsoformViewModel.AminoAcidViewModels[
                                addEditRangeModificationViewModel
                                    .StartIndex -
                                1];

                            AminoAcidViewModel aa2 = _currentIsoformViewModel.AminoAcidViewModels[
                                addEditRangeModificationViewModel
                                    .EndIndex -
                                1];

                            bool aa1_locked = false;
                            bool aa2_locked = false;
                            List<int> locked_positions = new List<int>() { };
                            // An end counts as locked when any point-modification role or selected
                            // custom modification on it is always present. The else-if adds each
                            // end at most once.
                            if (aa1 != null && aa1.ModificationLists != null)
                            {
                                if (aa1.ModificationLists.PointModificationRoleViewModels.Any(x => x.IsAlwaysPresent))
                                {
                                    locked_positions.Add(addEditRangeModificationViewModel.StartIndex);
                                    aa1_locked = true;
                                }
                                else if (aa1.SelectedCustomModificationCollection.Any(x => x.IsAlwaysPresent))
                                {
                                    locked_positions.Add(addEditRangeModificationViewModel.StartIndex);
                                    aa1_locked = true;
                                }
                            }

                            if (aa2 != null && aa2.ModificationLists != null)
                            {
                                if (aa2.ModificationLists.PointModificationRoleViewModels.Any(x =>
                                        x.IsAlwaysPresent))
                                {
                                    locked_positions.Add(addEditRangeModificationViewModel.EndIndex);
                                    aa2_locked = true;
                                }
                                else if (aa2.SelectedCustomModificationCollection.Any(x => x.IsAlwaysPresent))
                                {
                                    aa2_locked = true;
                                    locked_positions.Add(addEditRangeModificationViewModel.EndIndex);
                                }
                            }

                            // A bond is refused if either end is locked. Each locked end adds its
                            // 1-based index, so when both ends are locked the message lists two
                            // indexes.
                            if (aa1_locked || aa2_locked)
                            {
                                // With one locked end the message names a single index, for
                                // example "(12)". Otherwise both are joined with commas, for
                                // example "(12,45)".
                                if (locked_positions.Count == 1)
                                {
                                    MessageBox.Show(
                                        $"Cannot apply Disulfide bonds to index ({locked_positions.First()}) with locked Point Feature.");
                                }
                                else
                                {
                                    MessageBox.Show("Cannot apply Disulfide bonds to indexes (" +
                                                    string.Join(",", locked_positions) +
                                                    ") with locked Point Feature.");
                                }
                            }
                            else
                            {
                                // A bond is stored only after it passes the duplicate, bounds,
                                // cysteine and lock checks.
                                _currentIsoformViewModel.DisulfideBonds.Add(rangeModificationViewModel);
                            }
                        }
                    }
                    else
                    {
                        // Any non-bond feature that passes the bounds checks is stored as an
                        // endogenous cleavage with no residue check.
                        _currentIsoformViewModel.EndogenousCleavages.Add(rangeModificationViewModel);
                    }

                    // Every accepted range feature is also kept in the general list and in the selection
                    // list, next to the typed collection.
                    if (_currentIsoformViewModel.DisulfideBonds.Any(x => ReferenceEquals(x, rangeModificationViewModel)) ||
                        _currentIsoformViewModel.EndogenousCleavages.Any(x => ReferenceEquals(x, rangeModificationViewModel)))
                    {
                        // ReferenceEquals is checked so that the general lists get only this new
                        // object, and only when one of the typed collections just accepted it. A
                        // rejected bond never appears in them.
                        _currentIsoformViewModel.RangeModificationViewModels.Add(rangeModificationViewModel);
                        _currentIsoformViewModel.RangeModificationsForSelection.Add(rangeModificationViewModel);
                    }
                }
            }

            // Close runs on every path, whether the dialog was accepted, cancelled or the feature
            // was rejected.
            addEditModificationDialog.Close();
        }

        /// <summary>
        /// Keeps the two toggles opposite each other: checking toggleMode shows the isoform pane
        /// over five grid rows and unchecks toggleMode2, and unchecking it restores the proteoform
        /// layout and checks toggleMode2. Setting IsChecked from code does not raise Click, so the
        /// two handlers do not call each other.
        /// </summary>
        public void ToggleMode_OnClick(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, and Value throws if the toggle is ever in the
            // indeterminate (null) state.
            if (toggleMode.IsChecked.Value)
            {
                this.IsoformGridRowSpan = "5";
                ShowProteoform = "Hidden";
                ShowIsoform = "Visible";
                toggleMode2.IsChecked = false;
            }
            else
            {
                this.IsoformGridRowSpan = "2";
                ShowProteoform = "Visible";
                ShowIsoform = "Hidden";
                this.toggleMode2.IsChecked = true;
            }
        }

        /// <summary>
        /// Mirror of ToggleMode_OnClick from toggleMode2's side: a checked toggleMode2 means the
        /// proteoform pane with a row span of "2", and toggleMode is set to the opposite state.
        /// </summary>
        public void ToggleMode2_OnClick(object sender, RoutedEventArgs e)
        {
            if (toggleMode2.IsChecked.Value)
            {
                this.IsoformGridRowSpan = "2";
                ShowProteoform = "Visible";
                ShowIsoform = "Hidden";
                this.toggleMode.IsChecked = false;
            }
            else
            {
                this.IsoformGridRowSpan = "5";
                ShowProteoform = "Hidden";
                ShowIsoform = "Visible";
                this.toggleMode.IsChecked = true;
            }
        }

        /// <summary>
        /// Same flow as AddRangeFeature_OnClick, but aimed at SelectedProteoformViewModel. The
        /// dialog still displays SelectedIsoformViewModel's residues and default range, while the
        /// duplicate, bounds, cysteine and lock checks and the storage all use the proteoform. Each
        /// failed check shows a message and adds nothing.
        /// </summary>
        public void AddProteoformRangeFeature_OnClick(object sender, RoutedEventArgs e)
        {
            AddEditRangeModificationNewViewModel addEditRangeModificationViewModel =
                new AddEditRangeModificationNewViewModel();
            addEditRangeModificationViewModel.RangeFeatures = new ObservableCollection<string>();
            // Only disulfide bonds are offered for a proteoform here.
            addEditRangeModificationViewModel.RangeFeatures.Add("Disulfide Bond");


            // Initial values
            addEditRangeModificationViewModel.StartIndex = 1;
            // The default end is the isoform's length, while the bounds check below compares
            // against the proteoform's sequence length.
            addEditRangeModificationViewModel.EndIndex = this.SelectedIsoformViewModel.Sequence.Length;

            addEditRangeModificationViewModel.SequenceDisplayInfo = new SequenceDisplayInfo();
            addEditRangeModificationViewModel.SequenceDisplayInfo.Sequence = new List<SequenceDisplayAminoAcidInfo>();

            for (int i = 0; i < this.SelectedIsoformViewModel.Sequence.Length; i++)
            {
                addEditRangeModificationViewModel.SequenceDisplayInfo.Sequence.Add(
                    new SequenceDisplayAminoAcidInfo(
                        _provider.GetResidue(this.SelectedIsoformViewModel.Sequence[i]), i + 1));
            }


            addEditRangeModificationViewModel.SetInitialSelection();


            AddEditRangeModificationNewDialog addEditModificationDialog =
            CreateDialog<AddEditRangeModificationNewDialog>(Window.GetWindow(this),
                addEditRangeModificationViewModel);
            addEditModificationDialog.Resources = this.Resources;
            // As in the isoform handler, only an explicit true from ShowDialog applies the
            // feature.
            if (addEditModificationDialog.ShowDialog() == true)
            {
                RangeModificationViewModel rangeModificationViewModel = new RangeModificationViewModel();
                rangeModificationViewModel.StartIndex = 1;
                rangeModificationViewModel.EndIndex = this.SelectedIsoformViewModel.Sequence.Length;
                string feature = addEditRangeModificationViewModel.SelectedRangeFeature;
                rangeModificationViewModel.SwissProt = feature.ToString();
                rangeModificationViewModel.ProteinFeatureType = GetProteinFeatureType(feature);
                rangeModificationViewModel.UniprotFeatureType = GetUniProtFeatureType(rangeModificationViewModel.ProteinFeatureType);
                rangeModificationViewModel.ProteinFeatureTypeDescription = feature;
                rangeModificationViewModel.UniprotFeatureTypeDescription = feature;


                rangeModificationViewModel.StartIndex = Convert.ToInt32(addEditRangeModificationViewModel.StartIndex);
                rangeModificationViewModel.EndIndex = Convert.ToInt32(addEditRangeModificationViewModel.EndIndex);
                bool exists = false;
                // Duplicates are looked up only in SelectedProteoformViewModel's collection of the
                // chosen kind, and both indexes must match.
                if (feature == "Disulfide Bond")
                {
                    foreach (RangeModificationViewModel rangeModification in this.SelectedProteoformViewModel
                                 .DisulfideBonds)
                    {
                        if (rangeModification.StartIndex == addEditRangeModificationViewModel.StartIndex &&
                            rangeModification.EndIndex == addEditRangeModificationViewModel.EndIndex)
                        {
                            MessageBox.Show("Cannot add. Range features contains a duplicate disulfide bond.");
                            exists = true;
                            break;
                        }
                    }
                }
                else
                {
                    // This branch runs only if the selected feature is not "Disulfide Bond".
                    foreach (RangeModificationViewModel rangeModification in SelectedProteoformViewModel
                                 .EndogenousCleavages)
                    {
                        if (rangeModification.StartIndex == addEditRangeModificationViewModel.StartIndex &&
                            rangeModification.EndIndex == addEditRangeModificationViewModel.EndIndex)
                        {
                            MessageBox.Show(
                                "Cannot add. Range features contains endogenous cleavage with same start and end indexes.");
                            exists = true;
                            break;
                        }
                    }
                }

                if (!exists)
                {
                    // This is the same ordered check as in the isoform handler. The end is bounded
                    // by the proteoform's sequence length, although the message text still says
                    // "isoform".
                    if (addEditRangeModificationViewModel.EndIndex < addEditRangeModificationViewModel.StartIndex)
                    {
                        MessageBox.Show("End index cannot be less than start index.");
                    }
                    else if (addEditRangeModificationViewModel.StartIndex < 1)
                    {
                        MessageBox.Show("Start index cannot be less than 1.");
                    }
                    else if (addEditRangeModificationViewModel.EndIndex >
                             this.SelectedProteoformViewModel.Sequence.Length)
                    {
                        MessageBox.Show("End index cannot be greater than isoform sequence length.");
                    }
                    else if (feature == "Disulfide Bond")
                    {
                        // 1-based indexes are turned into 0-based string positions, and both ends
                        // must be 'C'.
                        if (this.SelectedProteoformViewModel.Sequence[
                                addEditRangeModificationViewModel
                                    .StartIndex - 1] !=
                            'C'
                            || this.SelectedProteoformViewModel.Sequence[
                                addEditRangeModificationViewModel
                                    .EndIndex - 1] !=
                            'C')
                        {
                            MessageBox.Show("Disulfide bonds can only be applied to cysteine residues.");
                        }
                        else
                        {
                            // The proteoform's amino-acid view models are looked up with the same
                            // 0-based offsets used for the sequence characters.
                            AminoAcidViewModel aa1 = this.SelectedProteoformViewModel.AminoAcidViewModels[
                                addEditRangeModificationViewModel
                                    .StartIndex -
                                1];

                            AminoAcidViewModel aa2 = this.SelectedProteoformViewModel.AminoAcidViewModels[
                                addEditRangeModificationViewModel
                                    .EndIndex -
                                1];

                            bool aa1_locked = false;
                            bool aa2_locked = false;
                            List<int> locked_positions = new List<int>() { };
                            if (aa1 != null && aa1.ModificationLists != null)
                            {
                                if (aa1.ModificationLists.PointModificationRoleViewModels.Any(x => x.IsAlwaysPresent))
                                {
                                    locked_positions.Add(addEditRangeModificationViewModel.StartIndex);
                                    aa1_locked = true;
                                }
                                else if (aa1.SelectedCustomModificationCollection.Any(x => x.IsAlwaysPresent))
                                {
                                    locked_positions.Add(addEditRangeModificationViewModel.StartIndex);
                                    aa1_locked = true;
                                }
                            }

                            if (aa2 != null && aa2.ModificationLists != null)
                            {
                                if (aa2.ModificationLists.PointModificationRoleViewModels.Any(x => x.IsAlwaysPresent))
                                {
                                    locked_positions.Add(addEditRangeModificationViewModel.EndIndex);
                                    aa2_locked = true;
                                }
                                else if (aa2.SelectedCustomModificationCollection.Any(x => x.IsAlwaysPresent))
                                {
                                    aa2_locked = true;
                                    locked_positions.Add(addEditRangeModificationViewModel.EndIndex);
                                }
                            }

                            if (aa1_locked || aa2_locked)
                            {
                                if (locked_positions.Count == 1)
                                {
                                    MessageBox.Show(
                                        $"Cannot apply Disulfide bonds to index ({locked_positions.First()}) with locked Point Feature.");
                                }
                                else
                                {
                                    MessageBox.Show("Cannot apply Disulfide bonds to indexes (" +
                                                    string.Join(",", locked_positions) +
                                                    ") with locked Point Feature.");
                                }
                            }
                            else
                            {
                                // The bond is added only when neither end carries an
                                // always-present point or custom modification.
                                this.SelectedProteoformViewModel.DisulfideBonds.Add(rangeModificationViewModel);
                            }
                        }
                    }
                    else
                    {
                        this.SelectedProteoformViewModel.EndogenousCleavages.Add(rangeModificationViewModel);
                    }

                    // Reference equality confirms that this object was just stored before it is
                    // mirrored into the general and selection lists.
                    if (this.SelectedProteoformViewModel.DisulfideBonds.Any(x => ReferenceEquals(x, rangeModificationViewModel)) ||
                        this.SelectedProteoformViewModel.EndogenousCleavages.Any(x => ReferenceEquals(x, rangeModificationViewModel)))
                    {
                        this.SelectedProteoformViewModel.RangeModificationViewModels.Add(rangeModificationViewModel);
                        this.SelectedProteoformViewModel.RangeModificationsForSelection.Add(rangeModificationViewModel);
                    }
                }
            }

            addEditModificationDialog.Close();
        }

        /// <summary>
        /// Opens the shared expansion-parameters view model with editing enabled. The flag must be
        /// set before ShowDialog, because the same view model also serves the read-only view.
        /// </summary>
        public void SetProteoformExpansionParameters_OnClick(object sender, RoutedEventArgs e)
        {
            _proteoformExpansionParametersViewModel.CanUpdateParameters = true;
            ProteoformExpansionParametersDialog
                    proteoformExpansionParametersDialog =
                        CreateDialog<ProteoformExpansionParametersDialog>(
                            Window.GetWindow(this),
                            _proteoformExpansionParametersViewModel);
                proteoformExpansionParametersDialog.ShowDialog();
                proteoformExpansionParametersDialog.Close();
        }
        
        /// <summary>
        /// Read-only counterpart of SetProteoformExpansionParameters_OnClick: it clears
        /// CanUpdateParameters on the same view model before showing the dialog.
        /// </summary>
        public void ViewProteoformExpansionParameters_OnClick(object sender, RoutedEventArgs e)
        {
            // The flag stays false after the dialog closes, until the set handler turns it on
            // again.
            _proteoformExpansionParametersViewModel.CanUpdateParameters = false;
            ProteoformExpansionParametersDialog
                proteoformExpansionParametersDialog =
                    CreateDialog<ProteoformExpansionParametersDialog>(
                        Window.GetWindow(this),
                        _proteoformExpansionParametersViewModel);
            proteoformExpansionParametersDialog.ShowDialog();
            proteoformExpansionParametersDialog.Close();
        }

        /// <summary>
        /// Lazily splits source into consecutive groups of size elements, in order. With five items
        /// and size 2 it yields [0,1], [2,3], then [4], and an empty list yields nothing. size must
        /// be at least 1, because the first store indexes into an array of length size.
        /// </summary>
        static IEnumerable<IEnumerable<IsoformViewModel>> Batch(List<IsoformViewModel> source, int size)
        {
            // A new bucket is allocated for each group after the previous one is yielded, so
            // groups already handed out are never overwritten.
            IsoformViewModel[] bucket = null;
            var count = 0;

            for (var i = 0; i < source.Count; i++)
            {
                if (bucket == null)
                    bucket = new IsoformViewModel[size];

                // count is the next free slot, and it reaches size exactly when the bucket is
                // full.
                bucket[count++] = source[i];

                if (count != size)
                    continue;

                // Full groups are yielded as the whole array, with no trimming needed.
                yield return bucket;

                bucket = null;
                count = 0;
            }

            // A partial last group is trimmed with Take(count), so its unused trailing slots are
            // not returned.
            if (bucket != null && count > 0)
                yield return bucket.Take(count);
        }

        /// <summary>
        /// Builds the protein-feature list for an isoform. The dictionaries are keyed by each
        /// residue character minus 65 and hold the point-modification roles to switch on or off for
        /// that residue. Switched-on PTMs are added at every matching 0-based position. Existing
        /// PTMs are kept only when neither dictionary touches the same position and modification.
        /// Endogenous cleavages, disulfide bonds and SNPs are then added from the view model's
        /// collections.
        /// </summary>
        List<IProteinFeature> GetCurrentProteinFeatures(IsoformViewModel isoformViewModel,
            Dictionary<int, List<PointModificationRoleViewModel>> _all_on_mods_per_amino_acid,
            Dictionary<int, List<PointModificationRoleViewModel>> _all_off_mods_per_amino_acid)
        {
            var proteinFeatures = new List<IProteinFeature>();
            // Keys have the form position_setId_modificationId. For example, position 3, set 2,
            // modification 7 gives "3_2_7", so one modification at one position matches in either
            // set.
            HashSet<string> hashSetPtmOn = new HashSet<string>();
            HashSet<string> hashSetPtmOff = new HashSet<string>();
            for (int i = 0; i < isoformViewModel.Sequence.Length; i++)
            {
                // The same character offset is used as the key for both dictionaries, so one
                // residue type can appear in both the on and off maps.
                var amino_acid_symbol = isoformViewModel.Sequence[i] - 65;
                if (_all_on_mods_per_amino_acid.ContainsKey(amino_acid_symbol))
                {
                    foreach (var ptm in _all_on_mods_per_amino_acid[amino_acid_symbol])
                    {

                        // The cast throws if a role's Modification is not a
                        // TopDown.Biochemistry.Modification, because CreatePtm needs that concrete
                        // type.
                        var modi = ((TopDown.Biochemistry.Modification)ptm.Modification);
                        proteinFeatures.Add(ProteinFeature.CreatePtm(i,modi));

                        // To check duplicates when returning the new set of modifications created for this sequence
                        hashSetPtmOn.Add(
                            $"{i}_{ptm.Modification.ModificationSetId}_{ptm.Modification.ModificationId}");
                    }
                }


                // Save all PTMs to turn off
                if (_all_off_mods_per_amino_acid.ContainsKey(amino_acid_symbol))
                {
                    foreach (var ptm in _all_off_mods_per_amino_acid[amino_acid_symbol])
                    {
                        // Off keys only block existing PTMs below; no feature is added for them.
                        hashSetPtmOff.Add(
                            $"{i}_{ptm.Modification.ModificationSetId}_{ptm.Modification.ModificationId}");
                    }
                }
            }

            // Only Ptm entries of CurrentProteinFeatures are kept. Other feature types there are
            // not copied, and ranges, bonds and SNPs come from the collections below instead.
            if (isoformViewModel.CurrentProteinFeatures != null)
            {
                foreach (var proteinFeature in isoformViewModel.CurrentProteinFeatures)
                {
                    // PTMs
                    if (proteinFeature.Type == ProteinFeatureType.Ptm)
                    {
                        // An existing PTM is matched by its EndIndex, which is compared against
                        // the 0-based i used when the keys were built.
                        bool notContainsOn =
                            !hashSetPtmOn.Contains(
                                $"{proteinFeature.EndIndex}_{proteinFeature.ModificationSetId}_{proteinFeature.ModificationId}");

                        bool notContainsOff =
                            !hashSetPtmOff.Contains(
                                $"{proteinFeature.EndIndex}_{proteinFeature.ModificationSetId}_{proteinFeature.ModificationId}");

                        // A PTM survives only if it was neither just added nor switched off. For
                        // example, "3_2_7" in the off set drops the old PTM at position 3, and the
                        // same key in the on set keeps only the fresh copy.
                        if (notContainsOn && notContainsOff)
                        {
                            proteinFeatures.Add(proteinFeature);
                        }
                    }
                }
            }

            if (isoformViewModel.EndogenousCleavages != null)
            {
                foreach (var endo in isoformViewModel.EndogenousCleavages)
                {
                    // Cleavage indexes are stored 1-based in the view model and turned 0-based
                    // here. A 5–40 cleavage becomes 4–39, and its type is mapped again from the
                    // stored SwissProt string.
                    proteinFeatures.Add(ProteinFeature.CreateRangeProteinFeature(endo.StartIndex - 1, endo.EndIndex - 1,
                        GetProteinFeatureType(endo.SwissProt), null, null, null));
                }
            }

            if (isoformViewModel.DisulfideBonds != null)
            {
                foreach (var bond in isoformViewModel.DisulfideBonds)
                {
                    // Bond ends are converted from 1-based to 0-based the same way, so a 12–45
                    // bond becomes 11–44.
                    proteinFeatures.Add(ProteinFeature.CreateDisulfideBond(bond.StartIndex - 1, bond.EndIndex - 1, null,
                        null));
                }
            }

            if (isoformViewModel.AminoAcidViewModels != null)
            {
                foreach (var aa in isoformViewModel.AminoAcidViewModels)
                {
                    if (aa.SelectedSNPsCollection != null)
                    {
                        foreach (var snp in aa.SelectedSNPsCollection)
                        {
                            // snp.Index is passed unchanged, with no 1-to-0 adjustment like the
                            // one applied to ranges and bonds.
                            proteinFeatures.Add(ProteinFeature.CreateSnp(snp.Index, snp.NewAminoAcid));
                        }
                    }
                }
            }

            // The list order is new PTMs, kept PTMs, cleavages, bonds, then SNPs.
            return proteinFeatures;
        }
    }
}
