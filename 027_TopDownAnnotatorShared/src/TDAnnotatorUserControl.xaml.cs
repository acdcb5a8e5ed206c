/*
 * Validates a custom modification typed into the form and, if it passes, attaches it to the
 * selected residue or terminus. Each handler first checks the target's existing modifications for
 * locked entries. It then checks that a mass or formula was entered and that any formula parses
 * through ChemicalFormula.ParseString with _provider. Next it builds a
 * CustomModificationViewModel, adds it to the target's collections and recomputes the selected
 * count. Every handler clears the form fields at the end, including when the add was rejected. Two
 * handlers work on the isoform's selected amino acid, and two on the proteoform's selected amino
 * acid or terminus.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TopDown.Annotator.Shared.ViewModels;
using TopDownProteomics.Chemistry;
using GalaSoft.MvvmLight.Messaging;

namespace TopDown.Annotator.Shared
{
    /// <summary>
    /// Interaction logic for TDAnnotatorUserControl.xaml
    /// </summary>
    public partial class TDAnnotatorUserControl : UserControl
    {
        /// <summary>
        /// Adds a mass-defined modification to the isoform's selected amino acid. A failed check
        /// shows its own message box and clears customModAddable without returning, so one click
        /// can show several messages. The modification is added only when every check passed.
        /// </summary>
        public void AddCustomMassPtm_OnClick(object sender, RoutedEventArgs e)
        {
            // Starts true and is only ever set to false below, so any single failing check vetoes
            // the add.
            bool customModAddable = true;

            //Check to see if locked modifications present on residue, or if custom modification with same value present.
            if (SelectedIsoformViewModel.SelectedAminoAcidViewModel.ModificationLists != null)
            {
                // A residue that already has a point modification marked IsAlwaysPresent (locked)
                // cannot take a custom one as well.
                if (SelectedIsoformViewModel.SelectedAminoAcidViewModel.ModificationLists.PointModificationRoleViewModels != null)
                {
                    if (SelectedIsoformViewModel.SelectedAminoAcidViewModel.ModificationLists.PointModificationRoleViewModels.Any(x => x.IsAlwaysPresent == true))
                    {
                        MessageBox.Show("Cannot add Custom Mass Modification: Residue already contains locked PTM.");
                        customModAddable = false;
                    }
                }
                // The same lock rule applies to custom modifications already on the residue.
                if (SelectedIsoformViewModel.SelectedAminoAcidViewModel.ModificationLists.CustomModifications != null)
                {
                    if (SelectedIsoformViewModel.SelectedAminoAcidViewModel.ModificationLists.CustomModifications.Any(x => x.IsAlwaysPresent == true))
                    {
                        MessageBox.Show("Cannot add Custom Mass Modification: Residue already contains locked Custom Modification.");
                        customModAddable = false;
                    }
                }
                // Duplicate check by value. An existing custom mass modification's ModDescription
                // holds its mass formatted by the same interpolation used when it was created.
                // Entering 42.0106 twice therefore gives "42.0106" == "42.0106", and the second
                // add is refused.
                if (
                    SelectedIsoformViewModel.SelectedAminoAcidViewModel.ModificationLists.CustomModifications != null &&
                    _currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationMonoMass != null)
                {
                    if (SelectedIsoformViewModel.SelectedAminoAcidViewModel.ModificationLists.CustomModifications.Any(x => x.ModDescription == $"{_currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationMonoMass.Value}"))
                    {
                        MessageBox.Show("Cannot add Custom Mass Modification: Residue already contains Custom Modification with same value.");
                        customModAddable = false;
                    }
                }
            }

            //Check that Monoisotopic Mass value exists
            if (_currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationMonoMass == null)
            {
                // This check sits outside the ModificationLists block, so a missing mass is
                // reported even when the residue has no modification lists.
                customModAddable = false;
                MessageBox.Show("Custom point feature must contain a monoisotopic mass.");
            }

            //Create custom modification and add to residue custom modification collection
            if (customModAddable == true)
            {
                // Built only after all checks have passed.
                CustomModificationViewModel customModificationViewModel = new CustomModificationViewModel();
                if (_currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationMonoMass != null)
                {
                    customModificationViewModel.MonoMass = _currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationMonoMass;
                }
                //create mass string
                if (customModificationViewModel.MonoMass != null)
                {
                    // ModName briefly holds the mass text so the next line can copy it into
                    // ModDescription. That description is what later duplicate checks compare
                    // against.
                    customModificationViewModel.ModName = $"{customModificationViewModel.MonoMass.Value}";
                }
                customModificationViewModel.ModDescription = customModificationViewModel.ModName;
                // The user-entered name replaces the mass text in ModName. If no name was typed,
                // it is null.
                customModificationViewModel.ModName =
                    _currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationName;
                //default for adding custom mod from user is false & enabled
                customModificationViewModel.IsAlwaysPresent = false;
                // A new modification starts unlocked (IsAlwaysPresent false) but can be locked,
                // and it is enabled and selected. The unlock icon matches that state.
                customModificationViewModel.IsEnabled = true;
                customModificationViewModel.IsSelected = true;
                customModificationViewModel.IsAlwaysPresentIsEnabled = true;
                customModificationViewModel.IsLockedImage = "Images/Unlock_16x.png";
                // Adding to ModificationLists.CustomModifications makes this entry visible to the
                // lock and duplicate checks on later clicks.
                SelectedIsoformViewModel.SelectedAminoAcidViewModel.ModificationLists.CustomModifications.Add(
                    customModificationViewModel);
                SelectedIsoformViewModel.SelectedAminoAcidViewModel.CustomModificationCollection.Add(
                    customModificationViewModel);
                // The count is taken after the add to CustomModificationCollection, and the new
                // item has IsSelected set, so it is included. For example, two selected items
                // before the click give a count of 3.
                SelectedIsoformViewModel.SelectedAminoAcidViewModel.SelectedCustomModificationCollectionCount = SelectedIsoformViewModel.SelectedAminoAcidViewModel.CustomModificationCollection.Where(x => x.IsSelected == true).Count();
                // The new item goes into the selected collection after the count is taken, so the
                // count comes from CustomModificationCollection, not from this list.
                SelectedIsoformViewModel.SelectedAminoAcidViewModel.SelectedCustomModificationCollection.Add(
                    customModificationViewModel);
            }
            //reset custom mod form
            _currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationAveMass = null;
            // The form is cleared on every click, rejected or not, so after an error the user has
            // to enter the values again.
            _currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationMonoMass = null;
            _currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula = null;
            _currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationName = null;
        }

        /// <summary>
        /// Adds a formula-defined modification to the isoform's selected amino acid. Its
        /// description is the formula text followed by its monoisotopic mass rounded to three
        /// decimals.
        /// </summary>
        public void AddCustomFormulaPtm_OnClick(object sender, RoutedEventArgs e)
        {
            // Same veto flag as in the mass handler; each failing check below sets it to false.
            bool customModAddable = true;

            //check lock or args.
            if (SelectedIsoformViewModel.SelectedAminoAcidViewModel.ModificationLists != null)
            {
                // Same lock rule as the mass handler: a locked point modification on the residue
                // blocks the add.
                if (SelectedIsoformViewModel.SelectedAminoAcidViewModel.ModificationLists.PointModificationRoleViewModels != null)
                {
                    if (SelectedIsoformViewModel.SelectedAminoAcidViewModel.ModificationLists.PointModificationRoleViewModels.Any(x => x.IsAlwaysPresent == true))
                    {
                        MessageBox.Show("Cannot add Custom Mass Modification: Residue already contains locked PTM.");
                        customModAddable = false;
                    }
                }
                // A locked custom modification on the residue also blocks the add.
                if (SelectedIsoformViewModel.SelectedAminoAcidViewModel.ModificationLists.CustomModifications != null)
                {
                    if (SelectedIsoformViewModel.SelectedAminoAcidViewModel.ModificationLists.CustomModifications.Any(x => x.IsAlwaysPresent == true))
                    {
                        MessageBox.Show("Cannot add Custom Mass Modification: Residue already contains locked Custom Modification.");
                        customModAddable = false;
                    }
                }
                // The formula is parsed and checked for duplicates only when the residue has a
                // CustomModifications list and a formula was entered.
                if (
                    SelectedIsoformViewModel.SelectedAminoAcidViewModel.ModificationLists.CustomModifications != null &&
                    _currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula != null)
                {
                    // The formula is kept as entered and written back to the form. The later
                    // parse, and the stored Formula, then see this text.
                    string customFormula =
                        _currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula;
                    _currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula =
                        customFormula;

                    // A parse failure inside this try only shows a message and leaves
                    // customModAddable unchanged. The separate parse further down is what clears
                    // the flag, so a bad formula produces two messages.
                    try
                    {
                        _currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula
                            .ToUpper();
                        // The same ParseString call with _provider is used here, in the later
                        // conversion check and in naming. All three therefore read the formula
                        // text the same way.
                        ChemicalFormula cFormula = ChemicalFormula.ParseString(_currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula, _provider);
                        double mass = cFormula.GetMass(MassType.Monoisotopic);
                        // For example, "C2H2O" with monoisotopic mass 42.010565 gives "C2H2O
                        // (42.011)". Naming below builds the same text, so a repeated formula
                        // matches an existing ModDescription.
                        string modName = $"{customFormula} ({Math.Round(mass, 3)})";

                        //check map for custom modification with same user-inputted mass
                        if (SelectedIsoformViewModel.SelectedAminoAcidViewModel.ModificationLists.CustomModifications.Any(x => x.ModDescription == modName))
                        {
                            // The comparison is on text. A formula written differently that
                            // reaches the same mass gives a different name and is not caught here.
                            MessageBox.Show("Cannot add Custom Mass Modification: Residue already contains Custom Modification with same value.");
                            customModAddable = false;
                        }
                        else if (mass == 0)
                        {
                            // Reached only when no duplicate was found. A mass of exactly zero is
                            // rejected.
                            customModAddable = false;
                            MessageBox.Show("Error: Cannot create chemical formula with mass of 0.");
                        }
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Error: Cannot create chemical formula from " + _currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula + ".");
                    }
                }
            }

            //Check that Chemical Formula value exists
            if (_currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula == null)
            {
                // Runs whatever the state of ModificationLists, so a missing formula is always
                // reported.
                customModAddable = false;
                MessageBox.Show("Custom point feature must contain a chemical formula.");
            }

            //Check that Chemical Formula can be converted
            if (_currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula != null)
            {
                // This is the check that clears customModAddable for a formula that cannot be
                // parsed. An exception from either ParseString or GetMass rejects it.
                try
                {
                    ChemicalFormula cFormula = ChemicalFormula.ParseString(
                        _currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula,
                        _provider);
                    double mass = cFormula.GetMass(MassType.Monoisotopic);
                }
                catch (Exception)
                {
                    customModAddable = false;
                    // For an unparseable formula this message follows the one shown inside the
                    // earlier try block.
                    MessageBox.Show("Custom point feature must contain a chemical formula.");
                }
            }

            //Create custom modification and add to residue custom modification collection
            if (customModAddable == true)
            {
                // Built only after all checks passed, so the parse on the naming line below has
                // already succeeded once on the same text.
                CustomModificationViewModel customModificationViewModel = new CustomModificationViewModel();
                if (_currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula != null)
                {
                    // The formula is stored as text, exactly as it is held in the form.
                    customModificationViewModel.Formula =
                        _currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula;
                }

                if (customModificationViewModel.Formula != null)
                {
                    // The formula is parsed again to build the same "formula (rounded mass)" text
                    // as modName above. The next steps move it into ModDescription.
                    customModificationViewModel.ModName =
                        $"{customModificationViewModel.Formula} ({Math.Round(ChemicalFormula.ParseString(customModificationViewModel.Formula, _provider).GetMass(MassType.Monoisotopic), 3)})";
                }

                // default for adding custom mod from user is false & enabled
                customModificationViewModel.IsAlwaysPresent = false;
                // Same starting state as the mass handler: unlocked but lockable, enabled and
                // selected.
                customModificationViewModel.IsEnabled = true;
                customModificationViewModel.IsSelected = true;
                customModificationViewModel.IsAlwaysPresentIsEnabled = true;
                customModificationViewModel.IsLockedImage = "Images/Unlock_16x.png";
                // The description becomes the formula-and-mass text. That is the value later
                // duplicate checks compare against.
                customModificationViewModel.ModDescription = customModificationViewModel.ModName;
                // ModName becomes the name the user typed, which may be null.
                customModificationViewModel.ModName = SelectedIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationName;
                // Adding to the lists makes this entry visible to the lock and duplicate checks on
                // later clicks.
                SelectedIsoformViewModel.SelectedAminoAcidViewModel.ModificationLists.CustomModifications.Add(customModificationViewModel);
                SelectedIsoformViewModel.SelectedAminoAcidViewModel.CustomModificationCollection.Add(customModificationViewModel);
                // Counted after the add to CustomModificationCollection, so the new selected item
                // is included.
                SelectedIsoformViewModel.SelectedAminoAcidViewModel.SelectedCustomModificationCollectionCount = SelectedIsoformViewModel.SelectedAminoAcidViewModel.CustomModificationCollection.Where(x => x.IsSelected == true).Count();
                SelectedIsoformViewModel.SelectedAminoAcidViewModel.SelectedCustomModificationCollection.Add(customModificationViewModel);
            }
            //reset custom mod form
            _currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationAveMass = null;
            // Cleared whether or not the add happened.
            _currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationMonoMass = null;
            _currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula = null;
            _currentIsoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationName = null;
        }

        /// <summary>
        /// Adds a custom modification to the proteoform's selected amino acid. It accepts a mass, a
        /// formula or both. Unlike the isoform handlers, there is no check for an existing
        /// modification with the same value.
        /// </summary>
        public void AddProteoformCustomMassPtm_OnClick(object sender, RoutedEventArgs e)
        {
            // Veto flag: only set to false by the checks below.
            bool customModAddable = true;

            //check lock or args.
            if (SelectedProteoformViewModel.SelectedAminoAcidViewModel.ModificationLists != null)
            {
                // The same lock rules as the isoform handlers apply to this residue's point
                // modifications.
                if (SelectedProteoformViewModel.SelectedAminoAcidViewModel.ModificationLists.PointModificationRoleViewModels != null)
                {
                    if (SelectedProteoformViewModel.SelectedAminoAcidViewModel.ModificationLists.PointModificationRoleViewModels.Any(x => x.IsAlwaysPresent == true))
                    {
                        MessageBox.Show("Cannot add Custom Mass Modification: Residue already contains locked PTM.");
                        customModAddable = false;
                    }
                }
                // A locked custom modification on the residue also blocks the add.
                if (SelectedProteoformViewModel.SelectedAminoAcidViewModel.ModificationLists.CustomModifications != null)
                {
                    if (SelectedProteoformViewModel.SelectedAminoAcidViewModel.ModificationLists.CustomModifications.Any(x => x.IsAlwaysPresent == true))
                    {
                        MessageBox.Show("Cannot add Custom Mass Modification: Residue already contains locked Custom Mass Modification.");
                        customModAddable = false;
                    }
                }
            }

            //Check that Monoisotopic Mass or Chemical Formula value exists
            if (SelectedProteoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula == null &&
                SelectedProteoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationMonoMass == null)
            {
                // Only the case where neither a mass nor a formula was entered is rejected here.
                // Either one alone is enough.
                customModAddable = false;
                MessageBox.Show("Custom point feature must contain a monoisotopic mass or chemical formula.");
            }

            //Check that Chemical Formula can be converted
            if (SelectedProteoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula != null&&
                 SelectedProteoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationMonoMass == null)
            {
                // The formula is validated only when no mass was given, since the name then comes
                // from the mass. An unparseable formula entered beside a mass passes and is still
                // stored in Formula.
                try
                {
                    ChemicalFormula cFormula = ChemicalFormula.ParseString(
                        SelectedProteoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula,
                        _provider);
                    double mass = cFormula.GetMass(MassType.Monoisotopic);
                }
                catch (Exception)
                {
                    // An exception from either ParseString or GetMass rejects the formula.
                    customModAddable = false;
                    MessageBox.Show("Custom point feature must contain a monoisotopic mass or chemical formula.");
                }
            }

            //Create custom modification and add to residue custom modification collection
            if (customModAddable == true)
            {
                CustomModificationViewModel customModificationViewModel = new CustomModificationViewModel();
                // MonoMass and Formula are each copied when present. With both entered, the
                // modification carries both values.
                if (SelectedProteoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationMonoMass != null)
                {
                    customModificationViewModel.MonoMass =
                        SelectedProteoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationMonoMass;
                }

                if (SelectedProteoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula != null)
                {
                    customModificationViewModel.Formula =
                        SelectedProteoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula;
                }

                // There are three naming cases. A formula alone gives "formula (rounded mass)",
                // for example "C2H2O (42.011)". A mass alone gives its text, for example
                // "15.9949". Both give the mass text and a notice. The case with neither cannot
                // reach here, because it was rejected above.
                if (customModificationViewModel.MonoMass == null && customModificationViewModel.Formula != null)
                {
                    customModificationViewModel.ModName =
                        $"{customModificationViewModel.Formula} ({Math.Round(ChemicalFormula.ParseString(customModificationViewModel.Formula, _provider).GetMass(MassType.Monoisotopic), 3)})";
                }
                else if (customModificationViewModel.Formula == null && customModificationViewModel.MonoMass != null)
                {
                    customModificationViewModel.ModName = $"{customModificationViewModel.MonoMass.Value}";
                }
                else if (customModificationViewModel.Formula != null && customModificationViewModel.MonoMass != null)
                {
                    customModificationViewModel.ModName = $"{customModificationViewModel.MonoMass.Value}";
                    // The notice is shown only when the add goes ahead, because this block runs
                    // after validation.
                    MessageBox.Show("Custom masses are given priority. As a result, the entered mass will be used.");
                }

                // default for adding custom mod from user is false & enabled
                customModificationViewModel.IsAlwaysPresent = false;
                // Unlocked but lockable, enabled and selected, as in the isoform handlers.
                customModificationViewModel.IsEnabled = true;
                customModificationViewModel.IsSelected = true;
                customModificationViewModel.IsAlwaysPresentIsEnabled = true;
                customModificationViewModel.IsLockedImage = "Images/Unlock_16x.png";
                // The description takes the mass or formula text from above, then ModName is
                // replaced by the user's name, which may be null.
                customModificationViewModel.ModDescription = customModificationViewModel.ModName;
                customModificationViewModel.ModName = SelectedProteoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationName;
                // Stored on the proteoform residue's lists, so the lock checks on later clicks see
                // it.
                SelectedProteoformViewModel.SelectedAminoAcidViewModel.ModificationLists.CustomModifications
                    .Add(customModificationViewModel);
                SelectedProteoformViewModel.SelectedAminoAcidViewModel.CustomModificationCollection.Add(
                    customModificationViewModel);
                // Counted after the add to CustomModificationCollection, so the new selected item
                // is included.
                SelectedProteoformViewModel.SelectedAminoAcidViewModel.SelectedCustomModificationCollectionCount =
                    SelectedProteoformViewModel.SelectedAminoAcidViewModel.CustomModificationCollection
                        .Where(x => x.IsSelected == true)
                        .Count();
                SelectedProteoformViewModel.SelectedAminoAcidViewModel.SelectedCustomModificationCollection.Add(
                    customModificationViewModel);
            }
            //reset custom mod form
            SelectedProteoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationAveMass = null;
            // Cleared whether or not the add happened.
            SelectedProteoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationMonoMass = null;
            SelectedProteoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationChemicalFormula = null;
            SelectedProteoformViewModel.SelectedAminoAcidViewModel.NewCustomModificationName = null;
        }

        /// <summary>
        /// Same flow as the proteoform residue handler, applied to the proteoform's selected
        /// terminus. A mass, a formula or both are accepted, the mass takes priority, and there is
        /// no duplicate-value check.
        /// </summary>
        public void AddProteoformTerminalCustomMassPtm_OnClick(object sender, RoutedEventArgs e)
        {
            // Veto flag: only set to false by the checks below.
            bool customModAddable = true;

            //check lock or args.
            if (SelectedProteoformViewModel.SelectedTerminusViewModel.ModificationLists != null)
            {
                // The lock rules are applied to the terminus's own modification lists.
                if (SelectedProteoformViewModel.SelectedTerminusViewModel.ModificationLists.PointModificationRoleViewModels != null)
                {
                    if (SelectedProteoformViewModel.SelectedTerminusViewModel.ModificationLists.PointModificationRoleViewModels.Any(x => x.IsAlwaysPresent == true))
                    {
                        MessageBox.Show("Cannot add Custom Mass Modification: Residue already contains locked PTM.");
                        customModAddable = false;
                    }
                }
                // A locked custom modification on the terminus also blocks the add.
                if (SelectedProteoformViewModel.SelectedTerminusViewModel.ModificationLists.CustomModifications != null)
                {
                    if (SelectedProteoformViewModel.SelectedTerminusViewModel.ModificationLists.CustomModifications.Any(x => x.IsAlwaysPresent == true))
                    {
                        MessageBox.Show("Cannot add Custom Mass Modification: Residue already contains locked Custom Mass Modification.");
                        customModAddable = false;
                    }
                }
            }

            //Check that Monoisotopic Mass or Chemical Formula value exists
            if (SelectedProteoformViewModel.SelectedTerminusViewModel.NewCustomModificationChemicalFormula == null &&
                SelectedProteoformViewModel.SelectedTerminusViewModel.NewCustomModificationMonoMass == null)
            {
                // The add is rejected only when neither a mass nor a formula was entered.
                customModAddable = false;
                MessageBox.Show("Custom point feature must contain a monoisotopic mass or chemical formula.");
            }

            //Check that Chemical Formula can be converted
            if (SelectedProteoformViewModel.SelectedTerminusViewModel.NewCustomModificationChemicalFormula != null)
            {
                // The formula is parsed only when no mass was entered. With a mass present, an
                // unparseable formula is not checked.
                if (SelectedProteoformViewModel.SelectedTerminusViewModel.NewCustomModificationMonoMass == null)
                {
                    try
                    {
                        ChemicalFormula cFormula = ChemicalFormula.ParseString(
                            SelectedProteoformViewModel.SelectedTerminusViewModel.NewCustomModificationChemicalFormula,
                            _provider);
                        double mass =
                            cFormula.GetMass(MassType.Monoisotopic);
                    }
                    catch (Exception)
                    {
                        // An exception from either ParseString or GetMass rejects the formula.
                        customModAddable = false;
                        MessageBox.Show("Custom point feature must contain a monoisotopic mass or chemical formula.");
                    }
                }
            }

            //Create custom modification and add to residue custom modification collection
            if (customModAddable == true)
            {
                CustomModificationViewModel customModificationViewModel = new CustomModificationViewModel();
                // Both values are copied when present, so the terminus modification can carry both
                // a mass and a formula.
                if (SelectedProteoformViewModel.SelectedTerminusViewModel.NewCustomModificationMonoMass != null)
                {
                    customModificationViewModel.MonoMass =
                        SelectedProteoformViewModel.SelectedTerminusViewModel.NewCustomModificationMonoMass;
                }

                if (SelectedProteoformViewModel.SelectedTerminusViewModel.NewCustomModificationChemicalFormula != null)
                {
                    customModificationViewModel.Formula =
                        SelectedProteoformViewModel.SelectedTerminusViewModel.NewCustomModificationChemicalFormula;
                }

                // Naming follows the same three cases as the residue handler. For example, a
                // formula alone gives "C2H2O (42.011)", and a mass alone gives "15.9949".
                if (customModificationViewModel.MonoMass == null && customModificationViewModel.Formula != null)
                {
                    customModificationViewModel.ModName =
                        $"{customModificationViewModel.Formula} ({Math.Round(ChemicalFormula.ParseString(customModificationViewModel.Formula, _provider).GetMass(MassType.Monoisotopic), 3)})";
                }
                else if (customModificationViewModel.Formula == null && customModificationViewModel.MonoMass != null)
                {
                    customModificationViewModel.ModName = $"{customModificationViewModel.MonoMass.Value}";
                }
                else if (customModificationViewModel.Formula != null && customModificationViewModel.MonoMass != null)
                {
                    customModificationViewModel.ModName = $"{customModificationViewModel.MonoMass.Value}";
                    // With both entered, the mass text names the modification, and this notice
                    // appears only because the add is going ahead.
                    MessageBox.Show("Custom masses are given priority. As a result, the entered mass will be used.");
                }

                // default for adding custom mod from user is false & enabled
                customModificationViewModel.IsAlwaysPresent = false;
                // Unlocked but lockable, enabled and selected.
                customModificationViewModel.IsEnabled = true;
                customModificationViewModel.IsSelected = true;
                customModificationViewModel.IsAlwaysPresentIsEnabled = true;
                customModificationViewModel.IsLockedImage = "Images/Unlock_16x.png";
                // The description takes the mass or formula text, then ModName is replaced by the
                // user's name from the terminus form.
                customModificationViewModel.ModDescription = customModificationViewModel.ModName;
                customModificationViewModel.ModName = SelectedProteoformViewModel.SelectedTerminusViewModel.NewCustomModificationName;
                // Stored on the terminus's lists, so the lock checks on later clicks see it.
                SelectedProteoformViewModel.SelectedTerminusViewModel.ModificationLists.CustomModifications
                    .Add(customModificationViewModel);
                SelectedProteoformViewModel.SelectedTerminusViewModel.CustomModificationCollection.Add(
                    customModificationViewModel);
                // Counted after the add to CustomModificationCollection, so the new selected item
                // is included.
                SelectedProteoformViewModel.SelectedTerminusViewModel.SelectedCustomModificationCollectionCount =
                    SelectedProteoformViewModel.SelectedTerminusViewModel.CustomModificationCollection
                        .Where(x => x.IsSelected == true)
                        .Count();
                SelectedProteoformViewModel.SelectedTerminusViewModel.SelectedCustomModificationCollection.Add(
                    customModificationViewModel);
            }
            //reset custom mod form
            SelectedProteoformViewModel.SelectedTerminusViewModel.NewCustomModificationAveMass = null;
            // The terminus form is cleared whether or not the add happened.
            SelectedProteoformViewModel.SelectedTerminusViewModel.NewCustomModificationMonoMass = null;
            SelectedProteoformViewModel.SelectedTerminusViewModel.NewCustomModificationChemicalFormula = null;
            SelectedProteoformViewModel.SelectedTerminusViewModel.NewCustomModificationName = null;
        }
    }
}
