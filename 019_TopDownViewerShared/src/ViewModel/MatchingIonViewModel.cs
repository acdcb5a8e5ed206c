using GalaSoft.MvvmLight;
using TopDown.ResultReport;

namespace TopDown.Viewer.Shared.ViewModel
{
    /// <summary>
    /// One row of the matched-ion table: the ion, its display name, and its m/z error in both
    /// absolute and ppm terms.
    /// </summary>
    public class MatchingIonViewModel : ViewModelBase
    {
        /// <summary>
        /// The name is built by the caller from the ion type's short name and ion number, for
        /// example "b" and 12 give "b12".
        /// </summary>
        public MatchingIonViewModel(IMatchingIon ion, string name, double diffMz, double diffPpm)
        {
            Ion = ion;
            Name = name;
            DifferenceMz = diffMz;
            DifferencePpm = diffPpm;
        }

        /// <summary>
        /// The <see cref="Ion" /> property's name.
        /// </summary>
        public const string IonPropertyName = "Ion";

        private IMatchingIon _ion;

        /// <summary>
        /// Sets and gets the Ion property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public IMatchingIon Ion
        {
            get {
                return _ion; 
            }

            set
            {
                if (_ion == value)
                {
                    return;
                }

                _ion = value;
                RaisePropertyChanged(IonPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="Name" /> property's name.
        /// </summary>
        public const string NamePropertyName = "Name";

        private string _name;

        /// <summary>
        /// Sets and gets the Name property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }

            // The private setter means the name is fixed once the row is built.
            private set
            {
                if (_name == value)
                {
                    return;
                }

                _name = value;
                RaisePropertyChanged(NamePropertyName);
            }
        }

        /// <summary>
        /// The <see cref="DifferenceMz" /> property's name.
        /// </summary>
        public const string DifferenceMzPropertyName = "DifferenceMz";

        private double _differenceMz;

        /// <summary>
        /// Sets and gets the DifferenceMz property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public double DifferenceMz
        {
            get
            {
                return _differenceMz;
            }

            set
            {
                // Exact floating-point comparison; any change in value, however small, raises the
                // notification.
                if (_differenceMz == value)
                {
                    return;
                }

                _differenceMz = value;
                RaisePropertyChanged(DifferenceMzPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="DifferencePpm" /> property's name.
        /// </summary>
        public const string DifferencePpmPropertyName = "DifferencePpm";

        private double _differencePpm;

        /// <summary>
        /// Sets and gets the DifferencePpm property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public double DifferencePpm
        {
            get
            {
                return _differencePpm;
            }

            // Like the absolute difference, this comes from the theoretical and observed m/z given
            // to the constructor.
            set
            {
                if (_differencePpm == value)
                {
                    return;
                }

                _differencePpm = value;
                RaisePropertyChanged(DifferencePpmPropertyName);
            }
        }
    }
}
