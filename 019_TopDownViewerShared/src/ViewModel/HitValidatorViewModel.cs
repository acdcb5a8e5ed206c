/*
 * Loads the spectra recorded for one identified hit and checks each against the theoretical
 * isotopic peaks of the hit's proteoform. A hit-change message, either the constructor's initial
 * one or a later one from the message handler, starts a load queued on the UI dispatcher. For each
 * spectrum, lowest level first, the load decodes the m/z and intensity arrays, validates the
 * proteoform against them and turns the matched theoretical peaks into a chart layer. Isolation
 * windows from level-2 scans are then drawn onto level-1 scans. Heavy steps run on the thread
 * pool, a generation counter keeps an outdated load from adding spectra, and choosing a
 * charge-state result zooms the chart onto it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using TopDown.Chemistry;
using TopDown.Database;
using TopDown.Deconvolution;
using TopDown.FragmentMap;
using TopDown.Interfaces;
using TopDown.InstrumentData;
using TopDown.Results;
using TopDown.Tools;
using TopDown.Viewer.Shared.Controls;
using TopDown.Viewer.Shared.Messages;
using TopDown.Viewer.Shared.Providers;
using TopDown.Windows;
using TopDown.Windows.Controls;
using Application = System.Windows.Application;
using Utility = TopDown.Tools.Utility;
using TheoreticalFragmentation = TopDown.MassSpectrometry.TheoreticalFragmentation;
using TheoreticalChemicalFragment = TopDown.MassSpectrometry.TheoreticalChemicalFragment;
using Mercury7 = TopDownProteomics.MassSpectrometry.Mercury7;
using IChemicalProteoform = TopDown.Proteomics.IChemicalProteoform;

namespace TopDown.Viewer.Shared.ViewModel
{
    public class HitValidatorViewModel : ViewModelBase
    {
        /// <summary>
        /// One instance is created per view model and handed to every validation call this view
        /// model makes.
        /// </summary>
        private readonly Mercury7 _mercury7 = new Mercury7(0.00001);
        /// <summary>
        /// This stays Rect.Empty until a charge-state result is chosen. ShowFitterResultOnChart is
        /// the method that assigns it.
        /// </summary>
        private Rect _visibleArea = Rect.Empty;
        /// <summary>
        /// This is incremented once per accepted hit change. A running load compares its captured
        /// value with this field to detect that a newer load has begun.
        /// </summary>
        private int _loadGeneration;

        /// <summary>
        /// Spectra must exist before the initial message is handled, because the queued load clears
        /// and fills it. CurrentProvider is set first for the same reason, since that load reads
        /// it.
        /// </summary>
        public HitValidatorViewModel(IMessageHandler messageHandler, IReadOnlyDataSetProvider provider, HitContextChangedMessage initialMessage)
        {
            messageHandler.Register<ProjectOpenedMessage>(this, HandleMessage);
            messageHandler.Register<HitContextChangedMessage>(this, HandleMessage);

            CurrentProvider = provider;
            Spectra = new ObservableCollection<SpectrumViewModel>();
            HandleMessage(initialMessage);
        }

        private void HandleMessage(HitContextChangedMessage message)
        {
            // A repeat of the current hit is ignored. Because the field starts at 0, a first
            // message whose HitId is 0 is also ignored and nothing loads.
            if (CurrentHitId == message.HitId)
                return;
            CurrentHitId = message.HitId;
            // Example: a load for hit 5 captures generation 1. If hit 7 arrives while that load is
            // still awaiting, hit 7 captures 2, and the hit 5 loop stops at its next check instead
            // of adding its spectra.
            var generation = ++_loadGeneration;
            // BeginInvoke only queues the work, so HandleMessage returns at once. The async lambda
            // runs on the UI thread and resumes there after each await, which keeps every change
            // to Spectra and the spectrum view models on that thread.
            Application.Current.Dispatcher.BeginInvoke((Action)(async () =>
            {
                ClearGraph();

                IsWorking = true;
                // Clearing here removes the spectra of any earlier hit, including those an
                // outdated load had already added.
                Spectra.Clear();
                var hitId = message.HitId;
                // Bands are gathered from level-2 scans during the loop and attached only after
                // all spectra are built. They cannot be attached sooner because level-1 spectra
                // are processed before the level-2 ones that supply their bands.
                var isolationWindows = new List<VerticalBandLayer>();    // for MS1 scans
                // Ordering by Level puts the lowest levels first, so the Spectra[0] selected below
                // is a lowest-level spectrum.
                foreach(var summary in CurrentProvider.GetSpectra(hitId).OrderBy(x => x.Level))
                {

                    var viewModel = new SpectrumViewModel(summary);
                    viewModel.SpectrumData = await GetSpectrumData(summary);
                    // SpectrumData is null here when the stored spectrum lacks an m/z or an
                    // intensity array, and it is passed to the validator as is.
                    viewModel.ValidatorResults = await ValidateProteoform(CurrentProvider.CoreInformationProvider, viewModel, message.ChemicalProteoform);
                    viewModel.Layers.Add(await CreateLayerFromResults(viewModel.ValidatorResults));
                    // Only the first scan header of a level-2 spectrum is read, and a band is
                    // added only when both offsets are present. Example: FragmentationMz 800 with
                    // lower offset 1.5 and upper offset 2 gives a light gray band from 798.5 to
                    // 802.
                    if (summary.Level == 2)
                    {
                        var header = summary.ScanHeaders.FirstOrDefault();
                        if (header != null)
                        {
                            if(header.FragmentationMzLowerOffset.HasValue)
                            {
                                if(header.FragmentationMzUpperOffset.HasValue)
                                    isolationWindows.Add(new VerticalBandLayer(null, Color.LightGray, new[] { header.FragmentationMz - header.FragmentationMzLowerOffset.Value, header.FragmentationMz + header.FragmentationMzUpperOffset.Value }, null));
                            }
                        }
                    }
                    // This check comes after every await for the current spectrum, so a superseded
                    // load exits before touching Spectra. Its band attachment, selection and
                    // IsWorking reset are skipped and left to the newer load.
                    if (generation != _loadGeneration)
                        return;
                    Spectra.Add(viewModel);
                }

                // Every collected band, from all level-2 spectra, is added to every level-1
                // spectrum.
                foreach(var viewModel in Spectra)
                {
                    if(viewModel.Summary.Level == 1)
                    {
                        viewModel.Layers.AddRange(isolationWindows);
                    }
                }
            

                // When the hit has no spectra, SelectedSpectrum keeps its previous value.
                if (Spectra.Count > 0)
                {
                    SelectedSpectrum = Spectra[0];
                }

                IsWorking = false;
            }));
        }

        private void HandleMessage(ProjectOpenedMessage message)
        {
            ClearGraph();
        }
        /// <summary>
        /// A fresh validator with fixed default parameters is built for each validation call.
        /// </summary>
        private ProteoformValidator GetProteoformValidator()
        {
            var massErrorValidator = new IsotopicDistributionQualityValidator();
            var defaultValidationParameters = new IsotopicValidationParameters(10, 4.0, 1, 0.35);
            return new ProteoformValidator(massErrorValidator, defaultValidationParameters);
        }
        /// <summary>
        /// This is assigned once in the constructor. The private setter raises a change only when
        /// the reference differs.
        /// </summary>
        public IReadOnlyDataSetProvider CurrentProvider
        {
            get { return _currentProvider; }
            private set
            {
                if (_currentProvider == value)
                {
                    return;
                }
                _currentProvider = value;
                RaisePropertyChanged(CurrentProviderPropertyName);
            }
        }
        /// <summary>
        /// Runs on the thread pool and returns the isotopic results of all theoretical ions,
        /// flattened into one collection.
        /// </summary>
        private async Task<ObservableCollection<ProteoformValidatorChargeStateResult>> ValidateProteoform(
            ICoreInformationProvider informationProvider,
            SpectrumViewModel viewModel, IChemicalProteoform proteoform)
        {
            return await Task.Run(() =>
            {
                var spectrumSummary = viewModel.Summary;
                var validator = GetProteoformValidator();
                TheoreticalFragmentation fragmentation;
                int maxCharge;
                // A level-1 spectrum is compared with the intact proteoform. Its whole chemical
                // formula forms a single theoretical fragment, searched at charges up to 100.
                if (spectrumSummary.Level == 1)
                {
                    maxCharge = 100;
                    var formula = proteoform.GetChemicalFormula(informationProvider);
                    fragmentation = new TheoreticalFragmentation(new List<TheoreticalChemicalFragment> { new TheoreticalChemicalFragment(formula) });
                }
                else
                {
                    // Any level other than 1 is treated as fragmentation. Theoretical fragments
                    // come from the ion types tied to the spectrum's fragmentation method and are
                    // searched at charges up to 30.
                    maxCharge = 30;
                    var ionTypes = informationProvider.GetIonTypesByFragmentationMethodId(spectrumSummary.FragmentationMethodId).ToList();
                    fragmentation = TheoreticalFragmentation.CreateFromProteoform(proteoform, ionTypes, informationProvider, 2, false);
                }

                var validationResults = validator.Validate(viewModel.SpectrumData, fragmentation, _mercury7, 1, maxCharge, 0.5, 3.0);
                // SelectMany flattens the per-fragment results into their charge-state results.
                // When no ion validates, the collection is empty.
                var finalResult = new ObservableCollection<ProteoformValidatorChargeStateResult>(validationResults.SelectMany(x => x.IsotopicValidationResults));
                return finalResult;
            });
        }
        /// <summary>
        /// Joins the theoretical peak windows of every result into one red layer, built on the
        /// thread pool. An empty list gives a layer with no points.
        /// </summary>
        private async Task<ILayer> CreateLayerFromResults(IList<ProteoformValidatorChargeStateResult> results)
        {
            return await Task.Run(() => {
                var mz = new List<double>();
                var intensity = new List<double>();
                foreach (var ion in results)
                {
                    var data = ion.IsotopicValidationResult.WindowTheoreticalPeaks1;
                    var mzTemp = data.GetMz();
                    var intensityTemp = data.GetIntensity();
                    // The m/z and intensity values are copied pairwise by index, with both arrays
                    // of each window read up to data.Length.
                    for (var i = 0; i < data.Length; i++)
                    {
                        mz.Add(mzTemp[i]);
                        intensity.Add(intensityTemp[i]);
                    }
                }
                return new TheoreticalDistributionLayer("Annotations", Color.Red, mz.ToArray(), intensity.ToArray());
            });
        }
        #region CurrentProvider

        /// <summary>
        /// The <see cref="CurrentProvider" /> property's name.
        /// </summary>
        public const string CurrentProviderPropertyName = "CurrentProvider";

        private IReadOnlyDataSetProvider _currentProvider;

        #endregion
        #region IsWorking

        /// <summary>
        /// The <see cref="IsWorking" /> property's name.
        /// </summary>
        public const string IsWorkingPropertyName = "IsWorking";

        private bool _isWorking;

        /// <summary>
        /// Sets and gets the IsWorking property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsWorking
        {
            get
            {
                return _isWorking;
            }

            set
            {
                if (_isWorking == value)
                {
                    return;
                }
                _isWorking = value;
                RaisePropertyChanged(IsWorkingPropertyName);
            }
        }

        #endregion
        #region CurrentHitId

        /// <summary>
        /// The <see cref="CurrentHitId" /> property's name.
        /// </summary>
        public const string CurrentHitIdPropertyName = "CurrentHitId";

        private int _currentHitId;

        /// <summary>
        /// Sets and gets the CurrentHitId property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public int CurrentHitId
        {
            get
            {
                return _currentHitId;
            }

            set
            {
                if (_currentHitId == value)
                {
                    return;
                }
                _currentHitId = value;
                RaisePropertyChanged(CurrentHitIdPropertyName);
            }
        }
        #endregion
        #region Spectra
        public const string SpectraPropertyName = "Spectra";
        private ObservableCollection<SpectrumViewModel> _spectra;
        public ObservableCollection<SpectrumViewModel> Spectra
        {
            get
            {
                return _spectra;
            }
            set
            {
                if (_spectra == value)
                {
                    return;
                }
                _spectra = value;
                RaisePropertyChanged(SpectraPropertyName);
            }
        }
        #endregion
        #region SelectedSpectrum
        public const string SelectedSpectrumPropertyName = "SelectedSpectrum";
        private SpectrumViewModel _selectedSpectrum;
        public SpectrumViewModel SelectedSpectrum
        {
            get
            {
                return _selectedSpectrum;
            }

            set
            {
                if (_selectedSpectrum == value)
                {
                    return;
                }
                _selectedSpectrum = value;
                RaisePropertyChanged(SelectedSpectrumPropertyName);
            }
        }
        #endregion
        #region SelectedTheoreticalChargedIon
        public const string SelectedTheoreticalChargedIonPropertyName = "SelectedTheoreticalChargedIon";
        private ProteoformValidatorChargeStateResult _selectedTheoreticalChargedIon;
        public ProteoformValidatorChargeStateResult SelectedTheoreticalChargedIon
        {
            get
            {
                return _selectedTheoreticalChargedIon;
            }

            set
            {
                if (_selectedTheoreticalChargedIon == value)
                {
                    return;
                }
                _selectedTheoreticalChargedIon = value;
                RaisePropertyChanged(SelectedTheoreticalChargedIonPropertyName);
                // A null selection leaves the visible area unchanged. Any other value zooms the
                // chart to that ion.
                if (value != null)
                {
                    ShowFitterResultOnChart(value);
                }
            }
        }
        #endregion
        #region Layers
        public const string LayersPropertyName = "Layers";
        private RangeObservableCollection<ILayer> _layers;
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
        #region VisibleArea
        public const string VisibleAreaPropertyName = "VisibleArea";

        public Rect VisibleArea
        {
            get
            {
                return _visibleArea;
            }
            set
            {
                if (_visibleArea == value)
                {
                    return;
                }
                _visibleArea = value;
                RaisePropertyChanged(VisibleAreaPropertyName);
            }
        }
        #endregion
        #region AreaTitle

        /// <summary>
        /// The <see cref="AreaTitle" /> property's name.
        /// </summary>
        public const string AreaTitlePropertyName = "AreaTitle";

        private string _areaTitle;

        /// <summary>
        /// Sets and gets the AreaTitle property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string AreaTitle
        {
            get
            {
                return _areaTitle;
            }

            set
            {
                if (_areaTitle == value)
                {
                    return;
                }
                _areaTitle = value;
                RaisePropertyChanged(AreaTitlePropertyName);
            }
        }

        #endregion
        #region AreasOfInterest

        /// <summary>
        /// The <see cref="AreasOfInterest" /> property's name.
        /// </summary>
        public const string AreasOfInterestPropertyName = "AreasOfInterest";

        private RangeObservableCollection<AreaOfInterest> _areasOfInterest;

        /// <summary>
        /// Sets and gets the AreasOfInterest property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public RangeObservableCollection<AreaOfInterest> AreasOfInterest
        {
            get
            {
                return _areasOfInterest;
            }

            set
            {
                if (_areasOfInterest == value)
                {
                    return;
                }
                _areasOfInterest = value;
                RaisePropertyChanged(AreasOfInterestPropertyName);
            }
        }

        #endregion

        /// <summary>
        /// Decodes the stored spectrum into a centroid spectrum on the thread pool. It returns null
        /// for a null summary, or when either the m/z array or the intensity array is missing.
        /// </summary>
        private async Task<ICentroidSpectrum> GetSpectrumData(ISpectrumSummary spectrumSummary)
        {
            if (spectrumSummary == null)
                return null;
            return await Task.Run(() =>
            {
                var spectrum = CurrentProvider.GetSpectrum(spectrumSummary.Id);
                double[] mz = null;
                double[] intensity = null;
                // If several arrays share a type, the last one read wins. Arrays of any other type
                // are skipped.
                foreach (var spectrumDataArray in spectrum.DataArrays)
                {
                    if (spectrumDataArray.DataArrayType == DataArrayType.Mz)
                    {
                        // Only uncompressed and zlib-compressed data are decoded. Any other
                        // compression leaves the array null, which makes the method return null.
                        if (spectrumDataArray.Compression == Compression.None)
                            mz = Utility.ConvertFromByteArray<double>(spectrumDataArray.Data);
                        else if (spectrumDataArray.Compression == Compression.Zlib)
                            mz = CompressionUtility.DecompressZlib<double>(spectrumDataArray.Data);
                    }
                    else if (spectrumDataArray.DataArrayType == DataArrayType.Intensity)
                    {
                        if (spectrumDataArray.Compression == Compression.None)
                            intensity = Utility.ConvertFromByteArray<double>(spectrumDataArray.Data);
                        else if (spectrumDataArray.Compression == Compression.Zlib)
                            intensity = CompressionUtility.DecompressZlib<double>(spectrumDataArray.Data);
                    }
                }
                if (mz == null || intensity == null)

                    return null;
                // The third array is zero-filled to the m/z length.
                return new CentroidSpectrum(mz, intensity, new double[mz.Length], null);
            });
        }
        /// <summary>
        /// Sets VisibleArea to a window that starts slightly below the ion's monoisotopic m/z and
        /// is tall enough for its theoretical peaks. Example: m/z 1000 at charge 10 gives a width
        /// of 5/10 = 0.5, raised to the minimum of 2, plus a tenth (0.2). The x range then runs
        /// from 999.8 over 2.2, and the height is the highest theoretical intensity times 1.1.
        /// </summary>
        private void ShowFitterResultOnChart(ProteoformValidatorChargeStateResult ion)
        {
            var result = ion.IsotopicValidationResult;
            // These bounds only fix the width of 20 used when the charge is 0. The start is reset
            // to the monoisotopic m/z below.
            var mzStart = ion.MonoisotopicMz - 10;
            var mzEnd = ion.MonoisotopicMz + 10;
            var charge = ion.Charge;
            var width = mzEnd - mzStart;
            mzStart = ion.MonoisotopicMz;
            // With charge 0 the width stays 20, so after the offset, x runs from 998 over 22 for
            // an ion at m/z 1000.
            if (charge != 0)
                width = 5.0 / charge;
            width = Math.Max(2, width);
            var widthOffset = width / 10;
            mzStart -= widthOffset;
            width += widthOffset;
            // Max throws InvalidOperationException when the window has no peaks.
            var intensityLength = result.WindowTheoreticalPeaks1.GetIntensity().Max();
            VisibleArea = new Rect(mzStart, 0, width, intensityLength * 1.1);
        }
        private void ClearGraph()
        {
        }
    }
}
