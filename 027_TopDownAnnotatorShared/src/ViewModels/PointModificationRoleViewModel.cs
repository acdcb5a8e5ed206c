/*
 * Tracks one modification's selection and enablement flags for binding, with IsSelected and
 * IsAlwaysPresent coupled. Deselecting clears IsAlwaysPresent, and turning IsAlwaysPresent on also
 * selects the role. The two setters call each other, and their value checks are what stop the
 * recursion. The other flags are stored independently and only raise their own notifications.
 */
using GalaSoft.MvvmLight;
using TopDown.Biochemistry;

namespace TopDown.Annotator.Shared.ViewModels
{
    public class PointModificationRoleViewModel : ViewModelBase
    {
        public const string IsAlwaysPresentPropertyName = "IsAlwaysPresent";
        private bool _isAlwaysPresent;
        public const string IsAlwaysPresentIsEnabledPropertyName = "IsAlwaysPresentIsEnabled";
        private bool _isAlwaysPresentIsEnabled;
        public const string IsEnabledPropertyName = "IsEnabled";
        private bool _isEnabled;
        public const string IsSelectedPropertyName = "IsSelected";
        private bool _isSelected;
        public const string IsSelectedAndEnabledPropertyName = "IsSelectedAndEnabled";
        private bool _isSelectedAndEnabled;
        public const string GlobalIsSelectedStatePropertyName = "GlobalIsSelectedState";
        private string _globalIsSelectedState;

        /// <summary>
        /// This is a plain auto-property with no notification, so a binding to it will not refresh
        /// when it is replaced.
        /// </summary>
        public IModification Modification { get; set; }

        public bool IsAlwaysPresent
        {
            get => _isAlwaysPresent;

            set
            {
                if (_isAlwaysPresent == value)
                {
                    return;
                }

                _isAlwaysPresent = value;

                // Turning the flag off while selected toggles selection off and back on. The
                // nested IsAlwaysPresent = false sees the field already false and returns, so the
                // role ends still selected.
                if (!_isAlwaysPresent && IsSelected)
                {
                    IsSelected = false;
                    IsSelected = true;
                }

                // When turning the flag on while already selected, IsSelected = false runs the
                // nested IsAlwaysPresent = false, which clears the field again; the next line
                // restores it before reselecting. When not selected, IsSelected = false only
                // re-notifies, and the role then becomes selected.
                if (_isAlwaysPresent)
                {
                    IsSelected = false;
                    _isAlwaysPresent = true;
                    IsSelected = true;
                }

                // The nested setters may already have raised IsSelected, so one assignment here
                // can produce several IsSelected notifications.
                RaisePropertyChanged(IsAlwaysPresentPropertyName);
                RaisePropertyChanged(IsSelectedPropertyName);
            }
        }

        public bool IsAlwaysPresentIsEnabled
        {
            get => _isAlwaysPresentIsEnabled;

            set
            {
                if (_isAlwaysPresentIsEnabled == value)
                {
                    return;
                }

                _isAlwaysPresentIsEnabled = value;
                RaisePropertyChanged(IsAlwaysPresentIsEnabledPropertyName);
            }
        }

        public bool IsEnabled
        {
            get => _isEnabled;

            set
            {
                if (_isEnabled == value)
                {
                    return;
                }

                _isEnabled = value;
                RaisePropertyChanged(IsEnabledPropertyName);
            }
        }

        public bool IsSelected
        {
            get => _isSelected;

            set
            {
                if (_isSelected == value)
                {
                    // Unlike the other setters, an unchanged value still raises a notification, so
                    // assigning the current value re-notifies bindings.
                    RaisePropertyChanged(IsSelectedPropertyName);
                    return;
                }

                _isSelected = value;
                if (!_isSelected)
                {
                    // Deselecting always clears the always-present flag. After either setter
                    // finishes, IsAlwaysPresent being true therefore implies IsSelected is true.
                    IsAlwaysPresent = false;
                }
                RaisePropertyChanged(IsSelectedPropertyName);
            }
        }

        public bool IsSelectedAndEnabled
        {
            get => _isSelectedAndEnabled;

            set
            {
                if (_isSelectedAndEnabled == value)
                {
                    return;
                }

                // The value is stored as given; nothing here derives it from IsSelected and
                // IsEnabled.
                _isSelectedAndEnabled = value;
                RaisePropertyChanged(IsSelectedAndEnabledPropertyName);
            }
        }

        public string GlobalIsSelectedState
        {
            get => _globalIsSelectedState;
            set
            {
                if (_globalIsSelectedState == value)
                {

                    return;
                }
                _globalIsSelectedState = value;
                RaisePropertyChanged(GlobalIsSelectedStatePropertyName);
            }
        }
    }
}
