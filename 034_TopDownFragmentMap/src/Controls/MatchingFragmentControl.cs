/*
 * A WPF templated control that marks which fragment ion types matched at one sequence position. It
 * draws a base stem and six polygons, one for each terminus (N or C) and ion pair (AX, BY, CZ).
 * The constructor creates the MatchingFragments collection and subscribes to its changes.
 * OnApplyTemplate fetches and hides the template parts, then calls UpdateTerminusVisibility. That
 * method shows and fills the polygons for the match types in the collection and is called again on
 * each non-move change.
 */
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using TopDown.FragmentMap.Controls;
using TopDown.FragmentMap.ViewModels;
using TopDownProteomics.Proteomics;

namespace TopDown.FragmentMap.Controls
{
    internal class MatchingFragmentControl : Control
    {

        /// <summary>
        /// Optional template part: every use checks it for null, unlike the six terminus polygons,
        /// which OnApplyTemplate requires.
        /// </summary>
        Polygon BaseStem;
        Polygon polyNTerminusAX;
        Polygon polyCTerminusAX;
        Polygon polyNTerminusBY;
        Polygon polyCTerminusBY;
        Polygon polyNTerminusCZ;
        Polygon polyCTerminusCZ;

        /// <summary>
        /// Registered without a default value, so Position reads as 0 until it is set.
        /// </summary>
        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register("Position", typeof(int), typeof(MatchingFragmentControl), new UIPropertyMetadata());

        /// <summary>
        /// The setter is private, so the collection created in the constructor stays the one whose
        /// CollectionChanged this control handles.
        /// </summary>
        public static readonly DependencyProperty MatchingFragmentsProperty =
            DependencyProperty.Register("MatchingFragments",
                typeof(ObservableCollection<SequenceDisplayMatchInfo>),
                typeof(MatchingFragmentControl),
                new UIPropertyMetadata(MatchingFragmentsChangedCallback)
            );

        /// <summary>
        /// Defaults to false.
        /// </summary>
        public static readonly DependencyProperty IsDarkModeProperty =
            DependencyProperty.Register("IsDarkMode", typeof(bool), typeof(MatchingFragmentControl), new PropertyMetadata(false));


        /// <summary>
        /// Each instance gets its own collection. Changes that arrive before the template is
        /// applied are skipped by the handler's null checks; OnApplyTemplate catches up by
        /// redrawing from the full collection.
        /// </summary>
        public MatchingFragmentControl()
        {
            MatchingFragments = new ObservableCollection<SequenceDisplayMatchInfo>();
            MatchingFragments.CollectionChanged += MatchingFragments_CollectionChanged;
        }

        /// <summary>
        /// Points the default style key at this type, so the template holding the named polygons
        /// comes from a style keyed to MatchingFragmentControl.
        /// </summary>
        static MatchingFragmentControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(MatchingFragmentControl),
                new FrameworkPropertyMetadata(typeof(MatchingFragmentControl)));
        }

        public int Position
        {
            get
            {
                return (int)GetValue(PositionProperty);
            }
            set
            {
                SetValue(PositionProperty, value);
            }
        }

        public ObservableCollection<SequenceDisplayMatchInfo> MatchingFragments
        {
            get { return (ObservableCollection<SequenceDisplayMatchInfo>)GetValue(MatchingFragmentsProperty); }
            private set { SetValue(MatchingFragmentsProperty, value); }
        }

        private static void MatchingFragmentsChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }

        public bool IsDarkMode
        {
            get { return (bool)GetValue(IsDarkModeProperty); }
            set { SetValue(IsDarkModeProperty, value); }
        }

        /// <summary>
        /// The six terminus polygons must exist in the template under these names. If one is
        /// missing, `as` yields null and setting its Visibility throws a NullReferenceException. A
        /// missing BaseStem is tolerated.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            BaseStem = GetTemplateChild("BaseStem") as Polygon;
            if (BaseStem != null)
                BaseStem.Visibility = Visibility.Collapsed;

            polyNTerminusAX = GetTemplateChild("polyNTerminusAX") as Polygon;
            polyCTerminusAX = GetTemplateChild("polyCTerminusAX") as Polygon;

            polyNTerminusAX.Visibility = Visibility.Collapsed;
            polyCTerminusAX.Visibility = Visibility.Collapsed;

            polyNTerminusBY = GetTemplateChild("polyNTerminusBY") as Polygon;
            polyCTerminusBY = GetTemplateChild("polyCTerminusBY") as Polygon;

            polyNTerminusBY.Visibility = Visibility.Collapsed;
            polyCTerminusBY.Visibility = Visibility.Collapsed;

            polyNTerminusCZ = GetTemplateChild("polyNTerminusCZ") as Polygon;
            polyCTerminusCZ = GetTemplateChild("polyCTerminusCZ") as Polygon;

            polyNTerminusCZ.Visibility = Visibility.Collapsed;
            polyCTerminusCZ.Visibility = Visibility.Collapsed;

            UpdateTerminusVisibility();
        }



        private void MatchingFragments_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Additions, removals, replacements and resets redraw, so only the types still in the
            // collection stay visible. A move changes no type.
            if (e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Move)
            {
                // All six polygons must be resolved before redrawing; otherwise the change is
                // skipped until OnApplyTemplate runs.
                if (polyNTerminusAX != null && polyCTerminusAX != null && 
                    polyNTerminusBY != null && polyCTerminusBY != null && 
                    polyNTerminusCZ != null && polyCTerminusCZ != null)
                {
                    UpdateTerminusVisibility();
                }
            }
        }

        /// <summary>
        /// Rebuilds visibility from scratch on every call. For example, one item with an N-terminal
        /// BY ion and a red Fill makes the stem and polyNTerminusBY visible and red, and leaves the
        /// other five collapsed.
        /// </summary>
        private void UpdateTerminusVisibility()
        {
            // Hide every type and the stem first so that only types present in the collection end
            // up visible.
            if (BaseStem != null)
                BaseStem.Visibility = Visibility.Collapsed;
            polyNTerminusAX.Visibility = Visibility.Collapsed;
            polyCTerminusAX.Visibility = Visibility.Collapsed;
            polyNTerminusBY.Visibility = Visibility.Collapsed;
            polyCTerminusBY.Visibility = Visibility.Collapsed;
            polyNTerminusCZ.Visibility = Visibility.Collapsed;
            polyCTerminusCZ.Visibility = Visibility.Collapsed;

            // With an empty collection, the stem and all six polygons stay collapsed.
            foreach (var m in MatchingFragments)
            {
                // The stem shows for any item, even one whose terminus or ion pair matches none of
                // the branches below.
                if (BaseStem != null)
                    BaseStem.Visibility = Visibility.Visible;

                var mtNtype = m.MatchingTheoreticalFragment.IonType;
                if (mtNtype.Terminus == Terminus.N)
                {
                    if (mtNtype.IonPair == IonPair.AX)
                    {
                        polyNTerminusAX.Visibility = Visibility.Visible;
                        // If several items share a type, the last one with a non-null Fill sets
                        // the colour. A null Fill keeps the polygon's earlier fill, including one
                        // from a previous redraw.
                        if (m.Fill != null) polyNTerminusAX.Fill = m.Fill;
                    }

                    else if (mtNtype.IonPair == IonPair.BY)
                    {
                        polyNTerminusBY.Visibility = Visibility.Visible;
                        if (m.Fill != null) polyNTerminusBY.Fill = m.Fill;
                    }


                    else if (mtNtype.IonPair == IonPair.CZ)
                    {
                        polyNTerminusCZ.Visibility = Visibility.Visible;
                        if (m.Fill != null) polyNTerminusCZ.Fill = m.Fill;
                    }

                }

                // A separate if rather than else-if, but since an ion type has one terminus, at
                // most one of the two blocks runs for each item.
                if (mtNtype.Terminus == Terminus.C)
                {
                    if (mtNtype.IonPair == IonPair.AX)
                    {
                        polyCTerminusAX.Visibility = Visibility.Visible;
                        if (m.Fill != null) polyCTerminusAX.Fill = m.Fill;
                    }

                    else if (mtNtype.IonPair == IonPair.BY)
                    {
                        polyCTerminusBY.Visibility = Visibility.Visible;
                        if (m.Fill != null) polyCTerminusBY.Fill = m.Fill;
                    }


                    else if (mtNtype.IonPair == IonPair.CZ)
                    {
                        polyCTerminusCZ.Visibility = Visibility.Visible;
                        if (m.Fill != null) polyCTerminusCZ.Fill = m.Fill;
                    }
                }
            }

        }

    }

}
