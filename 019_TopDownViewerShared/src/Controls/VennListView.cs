/*
 * Arranges list items as shapes on a canvas: each item container takes the item's Canvas.Top and
 * Canvas.Left and, when the item is an Image drawn by a path geometry, is clipped to that outline.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TopDown.Viewer.Shared.Controls
{
    /// <summary>
    /// An list view for drawing venn diagrams.
    /// </summary>
    public class VennListView : ListView
    {
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return base.IsItemItsOwnContainerOverride(item);
        }

        protected override void PrepareContainerForItemOverride(
            DependencyObject element,
            object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            var dependencyObject = item as DependencyObject;
            var uiElement = element as UIElement;

            // Items that are not DependencyObjects get neither clip nor position, so their
            // containers keep default placement.
            if (dependencyObject != null && uiElement != null)
            {
                var image = item as Image;
                var drawingImage = image?.Source as DrawingImage;
                var geometry = drawingImage?.Drawing as GeometryDrawing;
                // Only a PathGeometry is used as a clip; other items still get their position
                // copied below.
                if (geometry?.Geometry is PathGeometry)
                {
                    uiElement.Clip = geometry.Geometry;
                }

                // The panel arranges the container, not the item, so the Canvas offsets must be
                // set on the container to take effect.
                element.SetValue(
                    Canvas.TopProperty,
                    dependencyObject.GetValue(Canvas.TopProperty));
                element.SetValue(
                    Canvas.LeftProperty,
                    dependencyObject.GetValue(Canvas.LeftProperty));
            }
        }
    }
}
