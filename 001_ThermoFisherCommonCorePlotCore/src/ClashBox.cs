using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ThermoFisher.CommonCore.PlotCore
{
    /// <summary>
    /// The boxes already taken on a plot (labels, flags), so that later labels can avoid them.
    /// A box may carry client data: for peak labels the PlotPoint (data position and height) that
    /// the label belongs to.
    /// </summary>
    public class ClashBox
    {
        private readonly List<Box> _boxes = new List<Box>();

        /// <summary>
        /// One taken box, in pixels, with its client data.
        /// </summary>
        public class Box : IBox
        {
            public int Left { get; set; }

            public int Right { get; set; }

            public int Top { get; set; }

            public int Bottom { get; set; }

            public object ClientData { get; set; }
        }

        public ClashBox()
        {
        }

        /// <summary>
        /// A copy that starts with the boxes of source, so that trial placements can be made
        /// without marking the original.
        /// </summary>
        public ClashBox(ClashBox source)
        {
            if (source != null)
            {
                foreach (var box in source._boxes)
                {
                    _boxes.Add(new Box { Left = box.Left, Right = box.Right, Top = box.Top, Bottom = box.Bottom, ClientData = box.ClientData });
                }
            }
        }

        public ReadOnlyCollection<Box> Boxes => _boxes.AsReadOnly();

        /// <summary>
        /// Takes a box.
        /// </summary>
        public void Add(Box box)
        {
            _boxes.Add(box);
        }

        /// <summary>
        /// True when the box left..right, top..bottom overlaps a taken one.
        /// </summary>
        public bool Test(int left, int right, int top, int bottom)
        {
            foreach (var box in _boxes)
            {
                if (left <= box.Right && right >= box.Left && top <= box.Bottom && bottom >= box.Top)
                {
                    return true;
                }
            }

            return false;
        }

        public void Clear()
        {
            _boxes.Clear();
        }

        /// <summary>
        /// Drops the client data of every box; the boxes stay taken.
        /// </summary>
        public void ClearClientData()
        {
            foreach (var box in _boxes)
            {
                box.ClientData = null;
            }
        }
    }
}
