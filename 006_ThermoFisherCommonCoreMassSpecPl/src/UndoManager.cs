using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    /// <summary>
    /// The zoom history of a plot control. Do records a copy of the current plot before a change;
    /// UnDo hands back the copy before the last change (keeping the current plot for ReDo), ReDo
    /// the reverse. The control draws whichever plot it is handed.
    /// </summary>
    public class UndoManager<T> where T : class, ICloneable
    {
        private readonly Stack<T> _undo = new Stack<T>();
        private readonly Stack<T> _redo = new Stack<T>();
        private T _current;

        public UndoManager(T current)
        {
            _current = current;
            Enable = true;
        }

        public bool Enable { get; set; }

        public int UndoCount
        {
            get { return _undo.Count; }
        }

        public int RedoCount
        {
            get { return _redo.Count; }
        }

        public void Do()
        {
            if (!Enable || _current == null)
            {
                return;
            }

            _undo.Push((T)_current.Clone());
            _redo.Clear();
        }

        /// <summary>The plot before the last change, or null when there is none.</summary>
        public T UnDo()
        {
            if (!Enable || _undo.Count == 0)
            {
                return null;
            }

            _redo.Push(_current);
            _current = _undo.Pop();
            return _current;
        }

        public T ReDo()
        {
            if (!Enable || _redo.Count == 0)
            {
                return null;
            }

            _undo.Push(_current);
            _current = _redo.Pop();
            return _current;
        }

        public void ClearUnDoRedo()
        {
            _undo.Clear();
            _redo.Clear();
        }
    }
}
