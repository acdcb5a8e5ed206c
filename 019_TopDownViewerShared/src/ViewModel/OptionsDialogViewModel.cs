/*
 * Declares view models for an options dialog laid out as a tree. OptionsSection is a named node
 * that holds a collection of OptionsPage children and exposes expanded and selected flags, both
 * raising change notifications for binding. OptionsDialogViewModel and OptionsPage declare no
 * members of their own.
 */
using GalaSoft.MvvmLight;

namespace TopDown.Viewer.Shared.ViewModel
{
    public class OptionsDialogViewModel : ViewModelBase
    {
    }

    public class OptionsSection : ViewModelBase
    {
        /// <summary>
        /// Children starts empty and cannot be replaced from outside, so pages are added to this
        /// one collection and bindings to it keep the same instance.
        /// </summary>
        public OptionsSection(string name)
        {
            Name = name;
            Children = new System.Collections.ObjectModel.ObservableCollection<OptionsPage>();
        }

        public string Name { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<OptionsPage> Children { get; private set; }
        #region IsExpanded
        public const string IsExpandedPropertyName = "IsExpanded";

        private bool _isExpanded;

        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }

            set
            {
                // Setting the same value raises no event, which keeps a two-way binding from
                // echoing a change back.
                if (_isExpanded == value)
                {
                    return;
                }
                _isExpanded = value;
                RaisePropertyChanged(IsExpandedPropertyName);
            }
        }
        #endregion

        #region IsSelected

        /// <summary>
        /// The <see cref="IsSelected" /> property's name.
        /// </summary>
        public const string IsSelectedPropertyName = "IsSelected";

        private bool _isSelected;

        /// <summary>
        /// Sets and gets the IsSelected property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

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
    }
    public class OptionsPage : ViewModelBase {

    }
}
