/*
 * Wraps one spectrum summary for display. It holds the decoded centroid data, the validation
 * results computed for it and the chart layers drawn over it. HitValidatorViewModel creates one
 * per spectrum of a hit, fills SpectrumData and ValidatorResults, and adds layers. Each settable
 * property raises a change notification only when the reference differs.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight;
using TopDown.Deconvolution;
using TopDown.InstrumentData;
using TopDown.SpectralProcessing;
using TopDown.Windows;
using TopDown.Windows.Controls;

namespace TopDown.Viewer.Shared.ViewModel
{
    public class SpectrumViewModel : ViewModelBase
    {
        public SpectrumViewModel(ISpectrumSummary summary)
        {
            Summary = summary;
            // Layers is created here so callers can add layers straight after construction without
            // assigning a collection first.
            Layers = new RangeObservableCollection<ILayer>();
        }

        public ISpectrumSummary Summary { get; private set; }

        /// <summary>
        /// True exactly for level-2 summaries. HitValidatorViewModel uses the same level test to
        /// choose fragmentation scans and their isolation windows.
        /// </summary>
        public bool IsFragmentationScan
        {
            get { return Summary.Level == 2; }
        }
        #region SpectrumData
        public const string SpectrumDataPropertyName = "SpectrumData";

        private ICentroidSpectrum _spectrumData;
        /// <summary>
        /// This is null until loaded, and stays null when the stored spectrum lacked an m/z or an
        /// intensity array.
        /// </summary>
        public ICentroidSpectrum SpectrumData
        {
            get
            {
                return _spectrumData;
            }
            set
            {
                if (_spectrumData == value)
                {
                    return;
                }
                _spectrumData = value;
                RaisePropertyChanged(SpectrumDataPropertyName);
            }
        }
        #endregion
        #region ValidatorResults
        public const string ValidatorResultsPropertyName = "ValidatorResults";

        private ObservableCollection<ProteoformValidatorChargeStateResult> _validatorResults;
        /// <summary>
        /// Holds the charge-state results flattened across all theoretical ions. Only replacing the
        /// collection raises the change notification, not editing its contents.
        /// </summary>
        public ObservableCollection<ProteoformValidatorChargeStateResult> ValidatorResults
        {
            get
            {
                return _validatorResults;
            }

            set
            {
                if (_validatorResults == value)
                {
                    return;
                }
                _validatorResults = value;
                RaisePropertyChanged(ValidatorResultsPropertyName);
            }
        }
        #endregion

        #region Layers

        /// <summary>
        /// The <see cref="Layers" /> property's name.
        /// </summary>
        public const string LayersPropertyName = "Layers";

        private RangeObservableCollection<ILayer> _layers;

        /// <summary>
        /// Sets and gets the Layers property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public RangeObservableCollection<ILayer> Layers
        {
            get
            {
                return _layers;
            }

            set
            {
                if (_layers == value)
                {
                    return;
                }
                _layers = value;
                RaisePropertyChanged(LayersPropertyName);
            }
        }

        #endregion
    }
}
