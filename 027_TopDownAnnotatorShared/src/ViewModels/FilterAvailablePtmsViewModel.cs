/*
 * Builds the lists of available modifications that an annotator view binds to, split into included
 * and excluded modification types, and handles the view's commands that change them. The
 * per-residue dictionaries must be set before LoadTables runs. They are keyed by a residue
 * character minus 65, so 'A' is 0 and 'N' is 13. LoadTables compares the provider pool with the
 * active set and builds ModificationType rows with annotation totals. Relay commands then switch
 * GlobalIsSelectedState on active-set entries, move excluded modifications or types into the
 * included list, or add a custom mass modification from a dialog. A second dialog edits
 * MaxIsoformMass.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Windows;
using TopDown.Annotator.Shared.Dialogs;
using TopDown.Biochemistry;
using TopDown.Tools;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Processing;
using System.Windows.Input;
using TopDownProteomics.Biochemistry;

namespace TopDown.Annotator.Shared.ViewModels
{
    /// <summary>
    /// Derives from the MvvmLight ViewModelBase, so every property setter here can call
    /// RaisePropertyChanged with its name constant to notify bindings.
    /// </summary>
    public class FilterAvailablePtmsViewModel : ViewModelBase
    {
        #region Static Members

        public static TDAnnotatorUserControl _instance { get; private set; }

        #endregion Static Members

        #region Public Properties

        #region CurrentIsoformViewModelModCountPerAminoAcid

        public const string CurrentIsoformViewModelModCountPerAminoAcidPropertyName = "CurrentIsoformViewModelModCountPerAminoAcid";
        /// <summary>
        /// Residue index (character minus 65) mapped to a modification name and its annotation
        /// count. LoadTables reads it for the included rows and counts 0 when the residue or the
        /// name has no entry.
        /// </summary>
        private Dictionary<int, Dictionary<string, int>> _currentIsoformViewModelModCountPerAminoAcid = null;

        /// <summary>
        /// Like the other dictionary properties, it notifies only when a different instance is
        /// assigned. Adding to or changing the dictionary in place raises no change notification.
        /// </summary>
        public Dictionary<int, Dictionary<string, int>> CurrentIsoformViewModelModCountPerAminoAcid
        {
            get
            {
                return _currentIsoformViewModelModCountPerAminoAcid;
            }

            set
            {
                // Reference comparison, so assigning the same dictionary again is a no-op even if
                // its contents changed.
                if (_currentIsoformViewModelModCountPerAminoAcid == value)
                {
                    return;
                }

                _currentIsoformViewModelModCountPerAminoAcid = value;
                RaisePropertyChanged(CurrentIsoformViewModelModCountPerAminoAcidPropertyName);
            }
        }

        #endregion CurrentIsoformViewModelModCountPerAminoAcid

        #region EditorProviderFeatureSetModsPerAminoAcid

        public const string EditorProviderFeatureSetModsPerAminoAcidPropertyName = "EditorProviderFeatureSetModsPerAminoAcid";
        /// <summary>
        /// The full pool of modification entries per residue index. In LoadTables, pool entries
        /// whose key is not found in the active set for the same residue become excluded rows.
        /// </summary>
        private Dictionary<int, List<PointModificationRoleViewModel>> _editorProviderFeatureSetModsPerAminoAcid = null;

        public Dictionary<int, List<PointModificationRoleViewModel>> EditorProviderFeatureSetModsPerAminoAcid
        {
            get
            {
                return _editorProviderFeatureSetModsPerAminoAcid;
            }

            set
            {
                if (_editorProviderFeatureSetModsPerAminoAcid == value)
                {
                    return;
                }

                _editorProviderFeatureSetModsPerAminoAcid = value;
                RaisePropertyChanged(EditorProviderFeatureSetModsPerAminoAcidPropertyName);
            }
        }

        #endregion EditorProviderFeatureSetModsPerAminoAcid

        #region GlobalAminoAcidCounts

        public const string GlobalAminoAcidCountsPropertyName = "GlobalAminoAcidCounts";
        /// <summary>
        /// Residue index mapped to a global count for that residue. Each AnnotatorModification
        /// receives it, and 0 is used where a residue has no entry.
        /// </summary>
        private Dictionary<int, int> _globalAminoAcidCounts = null;

        public Dictionary<int, int> GlobalAminoAcidCounts
        {
            get
            {
                return _globalAminoAcidCounts;
            }

            set
            {
                if (_globalAminoAcidCounts == value)
                {
                    return;
                }

                _globalAminoAcidCounts = value;
                RaisePropertyChanged(GlobalAminoAcidCountsPropertyName);
            }
        }

        #endregion GlobalAminoAcidCounts

        #region EditorActiveFeatureSetModsPerAminoAcid

        public const string EditorActiveFeatureSetModsPerAminoAcidPropertyName = "EditorActiveFeatureSetModsPerAminoAcid";
        /// <summary>
        /// The active set per residue index. LoadTables treats its entries as included, the bulk
        /// commands change GlobalIsSelectedState on them, and the add commands append new entries
        /// under a residue key, creating the key if it is missing.
        /// </summary>
        private Dictionary<int, List<PointModificationRoleViewModel>> _editorActiveFeatureSetModsPerAminoAcid = null;

        public Dictionary<int, List<PointModificationRoleViewModel>> EditorActiveFeatureSetModsPerAminoAcid
        {
            get
            {
                return _editorActiveFeatureSetModsPerAminoAcid;
            }

            set
            {
                if (_editorActiveFeatureSetModsPerAminoAcid == value)
                {
                    return;
                }

                _editorActiveFeatureSetModsPerAminoAcid = value;
                RaisePropertyChanged(EditorActiveFeatureSetModsPerAminoAcidPropertyName);
            }
        }

        #endregion EditorActiveFeatureSetModsPerAminoAcid

        #region EditorUpdatesPerAminoAcid

        public const string EditorUpdatesPerAminoAcidPropertyName = "EditorUpdatesPerAminoAcid";
        private Dictionary<int, List<PointModificationRoleViewModel>> _editorUpdatesPerAminoAcid = null;

        public Dictionary<int, List<PointModificationRoleViewModel>> EditorUpdatesPerAminoAcid
        {
            get
            {
                return _editorUpdatesPerAminoAcid;
            }

            set
            {
                if (_editorUpdatesPerAminoAcid == value)
                {
                    return;
                }

                _editorUpdatesPerAminoAcid = value;
                RaisePropertyChanged(EditorUpdatesPerAminoAcidPropertyName);
            }
        }

        #endregion EditorUpdatesPerAminoAcid

        #region EditorAddedPtms

        public const string EditorAddedPtmsPropertyName = "EditorAddedPtms";
        /// <summary>
        /// Collects every entry the add commands create, under the same residue key used in the
        /// active set, so that the added entries can be told apart from those loaded into the
        /// active set.
        /// </summary>
        private Dictionary<int, List<PointModificationRoleViewModel>> _editorAddedPtms = null;

        public Dictionary<int, List<PointModificationRoleViewModel>> EditorAddedPtms
        {
            get
            {
                return _editorAddedPtms;
            }

            set
            {
                if (_editorAddedPtms == value)
                {
                    return;
                }

                _editorAddedPtms = value;
                RaisePropertyChanged(EditorAddedPtmsPropertyName);
            }
        }

        #endregion EditorAddedPtms

        #region IncludedModficationTypes

        public const string IncludedModficationTypesPropertyName = "IncludedModficationTypes";
        /// <summary>
        /// Replaced by a new collection on each LoadTables call, which raises the change
        /// notification. The add commands then grow it in place.
        /// </summary>
        private ObservableCollection<ModificationType> _includedModficationTypes = null;

        public ObservableCollection<ModificationType> IncludedModficationTypes
        {
            get
            {
                return _includedModficationTypes;
            }

            set
            {
                if (_includedModficationTypes == value)
                {
                    return;
                }

                _includedModficationTypes = value;
                RaisePropertyChanged(IncludedModficationTypesPropertyName);
            }
        }

        #endregion IncludedModficationTypes

        #region ExcludedModficationTypes

        public const string ExcludedModficationTypesPropertyName = "ExcludedModficationTypes";
        /// <summary>
        /// Rebuilt by LoadTables. The add commands empty it and refill it with the remaining types
        /// instead of assigning a new collection.
        /// </summary>
        private ObservableCollection<ModificationType> _excludedModficationTypes = null;

        public ObservableCollection<ModificationType> ExcludedModficationTypes
        {
            get
            {
                return _excludedModficationTypes;
            }

            set
            {
                if (_excludedModficationTypes == value)
                {
                    return;
                }

                _excludedModficationTypes = value;
                RaisePropertyChanged(ExcludedModficationTypesPropertyName);
            }
        }

        #endregion ExcludedModficationTypes

        #region SelectedIncludedModficationType

        public const string SelectedIncludedModficationTypePropertyName = "SelectedIncludedModficationType";
        /// <summary>
        /// Modification-level commands recompute this type's CurrentAnnotations after they change
        /// one of its modifications, so it must be the type that holds the modification they act
        /// on.
        /// </summary>
        private ModificationType _selectedIncludedModficationType = null;

        public ModificationType SelectedIncludedModficationType
        {
            get
            {
                return _selectedIncludedModficationType;
            }

            set
            {
                if (_selectedIncludedModficationType == value)
                {
                    return;
                }

                _selectedIncludedModficationType = value;
                RaisePropertyChanged(SelectedIncludedModficationTypePropertyName);
            }
        }

        #endregion SelectedIncludedModficationType

        #region SelectedExcludedModficationType

        public const string SelectedExcludedModficationTypePropertyName = "SelectedExcludedModficationType";
        private ModificationType _selectedExcludedModficationType = null;

        public ModificationType SelectedExcludedModficationType
        {
            get
            {
                return _selectedExcludedModficationType;
            }

            set
            {
                if (_selectedExcludedModficationType == value)
                {
                    return;
                }

                _selectedExcludedModficationType = value;
                RaisePropertyChanged(SelectedExcludedModficationTypePropertyName);
            }
        }

        #endregion SelectedExcludedModficationType

        #region SelectedIncludedModfication

        public const string SelectedIncludedModficationPropertyName = "SelectedIncludedModfication";
        /// <summary>
        /// Holds the modification currently selected in the included list, for binding only; the
        /// commands below receive their modification as a command parameter instead.
        /// </summary>
        private AnnotatorModification _selectedIncludedModfication = null;

        public AnnotatorModification SelectedIncludedModfication
        {
            get
            {
                return _selectedIncludedModfication;
            }

            set
            {
                if (_selectedIncludedModfication == value)
                {
                    return;
                }

                _selectedIncludedModfication = value;
                RaisePropertyChanged(SelectedIncludedModficationPropertyName);
            }
        }

        #endregion SelectedIncludedModfication
        #endregion Public Properties
        #region MaxIsoformMass

        public const string MaxIsoformMassPropertyName = "MaxIsoformMass";
        /// <summary>
        /// Copied into the advanced-parameters dialog and read back from it when the dialog is
        /// confirmed.
        /// </summary>
        private double _maxIsoformMass = 0;

        /// <summary>
        /// Sets and gets the MaxIsoformMass property.
        /// </summary>
        public double MaxIsoformMass
        {
            get
            {
                return _maxIsoformMass;
            }

            set
            {
                if (_maxIsoformMass == value)
                {
                    return;
                }

                _maxIsoformMass = value;
                RaisePropertyChanged(MaxIsoformMassPropertyName);
            }
        }

        #endregion
        #region Commands

        #region RemoveAllModificationTypePtmsCommand

        /// <summary>
        /// Each command has a private backing property and a public wrapper with a setter, and the
        /// constructor assigns all of them.
        /// </summary>
        private ICommand removeAllModificationTypePtmsCommand { get; set; }

        public ICommand RemoveAllModificationTypePtmsCommand
        {
            get => removeAllModificationTypePtmsCommand;
            set => removeAllModificationTypePtmsCommand = value;
        }

        #endregion RemoveAllModificationTypePtmsCommand

        #region AddAllModificationTypePtmsCommand

        private ICommand addAllModificationTypePtmsCommand { get; set; }

        public ICommand AddAllModificationTypePtmsCommand
        {
            get => addAllModificationTypePtmsCommand;
            set => addAllModificationTypePtmsCommand = value;
        }

        #endregion AddAllModificationTypePtmsCommand

        #region ReturnToOriginalModificationTypePtmsCommand

        private ICommand returnToOriginalModificationTypePtmsCommand { get; set; }

        public ICommand ReturnToOriginalModificationTypePtmsCommand
        {
            get => returnToOriginalModificationTypePtmsCommand;
            set => returnToOriginalModificationTypePtmsCommand = value;
        }

        #endregion ReturnToOriginalModificationTypePtmsCommand

        #region RemoveAllModificationPtmsCommand

        private ICommand removeAllModificationPtmsCommand { get; set; }

        public ICommand RemoveAllModificationPtmsCommand
        {
            get => removeAllModificationPtmsCommand;
            set => removeAllModificationPtmsCommand = value;
        }

        #endregion RemoveAllModificationPtmsCommand

        #region AddAllModificationPtmsCommand

        private ICommand addAllModificationPtmsCommand { get; set; }

        public ICommand AddAllModificationPtmsCommand
        {
            get => addAllModificationPtmsCommand;
            set => addAllModificationPtmsCommand = value;
        }

        #endregion AddAllModificationPtmsCommand

        #region ReturnToOriginalModificationPtmsCommand

        private ICommand returnToOriginalModificationPtmsCommand { get; set; }

        public ICommand ReturnToOriginalModificationPtmsCommand
        {
            get => returnToOriginalModificationPtmsCommand;
            set => returnToOriginalModificationPtmsCommand = value;
        }

        #endregion ReturnToOriginalModificationPtmsCommand

        #region AddExcludedModficiationTypeCommand

        private ICommand addExcludedModficiationTypeCommand { get; set; }

        public ICommand AddExcludedModficiationTypeCommand
        {
            get => addExcludedModficiationTypeCommand;
            set => addExcludedModficiationTypeCommand = value;
        }

        #endregion AddExcludedModficiationTypeCommand

        #region AddExcludedModficiationCommand

        private ICommand addExcludedModficiationCommand { get; set; }

        public ICommand AddExcludedModficiationCommand
        {
            get => addExcludedModficiationCommand;
            set => addExcludedModficiationCommand = value;
        }

        #endregion AddExcludedModficiationCommand

        #region AddCustomMassMod

        private ICommand addCustomMassMod { get; set; }

        public ICommand AddCustomMassMod
        {
            get => addCustomMassMod;
            set => addCustomMassMod = value;
        }

        #endregion AddCustomMassMod
        #region OpenAdvancedParametersCommand

        private ICommand openAdvancedParametersCommand { get; set; }

        public ICommand OpenAdvancedParametersCommand
        {
            get => openAdvancedParametersCommand;
            set => openAdvancedParametersCommand = value;
        }

        #endregion OpenAdvancedParametersCommand


        #endregion Commands

        #region Private Fields

        /// <summary>
        /// Static, so each new instance replaces the provider seen by all instances. It supplies
        /// the residue list and the formula parsing context in AddCustomMassModAux.
        /// </summary>
        private static ICoreInformationProvider _provider;
        #endregion Private Fields

        #region Public Methods

        #endregion Public Methods

        #region Constructor

        /// <summary>
        /// Wires each command to its handler. The generic RelayCommand passes the bound command
        /// parameter, cast to the given type, to the handler.
        /// </summary>
        public FilterAvailablePtmsViewModel(ICoreInformationProvider coreInformationProvider)
        {
            _provider = coreInformationProvider;


            // Type-level commands take a ModificationType row and change every modification in it.
            AddAllModificationTypePtmsCommand = new RelayCommand<ModificationType>(AddAllModificationTypePtmsCommandAux);
            RemoveAllModificationTypePtmsCommand = new RelayCommand<ModificationType>(RemoveAllModificationTypePtmsCommandux);
            ReturnToOriginalModificationTypePtmsCommand = new RelayCommand<ModificationType>(ReturnToOriginalModificationTypePtmsCommandAux);

            // Modification-level commands take a single AnnotatorModification row and then
            // recompute the totals of SelectedIncludedModficationType.
            AddAllModificationPtmsCommand = new RelayCommand<AnnotatorModification>(AddAllModificationPtmsCommandAux);
            RemoveAllModificationPtmsCommand = new RelayCommand<AnnotatorModification>(RemoveAllModificationPtmsCommandux);
            ReturnToOriginalModificationPtmsCommand = new RelayCommand<AnnotatorModification>(ReturnToOriginalModificationPtmsCommandAux);

            // These move rows from the excluded list to the included list and register new
            // active-set entries for them.
            AddExcludedModficiationTypeCommand = new RelayCommand<ModificationType>(AddExcludedModficiationTypeCommandAux);
            AddExcludedModficiationCommand = new RelayCommand<AnnotatorModification>(AddExcludedModficiationCommandAux);

            // Parameterless commands: one opens the custom-mass dialog, the other opens the
            // advanced-parameters dialog.
            AddCustomMassMod = new RelayCommand(AddCustomMassModAux);

            OpenAdvancedParametersCommand = new RelayCommand(OpenAdvancedParametersCommandAux);
        }



        /// <summary>
        /// Shows the advanced-parameters dialog as a modal window seeded with the current maximum
        /// isoform mass, and stores the edited value only when the dialog returns true.
        /// </summary>
        public void OpenAdvancedParametersCommandAux()
        {
            var advancedParametersVM = new AdvancedParametersViewModel();
            // The value is given both to the view model and directly to the dialog's
            // maxIsoformMass control.
            advancedParametersVM.MaxIsoformMass = _maxIsoformMass;

            // The view model becomes the dialog's DataContext, and the dialog takes the main
            // window's owner and theme.
            var advancedParametersDialog = CreateDialog<AdvancedParametersDialog>(Application.Current.MainWindow, advancedParametersVM);
            advancedParametersDialog.maxIsoformMass.Value = _maxIsoformMass;

            try
            {
                // ShowDialog blocks until the dialog closes. A null or false result counts as
                // cancelled through GetValueOrDefault, and the stored mass is then left unchanged.
                var dialogResult = advancedParametersDialog.ShowDialog();
                if (dialogResult.GetValueOrDefault())
                {
                    _maxIsoformMass = advancedParametersVM.MaxIsoformMass;
                    // Overwrites the value just read from the view model, so the control's value
                    // is the one kept. Both writes go to the field, so no MaxIsoformMass change
                    // notification is raised.
                    _maxIsoformMass = (double) advancedParametersDialog.maxIsoformMass.Value;
                }
                // Runs whether or not the dialog was confirmed.
                advancedParametersDialog.Close();
            }
            catch (Exception ex)
            {
                // Any exception while showing the dialog or reading its values is reported in two
                // message boxes and then swallowed, leaving the mass as it was before the failing
                // step.
                MessageBox.Show("Error editing advanced parameters.");
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Creates a window of type T through its parameterless constructor, owned and centred on
        /// the parent, with the given DataContext. It also copies the parent's Syncfusion theme so
        /// the dialog looks the same as the parent.
        /// </summary>
        public static T CreateDialog<T>(Window parent = null, object dataContext = null) where T : Window, new()
        {
            // Falls back to the application's main window when no parent is passed.
            if (parent == null)
            {
                parent = Application.Current.MainWindow;
            }


            // The new() constraint on T is what allows this parameterless construction.
            T dialog = new();
            dialog.Owner = parent;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.DataContext = dataContext;


            // The theme is read from the parent after the owner is set and applied to the dialog
            // before it is returned, so the caller gets a styled window that is not yet shown.
            var theme = Syncfusion.SfSkinManager.SfSkinManager.GetTheme(parent); // Get the theme of the parent window

            // Set the theme to the new window
            Syncfusion.SfSkinManager.SfSkinManager.SetTheme(dialog, theme);
            return dialog;
        }

        #region Global GUI Update Methods
        /// <summary>
        /// Rebuilds IncludedModficationTypes and ExcludedModficationTypes from the pool, the active
        /// set, the per-residue annotation counts and the global residue counts. It reads all four
        /// dictionaries without null checks, so they must be set first. Only residue indexes that
        /// appear in both the pool and the active set are compared.
        /// </summary>
        public void LoadTables()
        {
            // Collect the chosen entries across all residues before they are grouped by type name.
            HashSet<PointModificationRoleViewModel> inclusionTable = new();
            HashSet<PointModificationRoleViewModel> exclusionTable = new();

            // The nested loops pair each pool key with the matching active-set key. Keys found in
            // only one of the two dictionaries add nothing to either table.
            foreach (var aminoAcidEntry in EditorProviderFeatureSetModsPerAminoAcid)
            {
                foreach (var activeFeatureSetEntry in EditorActiveFeatureSetModsPerAminoAcid)
                {
                    // Example: pool keys {0, 13} and active keys {13, 18} produce output only for
                    // 13.
                    if (aminoAcidEntry.Key == activeFeatureSetEntry.Key)
                    {
                        Dictionary<string, PointModificationRoleViewModel> allModificationDict = new();
                        Dictionary<string, PointModificationRoleViewModel> includedModificationDict = new();
                        foreach (var modVM in aminoAcidEntry.Value)
                        {
                            // Entries are identified by "ModificationId_ModificationSetId". When
                            // two pool entries share a key, the first one seen is kept.
                            if (!allModificationDict.ContainsKey($"{modVM.Modification.ModificationId}_{modVM.Modification.ModificationSetId}"))
                            {
                                allModificationDict.Add($"{modVM.Modification.ModificationId}_{modVM.Modification.ModificationSetId}", modVM);
                            }
                        }

                        foreach (var modVM in activeFeatureSetEntry.Value)
                        {
                            // Active entries whose set id is "Custom" also include the name in
                            // their key. Custom entries that share an id and set then stay
                            // separate, for example two entries with the same id and set but
                            // different names yield two keys.
                            if (modVM.Modification.ModificationSetId == "Custom")
                            {
                                if (!allModificationDict.ContainsKey($"{modVM.Modification.ModificationId}_{modVM.Modification.ModificationSetId}_{modVM.Modification.Name}"))
                                {
                                    allModificationDict.Add($"{modVM.Modification.ModificationId}_{modVM.Modification.ModificationSetId}_{modVM.Modification.Name}", modVM);
                                }
                                if (!includedModificationDict.ContainsKey($"{modVM.Modification.ModificationId}_{modVM.Modification.ModificationSetId}_{modVM.Modification.Name}"))
                                {
                                    includedModificationDict.Add($"{modVM.Modification.ModificationId}_{modVM.Modification.ModificationSetId}_{modVM.Modification.Name}", modVM);
                                }
                            }
                            else
                            {
                                if (!allModificationDict.ContainsKey($"{modVM.Modification.ModificationId}_{modVM.Modification.ModificationSetId}"))
                                {
                                    allModificationDict.Add($"{modVM.Modification.ModificationId}_{modVM.Modification.ModificationSetId}", modVM);
                                }
                                if (!includedModificationDict.ContainsKey($"{modVM.Modification.ModificationId}_{modVM.Modification.ModificationSetId}"))
                                {
                                    includedModificationDict.Add($"{modVM.Modification.ModificationId}_{modVM.Modification.ModificationSetId}", modVM);
                                }
                            }
                            
                        }

                        // A key that the active set supplies goes to the inclusion table using the
                        // active entry. A key that only the pool supplies goes to the exclusion
                        // table using the pool entry.
                        foreach (var keyValue in allModificationDict)
                        {

                            // A pool key and an identical active key collapse to one included row
                            // because the active entry is stored under that same key.
                            if (includedModificationDict.ContainsKey(keyValue.Key))
                            {
                                inclusionTable.Add(includedModificationDict[keyValue.Key]);
                            }
                            else
                            {
                                exclusionTable.Add(keyValue.Value);
                            }
                        }
                    }
                }
            }

            // Assigning a new collection raises the change notification, so the view drops rows
            // built by earlier calls.
            IncludedModficationTypes = new ObservableCollection<ModificationType>();
            // Groups the included modifications by the name of their ModificationType. Each
            // distinct name becomes one row.
            var includedModificationTypeDict = new Dictionary<string, List<IModification>>();
            foreach (var fsMod in inclusionTable)
            {
                if (includedModificationTypeDict.ContainsKey(fsMod.Modification.ModificationType.Name))
                {
                    includedModificationTypeDict[fsMod.Modification.ModificationType.Name].Add(fsMod.Modification);
                }
                else
                {
                    includedModificationTypeDict.Add(fsMod.Modification.ModificationType.Name, new List<IModification>() { fsMod.Modification });
                }
            }
            foreach (var pair in includedModificationTypeDict)
            {
                // One row per type name, filled with one AnnotatorModification for each allowed
                // residue of each modification in the group.
                ModificationType modType = new();
                modType.Name = pair.Key;
                modType.Modifications = new();
                foreach (var mod in pair.Value)
                {
                    // A modification with null allowed residues adds nothing to the row, but its
                    // type row is still created.
                    if (mod.AllowedResidueSymbols != null)
                    {
                        foreach (var residue in mod.AllowedResidueSymbols)
                        {
                            // For modifications from the "Unimod" set, only the 'N' residue
                            // produces a row; every other residue is skipped.
                            if (mod.ModificationSetId == "Unimod" && residue != 'N')
                            {
                                continue;    
                            }
                            // Defaults to 0 when the residue index or the modification name has no
                            // entry.
                            var nAnnotationCount = 0;
                            // The lookup is by modification name, not id, so entries with the same
                            // name on one residue share a count.
                            if (CurrentIsoformViewModelModCountPerAminoAcid.ContainsKey(residue - 65) && CurrentIsoformViewModelModCountPerAminoAcid[residue - 65].ContainsKey(mod.Name))
                            {
                                nAnnotationCount = CurrentIsoformViewModelModCountPerAminoAcid[residue - 65][mod.Name];
                            }

                            // Passes the modification, the residue, the residue's global count (0
                            // if absent) and the annotation count twice. The cast requires each
                            // IModification here to be a Modification, otherwise it throws
                            // InvalidCastException.
                            modType.Modifications.Add(new((Modification)mod, residue, GlobalAminoAcidCounts.ContainsKey(residue - 65) ? GlobalAminoAcidCounts[residue - 65] : 0, nAnnotationCount, nAnnotationCount));
                        }
                    }
                }
                // The row's three totals are sums over its entries. Example: entries with current
                // counts 3 and 2 give CurrentAnnotations 5.
                modType.OriginalAnnotations = modType.Modifications.Sum(x => x.OriginalAnnotations);
                modType.CurrentAnnotations = modType.Modifications.Sum(x => x.CurrentAnnotations);
                modType.PossibleAnnotations = modType.Modifications.Sum(x => x.PossibleAnnotations);
                IncludedModficationTypes.Add(modType);
            }

            // Built the same way as the included list, but from the exclusion table.
            ExcludedModficationTypes = new ObservableCollection<ModificationType>();
            var excludedModificationTypeDict = new Dictionary<string, List<IModification>>();
            foreach (var noFsMod in exclusionTable)
            {
                if (excludedModificationTypeDict.ContainsKey(noFsMod.Modification.ModificationType.Name))
                {
                    excludedModificationTypeDict[noFsMod.Modification.ModificationType.Name].Add(noFsMod.Modification);
                }
                else
                {
                    excludedModificationTypeDict.Add(noFsMod.Modification.ModificationType.Name, new List<IModification>() { noFsMod.Modification });
                }
            }
            // Unlike the included branch, no set is filtered by residue here, so every allowed
            // residue of each modification yields a row.
            foreach (var pair in excludedModificationTypeDict)
            {
                ModificationType modType = new();
                modType.Name = pair.Key;
                modType.Modifications = new();
                foreach (var mod in pair.Value)
                {
                    if (mod.AllowedResidueSymbols != null)
                    {
                        foreach (var residue in mod.AllowedResidueSymbols)
                        {
                            // Uses the overload without a residue argument. The global count of
                            // each residue is passed with both annotation counts at 0, so excluded
                            // rows start with no current or original annotations.
                            modType.Modifications.Add(new((Modification)mod, GlobalAminoAcidCounts.ContainsKey(residue - 65) ? GlobalAminoAcidCounts[residue - 65] : 0, 0, 0));
                        }
                    }
                }
                // Original and current totals are therefore 0 for every excluded type; only
                // PossibleAnnotations can be non-zero.
                modType.OriginalAnnotations = modType.Modifications.Sum(x => x.OriginalAnnotations);
                modType.CurrentAnnotations = modType.Modifications.Sum(x => x.CurrentAnnotations);
                modType.PossibleAnnotations = modType.Modifications.Sum(x => x.PossibleAnnotations);
                ExcludedModficationTypes.Add(modType);
            }
        }
        #endregion Global GUI Update Methods

        #region Add/Remove/Reset PTMs Button Commands
        /// <summary>
        /// Switches on every modification of a type. Each active-set entry matching by id and set
        /// id is set to "On", and both the row and its entries get current counts equal to their
        /// possible counts. A null parameter does nothing.
        /// </summary>
        private void AddAllModificationTypePtmsCommandAux(ModificationType modificationType)
        {
            if (modificationType != null)
            {
                // Set directly rather than re-summed. This matches the sum of the children because
                // each child below is set to its own PossibleAnnotations.
                modificationType.CurrentAnnotations = modificationType.PossibleAnnotations;
                foreach (var annotatorModification in modificationType.Modifications)
                {
                    // Lookups cover every allowed residue of the modification that has an entry in
                    // the active set, so the state changes on each of those residues.
                    foreach (var modificatonVM in ActiveSetModsOnAllowedResidues(annotatorModification))
                    {
                        // Only id and set id are compared, so entries with the same id and set but
                        // different names are switched together.
                        if (modificatonVM.Modification.ModificationId == annotatorModification.Modification.ModificationId &&
                            modificatonVM.Modification.ModificationSetId == annotatorModification.Modification.ModificationSetId)
                        {
                            modificatonVM.GlobalIsSelectedState = "On";
                        }
                    }
                    // Updated after the active-set entries, so the row's count follows the state
                    // just applied.
                    annotatorModification.CurrentAnnotations = annotatorModification.PossibleAnnotations;
                }
            }
        }

        /// <summary>
        /// Mirror of the add command: matching active-set entries go to "Off" and every current
        /// count becomes 0.
        /// </summary>
        private void RemoveAllModificationTypePtmsCommandux(ModificationType modificationType)
        {
            if (modificationType != null)
            {
                // The type total becomes 0, which matches the children because each one is zeroed
                // below.
                modificationType.CurrentAnnotations = 0;
                foreach (var annotatorModification in modificationType.Modifications)
                {
                    foreach (var modificatonVM in ActiveSetModsOnAllowedResidues(annotatorModification))
                    {
                        if (modificatonVM.Modification.ModificationId == annotatorModification.Modification.ModificationId &&
                            modificatonVM.Modification.ModificationSetId == annotatorModification.Modification.ModificationSetId)
                        {
                            modificatonVM.GlobalIsSelectedState = "Off";
                        }
                    }
                    annotatorModification.CurrentAnnotations = 0;
                }
            }
        }

        /// <summary>
        /// Restores a type to how it was loaded: matching entries go back to "Inherited" and
        /// current counts return to their original values.
        /// </summary>
        private void ReturnToOriginalModificationTypePtmsCommandAux(ModificationType modificationType)
        {
            if (modificationType != null)
            {
                // Set directly; it equals the sum of the children's original counts computed when
                // the row was built or merged.
                modificationType.CurrentAnnotations = modificationType.OriginalAnnotations;
                foreach (var annotatorModification in modificationType.Modifications)
                {
                    foreach (var modificatonVM in ActiveSetModsOnAllowedResidues(annotatorModification))
                    {
                        if (modificatonVM.Modification.ModificationId == annotatorModification.Modification.ModificationId &&
                            modificatonVM.Modification.ModificationSetId == annotatorModification.Modification.ModificationSetId)
                        {
                            modificatonVM.GlobalIsSelectedState = "Inherited";
                        }
                    }
                    annotatorModification.CurrentAnnotations = annotatorModification.OriginalAnnotations;
                }
            }
        }

        /// <summary>
        /// Switches one modification on for all residues it is allowed on that have active-set
        /// entries. There is no null check, so a null parameter throws.
        /// SelectedIncludedModficationType must be the row containing this modification for the
        /// type total to be correct.
        /// </summary>
        private void AddAllModificationPtmsCommandAux(AnnotatorModification selectedModification)
        {
            foreach (var fsModVM in ActiveSetModsOnAllowedResidues(selectedModification))
            {
                // Unlike the remove and reset commands, the name is compared too, so only the
                // exact entry is switched on even when custom entries share an id and set.
                if (fsModVM.Modification.ModificationId == selectedModification.Modification.ModificationId &&
                    fsModVM.Modification.ModificationSetId == selectedModification.Modification.ModificationSetId &&
                    fsModVM.Modification.Name == selectedModification.Modification.Name)
                {
                    fsModVM.GlobalIsSelectedState = "On";
                }
            }
            // The entry's current count jumps to its possible count, for example 0 becomes the
            // residue's global count.
            selectedModification.CurrentAnnotations = selectedModification.PossibleAnnotations;

            // Re-sums rather than adjusting by a difference, so the total stays consistent however
            // many entries changed. This throws if no included type is selected.
            SelectedIncludedModficationType.CurrentAnnotations = SelectedIncludedModficationType.Modifications.Sum(x => x.CurrentAnnotations);
        }

        /// <summary>
        /// Switches one modification off: every active-set entry with the same id and set id goes
        /// to "Off", whatever its name, and the entry's current count becomes 0.
        /// </summary>
        private void RemoveAllModificationPtmsCommandux(AnnotatorModification selectedModification)
        {
            foreach (var fsModVM in ActiveSetModsOnAllowedResidues(selectedModification))
            {
                // The name is not compared here, so every entry that shares the id and set id is
                // switched off together.
                if (fsModVM.Modification.ModificationId == selectedModification.Modification.ModificationId &&
                    fsModVM.Modification.ModificationSetId == selectedModification.Modification.ModificationSetId)
                {
                    fsModVM.GlobalIsSelectedState = "Off";
                }
            }
            selectedModification.CurrentAnnotations = 0;
            // Re-sums the selected type so its total reflects the zeroed entry.
            SelectedIncludedModficationType.CurrentAnnotations = SelectedIncludedModficationType.Modifications.Sum(x => x.CurrentAnnotations);
        }

        /// <summary>
        /// The active set's entries on every allowed residue of the modification that has an entry there.
        /// </summary>
        private IEnumerable<PointModificationRoleViewModel> ActiveSetModsOnAllowedResidues(AnnotatorModification annotatorModification)
        {
            // Evaluated lazily inside each caller's loop. The loops only change
            // GlobalIsSelectedState, so the dictionary is not modified while it is being
            // enumerated. Null AllowedResidueSymbols would throw when the loop starts.
            return annotatorModification.Modification.AllowedResidueSymbols.Where(r => EditorActiveFeatureSetModsPerAminoAcid.ContainsKey(r - 65)).SelectMany(r => EditorActiveFeatureSetModsPerAminoAcid[r - 65]);
        }

        /// <summary>
        /// Returns one modification to its loaded state: matching entries by id and set id go to
        /// "Inherited" and the current count returns to the original.
        /// </summary>
        private void ReturnToOriginalModificationPtmsCommandAux(AnnotatorModification selectedModification)
        {
            foreach (var fsModVM in ActiveSetModsOnAllowedResidues(selectedModification))
            {
                if (fsModVM.Modification.ModificationId == selectedModification.Modification.ModificationId &&
                    fsModVM.Modification.ModificationSetId == selectedModification.Modification.ModificationSetId)
                {
                    fsModVM.GlobalIsSelectedState = "Inherited";
                }
            }
            // Re-sums the selected type on the next line, so SelectedIncludedModficationType must
            // hold this entry.
            selectedModification.CurrentAnnotations = selectedModification.OriginalAnnotations;
            SelectedIncludedModficationType.CurrentAnnotations = SelectedIncludedModficationType.Modifications.Sum(x => x.CurrentAnnotations);
        }

        /// <summary>
        /// Moves an entire excluded type into the included list. If an included row has the same
        /// name, the modifications are merged into it; otherwise the row itself is added. Each
        /// modification then gets a new active-set entry and the type is removed from the excluded
        /// list. A null parameter does nothing.
        /// </summary>
        private void AddExcludedModficiationTypeCommandAux(ModificationType modificationType)
        {
            if (modificationType != null)
            {
                bool flagIncluded = false;
                // Only the first included row with a matching name receives the merge.
                foreach (var modType in IncludedModficationTypes)
                {
                    if (modificationType.Name == modType.Name)
                    {
                        // The totals are recomputed from all entries after the merge, so the
                        // included row's counts include the ones brought over.
                        modType.Modifications.AddRange(modificationType.Modifications);
                        modType.CurrentAnnotations = modType.Modifications.Sum(x => x.CurrentAnnotations);
                        modType.OriginalAnnotations = modType.Modifications.Sum(x => x.OriginalAnnotations);
                        modType.PossibleAnnotations = modType.Modifications.Sum(x => x.PossibleAnnotations);
                        flagIncluded = true;
                        break;
                    }
                }
                // With no name match, the same ModificationType object moves over unchanged,
                // totals included.
                if (!flagIncluded)
                {
                    // The same object is still removed from the excluded list below by reference,
                    // so it ends up only in the included list.
                    IncludedModficationTypes.Add(modificationType);
                }

                foreach (var annotatorModification in modificationType.Modifications)
                {
                    // A new entry starts unselected and "Inherited". It is keyed under the first
                    // allowed residue only; First() throws if the list is empty.
                    var pointVM = new PointModificationRoleViewModel()
                    {
                        Modification = annotatorModification.Modification,
                        IsSelected = false,
                        GlobalIsSelectedState = "Inherited"
                    };


                    // New entries go to both the active set and EditorAddedPtms, so bulk commands
                    // that look up the active set find them.
                    if (EditorActiveFeatureSetModsPerAminoAcid.ContainsKey(annotatorModification.Modification.AllowedResidueSymbols.First() - 65))
                    {
                        EditorActiveFeatureSetModsPerAminoAcid[annotatorModification.Modification.AllowedResidueSymbols.First() - 65].Add(pointVM);
                    }
                    else
                    {
                        EditorActiveFeatureSetModsPerAminoAcid.Add(annotatorModification.Modification.AllowedResidueSymbols.First() - 65, new List<PointModificationRoleViewModel> { pointVM });
                    }
                    if (EditorAddedPtms.ContainsKey(annotatorModification.Modification.AllowedResidueSymbols.First() - 65))
                    {
                        EditorAddedPtms[annotatorModification.Modification.AllowedResidueSymbols.First() - 65].Add(pointVM);
                    }
                    else
                    {
                        EditorAddedPtms.Add(annotatorModification.Modification.AllowedResidueSymbols.First() - 65, new List<PointModificationRoleViewModel> { pointVM });
                    }
                }

                // Rebuilds the excluded list without this type, comparing by reference, and keeps
                // the order of the other types.
                var newExcludedModificationTypes = new List<ModificationType>();
                foreach (var modType in ExcludedModficationTypes)
                {
                    if (modType != modificationType)
                    {
                        newExcludedModificationTypes.Add(modType);
                    }
                }
                // Cleared and refilled in place rather than replaced, so bindings keep the same
                // collection instance.
                ExcludedModficationTypes.Clear();
                ExcludedModficationTypes.AddRange(newExcludedModificationTypes);
            }
        }
        /// <summary>
        /// Moves one excluded modification into the included list and registers an "Inherited"
        /// entry for it in the active set and EditorAddedPtms. The excluded type it came from loses
        /// the modification and is dropped if it ends up empty. A null parameter does nothing.
        /// </summary>
        private void AddExcludedModficiationCommandAux(AnnotatorModification modification)
        {
            if (modification != null)
            {
                // The entries are keyed under the first allowed residue; First() throws on an
                // empty list.
                var aa = modification.Modification.AllowedResidueSymbols.First();
                var pointVM = new PointModificationRoleViewModel()
                {
                    Modification = modification.Modification,
                    IsSelected = false,
                    GlobalIsSelectedState = "Inherited"
                };
                // Creates the residue key when missing, so a residue with no earlier active
                // entries gains one.
                if (EditorActiveFeatureSetModsPerAminoAcid.ContainsKey(aa - 65))
                {
                    EditorActiveFeatureSetModsPerAminoAcid[aa - 65].Add(pointVM);
                }
                else
                {
                    EditorActiveFeatureSetModsPerAminoAcid.Add(aa - 65, new List<PointModificationRoleViewModel> { pointVM });
                }
                // Same keying as the active set, so every added entry appears in both
                // dictionaries.
                if (EditorAddedPtms.ContainsKey(aa - 65))
                {
                    EditorAddedPtms[aa - 65].Add(pointVM);
                }
                else
                {
                    EditorAddedPtms.Add(aa - 65, new List<PointModificationRoleViewModel> { pointVM });
                }


                // Merges into the first included row with the same type name; otherwise a new row
                // holds just this modification.
                bool flag = false;
                foreach (var modType in IncludedModficationTypes)
                {
                    if (modification.Modification.ModificationType.Name == modType.Name)
                    {
                        modType.Modifications.Add(modification);
                        modType.CurrentAnnotations = modType.Modifications.Sum(x => x.CurrentAnnotations);
                        modType.OriginalAnnotations = modType.Modifications.Sum(x => x.OriginalAnnotations);
                        modType.PossibleAnnotations = modType.Modifications.Sum(x => x.PossibleAnnotations);
                        flag = true;
                        break;
                    }
                }
                // The new row's totals are the single modification's own counts.
                if (!flag)
                {
                    var newModType = new ModificationType();
                    newModType.Name = modification.Modification.ModificationType.Name;
                    newModType.Modifications = new ObservableCollection<AnnotatorModification> { modification };
                    newModType.CurrentAnnotations = newModType.Modifications.Sum(x => x.CurrentAnnotations);
                    newModType.OriginalAnnotations = newModType.Modifications.Sum(x => x.OriginalAnnotations);
                    newModType.PossibleAnnotations = newModType.Modifications.Sum(x => x.PossibleAnnotations);
                    IncludedModficationTypes.Add(newModType);
                }
                // Used to collect the rest of the excluded type after this modification is taken
                // out.
                var newMod = new ModificationType();
                newMod.Modifications = new ObservableCollection<AnnotatorModification> { };
                newMod.Name = modification.Modification.ModificationType.Name;
                var newMods = new List<ModificationType>();
                // Every excluded type with the modification's type name is folded into newMod, so
                // several rows with that name would become one.
                foreach (var modType in ExcludedModficationTypes)
                {
                    if (modType.Name == modification.Modification.ModificationType.Name)
                    {
                        foreach (var mod in modType.Modifications)
                        {
                            // An entry is removed only if name, set id and id all match; any
                            // difference keeps it in the excluded list.
                            if (mod.Modification.Name != modification.Modification.Name || mod.Modification.ModificationSetId != modification.Modification.ModificationSetId || mod.Modification.ModificationId != modification.Modification.ModificationId)
                            {
                                newMod.Modifications.Add(mod);
                            }
                        }
                        // The matching type is not copied as it is; its remaining modifications go
                        // into newMod instead.
                        continue;
                    }
                    newMods.Add(modType);
                }
                // If modifications remain, the rebuilt type is added at the end of the list.
                // Example: an excluded type with 3 entries loses one and comes back last with 2.
                // With none left, the type disappears.
                if (newMod.Modifications.Count > 0)
                {
                    newMod.CurrentAnnotations = newMod.Modifications.Sum(x => x.CurrentAnnotations);
                    newMod.OriginalAnnotations = newMod.Modifications.Sum(x => x.OriginalAnnotations);
                    newMod.PossibleAnnotations = newMod.Modifications.Sum(x => x.PossibleAnnotations);
                    newMods.Add(newMod);
                }
                // Replaced in place so the bound collection instance is kept.
                ExcludedModficationTypes.Clear();
                ExcludedModficationTypes.AddRange(newMods);
            }
        }

        /// <summary>
        /// Same steps as AddExcludedModficiationCommandAux, but the entry is keyed under the row's
        /// ResidueSymbol instead of the first allowed residue. In this code it is called only by
        /// AddCustomMassModAux.
        /// </summary>
        private void AddCustomModficiationCommandAux(AnnotatorModification modification)
        {
            if (modification != null)
            {
                // ResidueSymbol is the residue chosen in the custom-mass dialog.
                var aa = modification.ResidueSymbol;
                var pointVM = new PointModificationRoleViewModel()
                {
                    Modification = modification.Modification,
                    IsSelected = false,
                    GlobalIsSelectedState = "Inherited"
                };
                // Registers the new entry in the active set so the modification-level commands can
                // find it.
                if (EditorActiveFeatureSetModsPerAminoAcid.ContainsKey(aa - 65))
                {
                    EditorActiveFeatureSetModsPerAminoAcid[aa - 65].Add(pointVM);
                }
                else
                {
                    EditorActiveFeatureSetModsPerAminoAcid.Add(aa - 65, new List<PointModificationRoleViewModel> { pointVM });
                }
                if (EditorAddedPtms.ContainsKey(aa - 65))
                {
                    EditorAddedPtms[aa - 65].Add(pointVM);
                }
                else
                {
                    EditorAddedPtms.Add(aa - 65, new List<PointModificationRoleViewModel> { pointVM });
                }


                // A custom modification joins the included row whose name matches its type name,
                // or starts a new row.
                bool flag = false;
                foreach (var modType in IncludedModficationTypes)
                {
                    if (modification.Modification.ModificationType.Name == modType.Name)
                    {
                        modType.Modifications.Add(modification);
                        modType.CurrentAnnotations = modType.Modifications.Sum(x => x.CurrentAnnotations);
                        modType.OriginalAnnotations = modType.Modifications.Sum(x => x.OriginalAnnotations);
                        modType.PossibleAnnotations = modType.Modifications.Sum(x => x.PossibleAnnotations);
                        flag = true;
                        break;
                    }
                }
                if (!flag)
                {
                    var newModType = new ModificationType();
                    newModType.Name = modification.Modification.ModificationType.Name;
                    newModType.Modifications = new ObservableCollection<AnnotatorModification> { modification };
                    newModType.CurrentAnnotations = newModType.Modifications.Sum(x => x.CurrentAnnotations);
                    newModType.OriginalAnnotations = newModType.Modifications.Sum(x => x.OriginalAnnotations);
                    newModType.PossibleAnnotations = newModType.Modifications.Sum(x => x.PossibleAnnotations);
                    IncludedModficationTypes.Add(newModType);
                }
                // Takes any matching excluded entry out of the excluded list and drops the type if
                // it becomes empty.
                var newMod = new ModificationType();
                newMod.Modifications = new ObservableCollection<AnnotatorModification> { };
                newMod.Name = modification.Modification.ModificationType.Name;
                var newMods = new List<ModificationType>();
                foreach (var modType in ExcludedModficationTypes)
                {
                    if (modType.Name == modification.Modification.ModificationType.Name)
                    {
                        foreach (var mod in modType.Modifications)
                        {
                            if (mod.Modification.Name != modification.Modification.Name || mod.Modification.ModificationSetId != modification.Modification.ModificationSetId || mod.Modification.ModificationId != modification.Modification.ModificationId)
                            {
                                newMod.Modifications.Add(mod);
                            }
                        }
                        continue;
                    }
                    newMods.Add(modType);
                }
                if (newMod.Modifications.Count > 0)
                {
                    newMod.CurrentAnnotations = newMod.Modifications.Sum(x => x.CurrentAnnotations);
                    newMod.OriginalAnnotations = newMod.Modifications.Sum(x => x.OriginalAnnotations);
                    newMod.PossibleAnnotations = newMod.Modifications.Sum(x => x.PossibleAnnotations);
                    newMods.Add(newMod);
                }
                ExcludedModficationTypes.Clear();
                ExcludedModficationTypes.AddRange(newMods);
            }
        }

        /// <summary>
        /// Opens the custom-mass dialog with the provider's residues. When it is confirmed, the
        /// method builds a Modification on the chosen residue and hands it to
        /// AddCustomModficiationCommandAux. If the dialog is cancelled, nothing changes.
        /// </summary>
        private void AddCustomMassModAux()
        {


            var customMassVM = new AddCustomMassModificationViewModel();
            // The dialog's view model receives the same static provider that is used for formula
            // parsing below.
            customMassVM.InformationProvider = _provider;
            customMassVM.Residues = new ObservableCollection<char>();
            // Residue symbols are listed in the order the provider returns them.
            customMassVM.Residues.AddRange(_provider.GetResidues().Select(x => x.Symbol));
            // Preselects the first residue; First() throws if the provider returns no residues.
            customMassVM.SelectedResidue = customMassVM.Residues.First();

            // Created through CreateDialog so it is owned by the main window, centred and themed
            // like it.
            var customMassDialog = CreateDialog<AddCustomMassModificationDialog>(Application.Current.MainWindow, customMassVM);

            var dialogResult = customMassDialog.ShowDialog();
            // A null or false dialog result means cancelled, and nothing is added.
            if (dialogResult.GetValueOrDefault())
            {
                // When a formula is given, the mass is taken from it: the monoisotopic mass
                // rounded to 3 decimals, so 79.96633 becomes 79.966. Otherwise the entered mass is
                // used. The formula is parsed as entered, so letter case in element symbols is
                // kept.
                string customFormula = customMassVM.CustomFormula;
                double customMass = customMassVM.CustomFormula != null ? Math.Round(ChemicalFormula.ParseString(customFormula, _provider).GetMass(MassType.Monoisotopic), 3) : customMassVM.CustomMass;

                // The Modification is built with the chosen name (empty when null), the formula,
                // the resolved mass, the entered mass, the single selected residue as its only
                // allowed residue, no terminal specificity and a type named "Custom".
                Modification customAnnotatorModification = new(customMassVM.ModificationSet, -999, customMassVM.Name ?? "", customFormula, customMass, customMassVM.CustomMass, new List<char>() { customMassVM.SelectedResidue }, ModificationTerminalSpecificity.None, new TopDown.Biochemistry.ModificationType(0, "Custom", "ffa500"));
                // The row gets the selected residue's global count (0 if absent) and zero for both
                // annotation counts.
                var annotsVM = new AnnotatorModification(customAnnotatorModification, customMassVM.SelectedResidue, GlobalAminoAcidCounts.ContainsKey(customMassVM.SelectedResidue - 65) ? GlobalAminoAcidCounts[customMassVM.SelectedResidue - 65] : 0, 0, 0);
                // The row's MonoisotopicMass takes the entered mass, while the Modification above
                // holds the resolved mass.
                annotsVM.MonoisotopicMass = customMassVM.CustomMass;
                // Routes through the shared add path, so the custom modification appears in the
                // included list and in both per-residue dictionaries.
                AddCustomModficiationCommandAux(annotsVM);
            }
        }
        #endregion Add/Remove/Reset PTMs Button Commands
        #endregion
    }
}
