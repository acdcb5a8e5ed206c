using GalaSoft.MvvmLight;
using TopDown.IO.UniProt;
using TopDown.Proteomics;

namespace TopDown.Annotator.Shared.ViewModels
{
    /// <summary>
    /// Bindable entry for one protein feature covering the sequence range StartIndex to EndIndex,
    /// with its source text, feature types and display descriptions. Setters ignore equal values,
    /// so bindings are notified only on an actual change.
    /// </summary>
    public class RangeModificationViewModel : ViewModelBase
    {
        #region SwissProt

        /// <summary>
        /// The <see cref="SwissProt" /> property's name.
        /// </summary>
        public const string SwissProtPropertyName = "SwissProt";

        private string _swissProt;

        /// <summary>
        /// Sets and gets the SwissProt property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string SwissProt
        {
            get
            {
                return _swissProt;
            }

            set
            {
                // Strings compare by value here, so assigning the same text again raises no
                // notification.
                if (_swissProt == value)
                {
                    return;
                }

                _swissProt = value;
                RaisePropertyChanged(SwissProtPropertyName);
            }
        }

        #endregion SwissProt

        #region ProteinFeatureTypeDescription

        /// <summary>
        /// The <see cref="ProteinFeatureTypeDescription" /> property's name.
        /// </summary>
        public const string ProteinFeatureTypeDescriptionPropertyName = "ProteinFeatureTypeDescription";

        private string _proteinFeatureTypeDescription;

        /// <summary>
        /// Sets and gets the ProteinFeatureTypeDescription property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string ProteinFeatureTypeDescription
        {
            get
            {
                return _proteinFeatureTypeDescription;
            }

            set
            {
                if (_proteinFeatureTypeDescription == value)
                {
                    return;
                }

                _proteinFeatureTypeDescription = value;
                RaisePropertyChanged(ProteinFeatureTypeDescriptionPropertyName);
            }
        }

        #endregion ProteinFeatureTypeDescription

        #region UniprotFeatureTypeDescription

        /// <summary>
        /// The <see cref="UniprotFeatureTypeDescription" /> property's name.
        /// </summary>
        public const string UniprotFeatureTypeDescriptionPropertyName = "UniprotFeatureTypeDescription";

        private string _uniprotFeatureTypeDescription;

        /// <summary>
        /// Sets and gets the UniprotFeatureTypeDescription property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string UniprotFeatureTypeDescription
        {
            get
            {
                return _uniprotFeatureTypeDescription;
            }

            set
            {
                if (_uniprotFeatureTypeDescription == value)
                {
                    return;
                }

                _uniprotFeatureTypeDescription = value;
                RaisePropertyChanged(UniprotFeatureTypeDescriptionPropertyName);
            }
        }

        #endregion UniprotFeatureTypeDescription

        #region ProteinFeatureType

        /// <summary>
        /// The <see cref="ProteinFeatureType" /> property's name.
        /// </summary>
        public const string ProteinFeatureTypePropertyName = "ProteinFeatureType";

        private ProteinFeatureType _proteinFeatureType;

        /// <summary>
        /// Sets and gets the ProteinFeatureType property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ProteinFeatureType ProteinFeatureType
        {
            get
            {
                return _proteinFeatureType;
            }

            set
            {
                // Uses the == defined for ProteinFeatureType; an equal value leaves the property
                // unchanged and raises nothing.
                if (_proteinFeatureType == value)
                {
                    return;
                }

                _proteinFeatureType = value;
                RaisePropertyChanged(ProteinFeatureTypePropertyName);
            }
        }

        #endregion ProteinFeatureType

        #region UniprotFeatureType

        /// <summary>
        /// The <see cref="UniprotFeatureType" /> property's name.
        /// </summary>
        public const string UniprotFeatureTypePropertyName = "UniprotFeatureType";

        private UniprotFeatureType _uniprotFeatureType;

        /// <summary>
        /// Sets and gets the UniprotFeatureType property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public UniprotFeatureType UniprotFeatureType
        {
            get
            {
                return _uniprotFeatureType;
            }

            set
            {
                if (_uniprotFeatureType == value)
                {
                    return;
                }

                _uniprotFeatureType = value;
                RaisePropertyChanged(UniprotFeatureTypePropertyName);
            }
        }

        #endregion UniprotFeatureType

        #region StartIndex

        /// <summary>
        /// The <see cref="StartIndex" /> property's name.
        /// </summary>
        public const string StartIndexPropertyName = "StartIndex";

        private int _startIndex;

        /// <summary>
        /// Sets and gets the StartIndex property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public int StartIndex
        {
            get
            {
                return _startIndex;
            }

            set
            {
                // Assigning the same position again is ignored, so listeners on the range get no
                // notification without a change.
                if (_startIndex == value)
                {
                    return;
                }

                _startIndex = value;
                RaisePropertyChanged(StartIndexPropertyName);
            }
        }

        #endregion StartIndex

        #region EndIndex

        /// <summary>
        /// The <see cref="EndIndex" /> property's name.
        /// </summary>
        public const string EndIndexPropertyName = "EndIndex";

        private int _endIndex;

        /// <summary>
        /// Sets and gets the EndIndex property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public int EndIndex
        {
            get
            {
                return _endIndex;
            }

            set
            {
                if (_endIndex == value)
                {
                    return;
                }

                _endIndex = value;
                RaisePropertyChanged(EndIndexPropertyName);
            }
        }

        #endregion EndIndex

        #region IsSelected

        /// <summary>
        /// The <see cref="IsSelected" /> property's name.
        /// </summary>
        public const string IsSelectedPropertyName = "IsSelected";

        private bool _isSelected;

        /// <summary>
        /// Sets and gets the IsSelected property.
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
            }
        }

        #endregion IsSelected

        #region Constructors

        /// <summary>
        /// Leaves the strings null, both indexes at 0 and IsSelected false until each property is
        /// set.
        /// </summary>
        public RangeModificationViewModel()
        {
        }

        /// <summary>
        /// Assigns through the properties, so the same equality checks apply; no handler can be
        /// attached before construction ends, so the notifications raised here reach nobody. Start
        /// and end are stored as given, with no check on order or sign.
        /// </summary>
        public RangeModificationViewModel(string description, string proteinFeatureTypeDescription, string uniprotFeatureTypeDescription, ProteinFeatureType proteinFeatureType, UniprotFeatureType uniprotFeatureType, int start, int end)
        {
            // The description argument is stored as the SwissProt text.
            SwissProt = description;
            // Only the exact value "DisulfideBond" is rewritten to its spaced display form; any
            // other value, including null, passes through unchanged.
            ProteinFeatureTypeDescription = proteinFeatureTypeDescription == "DisulfideBond" ? "Disulfide Bond" : proteinFeatureTypeDescription;
            UniprotFeatureTypeDescription = uniprotFeatureTypeDescription;
            ProteinFeatureType = proteinFeatureType;
            UniprotFeatureType = uniprotFeatureType;
            StartIndex = start;
            EndIndex = end;
        }

        #endregion Constructors
    }
}
