namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// An extra data segment of a spectrum trace: its own peaks, drawn over the master trace's
    /// plot area and range with the master's avoidance objects.
    /// </summary>
    public class SegmentTrace : PeaksTrace
    {
        /// <summary>
        /// The trace this segment belongs to.
        /// </summary>
        internal PeaksTrace m_masterTrace;

        protected override void PrepareDraw()
        {
            if (m_masterTrace == null)
            {
                return;
            }

            RectangleRegion = m_masterTrace.RectangleRegion;
            LabelRectangleRegion = m_masterTrace.LabelRectangleRegion;
            SetRange(m_masterTrace.StartRange, m_masterTrace.EndRange, 0, 0);
            Collision = m_masterTrace.Collision;
            ClashBox = m_masterTrace.ClashBox;
            Amplifier = m_masterTrace.Amplifier;
            TraceId = m_masterTrace.TraceId;
            TraceNumber = m_masterTrace.TraceNumber;
            TraceColor = m_masterTrace.TraceColor;
            PeakLabelBuilderInterface = m_masterTrace.PeakLabelBuilderInterface;
            MinPercent = m_masterTrace.MinPercent;
            MaxPercent = m_masterTrace.MaxPercent;
            BaseModeForTrace = m_masterTrace.BaseModeForTrace;
        }
    }
}
