using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.WindowsForms;
using TopDown.Deconvolution;
using TopDown.Tools;
using TopDown.Windows.Controls;
using Color = OxyPlot.OxyColor;
using LinearAxis = OxyPlot.Axes.LinearAxis;
using LineSeries = OxyPlot.Series.LineSeries;
using TextAlign = OxyPlot.HorizontalAlignment;
using VerticalAlign = OxyPlot.VerticalAlignment;

namespace TopDown.Viewer.Shared.Controls
{
    /// <summary>
    /// WPF control that shows an OxyPlot WinForms PlotView through the template's WindowsFormsHost.
    /// Setting Spectrum rebuilds the whole model, Layers adds overlays to it, and VisibleArea zooms
    /// both axes.
    /// </summary>
    public class SpectrumViewer : Control
    {
        public static readonly DependencyProperty PlotModelProperty;

        public static readonly DependencyProperty SpectrumProperty;
        public static readonly DependencyProperty LayersProperty;
        public static readonly DependencyProperty VisibleAreaProperty;

        /// <summary>
        /// The plot view.
        /// </summary>
        private PlotView _plotView;

        /// <summary>
        /// Initializes static members of the <see cref="SpectrumViewer"/> class.
        /// </summary>
        static SpectrumViewer()
        {
            PlotModelProperty = DependencyProperty.Register(
                "PlotModel",
                typeof(PlotModel),
                typeof(SpectrumViewer),
                new PropertyMetadata(null));

            SpectrumProperty = DependencyProperty.Register(
                "Spectrum",
                typeof(IMzSpectrum),
                typeof(SpectrumViewer),
                new PropertyMetadata(null, SpectrumPropertyChanged));

            LayersProperty = DependencyProperty.Register(
                "Layers",
                typeof(ICollection<ILayer>),
                typeof(SpectrumViewer),
                new PropertyMetadata(null, LayersPropertyChanged));

            VisibleAreaProperty = DependencyProperty.Register(
                "VisibleArea",
                typeof(Rect),
                typeof(SpectrumViewer),
                new PropertyMetadata(Rect.Empty, VisibleAreaPropertyChanged));

            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(SpectrumViewer),
                new FrameworkPropertyMetadata(typeof(SpectrumViewer)));
        }

        /// <summary>
        /// The on apply template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template is expected to contain a WindowsFormsHost named formsHost whose child
            // is a PlotView. Every redraw goes through _plotView.
            var host = GetTemplateChild("formsHost") as WindowsFormsHost;
            if (host != null)
            {
                _plotView = host.Child as PlotView;
            }

            // A new model is created each time the template is applied, so later spectra and
            // layers go into this new model.
            this.PlotModel = new PlotModel();
            this.InitializePlotModel(this.PlotModel);

            if (this.Spectrum != null)
            {
                this.LoadPlotModel(this.PlotModel, this.Spectrum);
            }

            if (this.Layers != null)
            {
                foreach (var layer in this.Layers)
                {
                    this.AddLayer(layer);
                }

                this.RaisePlotModelsUpdated();
            }
        }

        internal PlotModel PlotModel
        {
            get
            {
                return (PlotModel)GetValue(PlotModelProperty);
            }

            set
            {
                SetValue(PlotModelProperty, value);
            }
        }

        public IMzSpectrum Spectrum
        {
            get { return (IMzSpectrum)GetValue(SpectrumProperty); }
            set { SetValue(SpectrumProperty, value); }
        }

        /// <summary>
        /// The spectrum property changed.
        /// </summary>
        /// <param name="d">
        /// The d.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void SpectrumPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewer = d as SpectrumViewer;
            // A null spectrum leaves the current plot unchanged.
            if (viewer != null && viewer.PlotModel != null && e.NewValue is IMzSpectrum)
            {
                viewer.LoadPlotModel(viewer.PlotModel, (IMzSpectrum)e.NewValue);
            }
        }

        public ICollection<ILayer> Layers
        {
            get { return (ICollection<ILayer>)GetValue(LayersProperty); }
            set { SetValue(LayersProperty, value); }
        }


        /// <summary>
        /// The layers property changed.
        /// </summary>
        /// <param name="d">
        /// The d.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void LayersPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewer = d as SpectrumViewer;
            if (viewer != null && viewer.PlotModel != null)
            {
                // This runs only when a new collection is assigned. Adding to or removing from the
                // same collection does not redraw. A null collection leaves existing layers in
                // place.
                var layers = e.NewValue as ICollection<ILayer>;
                if (layers != null)
                {
                    // Only scatter series (ion fits) are removed here. Band annotations stay until
                    // the next spectrum load clears Annotations.
                    viewer.ClearLayers();

                    foreach (var layer in layers)
                    {
                        viewer.AddLayer(layer);
                    }

                    viewer.RaisePlotModelsUpdated();
                }
            }
        }

        public Rect VisibleArea
        {
            get { return (Rect)GetValue(VisibleAreaProperty); }
            set { SetValue(VisibleAreaProperty, value); }
        }

        /// <summary>
        /// The visible area property changed.
        /// </summary>
        /// <param name="d">
        /// The d.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void VisibleAreaPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewer = d as SpectrumViewer;
            if (viewer != null)
            {
                viewer.ChangeVisibleArea((Rect)e.NewValue);
            }
        }

        /// <summary>
        /// The initialize plot model.
        /// </summary>
        /// <param name="plotModel">
        /// The plot Model.
        /// </param>
        private void InitializePlotModel(PlotModel plotModel)
        {
            plotModel.IsLegendVisible = false;
            plotModel.Padding = new OxyThickness(0);
            plotModel.PlotAreaBorderColor = Color.Parse("#FF999999");
        }

        /// <summary>
        /// The load plot model.
        /// </summary>
        /// <param name="plotModel">
        /// The plot model.
        /// </param>
        /// <param name="spectrum">
        /// The spectrum.
        /// </param>
        private void LoadPlotModel(PlotModel plotModel, IMzSpectrum spectrum)
        {
            // Series, axes and annotations from earlier spectra or layers are all cleared, so
            // layers have to be applied again after a new spectrum.
            plotModel.Background = OxyColors.Transparent;
            plotModel.PlotAreaBackground = OxyColors.White;
            plotModel.Series.Clear();
            plotModel.Axes.Clear();
            plotModel.Annotations.Clear();

            var peaks = new StemSeries
            {
                Title = "Spectrum",
                LineStyle = LineStyle.Solid,
                StrokeThickness = 2,
                MarkerSize = 3,
                MarkerType = MarkerType.None,
                CanTrackerInterpolatePoints = false,
                InterpolationAlgorithm = null,
                BrokenLineStyle = LineStyle.None,
                Color = OxyColors.Black,
            };

            // Calculate the maximum intensity and add the peaks to the peak series
            var intensityMax = -1.0d;
            var mzDataArray = spectrum.GetMz();
            var intensityDataArray = spectrum.GetIntensity();
            // The m/z and intensity arrays are read by the same index up to spectrum.Length. With
            // no peaks, intensityMax stays at -1.
            for (var i = 0; i < spectrum.Length; i++)
            {
                peaks.Points.Add(new DataPoint(mzDataArray[i], intensityDataArray[i]));
                intensityMax = Math.Max(intensityMax, intensityDataArray[i]);
            }

            // FirstMz and LastMz set the hard limits of the m/z axis and also the range the noise
            // points are clamped to.
            var minimumMz = spectrum.FirstMz;
            var maximumMz = spectrum.LastMz;

            // Setup the plot model axes
            this.SetupModelAxes(plotModel, intensityMax, minimumMz, maximumMz);

            // Add the peak series
            plotModel.Series.Add(peaks);

            // Add the baseline
            if (spectrum.SampledNoise != null)
            {
                this.AddNoiseLine(plotModel, spectrum.SampledNoise, minimumMz, maximumMz);
            }

            this.RaisePlotModelsUpdated();
        }

        /// <summary>
        /// The setup model axes.
        /// </summary>
        /// <param name="plotModel">
        /// The plot model.
        /// </param>
        /// <param name="intensityMax">
        /// The intensity max.
        /// </param>
        /// <param name="minimumMz">
        /// The minimum mz.
        /// </param>
        /// <param name="maximumMz">
        /// The maximum mz.
        /// </param>
        private void SetupModelAxes(PlotModel plotModel, double intensityMax, double minimumMz, double maximumMz)
        {
            // Setup the model axes
            var axisBottom = new LinearAxis
            {
                Position = AxisPosition.Bottom,
                Title = "m/z",
                AbsoluteMaximum = maximumMz,
                AbsoluteMinimum = minimumMz
            };
            // The bottom axis must be added first and the left axis last, because
            // ChangeVisibleArea picks them with First() and Last().
            plotModel.Axes.Add(axisBottom);

            // The axis maximum has 5% headroom above the tallest peak, e.g. a 2.0e6 maximum gives
            // 2.1e6. The format "#.#e00" shows 1234567 as 1.2e06. Panning is off, and zooms are
            // held at zero by axisLeft_AxisChanged.
            var axisLeft = new LinearAxis
                            {
                                Position = AxisPosition.Left,
                                Title = "Intensity",
                                AbsoluteMaximum = intensityMax * 1.05,
                                AbsoluteMinimum = 0,
                                StringFormat = "#.#e00",
                                IsPanEnabled = false
                            };
            axisLeft.AxisChanged += axisLeft_AxisChanged;
            plotModel.Axes.Add(axisLeft);
        }

        /// <summary>
        /// The axis left_ axis changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void axisLeft_AxisChanged(object sender, AxisChangedEventArgs e)
        {
            // Keep the left axis anchored at zero when zooming
            if (e.ChangeType == AxisChangeTypes.Zoom)
            {
                var axis = sender as LinearAxis;
                // A zoom to 500..3000 becomes 0..3000, so the stems stay rooted at zero intensity.
                if (axis != null && axis.ActualMinimum > 0)
                {
                    axis.Zoom(0, axis.ActualMaximum);
                }
            }
        }

        /// <summary>
        /// The add noise line.
        /// </summary>
        /// <param name="plotModel">
        /// The plot Model.
        /// </param>
        /// <param name="noise">
        /// The noise.
        /// </param>
        /// <param name="minimumMz">
        /// The minimum mz.
        /// </param>
        /// <param name="maximumMz">
        /// The maximum mz.
        /// </param>
        private void AddNoiseLine(PlotModel plotModel, ISampledNoise noise, double minimumMz, double maximumMz)
        {
            // Add the noise series
            var noiseSeries = new LineSeries
            {
                Title = "Noise",
                LineStyle = LineStyle.Solid,
                CanTrackerInterpolatePoints = true,
                MarkerSize = 0,
                MarkerType = MarkerType.None,
                StrokeThickness = 2,
                Color = OxyColors.DarkRed
            };

            // Add baseline
            var baselineSeries = new AreaSeries
            {
                Title = "Baseline",
                LineStyle = LineStyle.Solid,
                CanTrackerInterpolatePoints = true,
                MarkerSize = 0,
                MarkerType = MarkerType.None,
                StrokeThickness = 2,
                Color = OxyColors.DarkGray,
                Fill = OxyColor.FromArgb(192, 255, 255, 255)
            };

            var mzArray = noise.GetMz();
            var noiseArray = noise.GetIntensity();
            var baselineArray = noise.GetBaseline();
            // The m/z, noise and baseline arrays are read by the same index up to noise.Length.
            for (var i = 0; i < noise.Length; i++)
            {
                // Clamp 
                var correctedMz = mzArray[i];
                // Points outside the spectrum's m/z range are pinned to its nearest edge, e.g.
                // with FirstMz 400 a noise point at 395 is drawn at 400.
                correctedMz = Math.Max(minimumMz, correctedMz);
                correctedMz = Math.Min(maximumMz, correctedMz);

                noiseSeries.Points.Add(new DataPoint(correctedMz, noiseArray[i]));
                baselineSeries.Points.Add(new DataPoint(correctedMz, baselineArray[i]));
            }

            plotModel.Series.Add(noiseSeries);
            // This is added after the peaks and the noise, so its white fill at alpha 192 of 255
            // (about 75% opaque) is drawn over the parts of the peaks below the baseline and fades
            // them.
            plotModel.Series.Add(baselineSeries);
        }

        /// <summary>
        /// The raise plot models updated.
        /// </summary>
        private void RaisePlotModelsUpdated()
        {
            // The model is reassigned and invalidated with a data update, so series changes made
            // since the last draw are picked up.
            _plotView.Model = this.PlotModel;
            _plotView.InvalidatePlot(true);
        }

        /// <summary>
        /// The clear layers.
        /// </summary>
        private void ClearLayers()
        {
            foreach (var x in this.PlotModel.Series.OfType<ScatterSeries>().ToList())
                this.PlotModel.Series.Remove(x);
        }

        /// <summary>
        /// The add layer.
        /// </summary>
        /// <param name="layer">
        /// The layer.
        /// </param>
        private void AddLayer(ILayer layer)
        {
            // Layer types other than these two are ignored.
            if (layer is TheoreticalDistributionLayer)
            {
                this.AddIonFits(layer);
            }
            else if (layer is VerticalBandLayer)
            {
                this.AddVerticalBandLayer(layer);
            }
        }

        /// <summary>
        /// The add ion fits.
        /// </summary>
        /// <param name="layer">
        /// The layer.
        /// </param>
        private void AddIonFits(ILayer layer)
        {
            // Hollow diamonds in the layer's colour, converted channel by channel from
            // System.Drawing.Color, alpha included.
            var ionFitAnnotation = new ScatterSeries
            {
                Title = layer.Label,
                MarkerFill = OxyColors.Transparent,
                MarkerStroke = OxyColor.FromArgb(layer.Color.A, layer.Color.R, layer.Color.G, layer.Color.B),
                MarkerStrokeThickness = 1.0,
                MarkerSize = 5,
                MarkerType = MarkerType.Diamond,
            };

            // X and Y are paired by index, so Y must be at least as long as X.
            var xData = layer.X;
            var yData = layer.Y;
            for (var i = 0; i < xData.Length; i++)
            {
                ionFitAnnotation.Points.Add(new ScatterPoint(xData[i], yData[i]));
            }

            this.PlotModel.Series.Add(ionFitAnnotation);
        }

        /// <summary>
        /// The add vertical band layer.
        /// </summary>
        /// <param name="layer">
        /// The layer.
        /// </param>
        private void AddVerticalBandLayer(ILayer layer)
        {
            var xData = layer.X;
            // X[0] and X[1] are the band's left and right m/z, so X needs at least two entries. Y
            // is not read. With no Y limits set, the band spans the full plot height.
            var leftRectangle = xData[0];
            var rightRectangle = xData[1];

            // The band is drawn below the series, so peaks stay visible over the shading.
            var annotation = new RectangleAnnotation
                            {
                                MinimumX = leftRectangle,
                                MaximumX = rightRectangle,
                                Fill = OxyColor.FromArgb(layer.Color.A, layer.Color.R, layer.Color.G, layer.Color.B),
                                Text = layer.Label,
                                Layer = AnnotationLayer.BelowSeries,
                                TextHorizontalAlignment = TextAlign.Left,
                                TextVerticalAlignment = VerticalAlign.Top
                            };

            this.PlotModel.Annotations.Add(annotation);
        }

        /// <summary>
        /// The change visible area.
        /// </summary>
        /// <param name="rect">
        /// The rect.
        /// </param>
        private void ChangeVisibleArea(Rect rect)
        {
            // PlotModel is null until the template has been applied, and has no axes until a
            // spectrum is loaded.
            if (this.PlotModel != null && this.PlotModel.Axes.Count > 0)
            {
                // First() is the m/z axis and Last() the intensity axis, as ordered in
                // SetupModelAxes. The rect's X range is m/z and its Y range is intensity.
                this.PlotModel.Axes.First().Zoom(rect.Left, rect.Right);
                this.PlotModel.Axes.Last().Zoom(rect.Bottom, rect.Top);

                this.RaisePlotModelsUpdated();
            }
        }
    }
}
