namespace ThermoFisher.CommonCore.PlotCore
{
    using ThermoFisher.CommonCore.PlotCore.Interfaces;

    /// <summary>
    /// Draws a full string onto the graphics surface, and splits the string if there is not enough room. 
    /// This is an abstract class as there are multiple ways to draw the string.
    /// Draw or draw region functions should be called to produce a new StringDisplay instance when the start 
    /// method is called.
    /// The attributes keep track of where to draw next line. Next Y Pixel value is Ystart, and 
    /// the original X Pixel value is Xstart. Xstart should stay the same.
    /// </summary>
    internal abstract class StringDisplay : StringSplit
    {
        /// <summary>
        /// Distance between Y pixel values for next and current line of text.
        /// </summary>
        protected int _ydistance;
        /// <summary>
        /// This is the row index handed in by the caller, used to track where the next line of
        /// wrapped text is placed.
        /// </summary>
        protected int _currentRow;

        /// <summary>
        /// If the Yclip option is being used, this should be the row beyond which the string must not draw.
        /// If not, this number is ignored.
        /// </summary>
        protected int _yclipPoint;
        protected bool _shouldDraw;
        protected bool _yclip;


        /// <summary>
        /// The next line that this test will draw on.
        /// </summary>
        public int NextLine => Ystart;

        /// <summary>
        /// The start X in pixels
        /// </summary>
        public int Xstart { get; set; }

        /// <summary>
        /// The start Y distance in pixels
        /// </summary>
        public int Ystart { get; set; }

        /// <summary>
        /// The clip row is stored only when clipping is enabled; otherwise it stays at zero and is
        /// ignored.
        /// </summary>
        public StringDisplay(string fullString, string delimiter, IPlotRender graphics, int xwidth, int distancey, int newCurrentRow, bool draw, bool isYclipped, int newYclipPoint) : base(fullString, delimiter, graphics, xwidth)
        {
            _ydistance = distancey;
            _currentRow = newCurrentRow;
            _shouldDraw = draw;
            _yclip = isYclipped;
            if (isYclipped)
            {
                _yclipPoint = newYclipPoint;
            }
        }
    }
}
