/*
 * Defines a list view whose default look comes from a style keyed to its own type, and which
 * carries an integer Length dependency property; item containers are created, recognised and
 * prepared just as the base ListView does.
 */
using System.Windows;
using System.Windows.Controls;

namespace TopDown.Viewer.Shared.Controls
{
    /// <summary>
    /// An list view specifically made for tracks.
    /// </summary>
    public class TrackView : ListView
    {
        static TrackView()
        {
            // Points default style lookup at TrackView instead of ListView, so the theme style
            // registered for this type supplies the template.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(TrackView),
                new FrameworkPropertyMetadata(typeof(TrackView)));
        }

        /// <summary>
        /// Length defaults to 0 and has no change callback or validation, so any int, negatives
        /// included, is stored as given.
        /// </summary>
        public static readonly DependencyProperty LengthProperty =
            DependencyProperty.Register(
                "Length",
                typeof(int),
                typeof(TrackView),
                new UIPropertyMetadata(0));

        public int Length
        {
            get
            {
                return (int)GetValue(LengthProperty);
            }

            set
            {
                SetValue(LengthProperty, value);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return base.GetContainerForItemOverride();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return base.IsItemItsOwnContainerOverride(item);
        }

        protected override void PrepareContainerForItemOverride(
            DependencyObject element,
            object item)
        {
            base.PrepareContainerForItemOverride(element, item);
        }
    }
}
