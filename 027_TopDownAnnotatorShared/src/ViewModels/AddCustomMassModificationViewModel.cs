/*
 * Holds the editable fields of a dialog that defines a custom modification by mass or by formula.
 * The fields are a name, description, display name, modification set, a selected residue and the
 * list of candidate residues, plus the provider used for chemistry lookups. Every property follows
 * one pattern: a backing field, a public name constant, and a setter that raises PropertyChanged
 * with that constant so bound controls refresh. Only Residues departs from this, raising a
 * notification even when the same collection is assigned again.
 */
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;
using TopDown.Biochemistry;
using TopDown.Windows;

namespace TopDown.Annotator.Shared.ViewModels
{
    /// <summary>
    /// No data annotation attributes appear on these properties, unlike the add/edit dialog model.
    /// </summary>
    public class AddCustomMassModificationViewModel : ValidatableViewModel
    {
        /// <summary>
        /// Each setter raises its notification through the matching constant. If a property is
        /// renamed without updating its constant, bound views stop refreshing for that property.
        /// </summary>
        public const string CustomMassPropertyName = "CustomMass";
        private double _customMass = default;
        public double CustomMass
        {
            get
            {
                return _customMass;
            }

            set
            {
                // Exact double comparison: assigning 1.5 twice raises nothing, but any difference
                // in the value, however small, counts as a change.
                if (_customMass == value)
                {
                    return;
                }

                _customMass = value;
                RaisePropertyChanged(CustomMassPropertyName);
            }
        }
        public const string CustomFormulaPropertyName = "CustomFormula";
        private string _customFormula = default;
        public string CustomFormula
        {
            get
            {
                return _customFormula;
            }

            set
            {
                if (_customFormula == value)
                {
                    return;
                }

                _customFormula = value;
                RaisePropertyChanged(CustomFormulaPropertyName);
            }
        }
        public const string NamePropertyName = "Name";
        private string _name = default;
        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                if (_name == value)
                {
                    return;
                }

                _name = value;
                RaisePropertyChanged(NamePropertyName);
            }
        }
        public const string DescriptionPropertyName = "Description";
        private string _description = default;
        public string Description
        {
            get
            {
                return _description;
            }

            set
            {
                if (_description == value)
                {
                    return;
                }

                _description = value;
                RaisePropertyChanged(DescriptionPropertyName);
            }
        }
        public const string PrettyNamePropertyName = "PrettyName";
        private string _prettyName = default;
        public string PrettyName
        {
            get
            {
                return _prettyName;
            }

            set
            {
                if (_prettyName == value)
                {
                    return;
                }

                _prettyName = value;
                RaisePropertyChanged(PrettyNamePropertyName);
            }
        }
        public const string SelectedResiduePropertyName = "SelectedResidue";
        /// <summary>
        /// Holds the char default '\0' until a residue is chosen.
        /// </summary>
        private char _selectedResidue = default;
        public char SelectedResidue
        {
            get
            {
                return _selectedResidue;
            }

            set
            {
                if (_selectedResidue == value)
                {
                    return;
                }

                _selectedResidue = value;
                RaisePropertyChanged(SelectedResiduePropertyName);
            }
        }
        public const string InformationProviderPropertyName = "InformationProvider";
        private ICoreInformationProvider _informationProvider = default;
        public ICoreInformationProvider InformationProvider
        {
            get
            {
                return _informationProvider;
            }

            set
            {
                // Reference comparison: assigning the same provider instance raises nothing.
                if (_informationProvider == value)
                {
                    return;
                }

                _informationProvider = value;
                RaisePropertyChanged(InformationProviderPropertyName);
            }
        }
        public const string ModificationSetPropertyName = "ModificationSet";
        private string _modificationSet = default;
        public string ModificationSet
        {
            get
            {
                return _modificationSet;
            }

            set
            {
                if (_modificationSet == value)
                {
                    return;
                }

                _modificationSet = value;
                RaisePropertyChanged(ModificationSetPropertyName);
            }
        }
        public const string ResiduesPropertyName = "Residues";
        /// <summary>
        /// Starts as null rather than empty, so bindings see no collection until one is assigned.
        /// </summary>
        private ObservableCollection<char> _residues = null;
        public ObservableCollection<char> Residues
        {
            get
            {
                return _residues;
            }

            set
            {
                // Unlike the other setters, assigning the same instance still raises
                // PropertyChanged, so listeners are asked to re-read a collection whose identity
                // did not change.
                if (_residues == value)
                {
                    RaisePropertyChanged(ResiduesPropertyName);
                }

                _residues = value;
                RaisePropertyChanged(ResiduesPropertyName);
            }
        }
    }
}
