/*
 * Drives a drill-down viewer for search results: protein entries, then the isoforms of the chosen
 * entry, the proteoforms of the chosen isoform, and the hits of the chosen proteoform. Each
 * selection setter starts the next level's query on a background thread through Task.Run, wraps it
 * in a NotifyTaskCompletion for binding, and on completion selects the first row, which cascades
 * one level further down. Opening a project builds check-box lists of result sets and data files
 * whose checked flags shape every query and the grid columns. Options, study design, filter and
 * cutoff changes all funnel into LoadData, which rebuilds from the entry level. Entry loads carry
 * a version number, and proteoform loads compare isoform ids, so a slower earlier load cannot
 * overwrite the selection or loading flag of a newer one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using OxyPlot;
using TopDown.Chemistry;
using TopDown.FragmentMap;
using TopDown.InstrumentData;
using TopDown.Interfaces;
using TopDown.ResultReport;
using TopDown.Tools;
using TopDown.Viewer.Shared.HitHandlers;
using TopDown.Viewer.Shared.Messages;
using TopDown.Viewer.Shared.Viewers;
using TopDown.Windows;
using System.Net;
using System.Text.RegularExpressions;

namespace TopDown.Viewer.Shared.ViewModel
{
    /// <summary>
    /// View model behind the result-centric viewer: it owns the selection chain, the three sets of
    /// grid columns and the commands that the row buttons call.
    /// </summary>
    public class ResultCentricViewerViewModel : ViewerViewModelBase
    {
        /// <summary>
        /// Hit handlers must exist before any command runs, because ViewSpectraAux calls Single()
        /// on them; the data loads only start later, when a project-opened message arrives.
        /// </summary>
        public ResultCentricViewerViewModel(IViewer viewer)
            :
            base(viewer)
        {
            InitializeHitHandlers();
            InitCommands();

            // The column collections are created once here and never replaced; the Build methods
            // only Clear and Add, so a view bound to these instances sees every rebuild.
            EntryDataGridColumns = new ObservableCollection<DataGridColumn>();
            IsoformDataGridColumns = new ObservableCollection<DataGridColumn>();
            HitDataGridColumns = new ObservableCollection<DataGridColumn>();

            // Options and study-design changes are routed to the two private HandleMessage
            // overloads, chosen by message type.
            viewer.Register<OptionsChangedMessage>(this, HandleMessage);
            viewer.Register<StudyDesignChangedMessage>(this, HandleMessage);
        }

        /// <summary>
        /// The message content is never read; any options change reloads every level from the
        /// entries down.
        /// </summary>
        private void HandleMessage(OptionsChangedMessage message)
        {
            // The reload is queued on the UI dispatcher so the options handler returns at once.
            Application.Current.Dispatcher.BeginInvoke((Action)LoadData);
        }

        /// <summary>
        /// Ignores its argument, so a null message is accepted; ProjectOpened relies on this to
        /// start the first load.
        /// </summary>
        private void HandleMessage(StudyDesignChangedMessage message)
        {
            LoadData();
        }

        /// <summary>
        /// FDR availability is stored before the hit explorer is built and before the first load,
        /// since the column builders and UpdateEntries branch on HasFalseDiscoveryEstimates.
        /// </summary>
        protected override void HandleMessage(ProjectOpenedMessage message)
        {
            base.HandleMessage(message);

            HasFalseDiscoveryEstimates = message.DataSetProvider.HasFalseDiscoveryEstimates();

            HitExplorerViewModel =
                new HitExplorerViewModel(message.DataSetProvider, HasFalseDiscoveryEstimates);

            // Each result set and data file is wrapped for a check box; the checked flags are read
            // later by GetSelectedResultSetIds, GetSelectedDataFileIds and GetScoreTypes.
            ResultSets =
                new ObservableCollection<CheckableViewModel<IResultSetSummary>>(
                    message.DataSetProvider.GetResultSets()
                        .Select(x => new CheckableViewModel<IResultSetSummary>(x.Name, x, true)));
            DataFiles =
                new ObservableCollection<CheckableViewModel<IDataFileSummary>>(
                    message.DataSetProvider.GetDataFileSummaries()
                        .Select(x => new CheckableViewModel<IDataFileSummary>(x.Name, x, true)));

            // The cast to StudyDesignChangedMessage selects that overload, so opening a project
            // ends in LoadData, after both check lists exist.
            HandleMessage((StudyDesignChangedMessage)null);
        }

        /// <summary>
        /// Base handling runs first, then the whole entry chain is reloaded under the changed
        /// filter.
        /// </summary>
        protected override void HandleMessage(ViewerFilterChangedMessage message)
        {
            base.HandleMessage(message);

            LoadData();
        }

        /// <summary>
        /// Same order as the filter message: base update first, then a full reload through
        /// LoadData.
        /// </summary>
        protected override void FilterValuesChanged()
        {
            base.FilterValuesChanged();

            LoadData();
        }

        #region Commands

        /// <summary>
        /// Both row commands take an int because the button CommandParameter is bound to the row's
        /// HitId in BuildHitDataGridColumns.
        /// </summary>
        private void InitCommands()
        {
            RunHitHandlerCommand = new RelayCommand<IHitHandler>(RunHitHandler);
            ViewSpectraCommand = new RelayCommand<int>(ViewSpectraAux);

            FragmentMapCommand = new RelayCommand<int>(FragmentMapAux);
        }

        #endregion

        #region Hit Handling

        /// <summary>
        /// Exactly one handler is registered; ViewSpectraAux calls Single() on this collection,
        /// which throws if it holds zero handlers or more than one.
        /// </summary>
        private void InitializeHitHandlers()
        {
            HitHandlers = new ObservableCollection<IHitHandler>
                              {
                                  new HitValidatorHitHandler()
                              };
        }

        public RelayCommand<IHitHandler> RunHitHandlerCommand { get; private set; }

        /// <summary>
        /// Uses the hit id stored on the selected proteoform itself, not a grid row; it does
        /// nothing while no proteoform is selected.
        /// </summary>
        private void RunHitHandler(IHitHandler handler)
        {
            if (SelectedProteoformResult == null)
                return;

            handler.HandleHit(Provider, SelectedProteoformResult, SelectedProteoformResult.ResultInfo.HitId);
        }

        public RelayCommand<int> ViewSpectraCommand { get; private set; }

        /// <summary>
        /// The hit id comes from the clicked row, while the selected proteoform is passed as
        /// context, so a row's spectra open against the current proteoform selection.
        /// </summary>
        private void ViewSpectraAux(int hitId)
        {
            if (SelectedProteoformResult == null)
                return;

            HitHandlers.Single().HandleHit(Provider, SelectedProteoformResult, hitId);
        }

        public RelayCommand<int> FragmentMapCommand { get; private set; }

        /// <summary>
        /// Builds a separate HitExplorerViewModel whose proteoform is fetched fresh from the
        /// provider by the row's hit id, so the dialog does not depend on the current selection
        /// beyond the null check.
        /// </summary>
        private void FragmentMapAux(int hitId)
        {
            if (SelectedProteoformResult == null)
                return;
            var viewModel =
                new HitExplorerViewModel(Provider, true)
                    {
                        SelectedProteoformResult =
                            new ProteoformInfoViewModel(Provider.GetProteoformResult(hitId), Provider.CoreInformationProvider)
                    };
            var fragmentMapDialog =
                new TopDown.Viewer.Shared.Dialogs.FragmentMapDialog { DataContext = viewModel };
            // Show returns at once and leaves the dialog non-modal, so several fragment maps can
            // be open side by side.
            fragmentMapDialog.Show();
        }
        #endregion

        #region Convenience Methods

        /// <summary>
        /// Loads entry level data.
        /// </summary>
        private void LoadData()
        {
            // Provider is null until a project is open, and every query below dereferences it.
            if (Provider == null)
                return;

            // Each call wraps a fresh UpdateEntries task; earlier tasks are not cancelled, and the
            // version check inside UpdateEntries keeps them from touching the selection when they
            // finish late.
            SearchResultSummary = new NotifyTaskCompletion<ICollectionView>(UpdateEntries());

        }

        #endregion

        #region DataGrid Columns

        /// <summary>
        /// Rebuilt before every entry load because the result-set columns follow the current
        /// ResultSets, and the Q-value column is added only when FDR estimates exist.
        /// </summary>
        private void BuildEntryDataGridColumns()
        {
            EntryDataGridColumns.Clear();
            DataGridColumnUtility.AddIdColumn(EntryDataGridColumns);
            DataGridColumnUtility.AddTextColumn(EntryDataGridColumns, "Accession");
            DataGridColumnUtility.AddDescriptionColumn(EntryDataGridColumns);
            DataGridColumnUtility.AddResultSetColumns(EntryDataGridColumns, ResultSets);
            if (HasFalseDiscoveryEstimates)
            {
                DataGridColumnUtility.AddTextColumn(EntryDataGridColumns, "Q-value", "GlobalQValue", "g2");
            }
        }

        /// <summary>
        /// Same shape as the entry columns, but the id binds to IsoformId and a length column reads
        /// Sequence.Length from each row.
        /// </summary>
        private void BuildIsoformDataGridColumns()
        {
            IsoformDataGridColumns.Clear();
            DataGridColumnUtility.AddIdColumn(IsoformDataGridColumns, "IsoformId");
            DataGridColumnUtility.AddTextColumn(IsoformDataGridColumns, "Length", "Sequence.Length");
            DataGridColumnUtility.AddDescriptionColumn(IsoformDataGridColumns);
            DataGridColumnUtility.AddTextColumn(IsoformDataGridColumns, "Accession", "AccessionNumber");
            DataGridColumnUtility.AddResultSetColumns(IsoformDataGridColumns, ResultSets);
            if (HasFalseDiscoveryEstimates)
            {
                DataGridColumnUtility.AddTextColumn(IsoformDataGridColumns, "Q-value", "GlobalQValue", "g2");
            }
        }

        /// <summary>
        /// Assembles the hit grid in code: an Actions template column holding a horizontal panel
        /// with two 16 by 16 icon buttons, then score, Q-value and data-file columns.
        /// </summary>
        private void BuildHitDataGridColumns()
        {

            HitDataGridColumns.Clear();

            var spectraButtonPanel = new FrameworkElementFactory(typeof(StackPanel));
            spectraButtonPanel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

            var spectraIconFactory = new FrameworkElementFactory(typeof(Image));
            spectraIconFactory.SetValue(FrameworkElement.HeightProperty, 16.0);
            spectraIconFactory.SetValue(FrameworkElement.WidthProperty, 16.0);
            spectraIconFactory.SetValue(Image.SourceProperty, new BitmapImage(new Uri("pack://application:,,,/TopDown.Viewer.Shared;component/Images/eye22.png")));
            var spectraButtonFactory = new FrameworkElementFactory(typeof(Button));
            // The style comes from application resources; the as cast gives null when the key is
            // missing or not a Style.
            spectraButtonFactory.SetValue(FrameworkElement.StyleProperty, Application.Current.Resources["wsMinMaxButtonStyle"] as Style);
            spectraButtonFactory.SetValue(FrameworkElement.ToolTipProperty, "View Spectra");
            // Each row's DataContext is a hit row, not this view model, so the command is looked
            // up on the DataContext of the nearest TabControl ancestor.
            spectraButtonFactory.SetBinding(Button.CommandProperty, new Binding("DataContext.ViewSpectraCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(TabControl), 1)
            });
            // The row's HitId becomes the hitId argument of ViewSpectraAux.
            spectraButtonFactory.SetBinding(Button.CommandParameterProperty, new Binding("HitId"));
            spectraButtonFactory.AppendChild(spectraIconFactory);

            spectraButtonPanel.AppendChild(spectraButtonFactory);

            var mapIconFactory = new FrameworkElementFactory(typeof(Image));
            mapIconFactory.SetValue(FrameworkElement.HeightProperty, 16.0);
            mapIconFactory.SetValue(FrameworkElement.WidthProperty, 16.0);
            mapIconFactory.SetValue(Image.SourceProperty, new BitmapImage(new Uri("pack://application:,,,/TopDown.Viewer.Shared;component/Images/ZoomNeutral_16xlG.png")));
            var mapButtonFactory = new FrameworkElementFactory(typeof(Button));
            mapButtonFactory.SetValue(FrameworkElement.StyleProperty, Application.Current.Resources["wsMinMaxButtonStyle"] as Style);
            mapButtonFactory.SetValue(FrameworkElement.ToolTipProperty, "View Fragment Map");
            // Found the same way as the spectra command, through the nearest TabControl ancestor.
            mapButtonFactory.SetBinding(Button.CommandProperty, new Binding("DataContext.FragmentMapCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(TabControl), 1)
            });
            // The row's HitId becomes the hitId argument of FragmentMapAux.
            mapButtonFactory.SetBinding(Button.CommandParameterProperty, new Binding("HitId"));
            mapButtonFactory.AppendChild(mapIconFactory);

            spectraButtonPanel.AppendChild(mapButtonFactory);

            // One DataTemplate built from the panel factory serves every row; resizing is turned
            // off for this column.
            var spectraButtonColumn = new DataGridTemplateColumn()
            {
                Header = "Actions",
                CanUserResize = false,
                CellTemplate = new DataTemplate { VisualTree = spectraButtonPanel }
            };

            HitDataGridColumns.Add(spectraButtonColumn);
            // Score columns follow GetScoreTypes, so they change with the checked result sets and
            // their visibility flags.
            DataGridColumnUtility.AddScoreTypeColumns(HitDataGridColumns, GetScoreTypes());
            if (HasFalseDiscoveryEstimates)
            {
                DataGridColumnUtility.AddTextColumn(HitDataGridColumns, "Q-value", "GlobalQValue", "g2");
            }
            DataGridColumnUtility.AddTextColumn(HitDataGridColumns, "Data File", "DataFileName");
        }

        #endregion

        #region Database Queries

        /// <summary>
        /// Returns null when no data file is unchecked, which includes an empty list; otherwise it
        /// returns the checked ids. With three files and two checked it returns those two ids; with
        /// all three checked it returns null; with none checked it returns an empty list.
        /// </summary>
        private ICollection<int> GetSelectedDataFileIds()
        {
            if (!DataFiles.Any(x => !x.IsChecked))
                return null;

            return new List<int>(
                DataFiles.Where(x => x.IsChecked).Select(y => y.Value.Id));
        }

        /// <summary>
        /// Unlike the data-file query, this never returns null: it gives the ids of the checked
        /// sets, possibly none.
        /// </summary>
        private IList<int> GetSelectedResultSetIds()
        {
            return ResultSets.Where(x => x.IsChecked).Select(y => y.Value.Id).ToArray();
        }

        /// <summary>
        /// Unions, over the checked result sets, each score type whose flag at the same index is
        /// true; the HashSet drops duplicates under the type's equality, and the result is sorted
        /// by Id. Example: set A with types 1 and 2 and flags true and false, plus set B with types
        /// 2 and 3 and both flags true, gives 1, 2, 3.
        /// </summary>
        private IList<IScoreType> GetScoreTypes()
        {
            var output = new HashSet<IScoreType>();

            foreach (var resultSet in ResultSets.Where(x => x.IsChecked))
            {
                for (var i = 0; i < resultSet.Value.ScoreTypes.Count; i++)
                {
                    // Indexes the flags with the score-type index, so ScoreVisibilityFlags must be
                    // at least as long as ScoreTypes.
                    if (resultSet.Value.ScoreVisibilityFlags[i])
                        output.Add(resultSet.Value.ScoreTypes[i]);
                }
            }
            return output.OrderBy(x => x.Id).ToList();
        }

        /// <summary>
        /// Drops the entry view and both lower levels before a reload; the selected entry and the
        /// hit view keep their values.
        /// </summary>
        protected void ClearAll()
        {
            SearchResultSummary = null;
            ClearIsoforms();
        }

        /// <summary>
        /// Clears both lower-level views; SelectedIsoform and CurrentIsoformId keep their values.
        /// </summary>
        private void ClearIsoforms()
        {
            Isoforms = null;
            Proteoforms = null;
        }

        #endregion
        #region Custom Tasks

        /// <summary>
        /// Keeps an entry when its accession starts with the search text, ignoring case, or when
        /// its description contains the text, with case counted. Example: "p12" keeps accession
        /// "P12345". The predicate reads the field on each evaluation, so later text changes apply
        /// on the next refresh.
        /// </summary>
        private void ApplyEntryFilter(ICollectionView view, bool shouldRefresh)
        {
            if (!string.IsNullOrEmpty(_searchText))
            {
                view.Filter =
                    w =>
                        (w as ProteinEntryResultInfo).Accession.StartsWith(_searchText, StringComparison.InvariantCultureIgnoreCase) ||
                        (w as ProteinEntryResultInfo).Description.Contains(_searchText);
                // Callers pass false for a view that is not yet bound and true when the bound view
                // must be refreshed now.
                if (shouldRefresh)
                    view.Refresh();
            }
            else if (view.Filter != null)
            {
                view.Filter = null;
                if (shouldRefresh)
                    view.Refresh();
            }
        }

        /// <summary>
        /// Loads the entry level. With FDR estimates it queries with the visible score types and
        /// the FDR cutoff; without them it sorts by one score type of the first checked result set,
        /// and with no set checked the view stays null and null is returned.
        /// </summary>
        private async Task<ICollectionView> UpdateEntries()
        {
            ICollectionView view = null;
            // Each call takes a new number. If load 1 is still running when load 2 starts, load 1
            // sees 1 against 2 when it finishes, so it neither selects a row nor clears
            // IsLoadingEntries; load 2 does both.
            int loadVersion = ++_entryLoadVersion;

            try
            {
                IsLoadingEntries = true;
                // Clearing first empties the lower levels at once, so rows from the previous load
                // are not shown while the new one runs.
                ClearAll();
                BuildEntryDataGridColumns();
                // Score types are read on the calling thread before Task.Run; the selected-id
                // helpers, by contrast, run inside the lambda on the worker thread.
                var scoreTypes = GetScoreTypes();
                if (HasFalseDiscoveryEstimates)
                {
                    var newView =
                        await Task.Run(
                            () =>
                                CollectionViewSource.GetDefaultView(
                                    new ObservableCollection<ProteinEntryResultInfo>(
                                        Provider.GetResultSummary(GetSelectedDataFileIds(), GetSelectedResultSetIds(),
                                            scoreTypes, SelectedFdrCutoff.Value).Results)));
                    view = newView;
                }
                else
                {
                    var firstChecked = ResultSets.FirstOrDefault(x => x.IsChecked);
                    if (firstChecked != null)
                    {
                        // Takes the id of the score type at DecoyScoreIndex. Example: score type
                        // ids 5, 7, 9 with DecoyScoreIndex 1 give sortId 7.
                        var sortId = firstChecked.Value.ScoreTypes[firstChecked.Value.DecoyScoreIndex].Id;
                        var newView =
                            await Task.Run(
                                () =>
                                    CollectionViewSource.GetDefaultView(
                                        new ObservableCollection<ProteinEntryResultInfo>(
                                            Provider.GetResultSummary(GetSelectedDataFileIds(),
                                                GetSelectedResultSetIds(), sortId).Results)));
                        view = newView;
                    }
                }
                // The current search text is applied without a refresh, so the first binding
                // already sees the filtered rows.
                if (view != null)
                    ApplyEntryFilter(view, false);

                // The "as" cast yields null for a null view or another source type, and in that
                // case, or when a newer load has started since, the selection is left alone.
                var source = view?.SourceCollection as ObservableCollection<ProteinEntryResultInfo>;
                if (source != null && loadVersion == _entryLoadVersion)
                    SelectedProteinEntryResult = source.FirstOrDefault();
            }
            finally
            {
                // A newer load owns the flag, so only the latest call resets it.
                if (loadVersion == _entryLoadVersion)
                    IsLoadingEntries = false;
            }
            return view;
        }

        /// <summary>
        /// Loads the isoforms of one entry and selects the first; selecting it starts the
        /// proteoform load through the SelectedIsoform setter.
        /// </summary>
        private async Task<ICollectionView> UpdateIsoforms(int proteinEntryId)
        {
            BuildIsoformDataGridColumns();
            var scoreTypes = GetScoreTypes();
            var results =
                await
                    Task.Run(
                        () =>
                            CollectionViewSource.GetDefaultView(new ObservableCollection<IsoformResultInfo>(Provider.GetIsoformResultSummary(proteinEntryId, GetSelectedDataFileIds(), GetSelectedResultSetIds(), scoreTypes, SelectedFdrCutoff.Value, HasFalseDiscoveryEstimates))));
            var source = (ObservableCollection<IsoformResultInfo>)results.SourceCollection;
            // Selects only when the first row belongs to the requested entry. Example: entry 42
            // with a first row whose EntryId is 42 selects that row; an empty result clears both
            // lower levels.
            if (source.Count > 0 && source[0].EntryId == proteinEntryId)
            {
                SelectedIsoform = source[0];
                // Set only in this branch; after a clear it keeps its previous value.
                HasMultipleIsoforms = source.Count > 1;
            }
            else
            {
                ClearIsoforms();
            }
            return results;
        }

        /// <summary>
        /// Runs the query with CurrentIsoformId, read inside the lambda, and afterwards compares it
        /// with the id the call was made for. Selecting isoform 3 and then 4 while 3 is loading
        /// makes the load for 3 return null.
        /// </summary>
        private async Task<ICollectionView> UpdateProteoforms(int isoformId)
        {
            if (CurrentIsoformId != null)
            {
                try
                {
                    IsLoadingProteoforms = true;
                    var proteoformsView = await Task.Run(() => CollectionViewSource.GetDefaultView(new ObservableCollection<ProteoformInfoViewModel>(Provider.GetProteoformResultSummary((int)CurrentIsoformId, GetSelectedDataFileIds(), GetSelectedResultSetIds(), SelectedFdrCutoff.Value, HasFalseDiscoveryEstimates).Select(x => new ProteoformInfoViewModel(x, Provider.CoreInformationProvider)))));

                    // A stale result returns null without changing the selected proteoform.
                    if (isoformId != CurrentIsoformId)
                        return null;

                    var results = (ObservableCollection<ProteoformInfoViewModel>)proteoformsView.SourceCollection;

                    // An empty result clears the view but leaves SelectedProteoformResult as it
                    // was.
                    if (results.Count == 0)
                    {
                        Proteoforms = null;
                        return null;
                    }

                    // Setting the selection sends a hit-context message and starts the hit load.
                    SelectedProteoformResult = results.First();
                    return proteoformsView;
                }
                finally
                {
                    // Reset on every path, including the stale and empty returns, so the flag
                    // never stays on after a completed load.
                    IsLoadingProteoforms = false;
                }
            }
            return null;
        }

        /// <summary>
        /// Loads the hit rows of the selected proteoform. SelectedProteoformResult is read inside
        /// the worker lambda, so it must be non-null when the task runs; the setter only starts
        /// this load for a non-null value.
        /// </summary>
        private async Task<ICollectionView> UpdateHits()
        {
            try
            {

                IsLoadingHits = true;
                BuildHitDataGridColumns();
                var scoreTypes = GetScoreTypes();



                var results = await
                    Task.Run(
                            () =>
                                CollectionViewSource.GetDefaultView(
                                    new ObservableCollection<ProteoformMinimalInfo>(Provider.GetProteoformSummaries(
                                        SelectedProteoformResult.ResultInfo.ProteoformId, GetSelectedDataFileIds(),
                                        GetSelectedResultSetIds(), scoreTypes, SelectedFdrCutoff.Value))));

                return results;
            }
            finally
            {
                // Reset in finally, so a failing query still clears the loading flag before the
                // exception reaches the task.
                IsLoadingHits = false;
            }
        }

        /// <summary>
        /// Updates both browser addresses only while a UniProt tab is active; the SelectedTabIndex
        /// setter calls this again on a tab switch, so the addresses catch up when the tab opens.
        /// An empty accession leaves the previous addresses in place.
        /// </summary>
        private void UpdateUniProtBrowser(string accession)
        {
            if (string.IsNullOrEmpty(accession))
                return;
            if (SelectedTabIndex == (int)InformationTabs.UniProtText || SelectedTabIndex == (int)InformationTabs.UniProtXml)
            {
                UniProtEntryUrl = @"http://www.uniprot.org/uniprot/" + accession;
                // Second address for the same accession: the flat-text form with a .txt suffix.
                UniProtEntryFlatUrl = $"http://www.uniprot.org/uniprot/{accession}.txt";
            }
        }

        #endregion

        #region Observable Properties

        #region IsWorking

        /// <summary>
        /// The <see cref="IsWorking" /> property's name.
        /// </summary>
        public const string IsWorkingPropertyName = "IsWorking";

        private bool _isWorking = false;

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

            // Only this class and derived classes can set it; each setter in this region returns
            // early on an equal value, so PropertyChanged fires only on a real change.
            protected set
            {
                if (_isWorking == value)
                    return;

                _isWorking = value;
                RaisePropertyChanged(IsWorkingPropertyName);
            }
        }

        #endregion

        /// <summary>
        /// Written by the SelectedIsoform setter before each proteoform load and read by
        /// UpdateProteoforms to drop stale results; the public setter means an outside write also
        /// affects that check.
        /// </summary>
        public int? CurrentIsoformId { get; set; }

        public ICollection<int> CurrentDataFileIds { get; protected set; }

        #region HasFalseDiscoveryEstimates

        /// <summary>
        /// The <see cref="HasFalseDiscoveryEstimates" /> property's name.
        /// </summary>
        public const string HasFalseDiscoveryEstimatesPropertyName = "HasFalseDiscoveryEstimates";

        private bool _hasFalseDiscoveryEstimates = false;

        /// <summary>
        /// Sets and gets the HasFalseDiscoveryEstimates property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool HasFalseDiscoveryEstimates
        {
            get
            {
                return _hasFalseDiscoveryEstimates;
            }

            // Set on project open; a change does not rebuild columns by itself, since the columns
            // are rebuilt only when the next load runs.
            set
            {
                if (_hasFalseDiscoveryEstimates == value)
                    return;

                _hasFalseDiscoveryEstimates = value;
                RaisePropertyChanged(HasFalseDiscoveryEstimatesPropertyName);
            }
        }

        #endregion

        #region HitExplorerViewModel

        /// <summary>
        /// The <see cref="HitExplorerViewModel" /> property's name.
        /// </summary>
        public const string HitExplorerViewModelPropertyName = "HitExplorerViewModel";

        /// <summary>
        /// Null until a project opens; the SelectedProteoformResult setter writes into it without a
        /// null check, so no proteoform can be selected before then.
        /// </summary>
        private HitExplorerViewModel _hitExplorerViewModel = null;

        /// <summary>
        /// Sets and gets the HitExplorerViewModel property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public HitExplorerViewModel HitExplorerViewModel
        {
            get
            {
                return _hitExplorerViewModel;
            }

            set
            {
                if (_hitExplorerViewModel == value)
                    return;

                _hitExplorerViewModel = value;
                RaisePropertyChanged(HitExplorerViewModelPropertyName);
            }
        }

        #endregion

        #region EntryDataGridColumns

        /// <summary>
        /// The <see cref="EntryDataGridColumns" /> property's name.
        /// </summary>
        public const string EntryDataGridColumnsPropertyName = "EntryDataGridColumns";

        private ObservableCollection<DataGridColumn> _entryDataGridColumns;

        /// <summary>
        /// Sets and gets the EntryDataGridColumns property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<DataGridColumn> EntryDataGridColumns
        {
            get
            {
                return _entryDataGridColumns;
            }

            set
            {
                if (_entryDataGridColumns == value)
                    return;

                _entryDataGridColumns = value;
                RaisePropertyChanged(EntryDataGridColumnsPropertyName);
            }
        }
        #endregion

        #region IsoformDataGridColumns

        /// <summary>
        /// The <see cref="IsoformDataGridColumns" /> property's name.
        /// </summary>
        public const string IsoformDataGridColumnsPropertyName = "IsoformDataGridColumns";

        private ObservableCollection<DataGridColumn> _isoformDataGridColumns;

        /// <summary>
        /// Sets and gets the IsoformDataGridColumns property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<DataGridColumn> IsoformDataGridColumns
        {
            get
            {
                return _isoformDataGridColumns;
            }

            set
            {
                if (_isoformDataGridColumns == value)
                    return;

                _isoformDataGridColumns = value;
                RaisePropertyChanged(IsoformDataGridColumnsPropertyName);
            }
        }
        #endregion

        #region HitDataGridColumns

        /// <summary>
        /// The <see cref="HitDataGridColumns" /> property's name.
        /// </summary>
        public const string HitDataGridColumnsPropertyName = "HitDataGridColumns";

        private ObservableCollection<DataGridColumn> _hitDataGridColumns;

        /// <summary>
        /// Sets and gets the HitDataGridColumns property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<DataGridColumn> HitDataGridColumns
        {
            get
            {
                return _hitDataGridColumns;
            }

            set
            {
                if (_hitDataGridColumns == value)
                    return;

                _hitDataGridColumns = value;
                RaisePropertyChanged(HitDataGridColumnsPropertyName);
            }
        }
        #endregion

        #region IsLoadingEntries

        /// <summary>
        /// The <see cref="IsLoadingEntries" /> property's name.
        /// </summary>
        public const string IsLoadingEntriesPropertyName = "IsLoadingEntries";

        private bool _isLoadingEntries = false;
        /// <summary>
        /// Counter compared by UpdateEntries at its end; only equality matters, so its absolute
        /// value carries no meaning.
        /// </summary>
        private int _entryLoadVersion = 0;

        /// <summary>
        /// Sets and gets the IsLoadingEntries property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsLoadingEntries
        {
            get
            {
                return _isLoadingEntries;
            }

            set
            {
                if (_isLoadingEntries == value)
                    return;

                _isLoadingEntries = value;
                RaisePropertyChanged(IsLoadingEntriesPropertyName);
            }
        }

        #endregion

        #region IsLoadingProteoforms

        /// <summary>
        /// The <see cref="IsLoadingProteoforms" /> property's name.
        /// </summary>
        public const string IsLoadingProteoformsPropertyName = "IsLoadingProteoforms";

        private bool _isLoadingProteoforms = false;

        /// <summary>
        /// Sets and gets the IsLoadingProteoforms property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsLoadingProteoforms
        {
            get
            {
                return _isLoadingProteoforms;
            }

            set
            {
                if (_isLoadingProteoforms == value)
                    return;

                _isLoadingProteoforms = value;
                RaisePropertyChanged(IsLoadingProteoformsPropertyName);
            }
        }

        #endregion

        #region IsLoadingHits

        /// <summary>
        /// The <see cref="IsLoadingHits" /> property's name.
        /// </summary>
        public const string IsLoadingHitsPropertyName = "IsLoadingHits";

        private bool _isLoadingHits = false;

        /// <summary>
        /// Sets and gets the IsLoadingHits property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsLoadingHits
        {
            get
            {
                return _isLoadingHits;
            }

            set
            {
                if (_isLoadingHits == value)
                    return;

                _isLoadingHits = value;
                RaisePropertyChanged(IsLoadingHitsPropertyName);
            }
        }

        #endregion

        #region SearchResultSummary

        /// <summary>
        /// The <see cref="SearchResultSummary" /> property's name.
        /// </summary>
        public const string SearchResultSummaryPropertyName = "SearchResultSummary";

        /// <summary>
        /// Wraps the running or finished entry load; SearchText checks IsCompleted and Result
        /// before filtering through it.
        /// </summary>
        private NotifyTaskCompletion<ICollectionView> _searchResultSummary;

        /// <summary>
        /// Sets and gets the SearchResultSummary property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public NotifyTaskCompletion<ICollectionView> SearchResultSummary
        {
            get
            {
                return _searchResultSummary;
            }

            set
            {
                if (_searchResultSummary == value)
                    return;

                _searchResultSummary = value;
                RaisePropertyChanged(SearchResultSummaryPropertyName);
            }
        }

        #endregion

        #region SelectedResult

        /// <summary>
        /// The <see cref="SelectedProteinEntryResult" /> property's name.
        /// </summary>
        public const string SelectedProteinEntryResultPropertyName = "SelectedProteinEntryResult";

        private ProteinEntryResultInfo _selectedProteinEntryResult = null;

        /// <summary>
        /// Sets and gets the SelectedProteinEntryResult property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ProteinEntryResultInfo SelectedProteinEntryResult
        {
            get
            {
                return _selectedProteinEntryResult;
            }

            set
            {
                if (_selectedProteinEntryResult == value)
                    return;

                _selectedProteinEntryResult = value;
                RaisePropertyChanged(SelectedProteinEntryResultPropertyName);

                // A null entry leaves the isoform and proteoform views as they are; a non-null one
                // starts the isoform load and refreshes the UniProt addresses.
                if (value != null)
                {
                    Isoforms = new NotifyTaskCompletion<ICollectionView>(UpdateIsoforms(value.Id));
                    UpdateUniProtBrowser(value.Accession);
                }
            }
        }

        #endregion

        #region ProteoformEntryResults

        /// <summary>
        /// The <see cref="Isoforms" /> property's name.
        /// </summary>
        public const string IsoformsPropertyName = "Isoforms";

        private NotifyTaskCompletion<ICollectionView> _isoforms;

        /// <summary>
        /// Sets and gets the Isoforms property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public NotifyTaskCompletion<ICollectionView> Isoforms
        {
            get
            {
                return _isoforms;
            }

            set
            {
                // object.Equals handles null on either side, so clearing to null from null raises
                // nothing.
                if (Equals(_isoforms, value))
                    return;

                _isoforms = value;
                RaisePropertyChanged(IsoformsPropertyName);
            }
        }
        #endregion

        #region HasMultipleProteoforms

        /// <summary>
        /// The <see cref="HasMultipleIsoforms" /> property's name.
        /// </summary>
        public const string HasMultipleIsoformsPropertyName = "HasMultipleIsoforms";

        private bool _hasMultipleIsoforms = false;

        /// <summary>
        /// Sets and gets the HasMultipleIsoforms property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool HasMultipleIsoforms
        {
            get
            {
                return _hasMultipleIsoforms;
            }

            set
            {
                if (_hasMultipleIsoforms == value)
                    return;

                _hasMultipleIsoforms = value;
                RaisePropertyChanged(HasMultipleIsoformsPropertyName);
            }
        }

        #endregion

        #region SelectedIsoform

        /// <summary>
        /// The <see cref="SelectedIsoform" /> property's name.
        /// </summary>
        public const string SelectedIsoformPropertyName = "SelectedIsoform";

        private IsoformResultInfo _selectedIsoform = null;

        /// <summary>
        /// Sets and gets the SelectedIsoform property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public IsoformResultInfo SelectedIsoform
        {
            get
            {
                return _selectedIsoform;
            }

            set
            {
                if (_selectedIsoform == value)
                    return;

                _selectedIsoform = value;
                RaisePropertyChanged(SelectedIsoformPropertyName);
                // The id is stored before the load starts, so UpdateProteoforms compares against
                // the newest selection; a null isoform clears the view but leaves CurrentIsoformId
                // unchanged.
                if (value != null)
                {
                    CurrentIsoformId = value.IsoformId;
                    Proteoforms = new NotifyTaskCompletion<ICollectionView>(UpdateProteoforms(value.IsoformId));
                }
                else
                    Proteoforms = null;
            }
        }

        #endregion

        #region CutoffAtProteoformLevel

        /// <summary>
        /// The <see cref="CutoffAtProteoformLevel" /> property's name.
        /// </summary>
        public const string CutoffAtProteoformLevelPropertyName = "CutoffAtProteoformLevel";

        private bool _cutoffAtProteoformLevel = false;

        /// <summary>
        /// Sets and gets the CutoffAtProteoformLevel property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool CutoffAtProteoformLevel
        {
            get
            {
                return _cutoffAtProteoformLevel;
            }

            set
            {
                if (_cutoffAtProteoformLevel == value)
                    return;

                _cutoffAtProteoformLevel = value;
                RaisePropertyChanged(CutoffAtProteoformLevelPropertyName);

                // Any toggle reloads every level from the entries down.
                LoadData();
            }
        }

        #endregion

        #region Proteoforms

        /// <summary>
        /// The <see cref="Proteoforms" /> property's name.
        /// </summary>
        public const string ProteoformsPropertyName = "Proteoforms";

        private NotifyTaskCompletion<ICollectionView> _proteoforms;

        /// <summary>
        /// Sets and gets the Proteoforms property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public NotifyTaskCompletion<ICollectionView> Proteoforms
        {
            get { return _proteoforms; }

            set
            {
                if (_proteoforms == value)
                    return;

                _proteoforms = value;
                RaisePropertyChanged(ProteoformsPropertyName);
            }
        }

        #endregion

        #region SelectedProteoformResult

        /// <summary>
        /// The <see cref="SelectedProteoformResult" /> property's name.
        /// </summary>
        public const string SelectedProteoformResultPropertyName = "SelectedProteoformResult";

        private ProteoformInfoViewModel _selectedProteoformResult = null;

        /// <summary>
        /// Sets and gets the SelectedProteoformResult property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ProteoformInfoViewModel SelectedProteoformResult
        {
            get
            {
                return _selectedProteoformResult;
            }

            set
            {
                if (_selectedProteoformResult == value)
                    return;

                _selectedProteoformResult = value;
                RaisePropertyChanged(SelectedProteoformResultPropertyName);
                // Written for null too, so the hit explorer is cleared along with this selection.
                HitExplorerViewModel.SelectedProteoformResult = value;
                if (value != null)
                {
                    // The context message carries the proteoform's own hit id; picking a hit row
                    // later sends another message with that row's HitId.
                    Messenger.Default.Send(new HitContextChangedMessage(value, value.ResultInfo.HitId));
                    // Each selection replaces the wrapper; an earlier hit load is not cancelled,
                    // and its result lands only in the wrapper that was replaced.
                    AllProteoforms = new NotifyTaskCompletion<ICollectionView>(UpdateHits());
                }
            }
        }

        #endregion

        #region AllProteoforms

        /// <summary>
        /// The <see cref="AllProteoforms" /> property's name.
        /// </summary>
        public const string AllProteoformsPropertyName = "AllProteoforms";

        private NotifyTaskCompletion<ICollectionView> _allProteoforms;



        /// <summary>
        /// Sets and gets the AllProteoforms property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public NotifyTaskCompletion<ICollectionView> AllProteoforms
        {
            get { return _allProteoforms; }

            set
            {
                if (_allProteoforms == value)
                    return;

                _allProteoforms = value;
                RaisePropertyChanged(AllProteoformsPropertyName);
            }
        }

        #endregion

        #region SelectedProteoformHit

        /// <summary>
        /// The <see cref="SelectedProteoformHit" /> property's name.
        /// </summary>
        public const string SelectedProteoformHitPropertyName = "SelectedProteoformHit";

        private ProteoformMinimalInfo _selectedProteoformHit = null;

        /// <summary>
        /// Sets and gets the SelectedProteoformHit property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ProteoformMinimalInfo SelectedProteoformHit
        {
            get
            {
                return _selectedProteoformHit;
            }

            set
            {
                if (_selectedProteoformHit == value)
                    return;

                _selectedProteoformHit = value;
                RaisePropertyChanged(SelectedProteoformHitPropertyName);
                // A null hit sends nothing, so the last hit context stays in effect.
                if (value != null)
                    Messenger.Default.Send(new HitContextChangedMessage(SelectedProteoformResult, value.HitId));
            }
        }

        #endregion

        #region SelectedTabIndex

        /// <summary>
        /// The <see cref="SelectedTabIndex" /> property's name.
        /// </summary>
        public const string SelectedTabIndexPropertyName = "SelectedTabIndex";

        private int _selectedTabIndex = 0;

        /// <summary>
        /// Sets and gets the SelectedTabIndex property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set
            {
                if (_selectedTabIndex == value)
                    return;

                _selectedTabIndex = value;
                RaisePropertyChanged(SelectedTabIndexPropertyName);

                // The null-conditional passes null when no entry is selected, and
                // UpdateUniProtBrowser then returns without changes.
                UpdateUniProtBrowser(SelectedProteinEntryResult?.Accession);
            }
        }

        #endregion

        #region UniProtEntryUrl

        /// <summary>
        /// The <see cref="UniProtEntryUrl" /> property's name.
        /// </summary>
        public const string UniProtEntryUrlPropertyName = "UniProtEntryUrl";

        private string _uniProtEntryUrl;

        /// <summary>
        /// Sets and gets the UniProtEntryUrl property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string UniProtEntryUrl
        {
            get { return _uniProtEntryUrl; }
            set
            {
                if (_uniProtEntryUrl == value)
                    return;

                _uniProtEntryUrl = value;
                RaisePropertyChanged(UniProtEntryUrlPropertyName);
            }
        }

        #endregion

        #region UniProtEntryFlatUrl

        /// <summary>
        /// The <see cref="UniProtEntryFlatUrl" /> property's name.
        /// </summary>
        public const string UniProtEntryFlatUrlPropertyName = "UniProtEntryFlatUrl";

        private string _uniProtEntryFlatUrl;

        /// <summary>
        /// Sets and gets the UniProtEntryFlatUrl property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string UniProtEntryFlatUrl
        {
            get { return _uniProtEntryFlatUrl; }
            set
            {
                if (_uniProtEntryFlatUrl == value)
                    return;

                _uniProtEntryFlatUrl = value;
                RaisePropertyChanged(UniProtEntryFlatUrlPropertyName);
            }
        }

        #endregion

        #region SearchText

        /// <summary>
        /// The <see cref="SearchText" /> property's name.
        /// </summary>
        public const string SearchTextPropertyName = "SearchText";

        private string _searchText;

        /// <summary>
        /// Sets and gets the SearchText property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                if (_searchText == value)
                    return;

                _searchText = value;
                RaisePropertyChanged(SearchTextPropertyName);

                // The filter is applied at once only to a completed, non-null entry view; a load
                // still running picks up the new text itself, since UpdateEntries calls
                // ApplyEntryFilter before returning.
                if (SearchResultSummary != null && SearchResultSummary.IsCompleted && SearchResultSummary.Result != null)
                    ApplyEntryFilter(SearchResultSummary.Result, true);
            }
        }

        #endregion

        #region HitHandlers

        /// <summary>
        /// The <see cref="HitHandlers" /> property's name.
        /// </summary>
        public const string HitHandlersPropertyName = "HitHandlers";

        private ObservableCollection<IHitHandler> _hitHandlers;

        /// <summary>
        /// Sets and gets the HitHandlers property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<IHitHandler> HitHandlers
        {
            get
            {
                return _hitHandlers;
            }

            set
            {
                if (_hitHandlers == value)
                    return;

                _hitHandlers = value;
                RaisePropertyChanged(HitHandlersPropertyName);
            }
        }

        #endregion

        #region ResultSets

        /// <summary>
        /// The <see cref="ResultSets" /> property's name.
        /// </summary>
        public const string ResultSetsPropertyName = "ResultSets";

        /// <summary>
        /// Replaced on each project open; nothing in this class listens to IsChecked changes on the
        /// items, so the flags take effect when the next load runs.
        /// </summary>
        private ObservableCollection<CheckableViewModel<IResultSetSummary>> _resultSets;

        /// <summary>
        /// Sets and gets the ResultSets property.
        /// Changes to that property's value raise the PropertyChanged event. 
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
                    return;

                _resultSets = value;
                RaisePropertyChanged(ResultSetsPropertyName);
            }
        }

        #endregion

        #region DataFiles

        /// <summary>
        /// The <see cref="DataFiles" /> property's name.
        /// </summary>
        public const string DataFilesPropertyName = "DataFiles";

        /// <summary>
        /// Same as ResultSets: filled on project open and read through GetSelectedDataFileIds by
        /// every query.
        /// </summary>
        private ObservableCollection<CheckableViewModel<IDataFileSummary>> _dataFiles = null;

        /// <summary>
        /// Sets and gets the DataFiles property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<CheckableViewModel<IDataFileSummary>> DataFiles
        {
            get
            {
                return _dataFiles;
            }

            set
            {
                if (_dataFiles == value)
                    return;

                _dataFiles = value;
                RaisePropertyChanged(DataFilesPropertyName);
            }
        }

        #endregion

        #endregion


        #region Unused methods

        private IEnumerable<string> GetInternalProteinIds(IEnumerable<string> terms, int taxonId)
        {
            var multi_input_items = string.Join("%250d", terms);
            var queryString = $"http://string-db.org/newstring_cgi/show_network_section.pl?chemicalmode=-1&interactive=yes&limit=0&minprotchem=0&network_flavor=evidence&required_score=400&targetmode=proteins&userId=USER_ID&multiple_input_type=multi_identifier&multiple_input_items={multi_input_items}&multi_input=1&have_user_input=1&input_query_species={taxonId}";
            var client = new WebClient();
            var htmlCode = client.DownloadString(queryString);

            var ids = new List<string>();
            foreach (
                Match m in
                Regex.Matches(htmlCode, "name=\"item(.*?)\" checked"))
            {
                ids.Add(m.Groups[1].Value);
            }

            return ids;
        }

        private string CreateFinalUrl(IEnumerable<string> ids)
        {
            var termString = string.Join("&", ids.Select(x => $"item{x}=on"));

            return
                @"http://string-db.org/newstring_cgi/show_network_section.pl?chemicalmode=-1&input_query_species=4932&interactive=yes&internal_call=1&limit=0&minprotchem=0&network_flavor=evidence&required_score=400&targetmode=proteins&userId=USER_ID&input_query_species=4932&multi_input=1&" +
                termString;
        }
        #endregion
    }
}
