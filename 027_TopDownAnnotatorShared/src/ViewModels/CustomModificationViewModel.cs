/*
 * Holds the bindable state of one custom modification: selection flags, a lock image, a name, a
 * description, a formula and masses parsed from user-entered text. Each property stores into a
 * backing field and raises a change notification under its name constant, usually only when the
 * value changes. IsSelected and IsAlwaysPresent keep each other consistent: clearing selection
 * clears always-present, and setting always-present forces selection. The mass text setters parse
 * their text into the matching numeric property, setting that property to zero and throwing when
 * parsing fails.
 */
using GalaSoft.MvvmLight;

namespace TopDown.Annotator.Shared.ViewModels
{
    public class CustomModificationViewModel : ViewModelBase
    {
        /// <summary>
        /// These name constants are passed to RaisePropertyChanged, so each must match its
        /// property's name for bound views to update.
        /// </summary>
        public const string IsSelectedPropertyName = "IsSelected";
        bool _isSelected = false;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                // Unlike the other setters, an unchanged value still raises the notification
                // before returning. The IsAlwaysPresent setter reaches this branch when it sets
                // IsSelected to false on a mod that is already unselected.
                if (_isSelected == value)
                {
                    RaisePropertyChanged(IsSelectedPropertyName);
                    return;
                }

                _isSelected = value;

                // Deselecting also clears IsAlwaysPresent through its setter, so a mod is never
                // left always present but unselected.
                if (!_isSelected)
                {
                    IsAlwaysPresent = false;
                }

                RaisePropertyChanged(IsSelectedPropertyName);
            }
        }

        public const string IsEnabledPropertyName = "IsEnabled";
        bool _isEnabled;
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }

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

        public const string IsAlwaysPresentIsEnabledPropertyName = "IsAlwaysPresentIsEnabled";
        bool _isAlwaysPresentIsEnabled;
        public bool IsAlwaysPresentIsEnabled
        {
            get
            {
                return _isAlwaysPresentIsEnabled;
            }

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

        public const string IsAlwaysPresentPresentPropertyName = "IsAlwaysPresent";
        bool _isAlwaysPresent = false;
        public bool IsAlwaysPresent
        {
            get
            {
                return _isAlwaysPresent;
            }

            set
            {
                if (_isAlwaysPresent == value)
                {
                    return;
                }

                _isAlwaysPresent = value;

                // Clearing always-present on a selected mod cycles IsSelected to false and then
                // true, so listeners see a deselect and a reselect. The nested IsAlwaysPresent =
                // false from the false step finds no change and returns, and the mod ends up
                // selected.
                if (!_isAlwaysPresent && IsSelected)
                {
                    IsSelected = false;
                    IsSelected = true;
                }

                // Here is what happens when the flag is set to true on a selected mod. IsSelected
                // = false runs the selection setter, which calls back into this setter with false.
                // The field is already false at that point, so neither branch fires and both
                // notifications are raised. On an unselected mod, IsSelected = false only
                // re-raises its notification.
                if (_isAlwaysPresent)
                {
                    IsSelected = false;
                    // This restores the field that the nested call just cleared. Without it, the
                    // mod would end up selected but not always present.
                    _isAlwaysPresent = true;
                    IsSelected = true;
                }

                // These run after both branches so that bindings read the final values. IsSelected
                // is announced again because it may have been cycled above.
                RaisePropertyChanged(IsAlwaysPresentPresentPropertyName);
                RaisePropertyChanged(IsSelectedPropertyName);
            }
        }

        public const string IsLockedImagePropertyName = "IsLockedImage";
        string _isLockedImage = null;
        /// <summary>
        ///     Xaml encoded string for image that should be shown for mods
        ///     controlled by the assigned method setting.
        /// </summary>
        public string IsLockedImage
        {
            get
            {
                return _isLockedImage;
            }

            set
            {
                if (_isLockedImage == value)
                {
                    return;
                }

                _isLockedImage = value;
                RaisePropertyChanged(IsLockedImagePropertyName);
            }
        }

        public const string CustomMassTextPropertyName = "CustomMassText";
        string _customMassText = null;
        public string CustomMassText
        {
            get
            {
                return _customMassText;
            }

            set
            {
                if (_customMassText == value)
                {
                    return;
                }

                // The text is stored and announced before parsing, so a failed parse still leaves
                // the entered text in the property.
                _customMassText = value;
                RaisePropertyChanged(CustomMassTextPropertyName);

                // TryParse without a format provider uses the current culture. For example,
                // "79.966" sets CustomMass to 79.966, while null or "abc" sets it to 0 and then
                // throws.
                if (!double.TryParse(value, out double massResult))
                {
                    CustomMass = 0;
                    throw new System.Exception("Can't parse mass.");
                }
                else
                {
                    CustomMass = massResult;
                }
            }
        }

        public const string CustomMassPropertyName = "CustomMass";
        double _customMass = 0;
        public double CustomMass
        {
            get
            {
                return _customMass;
            }

            // Within this class, only the CustomMassText setter assigns this property.
            private set
            {
                if (_customMass == value)
                {
                    return;
                }

                _customMass = value;
                RaisePropertyChanged(CustomMassPropertyName);
            }
        }
        public const string MonoMassTextPropertyName = "MonoMassText";
        string _monoMassText = null;
        public string MonoMassText
        {
            get
            {
                return _monoMassText;
            }

            set
            {
                if (_monoMassText == value)
                {
                    return;
                }

                _monoMassText = value;
                RaisePropertyChanged(MonoMassTextPropertyName);

                // This follows the same parse-then-throw pattern as CustomMassText. On failure
                // MonoMass becomes 0 rather than null, so it then reads the same as an entered
                // zero.
                if (!double.TryParse(value, out double massResult))
                {
                    MonoMass = 0;
                    throw new System.Exception("Can't parse mono mass.");
                }
                else
                {
                    MonoMass = massResult;
                }
            }
        }
        /// <summary>
        /// ModName, ModDescription and Formula are plain strings that notify on change, with no
        /// parsing or checks.
        /// </summary>
        public const string ModNamePropertyName = "ModName";
        string _modName = null;
        public string ModName
        {
            get
            {
                return _modName;
            }

            set
            {
                if (_modName == value)
                {
                    return;
                }

                _modName = value;
                RaisePropertyChanged(ModNamePropertyName);
            }
        }

        public const string ModDescriptionPropertyName = "ModDescription";
        string _modDescription = null;
        public string ModDescription
        {
            get
            {
                return _modDescription;
            }

            set
            {
                if (_modDescription == value)
                {
                    return;
                }

                _modDescription = value;
                RaisePropertyChanged(ModDescriptionPropertyName);
            }
        }

        public const string MonoMassPropertyName = "MonoMass";
        /// <summary>
        /// This stays null until it is assigned, either directly or through MonoMassText. The
        /// public setter lets callers bypass the text and its parsing.
        /// </summary>
        double? _monoMass = null;
        public double? MonoMass
        {
            get
            {
                return _monoMass;
            }

            set
            {
                if (_monoMass == value)
                {
                    return;
                }

                _monoMass = value;
                RaisePropertyChanged(MonoMassPropertyName);
            }
        }

        public const string AveMassTextPropertyName = "AveMassText";
        string _aveMassText = null;
        public string AveMassText
        {
            get
            {
                return _aveMassText;
            }

            set
            {
                if (_aveMassText == value)
                {
                    return;
                }

                _aveMassText = value;
                RaisePropertyChanged(AveMassTextPropertyName);

                // This uses the same pattern for the average mass: the text is kept, AveMass is
                // set to 0 on a parse failure, and the exception propagates to the caller.
                if (!double.TryParse(value, out double massResult))
                {
                    AveMass = 0;
                    throw new System.Exception("Can't parse average mass.");
                }
                else
                {
                    AveMass = massResult;
                }
            }
        }
        public const string AveMassPropertyName = "AveMass";
        /// <summary>
        /// Like MonoMass, this is nullable and can be set directly as well as through AveMassText.
        /// </summary>
        double? _aveMass = null;
        public double? AveMass
        {
            get
            {
                return _aveMass;
            }

            set
            {
                if (_aveMass == value)
                {
                    return;
                }

                _aveMass = value;
                RaisePropertyChanged(AveMassPropertyName);
            }
        }

        public const string FormulaPropertyName = "Formula";
        string _formula = null;
        public string Formula
        {
            get
            {
                return _formula;
            }

            set
            {
                if (_formula == value)
                {
                    return;
                }

                _formula = value;
                RaisePropertyChanged(FormulaPropertyName);
            }
        }
    }
}
