/*
 * Places each child in one of Length equal-width columns chosen by its attached Index, so elements
 * sit side by side by slot number. Measure offers every child the whole available size and reports
 * the tallest child's height. Arrange then splits the final width into Length columns and puts
 * each child at the left edge of its column, one column wide and as tall as it asked to be.
 * Changing Index or Length invalidates layout so the split is redone.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TopDown.Viewer.Shared.Controls
{
    public class IndexBasedPanel : Panel
    {
        #region static properties

        public static readonly DependencyProperty IndexProperty =
            DependencyProperty.RegisterAttached("Index",
                                            typeof(int),
                                            typeof(IndexBasedPanel),
                                            new UIPropertyMetadata(0, OnIndexChanged));

        [AttachedPropertyBrowsableForChildren]
        public static int GetIndex(DependencyObject obj)
        {
            return (int)obj.GetValue(IndexProperty);
        }

        public static void SetIndex(DependencyObject obj, int value)
        {
            obj.SetValue(IndexProperty, value);
        }

        /// <summary>
        /// Invalidates both the child and its visual parent, because the parent's ArrangeOverride
        /// reads Index to position the child; invalidating only the child would leave it in its old
        /// column.
        /// </summary>
        private static void OnIndexChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as UIElement)?.InvalidateArrange();
            var visual = o as Visual;
            if (visual != null)
            {
                (VisualTreeHelper.GetParent(visual) as UIElement)?.InvalidateArrange();
            }
        }

        public static readonly DependencyProperty LengthProperty =
            DependencyProperty.Register("Length",
                                      typeof(int),
                                      typeof(IndexBasedPanel),
                                      new UIPropertyMetadata(0, OnLengthChanged));

        public int Length
        {
            get { return (int)GetValue(LengthProperty); }
            set { SetValue(LengthProperty, value); }
        }

        private static void OnLengthChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as UIElement)?.InvalidateMeasure();
        }

        #endregion

        protected override Size MeasureOverride(Size availableSize)
        {
            double maxElementHeight = 0;
            double maxElementWidth = 0;

            foreach (UIElement child in this.InternalChildren)
            {
                child.Measure(availableSize);

                maxElementHeight = Math.Max(maxElementHeight, child.DesiredSize.Height);
                maxElementWidth = Math.Max(maxElementWidth, child.DesiredSize.Width);
            }

            // With unbounded width the panel asks for Length columns, each as wide as the widest
            // child: Length 4 and a widest child of 30 give 120. Otherwise it takes all the width
            // offered.
            if (double.IsInfinity(availableSize.Width))
            {
                return new Size(maxElementWidth * Length, maxElementHeight);
            }

            return new Size(availableSize.Width, maxElementHeight);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (this.Length == 0)
            {
                return finalSize;
            }

            // Width 300 and Length 3 give 100 per column, so a child with Index 2 starts at x =
            // 200. Index is not clamped, so values outside 0..Length-1 land outside the panel.
            var unitWidth = finalSize.Width / Length;

            foreach (UIElement child in this.InternalChildren)
            {
                var idx = GetIndex(child);

                child.Arrange(new Rect(idx * unitWidth, 0, unitWidth, child.DesiredSize.Height));
            }
            return finalSize;
        }
    }
}
