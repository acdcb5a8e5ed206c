/*
 * Lets the user edit an isoform's range features and custom point modifications and estimate how
 * many candidate proteoforms it expands into. The add-range command opens a dialog, validates the
 * chosen range and appends it to the isoform's collections. The add-custom-PTM command and the
 * Delete-key handler edit the custom modifications of the selected amino acid. The parameters
 * command copies the expansion limits into a dialog, writes them back on OK, runs the isoform
 * generator and proteoform expander, and publishes the candidate count with a warning flag.
 * IsoformViewModel, InformationProvider and ProteoformExpansionParametersViewModel are set from
 * outside and must be assigned before any command runs.
 */
namespace TopDown.Annotator.Shared.ViewModels;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Numerics;
using TopDown.Annotator.Shared.Dialogs;
using TopDown.Biochemistry;
using TopDown.Proteomics;
using TopDown.Search;
using TopDown.Tools;
using TopDown.Digestion;
using TopDown.Messaging;
using TopDown.IO.UniProt;
using TopDown.FragmentMap.ViewModels;
using TopDownProteomics.Chemistry;

/// <summary>
/// Derives from MvvmLight's ViewModelBase, whose RaisePropertyChanged lets every property setter
/// below notify bound views.
/// </summary>
public class ProteoformExpansionViewModel : ViewModelBase
{
    #region Private Fields

    /// <summary>
    /// Each constant is passed to RaisePropertyChanged by the setter of the property with the same
    /// name, so renaming a property means updating its constant too.
    /// </summary>
    public const string InformationProviderPropertyName = "InformationProvider";
    private ICoreInformationProvider _informationProvider;

    public const string IsoformViewModelPropertyName = "IsoformViewModel";
    private IsoformViewModel _isoformViewModel;

    public const string ProteoformExpansionParametersViewModelPropertyName = "ProteoformExpansionParametersViewModel";
    private ProteoformExpansionParametersViewModel _proteoformExpansionParametersViewModel;

    public const string ProteoformCountPropertyName = "ProteoformCount";
    /// <summary>
    /// Held as a BigInteger, though in this file it is only assigned the int result of counting the
    /// candidates.
    /// </summary>
    private BigInteger _proteoformCount;

    public const string MaximumPTMsPerIsoformPropertyName = "MaximumPTMsPerIsoform";
    private int _maximumPTMsPerIsoform;

    public const string MaximumSNPsPerIsoformPropertyName = "MaximumSNPsPerIsoform";
    private int _maximumSNPsPerIsoform;

    public const string MaximumMassToSearchPropertyName = "MaximumMassToSearch";
    private double _maximumMassToSearch;

    public const string IncludeDisulfidesPropertyName = "IncludeDisulfides";
    private bool _includeDisulfides;

    public const string ExpandDisulfidesPropertyName = "ExpandDisulfides";
    private bool _expandDisulfides;

    public const string DisplayProteoformCountWarningPropertyName = "DisplayProteoformCountWarning";
    private bool _displayProteoformCountWarning;

    public const string ShowDisplayProteoformCountWarningPropertyName = "ShowDisplayProteoformCountWarning";
    /// <summary>
    /// Holds the text "Visible" or "Hidden"; the ProteoformCount setter picks the value and the
    /// constructor starts it at "Hidden".
    /// </summary>
    private string _showDisplayProteoformCountWarning;
    #endregion

    #region Public Constructors

    /// <summary>
    /// Only sets the initial warning text and builds the commands; the isoform, information
    /// provider and parameter view model stay null until assigned, and every command handler
    /// dereferences at least one of them.
    /// </summary>
    public ProteoformExpansionViewModel()
    {
        ShowDisplayProteoformCountWarning = "Hidden";
        InitializeCommands();
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// No canExecute delegate is passed, so MvvmLight's RelayCommand treats each command as always
    /// executable.
    /// </summary>
    private void InitializeCommands()
    {
        SetProteoformExpansionParameters = new RelayCommand(SetProteoformExpansionParametersAux);
        CopyProteoformCommand1 = new RelayCommand<KeyEventArgs>(CopyProteoformCommand1Aux);
        AddCustomPtm = new RelayCommand(AddCustomPtmAux);
        AddRangeFeature = new RelayCommand(AddRangeFeatureAux);
    }

    public RelayCommand AddRangeFeature { get; set; }
   
    /// <summary>
    /// The dialog's result is validated in a fixed order: duplicate check, then index range, then
    /// the cysteine and locked-feature checks for disulfides; any failure shows a message and
    /// nothing is added.
    /// </summary>
    private void AddRangeFeatureAux()
    {

        // Offers six feature names; each is matched by a case in GetProteinFeatureType, so none of
        // them falls through to that method's default.
        AddEditRangeModificationNewViewModel vm = new AddEditRangeModificationNewViewModel();
        vm.RangeFeatures = new ObservableCollection<string>();
        vm.RangeFeatures.Add("Disulfide Bond");
        vm.RangeFeatures.Add("Signal");
        vm.RangeFeatures.Add("Propep");
        vm.RangeFeatures.Add("Transit");
        vm.RangeFeatures.Add("Chain");
        vm.RangeFeatures.Add("Peptide");
        // Defaults the dialog to the whole sequence, 1-based, so a 120-residue isoform starts with
        // range 1 to 120.
        vm.StartIndex = 1;
        vm.EndIndex = IsoformViewModel.Sequence.Length;

        //SEQUENCE
        vm.SequenceDisplayInfo = new SequenceDisplayInfo();
        // Builds one display entry per residue with its 1-based position, looked up through
        // InformationProvider, so the provider must be set.
        vm.SequenceDisplayInfo.Sequence = new List<SequenceDisplayAminoAcidInfo>();
        for (int i = 0; i < IsoformViewModel.Sequence.Length; i++)
        {
            vm.SequenceDisplayInfo.Sequence.Add(new SequenceDisplayAminoAcidInfo(InformationProvider.GetResidue(IsoformViewModel.Sequence[i]), i + 1));
        }
        // Called after the sequence list is filled, since the selection refers to those entries.
        vm.SetInitialSelection();

      

        if (CreateDialog<AddEditRangeModificationNewDialog>(Application.Current.MainWindow, vm).ShowDialog() == true)
        {
            // The whole-sequence bounds set here are overwritten below with the dialog's indexes.
            RangeModificationViewModel fromCleavages = new RangeModificationViewModel();
            fromCleavages.StartIndex = 1;
            fromCleavages.EndIndex = IsoformViewModel.Sequence.Length;

            // The same display string becomes the SwissProt text and both type descriptions, and
            // is mapped to the two enum types.
            string type = vm.SelectedRangeFeature;
            fromCleavages.SwissProt = type.ToString();

            fromCleavages.ProteinFeatureType = GetProteinFeatureType(type);
            fromCleavages.UniprotFeatureType = GetUniProtFeatureType(fromCleavages.ProteinFeatureType);

            fromCleavages.ProteinFeatureTypeDescription = type;
            fromCleavages.UniprotFeatureTypeDescription = type;
            fromCleavages.StartIndex = Convert.ToInt32(vm.StartIndex);
            fromCleavages.EndIndex = Convert.ToInt32(vm.EndIndex);

            // Disulfide bonds are checked only against existing disulfide bonds; every other type
            // is checked only against the endogenous cleavages.
            Boolean duplicate = false;

            // A duplicate means the same start and end; this check runs before the range checks,
            // so a duplicate is reported even for an invalid range.
            if (type == "Disulfide Bond")
            {
                foreach (RangeModificationViewModel mod in IsoformViewModel.DisulfideBonds)
                {
                    if (mod.StartIndex == vm.StartIndex && mod.EndIndex == vm.EndIndex)
                    {
                        MessageBox.Show("Cannot add. Range features contains a duplicate disulfide bond.");
                        duplicate = true;
                        break;
                    }
                }
            }
            else
            {
                foreach (RangeModificationViewModel mod in IsoformViewModel.EndogenousCleavages)
                {
                    if (mod.StartIndex == vm.StartIndex && mod.EndIndex == vm.EndIndex)
                    {
                        MessageBox.Show("Cannot add. Range features contains endogenous cleavage with same start and end indexes.");
                        duplicate = true;
                        break;
                    }
                }
            }

            if (!duplicate)
            {
                bool added = false;

                // Indexes are 1-based and inclusive, so a valid range satisfies 1 <= start <= end
                // <= sequence length; start equal to end is allowed.
                if (vm.EndIndex < vm.StartIndex)
                {
                    MessageBox.Show("End index cannot be less than start index.");

                }
                else if (vm.StartIndex < 1)
                {
                    MessageBox.Show("Start index cannot be less than 1.");

                }
                else if (vm.EndIndex > IsoformViewModel.Sequence.Length)
                {
                    MessageBox.Show("End index cannot be greater than isoform sequence length.");
                }
                else if(type == "Disulfide Bond")
                {
                    // Runs only after the range checks pass, so subtracting 1 to get the 0-based
                    // position always indexes inside the sequence.
                    if (IsoformViewModel.Sequence[vm.StartIndex - 1] != 'C' || IsoformViewModel.Sequence[vm.EndIndex - 1] != 'C')
                    {
                        MessageBox.Show("Disulfide bonds can only be applied to cysteine residues.");
                    }
                    else
                    {
                        // AminoAcidViewModels is indexed the same 0-based way as the sequence
                        // string.
                        AminoAcidViewModel startIndexAminoAcid = IsoformViewModel.AminoAcidViewModels[vm.StartIndex - 1];
                        AminoAcidViewModel endIndexAminoAcid = IsoformViewModel.AminoAcidViewModels[vm.EndIndex - 1];

                        bool error1 = false;
                        bool error2 = false;
                        // Collects the 1-based positions whose point features or selected custom
                        // modifications are marked always present; each end adds at most one
                        // position.
                        List<int> modsWithLockedPoints = new List<int>();
                        if (startIndexAminoAcid != null && startIndexAminoAcid.ModificationLists != null)
                        {
                            if (startIndexAminoAcid.ModificationLists.PointModificationRoleViewModels.Any(x => x.IsAlwaysPresent == true))
                            {
                                modsWithLockedPoints.Add(vm.StartIndex);
                                error1 = true;
                            }
                            else if (startIndexAminoAcid.SelectedCustomModificationCollection.Any(x => x.IsAlwaysPresent == true))
                            {
                                modsWithLockedPoints.Add(vm.StartIndex);
                                error1 = true;
                            }
                        }

                        if (endIndexAminoAcid != null && endIndexAminoAcid.ModificationLists != null)
                        {
                            if (endIndexAminoAcid.ModificationLists.PointModificationRoleViewModels.Any(x => x.IsAlwaysPresent == true))
                            {
                                modsWithLockedPoints.Add(vm.EndIndex);
                                error2 = true;
                            }
                            else if (endIndexAminoAcid.SelectedCustomModificationCollection.Any(x => x.IsAlwaysPresent == true))
                            {
                                error2 = true;
                                modsWithLockedPoints.Add(vm.EndIndex);
                            }
                        }
                        // Any locked feature at either end rejects the bond; for example, locked
                        // features at both 3 and 10 give the message with indexes (3,10).
                        if (error1 || error2)
                        {
                            // One locked position gets the singular message; two get the
                            // comma-joined list.
                            if (modsWithLockedPoints.Count == 1)
                            {
                                MessageBox.Show($"Cannot apply Disulfide bonds to index ({modsWithLockedPoints.First()}) with locked Point Feature.");
                            }
                            else
                            {
                                MessageBox.Show("Cannot apply Disulfide bonds to indexes (" + string.Join<int>(",", modsWithLockedPoints) + ") with locked Point Feature.");
                            }
                        }
                        else
                        {
                            IsoformViewModel.DisulfideBonds.Add(fromCleavages);
                            added = true;
                        }
                    }
                }
                else
                {
                    IsoformViewModel.EndogenousCleavages.Add(fromCleavages);
                    added = true;
                }

                // Only a feature that passed every check is also added to the general range list
                // and the selection list, alongside its specific list.
                if (added)
                {
                    IsoformViewModel.RangeModificationViewModels.Add(fromCleavages);
                    IsoformViewModel.RangeModificationsForSelection.Add(fromCleavages);
                }

            }
        }
    }



    public RelayCommand<KeyEventArgs> CopyProteoformCommand1 { get; set; }

    /// <summary>
    /// Only the Delete key acts; other keys are ignored.
    /// </summary>
    private void CopyProteoformCommand1Aux(KeyEventArgs e)
    {
        
        if (e.Key == Key.Delete)
        {
            // Despite its name, toRemove gathers the modifications that are not selected, which
            // are the ones kept.
            List<CustomModificationViewModel> toRemove = new List<CustomModificationViewModel>();
            foreach (CustomModificationViewModel cm in IsoformViewModel.SelectedAminoAcidViewModel.CustomModificationCollection)
            {
                if (!cm.IsSelected)
                {
                    toRemove.Add(cm);
                }
            }
            // The selected modifications are the ones deleted; the list is taken before Clear so
            // they can still be removed from the other collections.
            List<CustomModificationViewModel> deleted = IsoformViewModel.SelectedAminoAcidViewModel.CustomModificationCollection.Where(x => x.IsSelected).ToList();
            // The collection is rebuilt from the kept entries rather than removing items while it
            // is enumerated.
            IsoformViewModel.SelectedAminoAcidViewModel.CustomModificationCollection.Clear();
            IsoformViewModel.SelectedAminoAcidViewModel.CustomModificationCollection.AddRange(toRemove);
            foreach (CustomModificationViewModel cm in deleted)
            {
                // The null-conditional calls skip this step when the residue has no modification
                // lists.
                IsoformViewModel.SelectedAminoAcidViewModel.ModificationLists?.CustomModifications?.Remove(cm);
                IsoformViewModel.SelectedAminoAcidViewModel.SelectedCustomModificationCollection.Remove(cm);
            }
            // Recomputed from the rebuilt collection; since only unselected entries remain, the
            // count comes to zero.
            IsoformViewModel.SelectedAminoAcidViewModel.SelectedCustomModificationCollectionCount = IsoformViewModel.SelectedAminoAcidViewModel.CustomModificationCollection.Where(x => x.IsSelected == true).Count();
            
        }
    }
    /// <summary>
    /// Maps a display string to ProteinFeatureType; any string without a case, including null,
    /// falls back to ModifiedResidue.
    /// </summary>
    private ProteinFeatureType GetProteinFeatureType(string type)
    {
        switch (type)
        {
            case "Disulfide Bond":
                {
                    return ProteinFeatureType.DisulfideBond;
                }
            case "EndogenousCleavage":
                return ProteinFeatureType.EndogenousCleavage;
            case "Signal":
                {
                    return ProteinFeatureType.Signal;
                }
            case "Propep":
                {
                    return ProteinFeatureType.Propep;
                }
            case "Transit":
                {
                    return ProteinFeatureType.Transit;
                }
            case "Chain":
                {
                    return ProteinFeatureType.Chain;
                }
            case "Peptide":
                {
                    return ProteinFeatureType.Peptide;
                }
            case "InsertionOrDeletion":
                return ProteinFeatureType.InsertionOrDeletion;
            case "ModifiedResidue":
                return ProteinFeatureType.ModifiedResidue;
            case "MonomerSubstitution":
                return ProteinFeatureType.MonomerSubstitution;
            case "SequenceVariation":
                return ProteinFeatureType.SequenceVariation;
        }
        // Reached only when no case matched.
        return ProteinFeatureType.ModifiedResidue;
    }

    /// <summary>
    /// Maps a ProteinFeatureType to UniprotFeatureType so both stay consistent; for example
    /// "Propep" gives ProteinFeatureType.Propep and then UniprotFeatureType.Propep.
    /// </summary>
    private UniprotFeatureType GetUniProtFeatureType(ProteinFeatureType type)
    {
        switch (type)
        {
            case ProteinFeatureType.DisulfideBond:
                {
                    return UniprotFeatureType.DisulfideBond;
                }
            case ProteinFeatureType.Chain:
                {
                    return UniprotFeatureType.Chain;
                }
            case ProteinFeatureType.Peptide:
                {
                    return UniprotFeatureType.Peptide;
                }

            case ProteinFeatureType.Propep:
                {
                    return UniprotFeatureType.Propep;
                }
            case ProteinFeatureType.Signal:
                {
                    return UniprotFeatureType.Signal;
                }
            case ProteinFeatureType.Transit:
                {
                    return UniprotFeatureType.Transit;
                }
            case ProteinFeatureType.EndogenousCleavage:
                {
                    return UniprotFeatureType.EndogenousCleavage;
                }
            case ProteinFeatureType.InsertionOrDeletion:
                {
                    return UniprotFeatureType.EndogenousCleavage;
                }
            case ProteinFeatureType.ModifiedResidue:
                {
                    return UniprotFeatureType.ModifiedResidue;
                }
            // MonomerSubstitution and SequenceVariation both map to SequenceVariation, so this
            // mapping cannot be reversed.
            case ProteinFeatureType.MonomerSubstitution:
                {
                    return UniprotFeatureType.SequenceVariation;
                }
            case ProteinFeatureType.SequenceVariation:
                {
                    return UniprotFeatureType.SequenceVariation;
                }
        }
        // Fallback for any enum value without a case.
        return UniprotFeatureType.ModifiedResidue;
    }

    public RelayCommand SetProteoformExpansionParameters { get; set; }

    /// <summary>
    /// Edits happen on a copy, so Cancel leaves the stored limits unchanged; on OK the limits are
    /// written back and the candidate count is recomputed.
    /// </summary>
    private void SetProteoformExpansionParametersAux()
    {
        // Copies the four limits into a new view model that the dialog binds to.
        ProteoformExpansionParametersViewModel parametersViewModel = new ProteoformExpansionParametersViewModel();
        parametersViewModel.MaximumMassToSearch = ProteoformExpansionParametersViewModel.MaximumMassToSearch;
        parametersViewModel.MaximumPTMsPerIsoform = ProteoformExpansionParametersViewModel.MaximumPTMsPerIsoform;
        parametersViewModel.MaximumSNPsPerIsoform = ProteoformExpansionParametersViewModel.MaximumSNPsPerIsoform;
        parametersViewModel.MaximumPTMsPerProteoform = ProteoformExpansionParametersViewModel.MaximumPTMsPerProteoform;
        // Set on the stored parameter view model, not on the copy bound to the dialog.
        ProteoformExpansionParametersViewModel.CanUpdateParameters = true;
        ProteoformExpansionParametersDialog dlg = CreateDialog<ProteoformExpansionParametersDialog>(Application.Current.MainWindow, parametersViewModel);

        // ShowDialog returns a nullable bool; only true counts as OK, while false or null skip the
        // update.
        if (dlg.ShowDialog() == true)
        {
            ProteoformExpansionParametersViewModel.MaximumMassToSearch = parametersViewModel.MaximumMassToSearch;
            ProteoformExpansionParametersViewModel.MaximumPTMsPerIsoform = parametersViewModel.MaximumPTMsPerIsoform;
            ProteoformExpansionParametersViewModel.MaximumSNPsPerIsoform = parametersViewModel.MaximumSNPsPerIsoform;
            ProteoformExpansionParametersViewModel.MaximumPTMsPerProteoform = parametersViewModel.MaximumPTMsPerProteoform;

            // Builds a protein entry from the current isoform state; only its first isoform is
            // expanded, and First throws if there is none.
            IProteinEntry proteinEntry = IsoformViewModel.CreateProteinEntry(false);

            List<ProteinIsoform> modForms = new List<ProteinIsoform> { (ProteinIsoform)proteinEntry.Isoforms.First()};

            // Reads the limits through the backing field, which holds the same object the OK
            // branch just updated.
            CandidateIsoformSequenceGenerator.Parameters candidateIsoformSequenceGeneratorParams = new CandidateIsoformSequenceGenerator.Parameters(_proteoformExpansionParametersViewModel.MaximumPTMsPerIsoform, _proteoformExpansionParametersViewModel.MaximumSNPsPerIsoform,_proteoformExpansionParametersViewModel.MaximumMassToSearch);
            CandidateIsoformSequenceGenerator candidateIsoformSequenceGenerator = new CandidateIsoformSequenceGenerator(InformationProvider, modForms, candidateIsoformSequenceGeneratorParams);

            // The expander limits PTMs per proteoform with the value from the dialog; the other
            // arguments are fixed here.
            CandidateProteoformExpander.Parameters candidateProteoformExpanderParams = new CandidateProteoformExpander.Parameters(Tolerance.Create(100000, MassUnit.Da),null,null,false,_proteoformExpansionParametersViewModel.MaximumPTMsPerProteoform);
            var sequenceProvider = new CandidateProteoformExpander(candidateIsoformSequenceGenerator, _informationProvider, candidateProteoformExpanderParams);
            // GetCandidates(null) returns a sequence, which Count() below enumerates in full, so
            // large expansions take time here.
            IEnumerable<ICandidateProteoform> candidateProteoforms = sequenceProvider.GetCandidates(null);

            // The setter ignores equal values, so resetting to zero first makes the new count
            // raise a change notification even when it equals the old one.
            ProteoformCount = 0;
            ProteoformCount = candidateProteoforms.Count();

            // Uses the same threshold as the ProteoformCount setter: 10000 leaves the warning off,
            // 10001 turns it on.
            if(ProteoformCount > 10000)
            {
                DisplayProteoformCountWarning = true;
            }
            else
            {
                DisplayProteoformCountWarning = false;
            }
        }
        // Runs after OK or Cancel; once ShowDialog has returned, the window is already closed.
        dlg.Close();
    }

   
    /// <summary>
    /// Builds a dialog window owned by the parent and centered on it; a null parent falls back to
    /// the application's main window.
    /// </summary>
    public static T CreateDialog<T>(Window parent = null, object dataContext = null)
        where T : Window, new()
    {
        if (parent is null)
        {
            parent = Application.Current.MainWindow;
        }
        var dlg = new T();
        dlg.Owner = parent;
        dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        dlg.DataContext = dataContext;

        // Copies the parent's Syncfusion skin theme to the dialog so it matches its owner.
        var theme = Syncfusion.SfSkinManager.SfSkinManager.GetTheme(parent);
        Syncfusion.SfSkinManager.SfSkinManager.SetTheme(dlg, theme);

        return dlg;
    }

    public RelayCommand AddCustomPtm { get; set; }

    /// <summary>
    /// Validates the new custom modification entered on the selected amino acid, adds it to that
    /// residue's collections if valid, then clears the input fields either way.
    /// </summary>
    private void AddCustomPtmAux()
    {
        // Each check below runs on its own and only clears this flag, so one input can show
        // several messages, such as the same message twice when mass and formula are both null.
        Boolean enter = true;


        // A residue whose point features or custom modifications already include one marked always
        // present cannot take another custom modification.
        if (IsoformViewModel.SelectedAminoAcidViewModel.ModificationLists != null)
        {
            if (IsoformViewModel.SelectedAminoAcidViewModel.ModificationLists.PointModificationRoleViewModels != null)
            {
                if (IsoformViewModel.SelectedAminoAcidViewModel.ModificationLists.PointModificationRoleViewModels.Any(x => x.IsAlwaysPresent == true))
                {
                    MessageBox.Show("Cannot add Custom Mass Modification: Residue already contains locked PTM.");
                    enter = false;
                }
            }
            if (IsoformViewModel.SelectedAminoAcidViewModel.ModificationLists.CustomModifications != null)
            {
                if (IsoformViewModel.SelectedAminoAcidViewModel.ModificationLists.CustomModifications.Any(x => x.IsAlwaysPresent == true))
                {
                    MessageBox.Show("Cannot add Custom Mass Modification: Residue already contains locked Custom Mass Modification.");
                    enter = false;
                }
            }
        }
        // A modification needs a formula or a mass; a mass of zero with no formula counts as
        // missing.
        if (IsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula == null && IsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationMonoMass == null)
        {
            enter = false;
            MessageBox.Show("Custom point feature must contain a monoisotopic mass or chemical formula.");
        }
        if (IsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationMonoMass == 0 && IsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula == null)
        {
            enter = false;
            MessageBox.Show("Custom point feature must contain a monoisotopic mass or chemical formula.");
        }
        if (IsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationMonoMass == null && IsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula == null)
        {
            enter = false;
            MessageBox.Show("Custom point feature must contain a monoisotopic mass or chemical formula.");
        }
        if(IsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula != null)
        {
            // The formula is written back before parsing, so both the stored text and the later
            // name use the form as entered.
            string chemForm = IsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula;
            IsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula = chemForm;

            // The formula is parsed only when no nonzero mass was given, because then its mass
            // must come from the formula.
            if (IsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationMonoMass == 0 || IsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationMonoMass == null)
            {
                try
                {
                    // Parsing uses the information provider's element data; a formula whose
                    // monoisotopic mass is zero is rejected.
                    if (ChemicalFormula.ParseString(IsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula.AsSpan(), InformationProvider).GetMass(MassType.Monoisotopic) == 0)
                    {
                        enter = false;
                        MessageBox.Show("Error: Cannot create chemical formula with mass of 0.");
                    }
                }
                catch (Exception)
                {
                    // A formula that fails to parse rejects the modification and shows two
                    // messages.
                    enter = false;
                    MessageBox.Show("Error: Cannot create chemical formula from " + IsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula + ".");
                    MessageBox.Show("Custom point feature must contain a monoisotopic mass or chemical formula.");
                }
            }
        }
            

        // Passing all checks builds a modification that starts unlocked, enabled and selected.
        if (enter)
        {
            CustomModificationViewModel customMod = new CustomModificationViewModel();

            // Mass and formula are copied only when present, so the naming below can tell which
            // were entered.
            if (IsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationMonoMass != null)
            {
                customMod.MonoMass = IsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationMonoMass;
            }

            if (IsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula != null)
            {
                customMod.Formula = IsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula;
            }

            // The name shows the formula with the parsed mass when only a formula was given, the
            // mass alone when only a mass was given (42.01 becomes "42.01"), and "formula (mass)"
            // when both were given.
            if (customMod.MonoMass == null && customMod.Formula != null)
            {
                customMod.ModName = $"{customMod.Formula} ({ChemicalFormula.ParseString(customMod.Formula.AsSpan(), InformationProvider).GetMass(MassType.Monoisotopic)})";
            }
            else if (customMod.Formula == null && customMod.MonoMass != null)
            {
                customMod.ModName = $"{customMod.MonoMass}";
            }
            else if (customMod.Formula != null && customMod.MonoMass != null)
            {
                customMod.ModName = $"{customMod.Formula} ({customMod.MonoMass})";
            }
            customMod.ModDescription = customMod.ModName;
            customMod.IsAlwaysPresent = false;
            customMod.IsEnabled = true;
            customMod.IsSelected = true;
            customMod.IsAlwaysPresentIsEnabled = true;
            customMod.IsLockedImage = "Images/Unlock_16x.png";


            // The null-conditional call skips the ModificationLists copy when the residue has
            // none; the other collections are always updated.
            IsoformViewModel.SelectedAminoAcidViewModel.ModificationLists?.CustomModifications?.Add(customMod);
            IsoformViewModel.SelectedAminoAcidViewModel.CustomModificationCollection.Add(customMod);
            IsoformViewModel.SelectedAminoAcidViewModel.SelectedCustomModificationCollectionCount = IsoformViewModel.SelectedAminoAcidViewModel.CustomModificationCollection.Where(x => x.IsSelected == true).Count();

            IsoformViewModel.SelectedAminoAcidViewModel.SelectedCustomModificationCollection.Add(customMod);
        }

        // Inputs are cleared whether or not the modification was added, so a rejected entry must
        // be typed again.
        IsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationAveMass = null;
        IsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationMonoMass = null;
        IsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula = null;
        IsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationName = null;

    }




    #endregion

    #region Public Properties

    /// <summary>
    /// Supplies residue and element data to the sequence display and formula parsing; it must be
    /// set before the range or custom-PTM commands run.
    /// </summary>
    public ICoreInformationProvider InformationProvider
    {
        get
        {
            return _informationProvider;
        }

        set
        {
            if (_informationProvider == value)
            {
                return;
            }
            _informationProvider = value;
            RaisePropertyChanged(InformationProviderPropertyName);
        }
    }

    public IsoformViewModel IsoformViewModel
    {
        get
        {
            return _isoformViewModel;
        }

        set
        {
            if (_isoformViewModel == value)
            {
                return;
            }
            _isoformViewModel = value;
            RaisePropertyChanged(IsoformViewModelPropertyName);
        }
    }

    public ProteoformExpansionParametersViewModel ProteoformExpansionParametersViewModel
    {
        get
        {
            return _proteoformExpansionParametersViewModel;
        }
        set
        {
            if (_proteoformExpansionParametersViewModel == value)
            {
                return;
            }
            _proteoformExpansionParametersViewModel = value;
            RaisePropertyChanged(ProteoformExpansionParametersViewModelPropertyName);
        }
    }

    /// <summary>
    /// Setting a new count also switches ShowDisplayProteoformCountWarning to "Visible" above 10000
    /// and to "Hidden" otherwise, before raising its own change.
    /// </summary>
    public BigInteger ProteoformCount
    {
        get
        {
            return _proteoformCount;
        }

        set
        {
            if (_proteoformCount == value)
            {
                return;
            }
            _proteoformCount = value;
            if (_proteoformCount > 10000)
            {
                ShowDisplayProteoformCountWarning = "Visible";
            }
            else
            {
                ShowDisplayProteoformCountWarning = "Hidden";
            }
            RaisePropertyChanged(ProteoformCountPropertyName);
        }
    }

    /// <summary>
    /// Stored and raised like the other simple properties; the expansion command reads its limits
    /// from ProteoformExpansionParametersViewModel instead.
    /// </summary>
    public int MaximumPTMsPerIsoform
    {
        get
        {
            return _maximumPTMsPerIsoform;
        }

        set
        {
            if (_maximumPTMsPerIsoform == value)
            {
                return;
            }
            _maximumPTMsPerIsoform = value;
            RaisePropertyChanged(MaximumPTMsPerIsoformPropertyName);
        }
    }

    public int MaximumSNPsPerIsoform
    {
        get
        {
            return _maximumSNPsPerIsoform;
        }

        set
        {
            if (_maximumSNPsPerIsoform == value)
            {
                return;
            }
            _maximumSNPsPerIsoform = value;
            RaisePropertyChanged(MaximumSNPsPerIsoformPropertyName);
        }
    }

    public double MaximumMassToSearch
    {
        get
        {
            return _maximumMassToSearch;
        }

        set
        {
            if (_maximumMassToSearch == value)
            {
                return;
            }
            _maximumMassToSearch = value;
            RaisePropertyChanged(MaximumMassToSearchPropertyName);
        }
    }
    public bool IncludeDisulfides
    {
        get
        {
            return _includeDisulfides;
        }

        set
        {
            if (_includeDisulfides == value)
            {
                return;
            }
            _includeDisulfides = value;
            RaisePropertyChanged(IncludeDisulfidesPropertyName);
        }
    }
    public bool ExpandDisulfides
    {
        get
        {
            return _expandDisulfides;
        }

        set
        {
            if (_expandDisulfides == value)
            {
                return;
            }
            _expandDisulfides = value;
            RaisePropertyChanged(ExpandDisulfidesPropertyName);
        }
    }
    /// <summary>
    /// Set by the parameters command using the same 10000 threshold that drives
    /// ShowDisplayProteoformCountWarning.
    /// </summary>
    public bool DisplayProteoformCountWarning
    {
        get
        {
            return _displayProteoformCountWarning;
        }
        set
        {
            if (_displayProteoformCountWarning == value)
            {
                return;
            }
            _displayProteoformCountWarning = value;
            RaisePropertyChanged(DisplayProteoformCountWarningPropertyName);
        }
    }
   
    /// <summary>
    /// Only the values "Visible" and "Hidden" are assigned, by the constructor and by the
    /// ProteoformCount setter.
    /// </summary>
    public string ShowDisplayProteoformCountWarning
    {
        get
        {
            return _showDisplayProteoformCountWarning;
        }
        set
        {
            if (_showDisplayProteoformCountWarning == value)
            {
                return;
            }
            _showDisplayProteoformCountWarning = value;
            RaisePropertyChanged(ShowDisplayProteoformCountWarningPropertyName);
        }
    }
    #endregion

}
