using System;
using System.Collections.Generic;
using ThermoFisher.CommonCore.MassSpecPlot;
using ThermoFisher.CommonCore.PlotCore.Interfaces;

namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// Base of the plotted traces. A trace owns its plot rectangle (RectangleRegion), its X range
    /// (SetRange) and its Y scale: from MinPercent to MaxPercent of its base, which is its largest
    /// Y (found as BaseModeForTrace says) or a value it was locked to.
    /// </summary>
    public abstract class TraceBase : DrawnRectangle
    {
        private bool _baseLocked;
        private double _lockedBase;
        private PlotRectangle _labelRectangleRegion;

        /// <summary>
        /// The Y scale of a trace: the percentages of the base at the bottom and top of the plot
        /// and the Y values they give.
        /// </summary>
        public class ScalingInfo
        {
            public double MinPercent { get; set; }

            public double MaxPercent { get; set; }

            public double ScaleFrom { get; set; }

            public double ScaleTo { get; set; }

            public double IntensityRange => ScaleTo - ScaleFrom;
        }

        protected TraceBase()
        {
            BaseModeForTrace = BaseMode.LargestDisplayed;
            MaxPercent = 100.0;
            TraceColor = PlotColor.Black;
            DrawFont = new PlotFont("Arial", 8);
            Collision = new Collision();
            ClashBox = new ClashBox();
            TraceMarker = new GraphicMarkerList();
        }

        /// <summary>
        /// The identity of the trace, as the peak label builder knows it.
        /// </summary>
        public int TraceId { get; set; }

        /// <summary>
        /// The position of the trace in its plot (0 is the first).
        /// </summary>
        public int TraceNumber { get; set; }

        public PlotColor TraceColor { get; set; }

        public PlotFont DrawFont { get; set; }

        /// <summary>
        /// The area labels may use (often larger than RectangleRegion); RectangleRegion until set.
        /// </summary>
        public PlotRectangle LabelRectangleRegion
        {
            get => _labelRectangleRegion.Width > 0 ? _labelRectangleRegion : RectangleRegion;
            set => _labelRectangleRegion = value;
        }

        public BaseMode BaseModeForTrace { get; set; }

        /// <summary>
        /// The percentage of the base at the bottom of the plot.
        /// </summary>
        public double MinPercent { get; set; }

        /// <summary>
        /// The percentage of the base at the top of the plot.
        /// </summary>
        public double MaxPercent { get; set; }

        public Amplify Amplifier { get; set; }

        /// <summary>
        /// The height profile of the drawn trace, for label placement.
        /// </summary>
        public Collision Collision { get; set; }

        /// <summary>
        /// The boxes taken by labels on the plot.
        /// </summary>
        public ClashBox ClashBox { get; set; }

        public GraphicMarkerList TraceMarker { get; set; }

        public IonMarkerList TraceIonMarker { get; set; }

        /// <summary>
        /// The areas of the markers drawn on the last draw.
        /// </summary>
        public List<PlotRectangle> RenderedMarkers { get; } = new List<PlotRectangle>();

        /// <summary>
        /// Labels added to the trace by the caller.
        /// </summary>
        public List<IAnnotations> AnnotationList { get; } = new List<IAnnotations>();

        public TraceDrawDetails DrawDetails { get; } = new TraceDrawDetails();

        /// <summary>
        /// Supplies custom peak labels (null: apex labels only).
        /// </summary>
        public IPeakLabelBuilder PeakLabelBuilderInterface { get; set; }

        protected bool NormalizeFullValid { get; set; }

        protected double NormalizeFullDataValue { get; set; }

        protected bool NormalizeFullMinValid { get; set; }

        protected double NormalizeFullDataMinValue { get; set; }

        protected bool NormalizeToDisplayRangeValid { get; set; }

        protected double NormalizeToDisplayRangeDataValue { get; set; }

        protected bool NormalizeToDisplayRangeMinValid { get; set; }

        protected double NormalizeToDisplayRangeDataMinValue { get; set; }

        protected bool NormalizeToAltRangeValid { get; set; }

        protected double NormalizeToAltRangeDataValue { get; set; }

        protected bool NormalizeToAltRangeMinValid { get; set; }

        protected double NormalizeToAltRangeDataMinValue { get; set; }

        /// <summary>
        /// Segment 0 is the trace itself.
        /// </summary>
        public virtual TraceBase this[int segment] => this;

        public abstract void Draw(IPlotRender context);

        public abstract void SetRange(double startRange, double endRange, double altRangeStart, double altRangeEnd);

        public abstract double MaximumYdataValue();

        public abstract double MaximumYdataValueInDisplayedRange();

        protected abstract double MinimumYdataValue();

        public abstract DoubleRange LimitsOfY();

        public virtual double TraceMinimumXdata()
        {
            return 0;
        }

        public virtual double TraceMaximumXdata()
        {
            return 0;
        }

        public virtual CursorRegion.CursorInputType TraceXValueType()
        {
            return CursorRegion.CursorInputType.CursorNone;
        }

        /// <summary>
        /// True when the trace shows its segments side by side rather than over each other.
        /// </summary>
        public virtual bool DoSegmentedDisplay()
        {
            return false;
        }

        /// <summary>
        /// Forgets every cached limit, so that the next scaling looks at the data again.
        /// </summary>
        public void InvalidateNormalization()
        {
            NormalizeFullValid = false;
            NormalizeFullMinValid = false;
            NormalizeToDisplayRangeValid = false;
            NormalizeToDisplayRangeMinValid = false;
            NormalizeToAltRangeValid = false;
            NormalizeToAltRangeMinValid = false;
        }

        /// <summary>
        /// The Y scale: MinPercent and MaxPercent of the trace base.
        /// </summary>
        public ScalingInfo GetScalingMode()
        {
            var traceBase = TraceBaseValue();
            return new ScalingInfo
            {
                MinPercent = MinPercent,
                MaxPercent = MaxPercent,
                ScaleFrom = traceBase * MinPercent / 100.0,
                ScaleTo = traceBase * MaxPercent / 100.0
            };
        }

        /// <summary>
        /// The base the percentages refer to: the locked value, or the largest Y.
        /// </summary>
        public double TraceBaseValue()
        {
            return _baseLocked ? _lockedBase : MaximumYdataValue();
        }

        /// <summary>
        /// The size of the trace base, whatever its sign.
        /// </summary>
        public double TraceAbsoluteBase()
        {
            return Math.Abs(TraceBaseValue());
        }

        /// <summary>
        /// The smallest Y, found as BaseModeForTrace says.
        /// </summary>
        public double GetMinimum()
        {
            return MinimumYdataValue();
        }

        /// <summary>
        /// Keeps the base at its present value while the range changes.
        /// </summary>
        public virtual void LockBase()
        {
            LockBase(MaximumYdataValue());
        }

        public virtual void LockBase(double lockToValue)
        {
            _lockedBase = lockToValue;
            _baseLocked = true;
        }

        public virtual void UnlockBase()
        {
            _baseLocked = false;
        }
    }
}
