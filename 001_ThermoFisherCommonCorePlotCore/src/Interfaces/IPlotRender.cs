namespace ThermoFisher.CommonCore.PlotCore.Interfaces
{
    /// <summary>
    /// A drawing surface independent of the graphics system: lines, rectangles, paths, ellipses
    /// and text in pixel coordinates, with clipping and smoothing kept on stacks.
    /// </summary>
    public interface IPlotRender
    {
        /// <summary>
        /// Whether callers should apply the fixes a WPF surface needs.
        /// </summary>
        bool ApplyWpfRenderFixes { get; }

        /// <summary>
        /// Whether MeasureStringExact and MeasureRotatedString give true sizes.
        /// </summary>
        bool HasAccurateTextMetrics { get; }

        string Id { get; }

        void DrawGradientRectangle(PlotColor firstColor, PlotColor secondColor, PlotLinearGradientMode gradientMode, PlotRectangle rectangle);

        void DrawFilledRectangle(PlotColor fillColor, PlotRectangle rectangle);

        PlotSize MeasureRotatedString(string text, PlotFont font, float angle, PlotStringFormat format);

        PlotSize MeasureStringExact(string text, PlotFont font);

        void DrawLine(IPlotPen pen, PlotPoint first, PlotPoint second);

        void DrawLine(IRenderPen pen, PlotPoint first, PlotPoint second);

        void DrawLines(IPlotPen pen, PlotLine[] lines);

        void DrawPathGeometry(PlotBrush brush, IPlotPen pen, PlotPathGeometry path);

        void DrawRotatedString(string text, PlotFont font, float angle, float x, float y, PlotBrush brush, PlotStringFormat format);

        void DrawFastFigure(PlotBrush brush, IRenderPen pen, PlotPoint[] points, int validPoints, bool strokeAsBrush, bool closeFigure = false);

        void DrawFastFigure(PlotBrush brush, IPlotPen pen, PlotPoint[] points, int validPoints, bool isFilled, bool closeFigure = false);

        void DrawRectangle(PlotBrush brush, IPlotPen pen, PlotRectangle rect);

        void DrawRectangle(PlotBrush brush, IRenderPen pen, PlotRectangle rect);

        void DrawRectangleExact(PlotBrush brush, IPlotPen pen, PlotRectangleExact rect);

        void DrawEllipse(PlotBrush brush, IRenderPen pen, PlotPoint point, double horizontalAxis, double verticalAxis);

        void DrawText(string text, PlotFont font, PlotBrush textBrush, double x, double y);

        void DrawText(string text, PlotFont font, PlotBrush textBrush, int x, int y, PlotTextAlignment alignment);

        void PushClip(PlotRectangle clipGeometry);

        void PopClip();

        void PushSmooth();

        void PopSmooth();

        void PushInterpolation(bool smooth);

        void PopInterpolation();

        void PushSharpLineFix();

        void PopSharpLineFix();

        /// <summary>
        /// A pen prepared once for many draws; dispose it after use.
        /// </summary>
        IRenderPen CreatePen(IPlotPen pen);
    }
}
