/*
 * Stacks children as horizontal bars over Length equal columns, each bar covering columns
 * StartIndex through EndIndex, and packs bars that do not overlap into shared rows called tracks.
 * MeasureOverride and ArrangeOverride both run the same first-fit packing over InternalChildren in
 * order. A child joins the first track whose recorded ranges it does not overlap, or opens a new
 * track stacked under the earlier ones. Measure sizes each child to its span and sums the track
 * heights; Arrange repeats the packing with the final width and positions the children.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TopDown.Viewer.Shared.Controls
{
    public class VirtualizingTrackPanel : Panel
    {
        /// <summary>
        /// Records one track: its vertical offset and the column ranges already placed in it. A
        /// full track overlaps every range; both callers here create non-full tracks.
        /// </summary>
        private class TrackInfo
        {
            public double TrackOffset { get; private set; }
            private IList<Range> Ranges { get; set; }
            private bool IsFull { get; set; }

            public TrackInfo(int startIndex, int endIndex, double offset, bool isFull)
            {
                this.TrackOffset = offset;
                this.IsFull = isFull;

                if (isFull == false)
                {
                    this.Ranges = new List<Range>()
                    {
                        new Range(startIndex, endIndex)
                    };
                }
            }

            /// <summary>
            /// Returns true if the given range overlaps any recorded range, as judged by
            /// Range.DoesRangeOverlap. A false result means the child can share this track.
            /// </summary>
            public bool Overlaps(int startIndex, int endIndex)
            {
                if(this.IsFull)
                {
                    return true;
                }
                else
                {
                    var check = new Range(startIndex, endIndex);
                    foreach (var trackRange in this.Ranges)
                    {
                        if (trackRange.DoesRangeOverlap(check))
                        {
                            return true;
                        }
                    }

                    return false;
                }

            }

            public void AddRange(int startIndex, int endIndex)
            {
                this.Ranges.Add(new Range(startIndex, endIndex));
            }
        }
        #region static properties

        public static readonly DependencyProperty StartIndexProperty =
            DependencyProperty.RegisterAttached("StartIndex",
                                            typeof(int),
                                            typeof(VirtualizingTrackPanel),
                                            new UIPropertyMetadata(0, OnStartIndexChanged));

        [AttachedPropertyBrowsableForChildren]
        public static int GetStartIndex(DependencyObject obj)
        {
            return (int)obj.GetValue(VirtualizingTrackPanel.StartIndexProperty);
        }

        public static void SetStartIndex(DependencyObject obj, int value)
        {
            obj.SetValue(VirtualizingTrackPanel.StartIndexProperty, value);
        }

        private static void OnStartIndexChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as UIElement)?.InvalidateArrange();
            InvalidateParentMeasure(o);
        }

        /// <summary>
        /// A start or end change can move a child to another track and so change the panel's total
        /// height. That is why the parent's measure is invalidated, not just its arrange.
        /// </summary>
        private static void InvalidateParentMeasure(DependencyObject o)
        {
            if (o is UIElement)
            {
                (VisualTreeHelper.GetParent(o) as UIElement)?.InvalidateMeasure();
            }
        }

        public static readonly DependencyProperty EndIndexProperty =
            DependencyProperty.RegisterAttached("EndIndex",
                                            typeof(int),
                                            typeof(VirtualizingTrackPanel),
                                            new UIPropertyMetadata(0, OnEndIndexChanged));

        public static int GetEndIndex(DependencyObject obj)
        {
            return (int)obj.GetValue(VirtualizingTrackPanel.EndIndexProperty);
        }

        public static void SetEndIndex(DependencyObject obj, int value)
        {
            obj.SetValue(VirtualizingTrackPanel.EndIndexProperty, value);
        }

        private static void OnEndIndexChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as UIElement)?.InvalidateArrange();
            InvalidateParentMeasure(o);
        }

        public static readonly DependencyProperty LengthProperty =
            DependencyProperty.Register("Length",
                                      typeof(int),
                                      typeof(VirtualizingTrackPanel),
                                      new UIPropertyMetadata(0, OnLengthChanged));

        public int Length
        {
            get { return (int)GetValue(LengthProperty); }
            set { SetValue(LengthProperty, value); }
        }

        /// <summary>
        /// Column widths come from Length, so measure and arrange are rerun when it changes.
        /// </summary>
        private static void OnLengthChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as UIElement)?.InvalidateMeasure();
        }

        #endregion

        protected override Size MeasureOverride(Size availableSize)
        {
            if (this.Length == 0)
            {
                // With Length 0 there is no column width, so the panel reports zero height and
                // takes the offered width, or 0 if the width is unbounded.
                return new Size(double.IsPositiveInfinity(availableSize.Width) ? 0 : availableSize.Width, 0);
            }

            var unitWidth = availableSize.Width / Length;

            var tracks = new List<TrackInfo>();
            double lastTrackOffset = 0;

            foreach (UIElement child in this.InternalChildren)
            {
                var startOffset = GetStartIndex(child);
                var endOffset = GetEndIndex(child);
                // The span is inclusive: Length 10 over width 500 gives 50 per column, so
                // StartIndex 2 and EndIndex 4 make a bar 150 wide.
                var elementWidth = (endOffset - startOffset + 1) * unitWidth;

                // A child whose span is not positive, such as EndIndex below StartIndex, or a
                // panel offered no height, gets Size.Empty as its constraint.
                if (elementWidth > 0 && availableSize.Height > 0)
                {
                    child.Measure(new Size(elementWidth, availableSize.Height));
                }
                else
                {
                    child.Measure(Size.Empty);
                }

                TrackInfo foundTrack = null;
                foreach(var track in tracks)
                {
                    if(!track.Overlaps(startOffset, endOffset))
                    {
                        foundTrack = track;
                        break;
                    }
                }

                // A new track sits below all earlier ones, and its height is fixed by the child
                // that opened it; taller children that later share the track do not enlarge it.
                // For bars A over 0–3, B over 5–6 and C over 2–5 in that order, A and B go in
                // track 0 and C goes in track 1, offset by A's height.
                if(foundTrack == null)
                {
                    foundTrack = new TrackInfo(startOffset, endOffset, lastTrackOffset, false);
                    tracks.Add(foundTrack);
                    lastTrackOffset += child.DesiredSize.Height;
                }

                foundTrack.AddRange(startOffset, endOffset);
            }

            // The result height is the sum of the track heights. With no width or no measured
            // height the panel returns Size.Empty.
            if (availableSize.Width > 0 && lastTrackOffset > 0)
            {
                return new Size(double.IsPositiveInfinity(availableSize.Width) ? 0 : availableSize.Width, lastTrackOffset);
            }

            return Size.Empty;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (this.Length == 0)
            {
                return finalSize;
            }

            var unitWidth = finalSize.Width / Length;

            // Tracks are rebuilt here rather than kept from measure. This loop must visit children
            // in the same order and follow the same rules as MeasureOverride for the two passes to
            // agree.
            var tracks = new List<TrackInfo>();
            double lastTrackOffset = 0;

            foreach (UIElement child in this.InternalChildren)
            {
                var startOffset = GetStartIndex(child);
                var endOffset = GetEndIndex(child);

                TrackInfo foundTrack = null;
                foreach (var track in tracks)
                {
                    if (!track.Overlaps(startOffset, endOffset))
                    {
                        foundTrack = track;
                        break;
                    }
                }

                if (foundTrack == null)
                {
                    foundTrack = new TrackInfo(startOffset, endOffset, lastTrackOffset, false);
                    tracks.Add(foundTrack);
                    lastTrackOffset += child.DesiredSize.Height;
                }

                var elementWidth = (endOffset - startOffset + 1) * unitWidth;

                // Only children with positive width and desired height are placed and recorded in
                // the track. An empty or collapsed child therefore leaves its columns free for
                // later children in that track.
                if (elementWidth > 0)
                {
                    if (child.DesiredSize.Height > 0)
                    {
                        foundTrack.AddRange(startOffset, endOffset);
                        // x comes from the start column and y from the track offset: StartIndex 2
                        // at 50 per column in the second track gives x = 100 and y = the first
                        // track's height.
                        child.Arrange(new Rect(startOffset * unitWidth, foundTrack.TrackOffset, elementWidth, child.DesiredSize.Height));
                    }
                }
            }

            return finalSize;
        }
    }
}
