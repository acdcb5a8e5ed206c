/*
 * Code-behind for the annotator control: it sets up default layout strings and expansion limits,
 * builds empty per-residue modification dictionaries, wires button clicks and relay commands, and
 * handles adding or removing custom modifications on the selected residue. Most state is static,
 * so every instance shares the dictionaries, provider, expansion parameters and loaded flags, and
 * constructing a new control resets them. The constructor must run InitializeComponent before
 * MakeButtons, because MakeButtons reads and subscribes to controls defined in the XAML. Refresh
 * rebuilds the dictionaries, reloads them, and clears the first-isoform references, so
 * EnsureRequirementsSet reports false until those are set again. The tab and mode handlers switch
 * the layout between isoform and proteoform views by changing visibility strings and a row span.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TopDown.Annotator.Shared.ViewModels;
using TopDown.Search;
using TopDownProteomics;
using TopDownProteomics.Chemistry;
using System.Text.Json;
using Syncfusion.SfSkinManager;
using System.Dynamic;
using Syncfusion.UI.Xaml.Grid;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Command;
using TopDown.Tools;
using System.Xml.Serialization;
using System.Transactions;

namespace TopDown.Annotator.Shared
{
    public partial class TDAnnotatorUserControl : UserControl
    {
        /// <summary>
        /// Static and keyed by int, so all instances of the control share it; the constructor and
        /// Refresh assign a new empty dictionary instead of clearing this one.
        /// </summary>
        private static Dictionary<int, List<PointModificationRoleViewModel>> _providerFeatureSetModsPerAminoAcid;

        private static Dictionary<int, List<PointModificationRoleViewModel>> _activeFeatureSetModsPerAminoAcid;

        private static Dictionary<int, List<PointModificationRoleViewModel>> _inputFileModsPerAminoAcid;

        /// <summary>
        /// The provider and active dictionaries come in pairs, and the same pattern repeats for
        /// N-terminal and C-terminal modifications; Refresh replaces all seven before reloading.
        /// </summary>
        private static Dictionary<int, List<PointModificationRoleViewModel>> _providerNTermFeatureSetModsPerAminoAcid;

        private static Dictionary<int, List<PointModificationRoleViewModel>> _activeNTermFeatureSetModsPerAminoAcid;

        private static Dictionary<int, List<PointModificationRoleViewModel>> _providerCTermFeatureSetModsPerAminoAcid;

        private static Dictionary<int, List<PointModificationRoleViewModel>> _activeCTermFeatureSetModsPerAminoAcid;

        /// <summary>
        /// Starts as an empty list in the constructor, and the constructor replaces it on every new
        /// instance because the field is static.
        /// </summary>
        private static List<IsoformViewModel> _currentIsoformViewModels;

        private bool saveBeforeClosing = false;
        /// <summary>
        /// MakeButtons sets this to true, so isoform mode starts checked, which matches the isoform
        /// layout the constructor makes visible.
        /// </summary>
        public static bool isoformRadioModeChecked = false;
        public static bool proteoformRadioModeChecked = false;

        /// <summary>
        /// AddCustomPtm_OnClick reads the pending custom-modification inputs from this view model
        /// and clears them afterwards, while the new modification is added to
        /// SelectedIsoformViewModel.
        /// </summary>
        private static IsoformViewModel _currentIsoformViewModel;

        /// <summary>
        /// Used to parse chemical formulas into masses, and it must be non-null for
        /// EnsureRequirementsSet to return true.
        /// </summary>
        private static ICoreInformationProvider _provider;

        private static IUniprotModificationMapper _uniprotModificationMapper;

        private Syncfusion.Windows.Tools.Controls.ButtonAdv? _edit_button;

        /// <summary>
        /// Static, so each new control replaces the shared instance with a fresh one that holds the
        /// defaults set in the constructor.
        /// </summary>
        private static ProteoformExpansionParametersViewModel _proteoformExpansionParametersViewModel;







        private ICommand removeCustomPtmCommand { get; set; }
        public ICommand RemoveCustomPtmCommand
        {
            get => removeCustomPtmCommand;
            set => removeCustomPtmCommand = value;
        }

        #region Public Static Properties

        /// <summary>
        /// Only code inside this class can assign it.
        /// </summary>
        public static TDAnnotatorUserControl _instance { get; private set; }

        public static string GlobalProteoformCount { get; set; }


        public static string ProteoformCount { get; set; }

        public static string ExcludedProteoformCount { get; set; }

        /// <summary>
        /// The constructor resets this to 100000 on each new instance; it is a separate value from
        /// MaximumMassToSearch, which defaults to 70000.
        /// </summary>
        public static double CurrentMaxIsoformMass { get; set; } = 100000;

        public static IsoformViewModel? FirstIsoformViewModel { get; set; }

        public static ObservableCollection<IsoformViewModel>? FirstIsoformViewModels { get; set; }

        /// <summary>
        /// Refresh sets this to true once LoadAminoAcidModificationRoleListDictionary returns, and
        /// the constructor sets it to false.
        /// </summary>
        public static bool AminoAcidModificationRoleListDictionaryLoaded { get; set; }

        public static bool IsoformViewModelsLoaded { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// The layout strings are assigned before InitializeComponent, so the XAML starts in
        /// isoform mode with a row span of 5 and the proteoform view hidden.
        /// </summary>
        public TDAnnotatorUserControl()
        {
            IsoformGridRowSpan = "5";
            ShowProteoform = "Hidden";
            ShowProteoformRadio = "Hidden";
            ShowIsoform = "Visible";
            ShowIsoformRadio = "Visible";
            _proteoformExpansionParametersViewModel = new ProteoformExpansionParametersViewModel();
            // Default expansion limits: a 70000 mass ceiling, 11 PTMs and 2 SNPs per isoform, 4
            // PTMs per proteoform, with disulfides neither included nor expanded.
            _proteoformExpansionParametersViewModel.MaximumMassToSearch = 70000.0;
            _proteoformExpansionParametersViewModel.MaximumPTMsPerIsoform = 11;
            _proteoformExpansionParametersViewModel.MaximumSNPsPerIsoform = 2;
            _proteoformExpansionParametersViewModel.MaximumPTMsPerProteoform = 4;
            _proteoformExpansionParametersViewModel.IncludeDisulfides = false;
            _proteoformExpansionParametersViewModel.ExpandDisulfides = false;

            CurrentMaxIsoformMass = 100000;

            saveBeforeClosing = false;

            AminoAcidModificationRoleListDictionaryLoaded = false;

            IsoformViewModelsLoaded = false;

            _edit_button = new Syncfusion.Windows.Tools.Controls.ButtonAdv();

            // Named controls such as sfDataGrid1 and the buttons exist only after this call, which
            // is why MakeButtons runs later.
            InitializeComponent();

            // Attaches to process-wide and application-wide events, so each control that is
            // constructed adds another set of handlers.
            RegisterGlobalExceptionHandlers();

            _providerFeatureSetModsPerAminoAcid = new Dictionary<int, List<PointModificationRoleViewModel>>();

            _providerNTermFeatureSetModsPerAminoAcid = new Dictionary<int, List<PointModificationRoleViewModel>>();

            _providerCTermFeatureSetModsPerAminoAcid = new Dictionary<int, List<PointModificationRoleViewModel>>();

            _inputFileModsPerAminoAcid = new Dictionary<int, List<PointModificationRoleViewModel>>();

            _activeFeatureSetModsPerAminoAcid = new Dictionary<int, List<PointModificationRoleViewModel>>();

            _activeNTermFeatureSetModsPerAminoAcid = new Dictionary<int, List<PointModificationRoleViewModel>>();

            _activeCTermFeatureSetModsPerAminoAcid = new Dictionary<int, List<PointModificationRoleViewModel>>();

            MakeButtons();

            _currentIsoformViewModels = new List<IsoformViewModel>();

            // Each command passes the matching handler with false as the second argument, which in
            // MVVM Light means the command does not keep its target alive.
            EditIsoformCommand = new RelayCommand<IsoformViewModel>(EditIsoformCommandAux, false);
            CopyIsoformCommand = new RelayCommand<IsoformViewModel>(CopyIsoformCommandAux, false);
            DeleteIsoformCommand = new RelayCommand<IsoformViewModel>(DeleteIsoformCommandAux, false);
            ExpandIsoformCommand = new RelayCommand<IsoformViewModel>(ExpandIsoformCommandAux, false);

            EditProteoformCommand = new RelayCommand<ProteoformViewModel>(EditProteoformCommandAux, false);
            CopyProteoformCommand = new RelayCommand<ProteoformViewModel>(CopyProteoformCommandAux, false);
            DeleteProteoformCommand = new RelayCommand<ProteoformViewModel>(DeleteProteoformCommandAux, false);

            RemoveCustomPtmCommand = new RelayCommand(RemoveCustomPtmCommandAux, false);

            SetIsoformMode = new RelayCommand(SetIsoformModeAux, false);
            SetProteoformMode = new RelayCommand(SetProteoformModeAux, false);
        }
        #endregion

        /// <summary>
        /// The dictionaries are replaced before the load so it starts from empty collections. The
        /// loaded flag is set only after the load returns, IsoformViewModelsLoaded drops back to
        /// false, and both first-isoform references are cleared so EnsureRequirementsSet returns
        /// false until they are assigned again.
        /// </summary>
        public void Refresh()
        {
            _providerFeatureSetModsPerAminoAcid = new Dictionary<int, List<PointModificationRoleViewModel>>();

            _providerNTermFeatureSetModsPerAminoAcid = new Dictionary<int, List<PointModificationRoleViewModel>>();

            _providerCTermFeatureSetModsPerAminoAcid = new Dictionary<int, List<PointModificationRoleViewModel>>();

            _inputFileModsPerAminoAcid = new Dictionary<int, List<PointModificationRoleViewModel>>();

            _activeFeatureSetModsPerAminoAcid = new Dictionary<int, List<PointModificationRoleViewModel>>();

            _activeNTermFeatureSetModsPerAminoAcid = new Dictionary<int, List<PointModificationRoleViewModel>>();

            _activeCTermFeatureSetModsPerAminoAcid = new Dictionary<int, List<PointModificationRoleViewModel>>();

            IsoformViewModelsLoaded = false;

            LoadAminoAcidModificationRoleListDictionary();

            AminoAcidModificationRoleListDictionaryLoaded = true;

            if (FirstIsoformViewModel != null)
            {
                FirstIsoformViewModel = null;
            }
            if (FirstIsoformViewModels != null)
            {
                FirstIsoformViewModels = null;
            }
        }

        /// <summary>
        /// Returns true only when the provider, the first isoform view model and the first isoform
        /// collection are all non-null; if any one is null, it returns false.
        /// </summary>
        private static bool EnsureRequirementsSet()
        {
            if (_provider != null && FirstIsoformViewModel != null && FirstIsoformViewModels != null)
            {
                return true;
            }
            return false;
        }

        #region Private Static Methods

        /// <summary>
        /// Follows a context-menu click back to the element the menu opened on. It returns null
        /// when the sender is not a MenuItem, when its CommandParameter is not a ContextMenu, or
        /// when that menu's PlacementTarget is not a Label.
        /// </summary>
        private static Label FindClickedItem(object sender)
        {
            var menuItem = sender as MenuItem;

            if (menuItem == null)
            {
                return null;
            }

            if (!(menuItem.CommandParameter is ContextMenu menu))
            {
                return null;
            }

            return menu.PlacementTarget as Label;
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Keeps only the unselected custom modifications on the selected residue. The survivors
        /// are copied out first, because CustomModificationCollection is the source being iterated
        /// and is itself cleared afterwards. For example, with three modifications where only the
        /// second is selected, both ModificationLists.CustomModifications and
        /// CustomModificationCollection end up holding the first and third.
        /// </summary>
        private void Delete_OnClick(object sender, RoutedEventArgs e)
        {
            ObservableCollection<CustomModificationViewModel> customModificationCollectionCopy = new ObservableCollection<CustomModificationViewModel>();
            foreach (var oldMod in SelectedIsoformViewModel.SelectedAminoAcidViewModel.CustomModificationCollection)
            {
                if (!oldMod.IsSelected)
                {
                    customModificationCollectionCopy.Add(oldMod);
                }
            }
            SelectedIsoformViewModel.SelectedAminoAcidViewModel.ModificationLists.CustomModifications.Clear();
            SelectedIsoformViewModel.SelectedAminoAcidViewModel.ModificationLists.CustomModifications.AddRange(customModificationCollectionCopy);

            SelectedIsoformViewModel.SelectedAminoAcidViewModel.CustomModificationCollection.Clear(); 
            SelectedIsoformViewModel.SelectedAminoAcidViewModel.CustomModificationCollection.AddRange(customModificationCollectionCopy);

            // Only unselected items survive the rebuild, so this recomputed count comes out as
            // zero after a delete.
            SelectedIsoformViewModel.SelectedAminoAcidViewModel.SelectedCustomModificationCollectionCount = SelectedIsoformViewModel.SelectedAminoAcidViewModel.CustomModificationCollection.Where(x => x.IsSelected == true).Count();
        }
        #endregion

        #region Relay Commands
        public RelayCommand<IsoformViewModel> EditIsoformCommand { get; set; }

        public RelayCommand<IsoformViewModel> CopyIsoformCommand { get; set; }

        public RelayCommand<IsoformViewModel> DeleteIsoformCommand { get; set; }

        public RelayCommand<IsoformViewModel> ExpandIsoformCommand { get; set; }

        public RelayCommand<ProteoformViewModel> EditProteoformCommand { get; set; }

        public RelayCommand<ProteoformViewModel> CopyProteoformCommand { get; set; }

        public RelayCommand<ProteoformViewModel> DeleteProteoformCommand { get; set; }

        public RelayCommand SetIsoformMode { get; set; }

        public RelayCommand SetProteoformMode { get; set; }
        #endregion

        /// <summary>
        /// Covers exceptions on non-UI threads, exceptions raised on the WPF dispatcher, and
        /// faulted tasks whose exceptions were never observed. Application.Current must be
        /// non-null, which holds only when the control is hosted in a WPF Application.
        /// </summary>
        private void RegisterGlobalExceptionHandlers()
        {
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomainUnhandledException);
            Application.Current.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(CurrentDispatcherUnhandledException);
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += TaskSchedulerUnobservedTaskException;
        }

        /// <summary>
        /// Public and additive: each call subscribes the handlers again, so calling it twice makes
        /// every button run its handler twice per click.
        /// </summary>
        public void MakeButtons()
        {
            _ = sfDataGrid1.SelectedItem;

            isoformRadioModeChecked = true;

            addIsoform.Click += AddIsoform_OnClick;
            addProteoform.Click += AddProteoform_OnClick;
            deleteAllProteoforms.Click += DeleteAllProteoforms_OnClick;
            openPtmDialog.Click += OpenPtmDialog_OnClick;
            addCustomMassPtm.Click += AddCustomMassPtm_OnClick;
            addCustomFormulaPtm.Click += AddCustomFormulaPtm_OnClick;
            addProteoformCustomMassPtm.Click += AddProteoformCustomMassPtm_OnClick;
            addProteoformCustomFormulaPtm.Click += AddProteoformCustomFormulaPtm_OnClick;
            addProteoformTerminalCustomMassPtm.Click += AddProteoformTerminalCustomMassPtm_OnClick;
            addProteoformTerminalCustomFormulaPtm.Click += AddProteoformTerminalCustomFormulaPtm_OnClick;
            addRangeFeature.Click += AddRangeFeature_OnClick;
            addProteoformRangeFeature.Click += AddProteoformRangeFeature_OnClick;
            toggleMode.Click += ToggleMode_OnClick;
            toggleMode2.Click += ToggleMode2_OnClick;
        }

        /// <summary>
        /// Only the row span and the two view visibilities change here; the radio visibility
        /// strings keep the values set in the constructor.
        /// </summary>
        private void ProteoformMode_OnClick(object sender, RoutedEventArgs e)
        {
            IsoformGridRowSpan = "2";
            ShowIsoform = "Hidden";
            ShowProteoform = "Visible";
        }

        private void IsoformMode_OnClick(object sender, RoutedEventArgs e)
        {
            IsoformGridRowSpan = "5";
            ShowProteoform = "Hidden";
            ShowIsoform = "Visible";
        }

        /// <summary>
        /// SelectionChanged is a routed event that bubbles up from nested selectors such as grids
        /// or combo boxes, so only events whose source is a TabControl are handled. Tab index 0
        /// gives the isoform layout (row span 5), and any other index gives the proteoform layout
        /// (row span 2).
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //capture the ouput of the event
            TabControl? tabControl = e.Source as TabControl;
            //if it's equal to zero, it's the isoform list which means isoform is selected
            if (tabControl != null)
            {
                if (tabControl.SelectedIndex == 0)
                {
                    IsoformGridRowSpan = "5";
                    ShowProteoform = "Hidden";
                    ShowIsoform = "Visible";
                }
                else
                {
                    IsoformGridRowSpan = "2";
                    ShowIsoform = "Hidden";
                    ShowProteoform = "Visible";
                }
            }
        }

        public void RemoveCustomPtm_OnClick(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Validates the pending custom modification on the selected residue before adding it.
        /// Every check runs even after one fails, so a single click can show several messages, for
        /// example one for a locked PTM and another for a missing mass or formula.
        /// </summary>
        public void AddCustomPtm_OnClick(object sender, RoutedEventArgs e)
        {
            bool addCustomPtm = true;

            if (SelectedIsoformViewModel.SelectedAminoAcidViewModel.ModificationLists != null)
            {
                // A residue that already has a locked (always present) PTM or locked custom
                // modification refuses any new custom modification.
                if (SelectedIsoformViewModel.SelectedAminoAcidViewModel.ModificationLists.PointModificationRoleViewModels != null && SelectedIsoformViewModel.SelectedAminoAcidViewModel.ModificationLists.PointModificationRoleViewModels.Any(x => x.IsAlwaysPresent))
                {
                    System.Windows.MessageBox.Show("Cannot add Custom Mass Modification: Residue already contains locked PTM.");
                    addCustomPtm = false;
                }
                if (SelectedIsoformViewModel.SelectedAminoAcidViewModel.ModificationLists.CustomModifications != null && SelectedIsoformViewModel.SelectedAminoAcidViewModel.ModificationLists.CustomModifications.Any(x => x.IsAlwaysPresent))
                {
                    System.Windows.MessageBox.Show("Cannot add Custom Mass Modification: Residue already contains locked Custom Mass Modification.");
                    addCustomPtm = false;
                }
            }

            // At least one of the formula or the mass must be given, otherwise the entry is
            // rejected.
            if (_currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula == null && _currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationMonoMass == null)
            {
                addCustomPtm = false;
                System.Windows.MessageBox.Show("Custom point feature must contain a monoisotopic mass or chemical formula.");
            }
            // When only a formula is given, it is parsed and its mass computed purely to validate
            // it, and any exception rejects the entry. When a mass is also given, the formula is
            // not parsed at all.
            if (_currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula != null && _currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationMonoMass == null)
            {
                try
                {
                    ChemicalFormula.ParseString(_currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula.AsSpan(), _provider).GetMass();
                }
                catch (Exception)
                {
                    addCustomPtm = false;
                    System.Windows.MessageBox.Show("Custom point feature must contain a monoisotopic mass or chemical formula.");
                }
                
            }

                // The name depends on which inputs were given. Formula only gives the formula
                // followed by its mass rounded to three decimals, so a formula whose mass is
                // 15.99491 is named "formula (15.995)". Mass only gives the mass text. When both
                // are given, the mass is used for the name and the user is told that the mass
                // takes priority.
                if (addCustomPtm)
            {
                CustomModificationViewModel newCustomModel = new CustomModificationViewModel();
                if (_currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationMonoMass != null)
                {
                    newCustomModel.MonoMass = _currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationMonoMass;
                }
                if (_currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula != null)
                {
                    newCustomModel.Formula = _currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula;
                }
                if (newCustomModel.MonoMass == null && newCustomModel.Formula != null)
                {
                    newCustomModel.ModName =
                        $"{newCustomModel.Formula} ({Math.Round(ChemicalFormula.ParseString(newCustomModel.Formula.AsSpan(), _provider).GetMass(), 3)})";
                }
                else if (newCustomModel.Formula == null && newCustomModel.MonoMass != null)
                {
                    newCustomModel.ModName = $"{newCustomModel.MonoMass}";
                }
                else if (newCustomModel.Formula != null && newCustomModel.MonoMass != null)
                {
                    newCustomModel.ModName = $"{newCustomModel.MonoMass}";
                    System.Windows.MessageBox.Show("Custom masses are given priority. As a result, the entered mass will be used.");
                }
                newCustomModel.ModDescription = newCustomModel.ModName;
                // A new custom modification starts unlocked, enabled and selected, with the unlock
                // icon shown.
                newCustomModel.IsAlwaysPresent = false;
                newCustomModel.IsEnabled = true;
                newCustomModel.IsSelected = true;
                newCustomModel.IsAlwaysPresentIsEnabled = true;
                newCustomModel.IsLockedImage = "Images/Unlock_16x.png";

                // The same instance goes into ModificationLists.CustomModifications,
                // CustomModificationCollection and the selected collection, and the selected count
                // is recomputed from CustomModificationCollection.
                SelectedIsoformViewModel.SelectedAminoAcidViewModel.ModificationLists.CustomModifications.Add(newCustomModel);
                SelectedIsoformViewModel.SelectedAminoAcidViewModel.CustomModificationCollection.Add(newCustomModel);
                SelectedIsoformViewModel.SelectedAminoAcidViewModel.SelectedCustomModificationCollectionCount = SelectedIsoformViewModel.SelectedAminoAcidViewModel.CustomModificationCollection.Where(x => x.IsSelected == true).Count();
                SelectedIsoformViewModel.SelectedAminoAcidViewModel.SelectedCustomModificationCollection.Add(newCustomModel);
            }
            // The input fields are cleared whether or not the modification was added, so a
            // rejected entry has to be typed in again.
            _currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationAveMass = null;
            _currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationMonoMass = null;
            _currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula = null;
            _currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationName = null;
        }
    }
}
