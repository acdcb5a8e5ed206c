/*
 * Holds the proteoform view model's bindable state and reacts when the user picks modifications
 * for the selected residue or terminus. Standard and custom modification selections exclude each
 * other: a selection on one side unselects and disables the other side. Clearing a selection
 * re-enables both sides unless the other side has an always-present item. After each change, the
 * handlers rebuild the residue's selected collections, CurrentProteinFeatures and brushes, and
 * drop disulfide bonds that touch residues with always-present modifications. They then recompute
 * the proteoform count, the ModificationHash text and Mass. The selection setters read
 * SelectedAminoAcidViewModel directly, so a residue view model must be selected before they are
 * assigned.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using TopDown.Biochemistry;
using TopDown.Proteomics;
using TopDown.Tools;
using TopDownProteomics.Proteomics;

namespace TopDown.Annotator.Shared.ViewModels
{
	public partial class ProteoformViewModel : BaseProteinAnnotatorViewModel
    {
        #region ProformaChemicalProteoform
        /// <summary>
        /// Each region pairs a name constant passed to RaisePropertyChanged with a backing field
        /// and a setter that returns early when the new value equals the old one, so bound views
        /// get no notification for an assignment that changes nothing.
        /// </summary>
        public const string ProformaChemicalProteoformPropertyName = "ProformaChemicalProteoform";
        private IProformaChemicalProteoform _proformaChemicalProteoform;
        public IProformaChemicalProteoform ProformaChemicalProteoform
        {
            get { return _proformaChemicalProteoform; }
            set
            {
                // On an interface-typed field this is a reference comparison, so assigning a
                // different instance with equal content still raises a notification.
                if (_proformaChemicalProteoform == value)
                {
                    return;
                }

                _proformaChemicalProteoform = value;
                RaisePropertyChanged(ProformaChemicalProteoformPropertyName);
            }
        }
        #endregion
        #region First Residue
        public const string FirstResiduePropertyName = "FirstResidue";
        /// <summary>
        /// The constructor sets this to the first character of the sequence as a one-character
        /// string.
        /// </summary>
        private string _firstResidue;
        public string FirstResidue
        {
            get { return _firstResidue; }
            set
            {
                if (_firstResidue == value)
                {
                    return;
                }

                _firstResidue = value;
                RaisePropertyChanged(FirstResiduePropertyName);
            }
        }
        #endregion
        #region Modifications
        public const string ModificationsPropertyName = "Modifications";
        private ICollection<IIndexedModificationIdentifier> _modifications;
        public ICollection<IIndexedModificationIdentifier> Modifications
        {
            get { return _modifications; }
            set
            {
                // Collections are compared by reference: adding or removing items in the current
                // collection raises nothing here, and only assigning a new instance notifies
                // bindings.
                if (_modifications == value)
                {
                    return;
                }

                _modifications = value;
                RaisePropertyChanged(ModificationsPropertyName);
            }
        }
        #endregion

        #region NTermModifications
        public const string NTermModificationsPropertyName = "NTermModifications";
        private ICollection<IModificationIdentifier> _nTermModifications;
        public ICollection<IModificationIdentifier> NTermModifications
        {
            get { return _nTermModifications; }
            set
            {
                if (_nTermModifications == value)
                {
                    return;
                }

                _nTermModifications = value;
                RaisePropertyChanged(NTermModificationsPropertyName);
            }
        }
        #endregion
        #region CTermModifications
        public const string CTermModificationsPropertyName = "CTermModifications";
        private ICollection<IModificationIdentifier> _cTermModifications;
        public ICollection<IModificationIdentifier> CTermModifications
        {
            get { return _cTermModifications; }
            set
            {
                if (_cTermModifications == value)
                {
                    return;
                }

                _cTermModifications = value;
                RaisePropertyChanged(CTermModificationsPropertyName);
            }
        }
        #endregion

        #region Disulfides
        public const string DisulfidesPropertyName = "Disulfides";
        private ICollection<IProteinFeature> _disulfides;
        public ICollection<IProteinFeature> Disulfides
        {
            get { return _disulfides; }
            set
            {
                if (_disulfides == value)
                {
                    return;
                }

                _disulfides = value;
                RaisePropertyChanged(DisulfidesPropertyName);
            }
        }
        #endregion

        #region ModificationHash
        public const string ModificationHashPropertyName = "ModificationHash";
        /// <summary>
        /// String == compares content, so rebuilding identical text raises no notification. The
        /// constructor writes this through CreateHashFromModifications, and later selection changes
        /// write it through CreateHashFromAminoAcidViewModels, so it shows whichever ran last.
        /// </summary>
        private string _modificationHash;
        public string ModificationHash
        {
            get { return _modificationHash; }
            set
            {
                if (_modificationHash == value)
                {
                    return;
                }
                _modificationHash = value;

                RaisePropertyChanged(ModificationHashPropertyName);
            }
        }
        #endregion

        #region SequenceType
        public const string SequenceTypePropertyName = "SequenceType";
        private string _sequenceType;
        public string SequenceType
        {
            get { return _sequenceType; }
            set
            {
                if (_sequenceType == value)
                {
                    return;
                }
                _sequenceType = value;

                RaisePropertyChanged(SequenceTypePropertyName);
            }
        }
        #endregion

        #region SequenceTypeHash
        public const string SequenceTypeHashPropertyName = "SequenceTypeHash";
        private HashSet<string> _sequenceTypeHash;
        public HashSet<string> SequenceTypeHash
        {
            get { return _sequenceTypeHash; }
            set
            {
                if (_sequenceTypeHash == value)
                {
                    return;
                }
                _sequenceTypeHash = value;

                RaisePropertyChanged(SequenceTypeHashPropertyName);
            }
        }
        #endregion

        #region UnmodifiedMass
        public const string UnmodifiedMassPropertyName = "UnmodifiedMass";
        /// <summary>
        /// UpdateTotalMass starts from this value and adds the deltas of the selected
        /// modifications. The exact double comparison treats any difference, however small, as a
        /// change.
        /// </summary>
        private double _unmodifiedMass;
        public double UnmodifiedMass
        {
            get { return _unmodifiedMass; }
            set
            {
                if (_unmodifiedMass == value)
                {
                    return;
                }
                _unmodifiedMass = value;
                RaisePropertyChanged(UnmodifiedMassPropertyName);
            }
        }
        #endregion
        #region IsSelected
        public const string IsSelectedPropertyName = "IsSelected";
        /// <summary>
        /// The constructor starts every proteoform as selected.
        /// </summary>
        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                RaisePropertyChanged(IsSelectedPropertyName);
            }
        }
        #endregion

        #region SelectedStandardModifications
        public const string SelectedStandardModificationsPropertyName = "SelectedStandardModifications";
        private IEnumerable _selectedStandardModifications;
        public IEnumerable SelectedStandardModifications
        {
            get { return _selectedStandardModifications; }
            set
            {
                // Evaluating the getter here throws a NullReferenceException when
                // SelectedAminoAcidViewModel is null, before the backing field is changed.
                _ = SelectedAminoAcidViewModel.ModificationsForSelection;
                if (_selectedStandardModifications == value)
                {
                    return;
                }

                _selectedStandardModifications = value;
                var foundSelected = false;

                if (_selectedStandardModifications != null)
                {
                    // Every item is cast to PointModificationRoleViewModel, so an item of any
                    // other type throws InvalidCastException.
                    foreach (var item in _selectedStandardModifications)
                    {
                        if (((PointModificationRoleViewModel)item).IsSelected)
                        {
                            foundSelected = true;
                            break;
                        }
                    }
                }
                // The loop has no break, but the flag ends up true whenever at least one custom
                // modification on the selected residue is always present.
                var customModAlwaysPresent = false;
                foreach (var item in SelectedAminoAcidViewModel.CustomModificationCollection)
                {
                    if (item.IsAlwaysPresent)
                    {
                        customModAlwaysPresent = true;
                    }
                }
                // There are three outcomes. If a standard modification is selected, the custom
                // side is cleared and disabled. If none is selected and no custom modification is
                // always present, both sides are re-enabled. If none is selected but a custom one
                // is always present, enable states are left as they are.
                if (foundSelected)
                {
                    UnselectAndDisableCustomModifications();
                }
                else if (!customModAlwaysPresent)
                {
                    EnsureEnableModificationsEnabled();
                }
                // The handler runs before the notifications, so views that re-read both lists see
                // the features, brushes, hash and mass already updated.
                HandleModificationSelectionChanged(SelectedStandardModifications);

                    // Both names are raised because the cross-disabling above may have changed the
                    // custom list as well as the standard one.
                    RaisePropertyChanged(SelectedCustomModificationsPropertyName);
                    RaisePropertyChanged(SelectedStandardModificationsPropertyName);
                

            }
        }
        #endregion

        #region SelectedCustomModifications
        public const string SelectedCustomModificationsPropertyName = "SelectedCustomModifications";
        private IEnumerable _selectedCustomModifications;
        public IEnumerable SelectedCustomModifications
        {
            get { return _selectedCustomModifications; }
            set
            {
                if (_selectedCustomModifications == value)
                {
                    return;
                }

                _selectedCustomModifications = value;

                var foundSelected = false;
                if (_selectedCustomModifications != null)
                {
                    foreach (var item in _selectedCustomModifications)
                    {
                        // Items must be CustomModificationViewModel instances; the cast throws for
                        // any other type.
                        if (((CustomModificationViewModel)item).IsSelected)
                        {
                            foundSelected = true;
                            break;
                        }
                    }
                }
                // This mirrors the standard setter: an always-present standard modification on the
                // selected residue blocks re-enabling when no custom item is selected.
                var alwaysPresent = false;
                foreach (var item in SelectedAminoAcidViewModel.ModificationsForSelection)
                {
                    if (item.IsAlwaysPresent)
                    {
                        alwaysPresent = true;
                    }
                }
                if (foundSelected)
                {
                    UnselectAndDisableStandardModifications();
                }
                else if (!alwaysPresent)
                {
                    EnsureEnableModificationsEnabled();
                }
                // HandleCustomModificationSelectionChanged reads SelectedCustomModifications
                // itself, so the field must be assigned before this call.
                HandleCustomModificationSelectionChanged();

                    RaisePropertyChanged(SelectedCustomModificationsPropertyName);
                    RaisePropertyChanged(SelectedStandardModificationsPropertyName);
                

            }
        }
        /// <summary>
        /// Clears every standard modification on the selected residue and locks its always-present
        /// toggle. In the custom list, only items that are not selected are touched, so the custom
        /// selection that triggered the call keeps its state.
        /// </summary>
        private void UnselectAndDisableStandardModifications()
        {
            foreach (var item in SelectedAminoAcidViewModel.ModificationsForSelection)
            {
                item.IsSelected = false;
                item.IsAlwaysPresentIsEnabled = false;
            }

            foreach (var item in SelectedAminoAcidViewModel.CustomModificationCollection)
            {
                if (!item.IsSelected)
                {
                    item.IsSelected = false;
                    item.IsAlwaysPresentIsEnabled = false;
                }
            }
        }
        /// <summary>
        /// Mirror of UnselectAndDisableStandardModifications with the roles swapped: all custom
        /// items are cleared and locked, and among standard items only the unselected ones are
        /// touched.
        /// </summary>
        private void UnselectAndDisableCustomModifications()
        {
            foreach (var item in SelectedAminoAcidViewModel.CustomModificationCollection)
            {
                item.IsSelected = false;
                item.IsAlwaysPresentIsEnabled = false;
            }

            foreach (var item in SelectedAminoAcidViewModel.ModificationsForSelection)
            {
                if (!item.IsSelected)
                {
                    item.IsSelected = false;
                    item.IsAlwaysPresentIsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Turns both the item and its always-present toggle back on for every standard and custom
        /// modification of the selected residue, and allows a custom mass modification to be added
        /// again.
        /// </summary>
        private void EnsureEnableModificationsEnabled()
        {
            foreach (var item in SelectedAminoAcidViewModel.CustomModificationCollection)
            {
                item.IsAlwaysPresentIsEnabled = true;
                item.IsEnabled = true;

            }

            foreach (var item in SelectedAminoAcidViewModel.ModificationsForSelection)
            {
                item.IsAlwaysPresentIsEnabled = true;
                item.IsEnabled = true;
            }
            CanAddCustomMassModification = true;

        }

        /// <summary>
        /// Synchronises derived state after the custom modification selection changes. It rebuilds
        /// the residue's selected custom list, repaints the residue or terminus, prunes disulfide
        /// bonds when an always-present custom modification is selected, and then recomputes the
        /// count, hash and mass in that order.
        /// </summary>
        public void HandleCustomModificationSelectionChanged()
        {
            // The list is emptied and refilled from the current selection, so it holds only
            // selected items. A null SelectedCustomModifications leaves it empty.
            SelectedAminoAcidViewModel.SelectedCustomModificationCollection.Clear();

            if (SelectedCustomModifications != null)
            {
                foreach (var customModificationObject in SelectedCustomModifications)
                {
                    var customModificationViewModel = customModificationObject as CustomModificationViewModel;

                    if (customModificationViewModel.IsSelected)
                    {
                        SelectedAminoAcidViewModel.SelectedCustomModificationCollection.Add(customModificationViewModel);
                    }
                }
            }

            // A selected residue takes precedence over a selected terminus. With neither selected,
            // no brush is repainted.
            if (SelectedAminoAcid != null)
            {
                SelectedAminoAcid.ModificationBrush = GetLinearGradientBrush(SelectedAminoAcidViewModel);
                RaisePropertyChanged(SelectedAminoAcidPropertyName);
            }
            else if (SelectedTerminus != null)
            {
                if (SelectedTerminus.Terminus == Terminus.N)
                {
                    this.SequenceDisplayInfo.NTerminus.ModificationBrush = GetLinearGradientBrush(NTermAminoAcidViewModel);
                }
                else
                {
                    this.SequenceDisplayInfo.CTerminus.ModificationBrush = GetLinearGradientBrush(CTermAminoAcidViewModel);
                }
            }


            if (SelectedAminoAcidViewModel.SelectedCustomModificationCollection != null)
            {
                // Only bonds that touch the selected residue are dropped. For example, with Index
                // 4 (position 5), a bond from 5 to 20 is removed and a bond from 3 to 12 is kept.
                if (SelectedAminoAcidViewModel.SelectedCustomModificationCollection.Any(x => x.IsAlwaysPresent))
                {
                    Collection<RangeModificationViewModel> rangeModifications = new();

                    foreach (var item in DisulfideBonds)
                    {
                        //StartIndex and EndIndex of RangeModificationViewModel class in FragmentMap library is 1-based. Index in AminoAcidViewModel is 0-based.
                        //Therefore, AminoAcidViewModel.Index + 1 must be used when comparing to start/end indices of RangeModificationViewModel to refer to the same position
                        //in protein sequence.
                        if (item.StartIndex != SelectedAminoAcidViewModel.Index + 1 && item.EndIndex != SelectedAminoAcidViewModel.Index + 1)
                        {
                            rangeModifications.Add(item);
                        }
                    }
                    // Kept bonds are gathered first and written back after the loop, because
                    // DisulfideBonds is being enumerated while the decisions are made.
                    DisulfideBonds.Clear();

                    DisulfideBonds.AddRange(rangeModifications);
                }
            }

            // The count, hash and mass are recomputed after the selection lists and disulfides are
            // final, so they reflect the new state.
            UpdateProteoformCount();
            RaisePropertyChanged(SelectedAminoAcidPropertyName);

            // This counts selected items across the residue's whole CustomModificationCollection,
            // not only those passed in through SelectedCustomModifications.
            SelectedAminoAcidViewModel.SelectedCustomModificationCollectionCount = SelectedAminoAcidViewModel.CustomModificationCollection.Where(x => x.IsSelected).Count();
            //ProformaHash text box:
            CreateHashFromAminoAcidViewModels();

            //Mass text box:
            UpdateTotalMass();


        }

        #endregion

        /// <summary>
        /// Synchronises derived state after the standard modification selection changes. For the
        /// selected residue, it replaces that residue's point PTM features in
        /// CurrentProteinFeatures with the currently selected roles and refreshes the residue's
        /// modification list, brush and selected collection. It then prunes disulfides across the
        /// whole sequence and recomputes the count, hash and mass.
        /// </summary>
        private void HandleModificationSelectionChanged(IEnumerable selectedModifications)
        {
            // When no modification role view model is selected, nothing is recalculated, including
            // the hash and mass.
            if (SelectedModificationRoleViewModel == null)
            {
                return;
            }

            if (SelectedAminoAcid != null)
            {
                // SelectedAminoAcid.IonNumber - 1 is the 0-based position that features are keyed
                // on in this method.
                var selectedViewModels = new List<PointModificationRoleViewModel>();

                if (SelectedStandardModifications != null)
                {
                    var selectedFeatures = new List<IProteinFeature>();
                    if (this.CurrentProteinFeatures != null)
                    {
                        // This drops only point features at the residue. For example, with
                        // IonNumber 5 (position 4), a feature 4–4 is removed, a range 4–9 is kept,
                        // and features elsewhere are kept. The selected roles are then re-added as
                        // fresh PTMs at position 4.
                        selectedFeatures =
                            this.CurrentProteinFeatures.Where(x => x.StartIndex != SelectedAminoAcid.IonNumber - 1 || x.StartIndex != x.EndIndex).ToList();
                    }
                    foreach (var item in SelectedStandardModifications)
                    {
                        if (item is PointModificationRoleViewModel selectedModificationRole)
                        {
                            if (selectedModificationRole.IsSelected)
                            {
                                selectedViewModels.Add(selectedModificationRole);
                                // Each selected role becomes a new PTM feature at the residue's
                                // position, carrying its set and modification ids and its
                                // IsAlwaysPresent flag.
                                selectedFeatures.Add(ProteinFeature.CreatePtm(SelectedAminoAcid.IonNumber - 1, selectedModificationRole.Modification.ModificationSetId, selectedModificationRole.Modification.ModificationId, 1, null, isAlwaysPresent: selectedModificationRole.IsAlwaysPresent));
                            }
                        }
                    }
                    this.CurrentProteinFeatures = selectedFeatures;
                }
                else
                {
                    var selectedFeatures = new List<IProteinFeature>();
                    if (this.CurrentProteinFeatures != null)
                    {
                        // With no standard selection, every feature starting at this position is
                        // removed, including range features, not just point ones.
                        selectedFeatures = this.CurrentProteinFeatures.Where(x => x.StartIndex != SelectedAminoAcid.IonNumber - 1).ToList();
                    }
                    this.CurrentProteinFeatures = selectedFeatures;
                }

                // A new list replaces the old one rather than clearing it, so holders of the
                // previous list keep their old contents.
                SelectedAminoAcid.Modifications = new List<IHasName>();
                SelectedAminoAcid.Modifications.AddRange(selectedViewModels.Select(x => x.Modification));
                SelectedAminoAcid.ModificationBrush = GetLinearGradientBrush(SelectedAminoAcidViewModel);

                // The collection is created on first use and then cleared and refilled, so it
                // always matches selectedViewModels.
                if (SelectedAminoAcidViewModel.SelectedModificationsCollection == null)
                {
                    SelectedAminoAcidViewModel.SelectedModificationsCollection = new ObservableCollection<PointModificationRoleViewModel>();
                }
                SelectedAminoAcidViewModel.SelectedModificationsCollection.Clear();
                foreach (var item in selectedViewModels)
                {
                    SelectedAminoAcidViewModel.SelectedModificationsCollection.Add(item);
                }

            }

            // This pass covers every residue, not just the selected one: any residue that has an
            // always-present point modification loses all disulfide bonds starting or ending at
            // its 1-based position.
            foreach (var aaViewModel in AminoAcidViewModels)
            {
                if (aaViewModel.ModificationLists != null)
                {
                    if (aaViewModel != null)
                    {
                        if (aaViewModel.ModificationLists.PointModificationRoleViewModels.Any(x => x.IsAlwaysPresent == true))
                        {
                            Collection<RangeModificationViewModel> rangeModifications = new();

                            foreach (var item in DisulfideBonds)
                            {
                                //StartIndex and EndIndex of RangeModificationViewModel class in FragmentMap library is 1-based. Index in AminoAcidViewModel is 0-based.
                                //Therefore, AminoAcidViewModel.Index + 1 must be used when comparing to start/end indices of RangeModificationViewModel to refer to the same position
                                //in protein sequence.
                                if (item.StartIndex != aaViewModel.Index + 1 && item.EndIndex != aaViewModel.Index + 1)
                                {
                                    rangeModifications.Add(item);
                                }
                            }
                            DisulfideBonds.Clear();

                            DisulfideBonds.AddRange(rangeModifications);
                        }
                    }
                }
            }

            // The proteoform count is updated after the disulfides are pruned, so bonds removed
            // above are not counted.
            UpdateProteoformCount();

            if (SelectedAminoAcid != null)
            {
                SelectedAminoAcid.ModificationBrush = GetLinearGradientBrush(SelectedAminoAcidViewModel);
                RaisePropertyChanged(SelectedAminoAcidPropertyName);
            }

            else if (SelectedTerminus != null)
            {
                if (SelectedTerminus.Terminus == Terminus.N)
                {
                    this.SequenceDisplayInfo.NTerminus.ModificationBrush = GetLinearGradientBrush(NTermAminoAcidViewModel);
                }
                else
                {
                    this.SequenceDisplayInfo.CTerminus.ModificationBrush = GetLinearGradientBrush(CTermAminoAcidViewModel);
                }
            }

            // This counts selected roles across all of the residue's point modification role view
            // models.
            SelectedAminoAcidViewModel.SelectedModificationsCollectionCount = SelectedAminoAcidViewModel.ModificationLists.PointModificationRoleViewModels.Where(x => x.IsSelected).Count();

            //ProformaHash text box:
            CreateHashFromAminoAcidViewModels();
            //Mass text box:
            UpdateTotalMass();
        }

        /// <summary>
        /// Returns null for a null modification. Otherwise it returns a solid brush in the
        /// modification type's colour.
        /// </summary>
        private Brush GetModificationBrush(IModification modification)
        {
            if (modification == null)
            {
                return null;
            }

            // The colour text gets a "#" prefix before WPF's ColorConverter parses it, so
            // ModificationType.Color must be hex digits such as "FF0000" or "80FF0000". Text that
            // does not parse throws.
            SolidColorBrush linearGradientBrush = new((Color)ColorConverter.ConvertFromString("#" + modification.ModificationType.Color));
            return linearGradientBrush;
        }

        /// <summary>
        /// Recomputes Mass as UnmodifiedMass plus the contribution of every selected point and
        /// custom modification on the residues in AminoAcidViewModels.
        /// </summary>
        private void UpdateTotalMass()
        {
            var totalMass = UnmodifiedMass;

            if (AminoAcidViewModels != null)
            {
                for (var i = 0; i < AminoAcidViewModels.Length; i++)
                {
                    if (AminoAcidViewModels[i].ModificationLists != null)
                    {
                        if (AminoAcidViewModels[i] != null)
                        {
                            if (AminoAcidViewModels[i].ModificationLists.PointModificationRoleViewModels != null)
                            {
                                foreach (var item in AminoAcidViewModels[i].ModificationLists.PointModificationRoleViewModels.Where(x => x.IsSelected))
                                {
                                    // Point modifications contribute their monoisotopic delta
                                    // mass.
                                    totalMass += item.Modification.GetDeltaMass(TopDownProteomics.Chemistry.MassType.Monoisotopic);
                                }
                            }

                            if (AminoAcidViewModels[i].ModificationLists.CustomModifications != null)
                            {
                                foreach (var item in AminoAcidViewModels[i].ModificationLists.CustomModifications.Where(x => x.IsSelected))
                                {
                                    // A custom modification adds its MonoMass when set and,
                                    // independently, a value parsed from ModName when it has a
                                    // formula.
                                    if (item.MonoMass != null)
                                    {
                                        totalMass += (double)item.MonoMass;
                                    }
                                    if (!string.IsNullOrWhiteSpace(item.Formula))
                                    {

                                        // For a formula modification, the mass is read from the
                                        // text inside the last parentheses of ModName. For
                                        // example, "Custom(42.01)" becomes "Custom(42.01" after
                                        // the last character is removed, and splitting on "("
                                        // gives 42.01. A ModName without "(" throws.
                                        var valuesString = item.ModName;
                                        var s = valuesString.Remove(valuesString.Length - 1);


                                        totalMass += Convert.ToDouble(s.Split($"(")[1]);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Mass is assigned once at the end, so bindings see a single change rather than every
            // partial sum.
            Mass = totalMass;
        }

        /// <summary>
        /// Builds the ModificationHash text from the current selections in order: N-terminus, then
        /// residues in sequence order, then C-terminus. Each entry is "label@site", and entries are
        /// joined by "|".
        /// </summary>
        public void CreateHashFromAminoAcidViewModels()
        {
            if (AminoAcidViewModels != null)
            {
                var stringbuilder = new StringBuilder();

                if (NTermAminoAcidViewModel != null)
                {
                    if (NTermAminoAcidViewModel.ModificationLists != null)
                    {
                        if (NTermAminoAcidViewModel != null)
                        {
                            if (NTermAminoAcidViewModel.ModificationLists.PointModificationRoleViewModels != null)
                            {
                                // N-terminal standard modifications are written as "TypeName@N",
                                // with no separator before them.
                                foreach (var item in NTermAminoAcidViewModel.ModificationLists.PointModificationRoleViewModels.Where(x => x.IsSelected))
                                {
                                    stringbuilder.Append($"{item.Modification.ModificationType.Name}@N");
                                }
                            }

                            if (NTermAminoAcidViewModel.ModificationLists.CustomModifications != null)
                            {
                                foreach (var item in NTermAminoAcidViewModel.ModificationLists.CustomModifications.Where(x => x.IsSelected))
                                {
                                    // A "|" goes in front of every entry once the builder already
                                    // has text, so the first entry in the whole string has no
                                    // leading separator.
                                    if (stringbuilder.Length != 0)
                                    {
                                        stringbuilder.Append($"|");
                                    }
                                    // The label of a custom modification is ModName when it is
                                    // non-empty, otherwise MonoMass, otherwise Formula.
                                    if (!string.IsNullOrEmpty(item.ModName))
                                    {
                                        stringbuilder.Append($"{item.ModName}@N");
                                    }
                                    else if (item.MonoMass != null)
                                    {
                                        stringbuilder.Append($"{item.MonoMass}@N");
                                    }
                                    else if (!string.IsNullOrWhiteSpace(item.Formula))
                                    {
                                        stringbuilder.Append($"{item.Formula}@N");
                                    }
                                }
                            }
                        }
                    }
                }

                for (var i = 0; i < AminoAcidViewModels.Length; i++)
                {
                    if (AminoAcidViewModels[i].ModificationLists != null)
                    {
                        if (AminoAcidViewModels[i] != null)
                        {
                            if (AminoAcidViewModels[i].ModificationLists.PointModificationRoleViewModels != null)
                            {
                                foreach (var item in AminoAcidViewModels[i].ModificationLists.PointModificationRoleViewModels.Where(x => x.IsSelected))
                                {
                                    if (stringbuilder.Length != 0)
                                    {
                                        stringbuilder.Append($"|");
                                    }
                                    // The site is the residue letter plus its 1-based position.
                                    // For example, Phospho selected at index 2 of "MKSA" gives
                                    // "Phospho@S3".
                                    stringbuilder.Append($"{item.Modification.ModificationType.Name}@{Sequence[i]}{i + 1}");
                                }
                            }

                            if (AminoAcidViewModels[i].ModificationLists.CustomModifications != null)
                            {
                                foreach (var item in AminoAcidViewModels[i].ModificationLists.CustomModifications.Where(x => x.IsSelected))
                                {
                                    if (stringbuilder.Length != 0)
                                    {
                                        stringbuilder.Append($"|");
                                    }
                                    if (!string.IsNullOrEmpty(item.ModName))
                                    {
                                        stringbuilder.Append($"{item.ModName}@{Sequence[i]}{i + 1}");
                                    }
                                    else if (item.MonoMass != null)
                                    {
                                        stringbuilder.Append($"{item.MonoMass}@{Sequence[i]}{i + 1}");
                                    }
                                    else if (!string.IsNullOrWhiteSpace(item.Formula))
                                    {
                                        stringbuilder.Append($"{item.Formula}@{Sequence[i]}{i + 1}");
                                    }
                                }
                            }
                        }
                    }
                }

                // C-terminal entries use the same label rules with "@C" as the site.
                if (CTermAminoAcidViewModel != null)
                {
                    if (CTermAminoAcidViewModel.ModificationLists != null)
                    {
                        if (CTermAminoAcidViewModel != null)
                        {
                            if (CTermAminoAcidViewModel.ModificationLists.PointModificationRoleViewModels != null)
                            {
                                foreach (var item in CTermAminoAcidViewModel.ModificationLists.PointModificationRoleViewModels.Where(x => x.IsSelected))
                                {
                                    if (stringbuilder.Length != 0)
                                    {
                                        stringbuilder.Append($"|");
                                    }
                                    stringbuilder.Append($"{item.Modification.ModificationType.Name}@C");
                                }
                            }

                            if (CTermAminoAcidViewModel.ModificationLists.CustomModifications != null)
                            {
                                foreach (var item in CTermAminoAcidViewModel.ModificationLists.CustomModifications.Where(x => x.IsSelected))
                                {
                                    if (stringbuilder.Length != 0)
                                    {
                                        stringbuilder.Append($"|");
                                    }
                                    if (!string.IsNullOrEmpty(item.ModName))
                                    {
                                        stringbuilder.Append($"{item.ModName}@C");
                                    }
                                    else if (item.MonoMass != null)
                                    {
                                        stringbuilder.Append($"{item.MonoMass}@C");
                                    }
                                    else if (!string.IsNullOrWhiteSpace(item.Formula))
                                    {
                                        stringbuilder.Append($"{item.Formula}@C");
                                    }
                                }
                            }
                        }
                    }
                }

                // Assigning through the property raises a notification only when the text differs
                // from the previous hash.
                ModificationHash = stringbuilder.ToString();
            }
            else
            {
                // Without AminoAcidViewModels the hash is empty, even if the termini carry
                // selected modifications.
                ModificationHash = string.Empty;
            }

        }

        #region SelectedRangeModifications
        public const string SelectedRangeModificationsPropertyName = "SelectedRangeModifications";
        private IEnumerable _selectedRangeModifications;
        /// <summary>
        /// Setting a non-null value runs the standard modification handler after the notification.
        /// Setting null only stores it and notifies.
        /// </summary>
        public IEnumerable SelectedRangeModifications
        {
            get { return _selectedRangeModifications; }
            set
            {
                if (_selectedRangeModifications == value)
                {
                    return;
                }
                _selectedRangeModifications = value;
                RaisePropertyChanged(SelectedRangeModificationsPropertyName);
                if (_selectedRangeModifications != null)
                {
                    HandleModificationSelectionChanged(SelectedRangeModifications);
                }
            }
        }
        #endregion
    }
}
