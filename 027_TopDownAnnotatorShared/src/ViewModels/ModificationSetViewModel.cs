/*
 * Holds a ModificationSet and an observable list of Modification objects for data binding.
 * Replacing either reference raises a change notification under its name constant.
 */
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using TopDown.Biochemistry;

namespace TopDown.Annotator.Shared.ViewModels
{
    public class ModificationSetViewModel : ViewModelBase
    {
        public const string ModificationSetPropertyName = "ModificationSet";
        /// <summary>
        /// The setter compares references, so assigning the same instance again raises nothing.
        /// </summary>
        ModificationSet _modificationSet;
        public ModificationSet ModificationSet
        {
            get => _modificationSet;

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

        public const string ModificationsPropertyName = "Modifications";

        ObservableCollection<Modification> _modifications;
        /// <summary>
        /// Replacing the collection raises one notification for the new reference. Adding or
        /// removing items is reported by the ObservableCollection itself, not by this property.
        /// </summary>
        public ObservableCollection<Modification> Modifications
        {
            get => _modifications;

            set
            {
                if (_modifications == value)
                {
                    return;
                }
                _modifications = value;
                RaisePropertyChanged(ModificationsPropertyName);
            }
        }

        public ModificationSetViewModel() 
        {
            // The list starts empty rather than null, while ModificationSet stays null until
            // assigned.
            Modifications = new ObservableCollection<Modification>();
        }
    }
}
