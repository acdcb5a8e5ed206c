using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// Base of the plotted traces. A trace owns its plot rectangle (RectangleRegion, set by the
    /// Graph), its x range (SetRange) and its y scaling: in PercentBase mode the y scale runs from
    /// MinPercent to MaxPercent of the trace's base (its largest y, found as BaseModeForTrace says,
    /// or a locked value); in Absolute mode from ScaleFrom to ScaleTo.
    /// </summary>
    internal abstract class TraceBase : DrawnRectangle
    {
        private NormalMode _normalMode = NormalMode.PercentBase;
        private double _minPercent;
        private double _maxPercent = 100.0;
        private double _scaleFrom;
        private double _scaleTo = 100.0;
        private bool _baseLocked;
        private double _lockedBase;
        private readonly List<TextLabel> _annotationList = new List<TextLabel>();

        /// <summary>
        /// The y scaling of a trace: its mode, the percent limits and the absolute limits they
        /// give (ScaleFrom..ScaleTo).
        /// </summary>
        public class ScalingInfo
        {
            public NormalMode NormalMode { get; set; }

            public double MinPercent { get; set; }

            public double MaxPercent { get; set; }

            public double ScaleFrom { get; set; }

            public double ScaleTo { get; set; }

            public double IntensityRange
            {
                get { return ScaleTo - ScaleFrom; }
            }
        }

        protected TraceBase()
        {
            BaseModeForTrace = BaseMode.LargestDisplayed;
            PercentYScale = true;
            TraceMarker = new GraphicMarkerList();
        }

        #region identity and settings

        public int TraceId { get; set; }

        /// <summary>Position of the trace in its graph (0 is the first).</summary>
        public int TraceNumber { get; set; }

        public bool PercentYScale { get; set; }

        public bool ExponentialYScale { get; set; }

        public bool HasCustomUnits { get; set; }

        public string CustomUnits { get; set; }

        public BaseMode BaseModeForTrace { get; set; }

        public Amplify Amplifier { get; set; }

        public GraphicMarkerList TraceMarker { get; set; }

        public IonMarkerList traceIonMarker { get; set; }

        public Rectangle LabelRectangleRegion { get; set; }

        public Collision Collision { get; set; }

        public ClashBox ClashBox { get; set; }

        public PlotCore.Interfaces.IPeakLabelBuilder PeakLabelBuilderInterface { get; set; }

        #endregion

        #region normalization caches

        protected bool NormalizeFullValid { get; set; }

        protected double NormalizeFullDataValue { get; set; }

        protected bool NormalizeToDisplayRangeValid { get; set; }

        protected double NormalizeToDisplayRangeDataValue { get; set; }

        protected bool NormalizeToAltRangeValid { get; set; }

        protected double NormalizeToAltRangeDataValue { get; set; }

        /// <summary>
        /// Forgets every cached base, so the next MaximumYdataValue looks at the data again.
        /// </summary>
        public void InvalidateNormalization()
        {
            NormalizeFullValid = false;
            NormalizeToDisplayRangeValid = false;
            NormalizeToAltRangeValid = false;
        }

        #endregion

        #region annotations

        protected ReadOnlyCollection<TextLabel> AnnotationList
        {
            get { return new ReadOnlyCollection<TextLabel>(_annotationList); }
        }

        public void AddAnnotation(TextLabel annotation)
        {
            if (annotation != null)
            {
                _annotationList.Add(annotation);
            }
        }

        public void ClearAnnotation()
        {
            _annotationList.Clear();
        }

        #endregion

        #region scaling

        /// <summary>
        /// Sets the y scaling. PercentBase takes low and high as percentages of the base; any
        /// other mode takes them as the y values at the bottom and top of the plot.
        /// </summary>
        public void SetScalingMode(NormalMode mode, double low, double high)
        {
            _normalMode = mode;
            if (mode == NormalMode.PercentBase)
            {
                _minPercent = low;
                _maxPercent = high;
            }
            else
            {
                _scaleFrom = low;
                _scaleTo = high;
            }
        }

        public ScalingInfo GetScalingMode()
        {
            ScalingInfo info = new ScalingInfo { NormalMode = _normalMode, MinPercent = _minPercent, MaxPercent = _maxPercent };
            if (_normalMode == NormalMode.PercentBase)
            {
                double traceBase = TraceBaseValue();
                info.ScaleFrom = traceBase * _minPercent / 100.0;
                info.ScaleTo = traceBase * _maxPercent / 100.0;
            }
            else
            {
                info.ScaleFrom = _scaleFrom;
                info.ScaleTo = _scaleTo;
            }

            return info;
        }

        /// <summary>
        /// The base the percent scale refers to: the locked value, or the largest y as
        /// BaseModeForTrace measures it.
        /// </summary>
        public double TraceBaseValue()
        {
            return _baseLocked ? _lockedBase : MaximumYdataValue();
        }

        public void LockBase()
        {
            LockBase(MaximumYdataValue());
        }

        public void LockBase(double baseValue)
        {
            _lockedBase = baseValue;
            _baseLocked = true;
        }

        public void UnlockBase()
        {
            _baseLocked = false;
        }

        #endregion

        #region data limits (overridden by each kind of trace)

        internal virtual double MaximumYdataValue()
        {
            return 0;
        }

        protected virtual double MinimumYdataValue()
        {
            return 0;
        }

        internal double MinimumY()
        {
            return MinimumYdataValue();
        }

        public virtual void SetRange(double startRange, double endRange, double altRangeStart, double altRangeEnd)
        {
        }

        public virtual void SetIndexRange(int start, int end)
        {
        }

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
            return CursorRegion.CursorInputType.CursorMass;
        }

        #endregion
    }
}
