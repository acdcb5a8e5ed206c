/*
 * Checks a custom modification, entered as a monoisotopic mass or a chemical formula, and fills
 * the view model's display name, description and set name from whichever was entered. Both
 * handlers share the same validation. A nonzero mass is accepted without parsing, and a formula
 * alone must parse to a nonzero mass. WriteTemplate also builds a TemplateCustomModification,
 * appends it to the list returned by AnnotatorUtility.GetTemplateCustomModifications, and rewrites
 * the whole list as JSON under the Documents folder. BtnOkClick only updates the view model.
 * Either handler sets DialogResult to true only after validation passes, so invalid input leaves
 * the dialog open.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using TopDown.Annotator.Shared.ViewModels;
using TopDownProteomics.Chemistry;

namespace TopDown.Annotator.Shared.Dialogs
{
    /// <summary>
    /// Interaction logic for AddCustomMassModificationDialog.xaml
    /// </summary>
    public partial class AddCustomMassModificationDialog : Window
    {
        public AddCustomMassModificationDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Persisting variant of BtnOkClick. It applies the same checks and view model updates, but
        /// also fills a template record and saves it. Nothing is written when validation fails.
        /// </summary>
        private void WriteTemplate(object sender, RoutedEventArgs e)
        {
            // DataContext must be an AddCustomMassModificationViewModel; otherwise vm is null and
            // the next property access throws.
            AddCustomMassModificationViewModel vm = DataContext as AddCustomMassModificationViewModel;
            bool validFormula = true;

            //Needed to write the old template
            TemplateCustomModification custom = new TemplateCustomModification();

            // A mass of exactly 0 counts as "not entered", so any nonzero mass passes this check,
            // including a negative one.
            if (vm.CustomMass == 0 && vm.CustomFormula is null)
            {
                validFormula = false;
                MessageBox.Show("Custom point feature must contain a monoisotopic mass or chemical formula.");
            }

            if (vm.CustomFormula != null)
            {
                // The formula is written back before parsing, so the stored
                // formula is the same string that was parsed.
                string formula = vm.CustomFormula;
                vm.CustomFormula = formula;

                // The formula is parsed only when no mass was given. With a mass present, an
                // unparsable formula still passes here and is kept as text.
                if (vm.CustomMass == 0)
                {
                    try
                    {
                        // The mass is computed only to reject a formula whose monoisotopic mass
                        // comes out as zero. Its value is not reused; the later branches parse the
                        // formula again.
                        double mass = ChemicalFormula.ParseString(vm.CustomFormula, vm.InformationProvider).GetMass(MassType.Monoisotopic);

                        if (mass == 0)
                        {
                            validFormula = false;
                            MessageBox.Show("Error: Cannot create chemical formula with mass of 0.");
                        }
                    }
                    catch (Exception ex)
                    {
                        // A parse exception marks the input invalid and shows two message boxes in
                        // turn, and the dialog stays open for correction.
                        validFormula = false;
                        MessageBox.Show("Error: Cannot create chemical formula from " + vm.CustomFormula + ".");
                        MessageBox.Show("Custom point feature must contain a monoisotopic mass or chemical formula.");
                    }
                }
            }

            // Exactly one of the three branches below runs. A null MonoMass on customViewModel
            // means the user left the mass at 0.
            if (validFormula)
            {
                CustomModificationViewModel customViewModel = new CustomModificationViewModel();

                //Needed to write to the old template
                custom.AllowedResidueSymbols = new List<char>();
                custom.AllowedResidueSymbols.Add(vm.SelectedResidue);

                // Only a nonzero mass is copied, so MonoMass stays null when just a formula was
                // entered. That null is what selects the formula-only branch.
                if (vm.CustomMass != 0)
                {
                    customViewModel.MonoMass = vm.CustomMass;
                    custom.Mass = vm.CustomMass;
                }

                if (vm.CustomFormula != null)
                {
                    customViewModel.Formula = vm.CustomFormula;
                    custom.Formula = vm.CustomFormula;
                }

                // Formula-only case. The mass shown and stored is the parsed monoisotopic mass
                // rounded to 3 decimals. For example, 42.010565 becomes 42.011, giving a
                // PrettyName such as "Custom Formula (K: <formula> (42.011))".
                if (customViewModel.MonoMass is null && customViewModel.Formula != null)
                {
                    vm.PrettyName = $"Custom Formula ({vm.SelectedResidue}: {customViewModel.Formula} ({Math.Round(ChemicalFormula.ParseString(customViewModel.Formula, vm.InformationProvider).GetMass(MassType.Monoisotopic), digits: 3)}))";
                    vm.Name = vm.Name;
                    vm.Description = $"{customViewModel.Formula} ({Math.Round(ChemicalFormula.ParseString(customViewModel.Formula, vm.InformationProvider).GetMass(MassType.Monoisotopic), digits: 3)})";
                    vm.ModificationSet = "CustomFormula";

                    custom.ModificationSet = "CustomFormula";
                    custom.Formula = customViewModel.Formula;
                    custom.Name = vm.Name;
                    // This rounded value replaces the mass field, which was left unset above
                    // because no mass was entered.
                    custom.Mass = Math.Round(ChemicalFormula.ParseString(customViewModel.Formula, vm.InformationProvider).GetMass(MassType.Monoisotopic), digits: 3);
                }
                else if (customViewModel.Formula is null && customViewModel.MonoMass != null)
                {
                    // Mass-only case. The mass is shown unrounded, exactly as entered, and the set
                    // name is "CustomMass".
                    vm.PrettyName = $"Custom Mass ({vm.SelectedResidue}: {customViewModel.MonoMass})";
                    vm.Name = vm.Name;
                    vm.Description = $"{customViewModel.MonoMass}";
                    vm.ModificationSet = "CustomMass";

                    custom.ModificationSet = "CustomMass";
                    custom.Mass = customViewModel.MonoMass;
                    custom.Name = vm.Name;
                }
                else if (customViewModel.Formula != null && customViewModel.MonoMass != null)
                {
                    // Both were entered. The mass wins for display and set name, but the formula
                    // is still stored on the template record alongside it.
                    vm.PrettyName = $"Custom Mass ({vm.SelectedResidue}: {customViewModel.MonoMass})";
                    vm.Name = vm.Name;
                    vm.Description = $"{customViewModel.MonoMass}";
                    vm.ModificationSet = "CustomMass";

                    custom.Formula = customViewModel.Formula;
                    custom.ModificationSet = "CustomMass";
                    custom.Mass = customViewModel.MonoMass;
                    custom.Name = vm.Name;

                    MessageBox.Show("Custom masses are given priority. As a result, the entered mass will be used.");
                }
            }

            if (validFormula)
            {
                // The saved list is loaded first, because the file below is recreated from
                // scratch. Appending to it preserves earlier entries, and a null result starts a
                // new one-item list.
                ICollection<TemplateCustomModification> customMods = AnnotatorUtility.GetTemplateCustomModifications();

                if (customMods != null)
                {
                    customMods.Add(custom);
                }
                else
                {
                    customMods = new List<TemplateCustomModification>() { custom };
                }

                // The path is built with a backslash separator under the user's Documents folder.
                string file = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + @"\ExampleVendor\custom_modifications.json";

                // Indented output keeps the file readable. TypeNameHandling.Auto writes "$type"
                // only where an object's runtime type differs from its declared type.
                JsonSerializerSettings fSettings = new JsonSerializerSettings()
                {
                    Formatting = Newtonsoft.Json.Formatting.Indented,
                    TypeNameHandling = TypeNameHandling.Auto
                };

                // FileMode.Create truncates an existing file, so the serialized list must contain
                // every modification to keep.
                using (FileStream fs = new FileStream(file, FileMode.Create, FileAccess.ReadWrite))
                using (StreamWriter sw = new StreamWriter(fs))
                {

                    string s = JsonConvert.SerializeObject(new TemplateCustomModifications { templateCustomModifications = customMods }, fSettings);

                    // write the JSON object into the file
                    sw.Write(s);

                    // Setting DialogResult on a window opened with ShowDialog closes it and
                    // returns true to the caller.
                    this.DialogResult = true;
                }
            }
        }

        /// <summary>
        /// Validates the entry and fills the view model's name fields the same way as
        /// WriteTemplate, but saves nothing. The caller reads the results from the view model after
        /// the dialog returns true.
        /// </summary>
        private void BtnOkClick(object sender, RoutedEventArgs e)
        {
            AddCustomMassModificationViewModel vm = DataContext as AddCustomMassModificationViewModel;
            bool validFormula = true;

            if (vm.CustomMass == 0 && vm.CustomFormula is null)
            {
                validFormula = false;
                MessageBox.Show("Custom point feature must contain a monoisotopic mass or chemical formula.");
            }

            if (vm.CustomFormula != null)
            {
                string formula = vm.CustomFormula;
                vm.CustomFormula = formula;

                if (vm.CustomMass == 0)
                {
                    try
                    {
                        double mass = ChemicalFormula.ParseString(vm.CustomFormula, vm.InformationProvider).GetMass(MassType.Monoisotopic);

                        if(mass == 0)
                        {
                            validFormula = false;
                            MessageBox.Show("Error: Cannot create chemical formula with mass of 0.");
                        }
                    }
                    catch(Exception ex)
                    {
                        validFormula = false;
                        MessageBox.Show("Error: Cannot create chemical formula from " + vm.CustomFormula + ".");
                        MessageBox.Show("Custom point feature must contain a monoisotopic mass or chemical formula.");
                    }
                }
            }

            // The branch choice matches WriteTemplate: formula only gives "CustomFormula", and
            // mass only or both gives "CustomMass", with the mass taking priority.
            if (validFormula)
            {
                CustomModificationViewModel customViewModel = new CustomModificationViewModel();

                if (vm.CustomMass != 0)
                {
                    customViewModel.MonoMass = vm.CustomMass;
                }

                if (vm.CustomFormula != null)
                {
                    customViewModel.Formula = vm.CustomFormula;
                }

                if (customViewModel.MonoMass is null && customViewModel.Formula != null)
                {
                    // The formula is parsed twice more here, once for PrettyName and once for
                    // Description. Both use the same 3-decimal rounding.
                    vm.PrettyName = $"Custom Formula ({vm.SelectedResidue}: {customViewModel.Formula} ({Math.Round(ChemicalFormula.ParseString(customViewModel.Formula, vm.InformationProvider).GetMass(MassType.Monoisotopic), digits: 3)}))";
                    vm.Name = vm.Name;
                    vm.Description = $"{customViewModel.Formula} ({Math.Round(ChemicalFormula.ParseString(customViewModel.Formula, vm.InformationProvider).GetMass(MassType.Monoisotopic), digits: 3)})";
                    vm.ModificationSet = "CustomFormula";
                }
                else if (customViewModel.Formula is null && customViewModel.MonoMass != null)
                {
                    vm.PrettyName = $"Custom Mass ({vm.SelectedResidue}: {customViewModel.MonoMass})";
                    vm.Name = vm.Name;
                    vm.Description = $"{customViewModel.MonoMass}";
                    vm.ModificationSet = "CustomMass";
                }
                else if (customViewModel.Formula != null && customViewModel.MonoMass != null)
                {
                    vm.PrettyName = $"Custom Mass ({vm.SelectedResidue}: {customViewModel.MonoMass})";
                    vm.Name = vm.Name;
                    vm.Description = $"{customViewModel.MonoMass}";
                    vm.ModificationSet = "CustomMass";

                    MessageBox.Show("Custom masses are given priority. As a result, the entered mass will be used.");
                }
            }

            // When validation fails, DialogResult is left unset, so the dialog stays open.
            if (validFormula)
            {
                this.DialogResult = true;
            }

        }
    }
}
