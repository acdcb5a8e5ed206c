/*
 * Holds the limits and switches for proteoform expansion as bindable properties. Each property is
 * backed by a field, and its setter skips unchanged values and otherwise raises PropertyChanged
 * under its matching name constant. No property reads or adjusts another, and none checks its
 * value, so zero, negative or very large limits are stored exactly as given.
 */
using GalaSoft.MvvmLight;

namespace TopDown.Annotator.Shared.ViewModels
{
    public class ProteoformExpansionParametersViewModel : ViewModelBase
    {
        /// <summary>
        /// Each name constant must equal its property's name, because that string is sent with the
        /// notification and bindings match on it.
        /// </summary>
        public const string MaximumPTMsPerIsoformPropertyName = "MaximumPTMsPerIsoform";
        /// <summary>
        /// Fields start at their type defaults, so every limit is 0 and every switch is false until
        /// assigned.
        /// </summary>
        private int _maximumPTMsPerIsoform;

        public int MaximumPTMsPerIsoform
        {
            get => _maximumPTMsPerIsoform;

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

        public const string MaximumSNPsPerIsoformPropertyName = "MaximumSNPsPerIsoform";
        private int _maximumSNPsPerIsoform;
        public int MaximumSNPsPerIsoform
        {
            get => _maximumSNPsPerIsoform;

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

        /// <summary>
        /// This per-proteoform PTM limit is a separate field from the per-isoform one, and setting
        /// either leaves the other unchanged.
        /// </summary>
        public const string MaximumPTMsPerProteoformPropertyName = "MaximumPTMsPerProteoform";
        private int _maximumPTMsPerProteoform;

        public int MaximumPTMsPerProteoform
        {
            get => _maximumPTMsPerProteoform;

            set
            {
                if (_maximumPTMsPerProteoform == value)
                {
                    return;
                }

                _maximumPTMsPerProteoform = value;
                RaisePropertyChanged(MaximumPTMsPerProteoformPropertyName);
            }
        }

        public const string MaximumMassToSearchPropertyName = "MaximumMassToSearch";
        private double _maximumMassToSearch;

        public double MaximumMassToSearch
        {
            get => _maximumMassToSearch;

            set
            {
                // The comparison is exact: assigning 1000.0 twice raises one notification, but a
                // value differing in the last bit notifies. NaN never equals itself, so assigning
                // NaN notifies every time.
                if (_maximumMassToSearch == value)
                {
                    return;
                }

                _maximumMassToSearch = value;
                RaisePropertyChanged(MaximumMassToSearchPropertyName);
            }
        }

        public const string IncludeDisulfidesPropertyName = "IncludeDisulfides";
        private bool _includeDisulfides;

        /// <summary>
        /// IncludeDisulfides and ExpandDisulfides are independent; setting inclusion to false does
        /// not clear ExpandDisulfides.
        /// </summary>
        public bool IncludeDisulfides
        {
            get => _includeDisulfides;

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

        public const string ExpandDisulfidesPropertyName = "ExpandDisulfides";
        private bool _expandDisulfides;

        public bool ExpandDisulfides
        {
            get => _expandDisulfides;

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

        public const string CanUpdateParametersPropertyName = "CanUpdateParameters";
        private bool _canUpdateParameters;

        /// <summary>
        /// Nothing in this class sets this flag; it changes only when assigned from outside.
        /// </summary>
        public bool CanUpdateParameters
        {
            get => _canUpdateParameters;

            set
            {
                if (_canUpdateParameters == value)
                {
                    return;
                }

                _canUpdateParameters = value;
                RaisePropertyChanged(CanUpdateParametersPropertyName);
            }
        }
    }
}
