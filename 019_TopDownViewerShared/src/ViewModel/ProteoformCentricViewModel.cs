/*
 * Drives a two-level proteoform browser: a filtered list of proteoforms and, for the selected
 * proteoform, its hits, each loaded in the background from Provider. Opening a project, changing
 * options, study design, viewer filters or filter values all lead to LoadData, which starts
 * UpdateProteoforms. UpdateProteoforms rebuilds the grid columns, queries the provider, applies
 * the search filter and selects the first row. Setting SelectedProteoformResult then starts
 * UpdateHits, whose first hit becomes SelectedProteoformHit. That hit builds a
 * HitExplorerViewModel and broadcasts a HitContextChangedMessage. Each load reads shared inputs at
 * its start: the checked ResultSets and DataFiles, their visible score types, the FDR cutoff and
 * SearchText.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using TopDown.Viewer.Shared.HitHandlers;
using TopDown.Viewer.Shared.Messages;
using TopDown.Viewer.Shared.Viewers;
using TopDown.Windows;
using TopDown.ResultReport;
using System.ComponentModel;
using System;
using System.Windows.Data;
using System.Text.RegularExpressions;
using System.Net;
using TopDown.InstrumentData;

namespace TopDown.Viewer.Shared.ViewModel
{
    /// <summary>
    /// Every bindable property follows one pattern: the setter returns early when the value is
    /// unchanged and otherwise raises PropertyChanged with the matching name constant, so repeated
    /// assignments cost nothing.
    /// </summary>
    public class ProteoformCentricViewModel : ViewerViewModelBase
    {
        public const string HasFalseDiscoveryEstimatesPropertyName = "HasFalseDiscoveryEstimates";

        /// <summary>
        /// Set once per opened project. Both column builders read it to decide whether to add a
        /// Q-value column, and each HitExplorerViewModel is given it.
        /// </summary>
        private bool _hasFalseDiscoveryEstimates = false;

        public int? CurrentIsoformId
        {
            get;set;
        }

        public ICollection<int> CurrentDataFileIds { get; protected set; }

        public bool HasFalseDiscoveryEstimates
        {
            get
            {
                return _hasFalseDiscoveryEstimates;
            }

            set
            {
                if (_hasFalseDiscoveryEstimates == value)
                {
                    return;
                }

                _hasFalseDiscoveryEstimates = value;
                RaisePropertyChanged(HasFalseDiscoveryEstimatesPropertyName);
            }
        }

        public const string ProteoformDataGridColumnsPropertyName = "ProteoformDataGridColumns";

        private ObservableCollection<DataGridColumn> _proteoformDataGridColumns = null;


        public const string HitDataGridColumnsPropertyName = "HitDataGridColumns";

        private ObservableCollection<DataGridColumn> _hitDataGridColumns = null;


        public const string IsLoadingProteoformsPropertyName = "IsLoadingProteoforms";

        private bool _isLoadingProteoforms = false;
        /// <summary>
        /// Incremented at the start of every UpdateProteoforms call. A load whose captured number
        /// no longer matches has been superseded. For example, if load 1 finishes after load 2 has
        /// started, it sees 2 ≠ 1, so it neither changes the selection nor clears
        /// IsLoadingProteoforms.
        /// </summary>
        private int _proteoformLoadVersion = 0;
        public const string IsLoadingHitsPropertyName = "IsLoadingHits";

        private bool _isLoadingHits = false;


        public const string ProteoformsPropertyName = "Proteoforms";

        /// <summary>
        /// Replaced with a new task wrapper on every LoadData, so bindings always follow the most
        /// recently started load. Older tasks still run to completion.
        /// </summary>
        private NotifyTaskCompletion<ICollectionView> _proteoforms = null;


        public const string HitExplorerViewModelPropertyName = "HitExplorerViewModel";

        private HitExplorerViewModel _hitExplorerViewModel = null;


        public const string SelectedProteoformResultPropertyName = "SelectedProteoformResult";

        private ProteoformCentricInfo _selectedProteoformResult = null;


        public const string AllProteoformsPropertyName = "AllProteoforms";

        /// <summary>
        /// Holds the hit view for the currently selected proteoform, produced by UpdateHits and
        /// replaced on each new non-null selection.
        /// </summary>
        private NotifyTaskCompletion<ICollectionView> _allProteoforms = null;

        public const string SelectedProteoformHitPropertyName = "SelectedProteoformHit";

        private ProteoformMinimalInfo _selectedProteoformHit = null;

        public const string ProteoformRepositoryUrlPropertyName = "ProteoformRepositoryUrl";

        private string _proteoformRepositoryUrl = null;


        /// <summary>
        /// The column collections are created before any load runs, because both column builders
        /// call Clear on them. Project-opened and filter-changed messages arrive through overrides
        /// of the base handlers.
        /// </summary>
        public ProteoformCentricViewModel(IViewer viewer) : base(viewer)
        {
            InitCommands();

            ProteoformDataGridColumns = new ObservableCollection<DataGridColumn>();
            HitDataGridColumns = new ObservableCollection<DataGridColumn>();

            viewer.Register<OptionsChangedMessage>(this, HandleMessage);
            viewer.Register<StudyDesignChangedMessage>(this, HandleMessage);
        }

        private void HandleMessage(OptionsChangedMessage message)
        {
            LoadData();
        }

        private void HandleMessage(StudyDesignChangedMessage message)
        {
            LoadData();
        }

        /// <summary>
        /// Runs the base handling first. It then fills the FDR flag, result sets and data files,
        /// all initially checked, before starting the load, because the load reads all three.
        /// </summary>
        protected override void HandleMessage(ProjectOpenedMessage message)
        {
            base.HandleMessage(message);

            // This must be assigned before LoadData, since BuildProteoformDataGridColumns checks
            // it while the columns are created.
            HasFalseDiscoveryEstimates = message.DataSetProvider.HasFalseDiscoveryEstimates();
            ResultSets = new ObservableCollection<CheckableViewModel<IResultSetSummary>>(message.DataSetProvider.GetResultSets().Select(x => new CheckableViewModel<IResultSetSummary>(x.Name, x, true)));
            DataFiles = new ObservableCollection<CheckableViewModel<IDataFileSummary>>(message.DataSetProvider.GetDataFileSummaries().Select(x => new CheckableViewModel<IDataFileSummary>(x.Name, x, true)));
            // Null is passed because the study-design handler ignores its argument and only calls
            // LoadData.
            HandleMessage(null as StudyDesignChangedMessage);
        }

        protected override void HandleMessage(ViewerFilterChangedMessage message)
        {
            base.HandleMessage(message);
            LoadData();
        }

        protected override void FilterValuesChanged()
        {
            base.FilterValuesChanged();
            LoadData();
        }

        private void InitCommands()
        {
        }
        
        /// <summary>
        /// Does nothing until a provider exists. Otherwise a new load starts without cancelling an
        /// earlier one; _proteoformLoadVersion keeps a stale load from changing the selection.
        /// </summary>
        private void LoadData()
        {
            if (Provider == null)
            {
                return;
            }
            
            Proteoforms = new NotifyTaskCompletion<ICollectionView>(UpdateProteoforms());
        }

        /// <summary>
        /// Builds the columns in this order: id, record number, accession, one column per score
        /// type, Q-value when available, and mass. It runs on the calling thread before the
        /// background query, so the headers change before the rows arrive.
        /// </summary>
        private void BuildProteoformDataGridColumns(IList<IScoreType> scoreTypes)
        {
            ProteoformDataGridColumns.Clear();

            DataGridColumnUtility.AddIdColumn(ProteoformDataGridColumns, nameof(ProteoformCentricInfo.ProteoformId));
            DataGridColumnUtility.AddTextColumn(ProteoformDataGridColumns, "PFR", nameof(ProteoformCentricInfo.ProteoformRecordNum), null);
            DataGridColumnUtility.AddTextColumn(ProteoformDataGridColumns, nameof(ProteoformCentricInfo.Accession));

            DataGridColumnUtility.AddScoreTypeColumns(ProteoformDataGridColumns, scoreTypes);

            if (HasFalseDiscoveryEstimates)
            {
                // The g2 format shows two significant digits, so 0.000123 displays as 0.00012. The
                // n2 format on mass gives two decimals, so 12345.678 shows as 12,345.68 under an
                // en-US culture.
                DataGridColumnUtility.AddTextColumn(ProteoformDataGridColumns, "Q-value", nameof(ProteoformCentricInfo.GlobalQValue), "g2");
            }

            DataGridColumnUtility.AddTextColumn(ProteoformDataGridColumns, "Mass", nameof(ProteoformCentricInfo.Mass), "n2");
        }

        /// <summary>
        /// Hit columns are the score types, then an optional Q-value, then the data file name. The
        /// same score list used for the query keeps the columns aligned with the row values.
        /// </summary>
        private void BuildHitDataGridColumns(IList<IScoreType> scoreTypes)
        {
            HitDataGridColumns.Clear();

            DataGridColumnUtility.AddScoreTypeColumns(HitDataGridColumns, scoreTypes);

            if (HasFalseDiscoveryEstimates)
            {
                DataGridColumnUtility.AddTextColumn(HitDataGridColumns, "Q-value", nameof(ProteoformMinimalInfo.GlobalQValue), "g2");
            }

            DataGridColumnUtility.AddTextColumn(HitDataGridColumns, "Data File", nameof(ProteoformMinimalInfo.DataFileName), null);
        }

        protected void ClearAll()
        {
        }

        /// <summary>
        /// Only a positive record number changes the address. The setter maps a null selection to
        /// 0, so in that case the previous address stays.
        /// </summary>
        private void UpdateUniProtBrowser(int proteoformRecordNum)
        {
            if (proteoformRecordNum > 0)
            {
                ProteoformRepositoryUrl = string.Format("http://repository.topdownproteomics.org/proteoforms/{0}", proteoformRecordNum);
            }
        }

        private async Task<ICollectionView> UpdateProteoforms()
        {
            // The version is captured before any await, so the comparisons after the background
            // work tell whether another load started in the meantime.
            int loadVersion = ++_proteoformLoadVersion;
            try
            {
                IsLoadingProteoforms = true;

                // Score types are gathered once and shared by the column builder and the provider
                // query, so the columns and the scores stay in the same order.
                var scoreTypes = GetScoreTypes();
                BuildProteoformDataGridColumns(scoreTypes);

                // Querying, wrapping in a default view and filtering all happen off the calling
                // thread. No refresh is requested because the view is newly created.
                var view = await Task.Run(() =>
                {
                    var proteoformList = new ObservableCollection<ProteoformCentricInfo>(Provider.GetAllProteoforms(GetSelectedDataFileIds(), GetSelectedResultSetIds(), scoreTypes, SelectedFdrCutoff.Value));
                    var proteoformView = CollectionViewSource.GetDefaultView(proteoformList);
                    ApplyProteoformFilter(proteoformView, false);

                    return proteoformView;
                });

                // A superseded load still returns its view to its own task wrapper, but it does
                // not touch the selection.
                if (loadVersion != _proteoformLoadVersion)
                {
                    return view;
                }

                // Selecting the first row starts the hit load through the SelectedProteoformResult
                // setter. With an empty list this is null, and no hit load starts.
                SelectedProteoformResult = (view.SourceCollection as ObservableCollection<ProteoformCentricInfo>).FirstOrDefault();

                return view;
            }
            finally
            {
                // Only the newest load clears the flag, so an older load finishing late does not
                // hide the indicator of a newer one still running.
                if (loadVersion == _proteoformLoadVersion)
                {
                    IsLoadingProteoforms = false;
                }
            }
        }

        /// <summary>
        /// The background lambda reads SelectedProteoformResult when it runs, not when UpdateHits
        /// is called. The try/finally clears IsLoadingHits even if the provider throws.
        /// </summary>
        private async Task<ICollectionView> UpdateHits()
        {
            try
            {
                IsLoadingHits = true;

                var scoreTypes = GetScoreTypes();
                BuildHitDataGridColumns(scoreTypes);
                var view = await Task.Run(() =>
                    CollectionViewSource.GetDefaultView(new ObservableCollection<ProteoformMinimalInfo>(Provider.GetProteoformSummaries(
                        SelectedProteoformResult.ProteoformId, GetSelectedDataFileIds(), GetSelectedResultSetIds(), scoreTypes, SelectedFdrCutoff.Value))));

                // Setting the first hit builds the hit explorer and sends the hit-context message.
                // An empty hit list gives null, which removes the explorer.
                SelectedProteoformHit = (view.SourceCollection as ObservableCollection<ProteoformMinimalInfo>).FirstOrDefault();

                return view;
            }
            finally
            {
                IsLoadingHits = false;
            }
        }

        /// <summary>
        /// A fresh explorer is built for each selected hit. Its proteoform result is fetched by hit
        /// id and wrapped with the provider's core information.
        /// </summary>
        private void UpdateHitExplorer(int hitId)
        {
            HitExplorerViewModel = new HitExplorerViewModel(Provider, HasFalseDiscoveryEstimates)
            {
                SelectedProteoformResult = new ProteoformInfoViewModel(Provider.GetProteoformResult(hitId), Provider.CoreInformationProvider)
            };
        }

        /// <summary>
        /// Only checked entries are included, and ids keep the order of DataFiles. The same applies
        /// to result sets below.
        /// </summary>
        private ICollection<int> GetSelectedDataFileIds()
        {
            return DataFiles.Where(x => x.IsChecked).Select(y => y.Value.Id).ToList();
        }

        private IList<int> GetSelectedResultSetIds()
        {
            return ResultSets.Where(x => x.IsChecked).Select(y => y.Value.Id).ToList();
        }

        /// <summary>
        /// Collects the union of visible score types over checked result sets, using
        /// ScoreVisibilityFlags[i] for ScoreTypes[i], then sorts the result by Id. Example: set A
        /// has types 1 and 2 with flags true and false, and set B has types 2 and 3 with both flags
        /// true. The result is 1, 2, 3, with duplicates removed by the HashSet. Each flags list
        /// must be at least as long as its types list.
        /// </summary>
        private IList<IScoreType> GetScoreTypes()
        {
            var scoreTypes = new HashSet<IScoreType>();

            foreach (var resultSet in ResultSets.Where(x => x.IsChecked))
            {
                for (int i = 0; i < resultSet.Value.ScoreTypes.Count; i++)
                {
                    if (resultSet.Value.ScoreVisibilityFlags[i])
                    {
                        scoreTypes.Add(resultSet.Value.ScoreTypes[i]);
                    }
                }
            }

            return scoreTypes.OrderBy(x => x.Id).ToList();
        }

        /// <summary>
        /// Text that parses as an integer matches only that exact record number, so "1234" matches
        /// record 1234. Any other text matches accessions that start with it, ignoring case, so
        /// "p0" matches "P0A7". shouldRefresh is false only for views built in the background.
        /// </summary>
        private void ApplyProteoformFilter(ICollectionView view, bool shouldRefresh)
        {
            if (!string.IsNullOrEmpty(_searchText))
            {
                int proteoformRecordNum = 0;
                if (int.TryParse(_searchText, out proteoformRecordNum))
                {
                    view.Filter = w => (w as ProteoformCentricInfo).ProteoformRecordNum == proteoformRecordNum;
                }
                else
                {
                    // This lambda reads the _searchText field each time it is evaluated, whereas
                    // the numeric branch captures its parsed local value.
                    view.Filter = w => (w as ProteoformCentricInfo).Accession.StartsWith(_searchText, StringComparison.InvariantCultureIgnoreCase);
                }

                if (shouldRefresh)
                {
                    view.Refresh();
                }
            }
            else if (view.Filter != null)
            {
                view.Filter = null;
                if (shouldRefresh)
                {
                    view.Refresh();
                }
            }
        }

        public ObservableCollection<DataGridColumn> ProteoformDataGridColumns
        {
            get
            {
                return _proteoformDataGridColumns;
            }

            set
            {
                if (_proteoformDataGridColumns == value)
                {
                    return;
                }

                _proteoformDataGridColumns = value;
                RaisePropertyChanged(ProteoformDataGridColumnsPropertyName);
            }
        }

        public ObservableCollection<DataGridColumn> HitDataGridColumns
        {
            get
            {
                return _hitDataGridColumns;
            }

            set
            {
                if (_hitDataGridColumns == value)
                {
                    return;
                }

                _hitDataGridColumns = value;
                RaisePropertyChanged(HitDataGridColumnsPropertyName);
            }
        }

        public bool IsLoadingProteoforms
        {
            get
            {
                return _isLoadingProteoforms;
            }

            set
            {
                if (_isLoadingProteoforms == value)
                {
                    return;
                }

                _isLoadingProteoforms = value;
                RaisePropertyChanged(IsLoadingProteoformsPropertyName);
            }
        }

        public bool IsLoadingHits
        {
            get
            {
                return _isLoadingHits;
            }

            set
            {
                if (_isLoadingHits == value)
                {
                    return;
                }
                _isLoadingHits = value;
                RaisePropertyChanged(IsLoadingHitsPropertyName);
            }
        }

        public NotifyTaskCompletion<ICollectionView> Proteoforms
        {
            get
            {
                return _proteoforms;
            }

            set
            {
                if (_proteoforms == value)
                {
                    return;
                }

                _proteoforms = value;
                RaisePropertyChanged(ProteoformsPropertyName);
            }
        }

        public HitExplorerViewModel HitExplorerViewModel
        {
            get
            {
                return _hitExplorerViewModel;
            }

            set
            {
                if (_hitExplorerViewModel == value)
                {
                    return;
                }

                _hitExplorerViewModel = value;
                RaisePropertyChanged(HitExplorerViewModelPropertyName);
            }
        }

        public ProteoformCentricInfo SelectedProteoformResult
        {
            get
            {
                return _selectedProteoformResult;
            }

            set
            {
                if (_selectedProteoformResult == value)
                {
                    return;
                }

                _selectedProteoformResult = value;
                RaisePropertyChanged(SelectedProteoformResultPropertyName);

                // A null selection is passed on as 0, which UpdateUniProtBrowser ignores.
                UpdateUniProtBrowser(_selectedProteoformResult?.ProteoformRecordNum ?? 0);

                if (value != null)
                {
                    // Each non-null selection starts a new hit load and replaces AllProteoforms
                    // with its task.
                    AllProteoforms = new NotifyTaskCompletion<ICollectionView>(UpdateHits());
                }
            }
        }

        public NotifyTaskCompletion<ICollectionView> AllProteoforms
        {
            get
            {
                return _allProteoforms;
            }

            set
            {
                if (_allProteoforms == value)
                {
                    return;
                }

                _allProteoforms = value;
                RaisePropertyChanged(AllProteoformsPropertyName);
            }
        }

        public ProteoformMinimalInfo SelectedProteoformHit
        {
            get
            {
                return _selectedProteoformHit;
            }

            set
            {
                if (_selectedProteoformHit == value)
                {
                    return;
                }

                _selectedProteoformHit = value;
                RaisePropertyChanged(SelectedProteoformHitPropertyName);

                if (value != null)
                {
                    // The explorer is built before the message is sent because the message carries
                    // the explorer's SelectedProteoformResult.
                    UpdateHitExplorer(_selectedProteoformHit.HitId);

                    // The message goes through the default messenger, not through the viewer that
                    // this class registered with.
                    Messenger.Default.Send(new HitContextChangedMessage(HitExplorerViewModel.SelectedProteoformResult, value.HitId));
                }
                else
                {
                    HitExplorerViewModel = null;
                }
            }
        }

        public string ProteoformRepositoryUrl
        {
            get
            {
                return _proteoformRepositoryUrl;
            }

            set
            {
                if (_proteoformRepositoryUrl == value)
                {
                    return;
                }

                _proteoformRepositoryUrl = value;
                RaisePropertyChanged(ProteoformRepositoryUrlPropertyName);
            }
        }

        public ObservableCollection<IHitHandler> HitHandlers
        {
            get
            {
                return _hitHandlers;
            }

            set
            {
                if (_hitHandlers == value)
                {
                    return;
                }

                _hitHandlers = value;
                RaisePropertyChanged(HitHandlersPropertyName);
            }
        }

        public const string HitHandlersPropertyName = "HitHandlers";
        private ObservableCollection<IHitHandler> _hitHandlers = null;

        public string SearchText
        {
            get
            {
                return _searchText;
            }

            set
            {
                if (_searchText == value)
                {
                    return;
                }

                _searchText = value;
                RaisePropertyChanged(SearchTextPropertyName);

                // The filter is applied to the current view only once it has loaded. A load still
                // running picks up the new text itself when it calls ApplyProteoformFilter.
                if (Proteoforms != null && Proteoforms.IsCompleted)
                {
                    ApplyProteoformFilter(Proteoforms.Result, true);
                }
            }
        }

        public const string SearchTextPropertyName = "SearchText";
        private string _searchText = null;

        /// <summary>
        /// Replaced on each project open. A load reads IsChecked when it starts, but this class
        /// starts no load when a checkbox is toggled.
        /// </summary>
        public ObservableCollection<CheckableViewModel<IResultSetSummary>> ResultSets
        {
            get
            {
                return _resultSets;
            }

            set
            {
                if (_resultSets == value)
                {
                    return;
                }

                _resultSets = value;
                RaisePropertyChanged(ResultSetsPropertyName);
            }
        }

        public const string ResultSetsPropertyName = "ResultSets";

        private ObservableCollection<CheckableViewModel<IResultSetSummary>> _resultSets = null;

        public ObservableCollection<CheckableViewModel<IDataFileSummary>> DataFiles
        {
            get
            {
                return _dataFiles;
            }

            set
            {
                if (_dataFiles == value)
                {
                    return;
                }

                _dataFiles = value;
                RaisePropertyChanged(DataFilesPropertyName);
            }
        }

        public const string DataFilesPropertyName = "DataFiles";

        private ObservableCollection<CheckableViewModel<IDataFileSummary>> _dataFiles = null;

        /// <summary>
        /// Joins the terms with the fixed separator text, adds the taxon id to the query, and
        /// downloads the page synchronously; any WebClient exception reaches the caller. It returns
        /// the text captured between name="item and " checked for each match in document order, so
        /// name="item42" checked yields 42.
        /// </summary>
        private IEnumerable<string> GetInternalProteinIds(IEnumerable<string> terms, int taxonId)
        {
            var multipleInputItems = string.Join("%250d", terms);
            string urlWithTerms = $"http://string-db.org/newstring_cgi/show_network_section.pl?chemicalmode=-1&interactive=yes&limit=0&minprotchem=0&network_flavor=evidence&required_score=400&targetmode=proteins&userId=YOUR_USER_ID&multiple_input_type=multi_identifier&multiple_input_items={multipleInputItems}&multi_input=1&have_user_input=1&input_query_species={taxonId}";

            var client = new WebClient();
            var data = client.DownloadString(urlWithTerms);

            List<string> intProts = new List<string>();
            
            foreach (Match m in Regex.Matches(data, @"name=""item(.*?)"" checked"))
            {
                intProts.Add(m.Groups[1].Value);
            }

            return intProts;
        }

        private string CreateFinalUrl(IEnumerable<string> ids)
        {
            // Each id becomes item{id}=on, joined with ampersands. For example, ids 42 and 7
            // become item42=on&item7=on. The species value is fixed in the returned string, not
            // taken from a parameter.
            string manualIdsString = string.Join("&", ids.Select(x => $"item{x}=on"));

            return $"http://string-db.org/newstring_cgi/show_network_section.pl?chemicalmode=-1&input_query_species=4932&interactive=yes&internal_call=1&limit=0&minprotchem=0&network_flavor=evidence&required_score=400&targetmode=proteins&userId=YOUR_USER_ID&input_query_species=4932&multi_input=1&" + manualIdsString;
        }

    }
}
