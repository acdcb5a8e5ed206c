/*
 * Plots score distributions for one result set: a histogram of decoy scores, a fitted gamma curve
 * over it, and optionally forward-hit histograms split by q-value at the selected FDR cutoff.
 * Opening a project fills the aggregation-level and result-set choices. Changing the FDR cutoff,
 * aggregation level, result set or forward toggle, or receiving a study-design message, calls
 * LoadData. LoadData copies the current selections and runs the fetch, fit and binning on a worker
 * task, one load at a time. The shared PlotModel is rebuilt on that task, and a pending-load
 * counter keeps IsWorking true until every queued load has finished.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using MathNet.Numerics.Distributions;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using TopDown.ResultReport;
using TopDown.Results;
using TopDown.Tools;
using TopDown.Viewer.Shared.Messages;
using TopDown.Viewer.Shared.Viewers;

namespace TopDown.Viewer.Shared.ViewModel
{
	public class StatsViewModel : ViewerViewModelBase
	{
		public const string IsWorkingPropertyName = "IsWorking";
		private bool _isWorking;

		public const string PlotModelPropertyName = "PlotModel";
		private PlotModel _plotModel;

		public const string AggregationLevelsPropertyName = "AggregationLevels";
		private ObservableCollection<AggregationLevelViewModel> _aggregationLevels;

		public const string SelectedAggregationLevelPropertyName = "SelectedAggregationLevel";
		private AggregationLevelViewModel _selectedAggregationLevel;

		public const string ResultSetSummariesPropertyName = "ResultSetSummaries";
		private ObservableCollection<IResultSetSummary> _resultSetSummaries;

		public const string SelectedResultSetSummaryPropertyName = "SelectedResultSetSummary";
		private IResultSetSummary _selectedResultSetSummary;

		public const string ShowForwardDistributionsPropertyName = "ShowForwardDistributions";
		private bool _showForwardDistributions = true;

		/// <summary>
		/// Held for a whole load, so only one load fetches data and rebuilds the shared PlotModel
		/// at a time.
		/// </summary>
		private readonly object _loadLock = new object();
		/// <summary>
		/// Guards _pendingLoads and IsWorking, which both the calling thread and worker tasks
		/// change.
		/// </summary>
		private readonly object _busyLock = new object();
		/// <summary>
		/// Number of loads started but not yet finished; IsWorking goes false only when this drops
		/// back to 0.
		/// </summary>
		private int _pendingLoads;

		public StatsViewModel(IViewer viewer)
			: base(viewer)
		{
			if (IsInDesignMode)
			{
				LoadDesignTimeData();
			}

			// The base constructor has already registered the filter and project handlers and
			// picked the 1% FDR default. LoadData returns early until both collections below exist
			// and have a selection.
			viewer.Register<StudyDesignChangedMessage>(this, HandleMessage);
			AggregationLevels = new ObservableCollection<AggregationLevelViewModel>();
			ResultSetSummaries = new ObservableCollection<IResultSetSummary>();
			InitCommands();
		}

		private void LoadDesignTimeData() { }

		private void InitCommands() { }

		#region Event Handler

		protected override void HandleMessage(ProjectOpenedMessage message)
		{
			// The base handler sets Provider first, and GetResultSets below depends on it.
			base.HandleMessage(message);

			// Clear nulls both selections, so the assignments below count as changes and raise
			// their notifications.
			Clear();
			AggregationLevels.Clear();
			AggregationLevels.AddRange(new[]
			{
				new AggregationLevelViewModel("Protein Entry", AggregationLevel.ProteinEntry),
				new AggregationLevelViewModel("Isoform", AggregationLevel.Isoform),
				new AggregationLevelViewModel("Proteoform", AggregationLevel.Proteoform),
				new AggregationLevelViewModel("Hit", AggregationLevel.Hit)
			});
			// Index 2 is Proteoform. This triggers LoadData, but it returns at once because no
			// result set is selected yet.
			SelectedAggregationLevel = AggregationLevels[2];

			ResultSetSummaries.Clear();
			ResultSetSummaries.AddRange(Provider.GetResultSets());
			// This assignment starts the first real load. If the provider returns no result sets,
			// indexing [0] throws.
			SelectedResultSetSummary = ResultSetSummaries[0];
		}

		private void HandleMessage(StudyDesignChangedMessage message)
		{
			// When a new study design comes in...
			LoadData();
		}

		protected override void HandleMessage(ViewerFilterChangedMessage message)
		{
			// The base handler updates SelectedFdrCutoff first, so the load below uses the new
			// cutoff.
			base.HandleMessage(message);

			LoadData();
		}

		#endregion

		private void Clear()
		{
			AggregationLevels.Clear();
			SelectedAggregationLevel = null;
			ResultSetSummaries.Clear();
			SelectedResultSetSummary = null;
		}

		#region Properties

		public bool IsWorking
		{
			get { return _isWorking; }
			protected set
			{
				if (_isWorking == value)
				{
					return;
				}

				_isWorking = value;
				RaisePropertyChanged(IsWorkingPropertyName);
			}
		}

		public PlotModel PlotModel
		{
			get { return _plotModel; }
			set
			{
				if (_plotModel == value)
				{
					return;
				}

				_plotModel = value;
				RaisePropertyChanged(PlotModelPropertyName);
			}
		}

		public ObservableCollection<AggregationLevelViewModel> AggregationLevels
		{
			get { return _aggregationLevels; }
			set
			{
				if (_aggregationLevels == value)
				{
					return;
				}

				_aggregationLevels = value;
				RaisePropertyChanged(AggregationLevelsPropertyName);
			}
		}

		public AggregationLevelViewModel SelectedAggregationLevel
		{
			get { return _selectedAggregationLevel; }
			set
			{
				if (_selectedAggregationLevel == value)
				{
					return;
				}

				_selectedAggregationLevel = value;
				RaisePropertyChanged(SelectedAggregationLevelPropertyName);
				// Each of these selection setters reloads the plot, but only when the value
				// actually changed.
				LoadData();
			}
		}

		public ObservableCollection<IResultSetSummary> ResultSetSummaries
		{
			get { return _resultSetSummaries; }
			set
			{
				if (_resultSetSummaries == value)
				{
					return;
				}

				_resultSetSummaries = value;
				RaisePropertyChanged(ResultSetSummariesPropertyName);
			}
		}

		public IResultSetSummary SelectedResultSetSummary
		{
			get { return _selectedResultSetSummary; }
			set
			{
				if (_selectedResultSetSummary == value)
				{
					return;
				}

				_selectedResultSetSummary = value;
				RaisePropertyChanged(SelectedResultSetSummaryPropertyName);
				LoadData();
			}
		}

		public bool ShowForwardDistributions
		{
			get { return _showForwardDistributions; }
			set
			{
				if (_showForwardDistributions == value)
				{
					return;
				}

				_showForwardDistributions = value;
				RaisePropertyChanged(ShowForwardDistributionsPropertyName);
				LoadData();
			}
		}

		#endregion

		#region Plot

		private void LoadData()
		{
			// A load needs all three selections. This is the normal case during startup and right
			// after Clear.
			if (SelectedFdrCutoff == null || SelectedAggregationLevel == null || SelectedResultSetSummary == null)
			{
				return;
			}

			// The values are copied on the calling thread, so a selection that changes while the
			// task runs does not affect this load. The change starts its own load instead.
			var level = SelectedAggregationLevel.Value;
			var resultSetId = SelectedResultSetSummary.Id;
			var fdrCutoff = SelectedFdrCutoff.Value;
			bool showForward = ShowForwardDistributions;

			lock (_busyLock)
			{
				// The count goes up before the task starts, so IsWorking cannot flicker to false
				// between two overlapping loads.
				_pendingLoads++;
				IsWorking = true;
			}
			// The fetch, fit and binning run on a worker task, one load at a time. IsWorking stays
			// true until the last pending plot has been rebuilt.
			Task.Factory.StartNew(() =>
			{
				lock (_loadLock)
				{
					FalseDiscoveryRateData fdrData = Provider.GetFalseDiscoveryRateData(level, resultSetId);

					Tuple<IList<double>, IList<double>> histogramForward = null;
					if (showForward)
					{
						// Forward hits go into 40 bins of width 1, which matches the score axis
						// range of -0.5 to 40.5.
						histogramForward = HistogramForward(fdrData.ForwardScores, 40, fdrCutoff);
					}

					Gamma gamma = FitGamma(fdrData.DecoyScores);
					const int binCount = 40;
					// Decoy scores go into bins of width 0.1 over the range 0 to 40, so 400 bins.
					// Scores of 40 or more go into the last bin.
					IList<double> histogramDecoy = Histogram(fdrData.DecoyScores, 0.1, binCount, binCount);
					// The density is sampled every 0.1 from 0 to 40 and scaled by count × 0.1, the
					// bin width, so the curve is in expected hits per bin. For example, 2,000
					// decoys with density 0.05 give 10 per bin, directly comparable with the decoy
					// histogram.
					ICollection<DataPoint> decoyFit = SampleGamma(gamma, 0, binCount, 0.1, fdrData.DecoyScores.Count * 0.1);

					// This runs on the worker task while _loadLock is held.
					LoadPlotData(histogramDecoy, decoyFit, histogramForward);
				}

				// The count is decremented after _loadLock is released, so IsWorking goes false
				// only when the last queued load has drawn its plot.
				lock (_busyLock)
				{
					_pendingLoads--;
					if (_pendingLoads == 0)
					{
						IsWorking = false;
					}
				}
			});
		}

		private void LoadPlotData(IList<double> decoyHistogram, IEnumerable<DataPoint> decoyFit, Tuple<IList<double>, IList<double>> forwardHistograms)
		{
			// The existing PlotModel is reused and emptied rather than replaced, so a binding to
			// it sees new series without a PlotModel change notification.
			if (PlotModel == null)
			{
				PlotModel = new PlotModel();
			}
			else
			{
				PlotModel.Axes.Clear();
				PlotModel.Series.Clear();
			}

			var decoyHistogramSeries = new LinearBarSeries { Title = "Decoy Histogram", FillColor = OxyColor.Parse("#B366BC"), YAxisKey = "decoyCount" };
			PlotModel.Series.Add(decoyHistogramSeries);

			// Both decoy series use the "decoyCount" key, which ties them to the left axis defined
			// below.
			var decoyFitSeries = new LineSeries { Title = "Decoy Fit", StrokeThickness = 3.0, Color = OxyColors.Red, YAxisKey = "decoyCount" };
			PlotModel.Series.Add(decoyFitSeries);

			// maxDecoy covers both the fit and the histogram, so the left axis limit fits
			// whichever is taller.
			double maxDecoy = 0.0, maxForward = 0.0;
			foreach (DataPoint point in decoyFit)
			{
				decoyFitSeries.Points.Add(point);
				if (point.Y > maxDecoy) maxDecoy = point.Y;
			}
			for (int i = 0; i < decoyHistogram.Count; i++)
			{
				// Decoy bin i holds scores in the range ((i-1)·0.1, i·0.1], so it is drawn at x =
				// i/10 on the same score scale as the forward bins.
				decoyHistogramSeries.Points.Add(new DataPoint(i / 10.0, decoyHistogram[i]));
				if (decoyHistogram[i] > maxDecoy) maxDecoy = decoyHistogram[i];
			}

			// The -0.5 and 40.5 limits give half a bin of margin around forward bins 0 to 39 and
			// decoy points 0 to 39.9.
			var scoreAxis = new LinearAxis
			{
				Title = "Score",
				AbsoluteMinimum = -0.5,
				AbsoluteMaximum = 40.5,
				Position = AxisPosition.Bottom
			};
			PlotModel.Axes.Add(scoreAxis);

			var decoyCountAxis = new LinearAxis
			{
				Key = "decoyCount",
				Title = "Decoy Counts",
				AbsoluteMinimum = 0.0,
				AbsoluteMaximum = maxDecoy,
				MinimumPadding = 0.0,
				Position = AxisPosition.Left
			};
			PlotModel.Axes.Add(decoyCountAxis);

			// The forward series and the right-hand axis exist only when LoadData built forward
			// histograms, meaning ShowForwardDistributions was true.
			if (forwardHistograms != null)
			{
				var forwardHistogramBadSeries = new LinearBarSeries { Title = "Forward Histogram (Bad)", FillColor = OxyColor.Parse("#800090"), YAxisKey = "forwardCount" };
				PlotModel.Series.Add(forwardHistogramBadSeries);
				var forwardHistogramGoodSeries = new LinearBarSeries { Title = "Forward Histogram (Good)", FillColor = OxyColor.Parse("#5A335E"), YAxisKey = "forwardCount" };
				PlotModel.Series.Add(forwardHistogramGoodSeries);

				IList<double> bad = forwardHistograms.Item1;
				IList<double> good = forwardHistograms.Item2;

				for (int i = 0; i < good.Count; i++)
				{
					// Forward bin i holds scores in [i, i+1) and is drawn at integer x = i. The
					// bad and good bars share the x positions.
					forwardHistogramBadSeries.Points.Add(new DataPoint(i, bad[i]));
					forwardHistogramGoodSeries.Points.Add(new DataPoint(i, good[i]));
					if (bad[i] > maxForward) maxForward = bad[i];
					if (good[i] > maxForward) maxForward = good[i];
				}

				var forwardCountAxis = new LinearAxis
				{
					Key = "forwardCount",
					Title = "Forward Counts",
					AbsoluteMinimum = 0.0,
					AbsoluteMaximum = maxForward,
					MaximumPadding = 0.06,
					MinimumPadding = 0.0,
					Position = AxisPosition.Right
				};
				PlotModel.Axes.Add(forwardCountAxis);
			}

			// Passing true makes OxyPlot re-read the series data, not just redraw.
			PlotModel.InvalidatePlot(true);
		}

		/// <summary>
		/// Collects the count, the sum of the values and the sum of their natural logs. MathUtility
		/// uses these to fit the gamma by maximum likelihood, with 1e-10 passed as the tolerance.
		/// </summary>
		private Gamma FitGamma(IEnumerable<double> values)
		{
			int n = 0;
			double sumLn = 0.0, sumLnL = 0.0;
			foreach (double value in values)
			{
				n++;
				sumLn += value;
				sumLnL += Math.Log(value);
			}
			return MathUtility.FitGammaDistributionMaximumLikelihood(sumLn, sumLnL, n, 1e-10);
		}

		private ICollection<DataPoint> SampleGamma(Gamma gamma, double start, double stop, double step, double scale)
		{
			var list = new List<DataPoint>((int)((stop - start) * step));

			double x = start;
			double prev = -1.0;
			// prev starts at -1, so the first density is always kept.
			for (; x <= stop; x += step)
			{
				double y = gamma.Density(x);

				// This cuts us off if the plotted number is already tiny
				if (y < prev && y < 0.00001) break;

				list.Add(new DataPoint(x, y * scale));
				prev = y;
			}

			return list;
		}

		private IList<double> Histogram(IEnumerable<double> values, double binSize, int totalCount, double scoreCutoff)
		{
			// binCount is ceil(totalCount / binSize). For LoadData's arguments, 40 / 0.1 gives
			// 400.
			int binCount = (int)Math.Ceiling(totalCount / binSize);
			int[] bins = new int[binCount];
			foreach (double value in values)
			{
				// Ceiling puts a score of 2.35 in bin 24, and a score of exactly 2.3 in bin 23. A
				// score of 0 lands in bin 0.
				int index = (int)Math.Ceiling(value / binSize);

				// Scores at or above scoreCutoff, or beyond the last bin, are all counted in the
				// last bin.
				if (value >= scoreCutoff || index >= bins.Length)
				{
					bins[bins.Length - 1]++;
				}
				else
				{
					bins[index]++;
				}
			}

			var list = new List<double>(bins.Length);
			for (int i = 0; i < bins.Length; i++)
			{
				list.Add(bins[i]);
			}

			return list;
		}

		private Tuple<IList<double>, IList<double>> HistogramForward(IEnumerable<ForwardHitData> values, int length, double fdrCutoff)
		{
			// The first one is false (bad); the second is true (good)
			double[] bins = new double[length];
			double[] bins2 = new double[length];
			foreach (ForwardHitData value in values)
			{
				// Floor puts a score of 12.7 in bin 12. Any score of length or more goes into the
				// last bin.
				int index = (int)Math.Floor(value.Score);

				// A hit with QValue at or below the cutoff counts as good. For example, q = 0.005
				// is good at the 1% cutoff and bad at the 0.1% cutoff.
				var testBins = value.QValue <= fdrCutoff ? bins2 : bins;
				if (index >= testBins.Length)
				{
					testBins[testBins.Length - 1]++;
				}
				else
				{
					testBins[index]++;
				}
			}

			return new Tuple<IList<double>, IList<double>>(bins, bins2);
		}

		#endregion
	}

	/// <summary>
	/// Pairs a display label with an AggregationLevel for the level picker. Both properties are set
	/// once, in the constructor.
	/// </summary>
	public class AggregationLevelViewModel : ViewModelBase
	{
		public const string NamePropertyName = "Name";
		private string _name;

		public const string ValuePropertyName = "Value";
		private AggregationLevel _value;

		public AggregationLevelViewModel(string name, AggregationLevel level)
		{
			Name = name;
			Value = level;
		}

		public string Name
		{
			get { return _name; }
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

		public AggregationLevel Value
		{
			get { return _value; }
			private set
			{
				if (_value == value)
				{
					return;
				}

				_value = value;
				RaisePropertyChanged(ValuePropertyName);
			}
		}
	}
}
