/*
 * Drives a three-way comparison of result sets for a Venn diagram. When a project opens, it fills
 * the aggregation levels and result sets and selects defaults. Any change to the level, one of the
 * three selections or the viewer filter recomputes the results for each selection. Those results
 * are published through UpdateVennDiagram. A placeholder "(empty)" set at index 0 means "no
 * selection" and yields null results. Two commands take a hit id and open either a spectra view or
 * a fragment map dialog.
 */
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TopDown.Results;
using TopDown.ResultReport;
using TopDown.Reporting;
using TopDown.Viewer.Shared.Dialogs;
using TopDown.Viewer.Shared.HitHandlers;
using TopDown.Viewer.Shared.Tools;
using TopDown.Viewer.Shared.Viewers;

namespace TopDown.Viewer.Shared.ViewModel
{
    public class CompareViewModel : ViewerViewModelBase
    {
        public CompareViewModel(IViewer viewer)
            : base(viewer)
        {
            // Commands are created only at run time; in design mode the command properties stay
            // null.
            if (!IsInDesignMode)
            {
                InitCommands();
            }
        }

        /// <summary>
        /// Collections are built only after the base handler has processed the opened project,
        /// since they are read from Provider.
        /// </summary>
        protected override void HandleMessage(Messages.ProjectOpenedMessage message)
        {
            base.HandleMessage(message);
            InitializeCollections(Provider);
        }

        /// <summary>
        /// A filter change can alter the cutoff, so the diagram is recomputed after the base
        /// handler runs.
        /// </summary>
        protected override void HandleMessage(Messages.ViewerFilterChangedMessage message)
        {
            base.HandleMessage(message);
            this.RaiseUpdateVennDiagram();
        }

        private void InitCommands()
        {
            this.ViewSpectraCommand = new RelayCommand<int>(this.ViewSpectraAux);
            this.FragmentMapCommand = new RelayCommand<int>(this.FragmentMapAux);
        }

        /// <summary>
        /// Rebuilds every list from the provider each time a project opens, then resets every
        /// selection to its first entry.
        /// </summary>
        private void InitializeCollections(Providers.IReadOnlyDataSetProvider provider)
        {
            this.AggregationLevels = new ObservableCollection<ValueWrapperViewModel<AggregationLevel>>()
            {
                new ValueWrapperViewModel<AggregationLevel>("Protein Entry", AggregationLevel.ProteinEntry),
                new ValueWrapperViewModel<AggregationLevel>("Isoform", AggregationLevel.Isoform),
                new ValueWrapperViewModel<AggregationLevel>("Proteoform", AggregationLevel.Proteoform)
            };
            ICollection<IResultSetSummary> resultSummaries = provider.GetResultSets().ToList();
            this.ResultSetSummaries = new ObservableCollection<IResultSetSummary>(resultSummaries);
            // Adds a placeholder set with no hits at position 0. RaiseUpdateVennDiagram compares
            // selections against this exact instance to treat them as empty.
            this.ResultSetSummaries.Insert(0, new ResultSet("(empty)", false, new List<IHitHash>(), new List<IHitHash>(), false, new List<IScoreType>(), 0, 0, new List<bool>()));
            // ResultSetSummaries is assigned before these selections so that
            // RaiseUpdateVennDiagram's null guard passes; each assignment that changes a value
            // raises an update.
            this.SelectedAggregationLevel = this.AggregationLevels[0];
            this.SelectedResultSetSummaryA = this.ResultSetSummaries[0];
            this.SelectedResultSetSummaryB = this.ResultSetSummaries[0];
            this.SelectedResultSetSummaryC = this.ResultSetSummaries[0];
        }

        public RelayCommand<int> ViewSpectraCommand { get; private set; }

        /// <summary>
        /// A missing proteoform result makes the command do nothing. Otherwise the result is
        /// wrapped with the core information provider and passed to the hit validator handler.
        /// </summary>
        private void ViewSpectraAux(int hitId)
        {
            var result = Provider.GetProteoformResult(hitId);
            if (result == null)
                return;
            ((IHitHandler)new HitValidatorHitHandler()).HandleHit(Provider, new ProteoformInfoViewModel(result, Provider.CoreInformationProvider), hitId);
        }

        public RelayCommand<int> FragmentMapCommand { get; private set; }

        /// <summary>
        /// Opens a non-modal fragment map dialog for the hit, preselecting its proteoform; a
        /// missing result again makes this a no-op.
        /// </summary>
        private void FragmentMapAux(int hitId)
        {
            var result = Provider.GetProteoformResult(hitId);
            if (result == null)
                return;
            var viewModel = new HitExplorerViewModel(Provider, true)
            {
                SelectedProteoformResult = new ProteoformInfoViewModel(result, Provider.CoreInformationProvider)
            };
            var dialog = new FragmentMapDialog
            {
                DataContext = viewModel
            };
            dialog.Show();
        }

        /// <summary>
        /// Subscribers receive up to three result lists, one per selection; a null list means that
        /// slot is empty.
        /// </summary>
        public event EventHandler<UpdateVennDiagramEventArgs> UpdateVennDiagram;

        public const string AggregationLevelsPropertyName = "AggregationLevels";
        private ObservableCollection<ValueWrapperViewModel<AggregationLevel>> _aggregationLevels;
        public ObservableCollection<ValueWrapperViewModel<AggregationLevel>> AggregationLevels
        {
            get
            {
                return this._aggregationLevels;
            }
            set
            {
                if (this._aggregationLevels == value) return;
                this._aggregationLevels = value;
                this.RaisePropertyChanged(AggregationLevelsPropertyName);
            }
        }

        public const string SelectedAggregationLevelPropertyName = "SelectedAggregationLevel";
        private ValueWrapperViewModel<AggregationLevel> _selectedAggregationLevel;
        public ValueWrapperViewModel<AggregationLevel> SelectedAggregationLevel
        {
            get
            {
                return this._selectedAggregationLevel;
            }
            // Each of the four selection setters follows this pattern: store, notify, then
            // recompute the diagram.
            set
            {
                if (this._selectedAggregationLevel == value) return;
                this._selectedAggregationLevel = value;
                this.RaisePropertyChanged(SelectedAggregationLevelPropertyName);
                this.RaiseUpdateVennDiagram();
            }
        }

        public const string ResultSetSummariesPropertyName = "ResultSetSummaries";
        private ObservableCollection<IResultSetSummary> _resultSetSummaries;
        public ObservableCollection<IResultSetSummary> ResultSetSummaries
        {
            get
            {
                return this._resultSetSummaries;
            }
            set
            {
                if (this._resultSetSummaries == value) return;
                this._resultSetSummaries = value;
                this.RaisePropertyChanged(ResultSetSummariesPropertyName);
            }
        }

        public const string SelectedResultSetSummaryAPropertyName = "SelectedResultSetSummaryA";
        private IResultSetSummary _selectedResultSetSummaryA;
        public IResultSetSummary SelectedResultSetSummaryA
        {
            get
            {
                return this._selectedResultSetSummaryA;
            }
            set
            {
                if (this._selectedResultSetSummaryA == value) return;
                this._selectedResultSetSummaryA = value;
                this.RaisePropertyChanged(SelectedResultSetSummaryAPropertyName);
                this.RaiseUpdateVennDiagram();
            }
        }

        public const string SelectedResultSetSummaryBPropertyName = "SelectedResultSetSummaryB";
        private IResultSetSummary _selectedResultSetSummaryB;
        public IResultSetSummary SelectedResultSetSummaryB
        {
            get
            {
                return this._selectedResultSetSummaryB;
            }
            set
            {
                if (this._selectedResultSetSummaryB == value) return;
                this._selectedResultSetSummaryB = value;
                this.RaisePropertyChanged(SelectedResultSetSummaryBPropertyName);
                this.RaiseUpdateVennDiagram();
            }
        }

        public const string SelectedResultSetSummaryCPropertyName = "SelectedResultSetSummaryC";
        private IResultSetSummary _selectedResultSetSummaryC;
        public IResultSetSummary SelectedResultSetSummaryC
        {
            get
            {
                return this._selectedResultSetSummaryC;
            }
            set
            {
                if (this._selectedResultSetSummaryC == value) return;
                this._selectedResultSetSummaryC = value;
                this.RaisePropertyChanged(SelectedResultSetSummaryCPropertyName);
                this.RaiseUpdateVennDiagram();
            }
        }

        /// <summary>
        /// Nothing is raised until a handler is subscribed and the cutoff, level and result-set
        /// list exist. Selections left null pass through as null results.
        /// </summary>
        private void RaiseUpdateVennDiagram()
        {
            if (this.UpdateVennDiagram != null && 
                SelectedFdrCutoff!=null && 
                SelectedAggregationLevel != null && 
                ResultSetSummaries != null)
            {
                // Comparison is by reference against the placeholder. With A set to a real set and
                // B and C left on "(empty)", only ResultSummaryA is queried and B and C are null.
                var emptyResultSetSummary = ResultSetSummaries[0];
                var eventArgs = new UpdateVennDiagramEventArgs
                {
                    ResultSummaryA = GetGenericResults(
                        SelectedAggregationLevel.Value,
                        SelectedResultSetSummaryA == emptyResultSetSummary ? null : SelectedResultSetSummaryA,
                        SelectedFdrCutoff),
                    ResultSummaryB = GetGenericResults(
                        SelectedAggregationLevel.Value,
                        SelectedResultSetSummaryB == emptyResultSetSummary ? null : SelectedResultSetSummaryB,
                        SelectedFdrCutoff),
                    ResultSummaryC = GetGenericResults(
                        SelectedAggregationLevel.Value, 
                        SelectedResultSetSummaryC == emptyResultSetSummary ? null : SelectedResultSetSummaryC,
                        SelectedFdrCutoff)
                };
                this.UpdateVennDiagram?.Invoke(this, eventArgs);
            }
        }

        /// <summary>
        /// Queries the provider by the summary's Id at the given level and cutoff value; a null
        /// summary returns null without a query.
        /// </summary>
        private IEnumerable<GenericResultInfo> GetGenericResults(AggregationLevel aggregationLevel, IResultSetSummary summary, ValueWrapperViewModel<double> fdrCutoff)
        {
            if (summary==null)
                return null;
            return this.Provider.GetGenericResults(aggregationLevel, summary.Id, fdrCutoff.Value);
        }
    }
}
