/*
 * Shows a Venn diagram that compares two or three result summaries delivered by the view model's
 * UpdateVennDiagram event, and lists the entries of whichever regions the user selects. The event
 * handler wraps each summary in a named VennSet, asks VennLayout for circle positions and regions,
 * and passes that layout to DrawVenn. DrawVenn scales layout units to 400 pixels, draws circle
 * outlines into cnvCircles and adds one transparent Image per region to lstCanvas, each carrying
 * its VennRegion as DataContext. Selecting those images in lstCanvas puts the union of their
 * region objects into grdProteinEntries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight.Messaging;
using TopDown.Diagrams;
using TopDown.ResultReport;
using TopDown.Viewer.Shared.Controls;
using TopDown.Viewer.Shared.Tools;
using TopDown.Viewer.Shared.ViewModel;
using TopDown.Windows.Controls;

namespace TopDown.Viewer.Shared.Viewers
{
    /// <summary>
    /// Interaction logic for CompareViewer.xaml
    /// </summary>
    public partial class CompareViewer : ViewerBase
    {
        /// <summary>
        /// The view model gets a reference to this control, and its UpdateVennDiagram event is the
        /// only route into DrawVenn in this class.
        /// </summary>
        public CompareViewer()
        {
            InitializeComponent();
            Loaded += VennDiagramUserControl_Loaded;
            var viewModel = new CompareViewModel(this);
            viewModel.UpdateVennDiagram += ViewModel_UpdateVennDiagram;
            DataContext = viewModel;
        }

        public override string DisplayName => "Compare";

        public override ImageSource ImageSource => new BitmapImage(new Uri("/TopDown.Viewer.Shared;component/Images/thisthat.png", UriKind.Relative));

        private void ViewModel_UpdateVennDiagram(object sender, UpdateVennDiagramEventArgs e)
        {
            // A diagram needs at least two non-null summaries, and any pair qualifies, e.g. A and
            // C with B null. With fewer, the outlines, region images and grid are all cleared
            // instead.
            if (e.ResultSummaryA != null && e.ResultSummaryB != null ||
                e.ResultSummaryA != null && e.ResultSummaryC != null ||
                e.ResultSummaryB != null && e.ResultSummaryC != null)
            {
                // A missing summary becomes an empty set rather than null, so GetVennLayout always
                // receives three sets. The names "Set 1" to "Set 3" must match GetColorBySetName,
                // which throws on any other name.
                var setA = e.ResultSummaryA != null ? new VennSet<GenericResultInfo>("Set 1", e.ResultSummaryA.ToList()) : new VennSet<GenericResultInfo>("Set 1", new List<GenericResultInfo>());
                var setB = e.ResultSummaryB != null ? new VennSet<GenericResultInfo>("Set 2", e.ResultSummaryB.ToList()) : new VennSet<GenericResultInfo>("Set 2", new List<GenericResultInfo>());
                var setC = e.ResultSummaryC != null ? new VennSet<GenericResultInfo>("Set 3", e.ResultSummaryC.ToList()) : new VennSet<GenericResultInfo>("Set 3", new List<GenericResultInfo>());

                var layout = VennLayout<GenericResultInfo>.GetVennLayout(setA, setB, setC, 1e-05);
                DrawVenn(layout);
            }
            else
            {
                cnvCircles.Children.Clear();
                lstCanvas.Items.Clear();
                grdProteinEntries.ItemsSource = null;
            }
        }

        private void VennDiagramUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            lstCanvas.SelectionChanged += lstCanvas_SelectionChanged;
        }

        /// <summary>
        /// Rebuilds both layers from scratch, so repeated events don't stack drawings. It reads
        /// circles[0] and circles[1] unconditionally, so the layout must hold at least two circles.
        /// With two circles it uses three regions, and with three it uses seven.
        /// </summary>
        private void DrawVenn<T>(VennLayout<T> layout)
        {

            lstCanvas.Items.Clear();
            cnvCircles.Children.Clear();
            // Extract circles
            var circles = layout.VennCircles.ToList();
            var c0 = circles[0];
            var c1 = circles[1];

            // Layout units map to 400 pixels plus a 10-pixel margin, e.g. SizeX 1.5 gives a width
            // of 1.5 * 400 + 10 = 610. Both layers get the same size so outlines and regions line
            // up.
            lstCanvas.Height = layout.SizeY * 400 + 10;
            lstCanvas.Width = layout.SizeX * 400 + 10;
            cnvCircles.Height = lstCanvas.Height;
            cnvCircles.Width = lstCanvas.Width;

            // All three transforms use the same factor of 400, which keeps circles round and
            // consistent with the canvas size set above.
            Func<double, double> xTransform = x => x * 400;
            Func<double, double> yTransform = y => y * 400;
            Func<double, double> radiusTransform = r => r * 400;

            var _circleA = CreateEllipse(c0, xTransform, yTransform, radiusTransform);
            var _circleB = CreateEllipse(c1, xTransform, yTransform, radiusTransform);
            // These are the two-circle pieces: A without B, B without A, and their intersection.
            // The three-circle branch also reuses them as inputs.
            var _aOnly = Geometry.Combine(_circleA, _circleB, GeometryCombineMode.Exclude, null);
            var _bOnly = Geometry.Combine(_circleB, _circleA, GeometryCombineMode.Exclude, null);
            var _abOverlap = Geometry.Combine(_circleA, _circleB, GeometryCombineMode.Intersect, null);

            // Each outline image is placed at the top-left corner of its circle's bounding box.
            // E.g. center (0.5, 0.5) and radius 0.25 become center (200, 200) and radius 100, so
            // left = top = 100.
            cnvCircles.Children.Add(WrapWithDrawingImage(_circleA, GetColorBySetName(c0.VennSet.Name), _circleA.Center.X - radiusTransform(c0.Radius), _circleA.Center.Y - radiusTransform(c0.Radius)));
            cnvCircles.Children.Add(WrapWithDrawingImage(_circleB, GetColorBySetName(c1.VennSet.Name), _circleB.Center.X - radiusTransform(c1.Radius), _circleB.Center.Y - radiusTransform(c1.Radius)));

            // Each region geometry is paired with the VennRegion at the same index. The order in
            // which GetVennLayout returns regions therefore decides which entries a shape yields
            // when selected.
            var regions = layout.VennRegions.ToList();
            if (circles.Count == 2)
            {
                WrapWithDrawingImage(lstCanvas, _aOnly, Colors.Red, regions[0]);
                WrapWithDrawingImage(lstCanvas, _bOnly, Colors.Purple, regions[1]);
                WrapWithDrawingImage(lstCanvas, _abOverlap, Colors.Blue, regions[2]);
            }
            else if (circles.Count == 3)
            {
                var c2 = circles[2];

                var _circleC = CreateEllipse(c2, xTransform, yTransform, radiusTransform);
                cnvCircles.Children.Add(WrapWithDrawingImage(_circleC, GetColorBySetName(c2.VennSet.Name), _circleC.Center.X - radiusTransform(c2.Radius), _circleC.Center.Y - radiusTransform(c2.Radius)));

                // The three-circle shapes come from chains of Exclude and Intersect on the circles
                // and the two-circle pieces. Each result reaches the data of whatever region index
                // it is paired with below.
                var _aOverlap = Geometry.Combine(_circleC, _circleA, GeometryCombineMode.Exclude, null);
                var _bOverlap = Geometry.Combine(_circleC, _circleB, GeometryCombineMode.Exclude, null);
                var _ab = Geometry.Combine(_circleA, _circleC, GeometryCombineMode.Intersect, null);
                var _bc = Geometry.Combine(_circleB, _circleC, GeometryCombineMode.Intersect, null);
                var _bcAll = Geometry.Combine(_abOverlap, _circleC, GeometryCombineMode.Intersect, null);
                var _cOnly = Geometry.Combine(_abOverlap, _circleC, GeometryCombineMode.Exclude, null);
                var _aOnly2 = Geometry.Combine(_aOnly, _circleC, GeometryCombineMode.Exclude, null);
                var _bOnly2 = Geometry.Combine(_bOnly, _circleC, GeometryCombineMode.Exclude, null);

                var _ab2 = Geometry.Combine(_aOverlap, _bOverlap, GeometryCombineMode.Intersect, null);
                var _ac2 = Geometry.Combine(_ab, _circleB, GeometryCombineMode.Exclude, null);
                var _bc2 = Geometry.Combine(_bc, _circleA, GeometryCombineMode.Exclude, null);

                // WrapWithDrawingImage skips empty geometries, so fewer than seven images appear
                // when some circles do not overlap.
                WrapWithDrawingImage(lstCanvas, _aOnly2, Colors.Red, regions[0]);
                WrapWithDrawingImage(lstCanvas, _bOnly2, Colors.Yellow, regions[1]);
                WrapWithDrawingImage(lstCanvas, _ab2, Colors.Blue, regions[2]);
                WrapWithDrawingImage(lstCanvas, _cOnly, Colors.Orange, regions[3]);
                WrapWithDrawingImage(lstCanvas, _ac2, Colors.Purple, regions[4]);
                WrapWithDrawingImage(lstCanvas, _bc2, Colors.Green, regions[5]);
                WrapWithDrawingImage(lstCanvas, _bcAll, Colors.Black, regions[6]);
            }
        }

        /// <summary>
        /// Outline color by set name. Only the three names assigned in the event handler are
        /// accepted, and any other name throws.
        /// </summary>
        private Color GetColorBySetName(string name)
        {
            if (name == "Set 1") return Colors.Red;
            if (name == "Set 2") return Colors.Blue;
            if (name == "Set 3") return Colors.Green;

            throw new Exception("Unknown set name");
        }

        private void lstCanvas_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItems = (lstCanvas.SelectedItems);
            if (selectedItems.Count == 0)
            {
                grdProteinEntries.ItemsSource = null;
            }
            else
            {
                // Starting from an empty array lets Union chain across any number of selected
                // regions. Union drops duplicates, so an entry shared by two selected regions
                // appears once.
                IEnumerable<GenericResultInfo> unionItems = new GenericResultInfo[0];
                foreach (var item in selectedItems)
                {
                    // A selected item without a VennRegion<GenericResultInfo> DataContext cancels
                    // the whole selection and empties the grid.
                    var dataContext = ((Image)item).DataContext as VennRegion<GenericResultInfo>;
                    if (dataContext != null)
                    {
                        unionItems = unionItems.Union(dataContext.Objects);
                    }
                    else
                    {
                        (sender as ListView).SelectedIndex = -1;
                        grdProteinEntries.ItemsSource = null;
                        return;
                    }
                }
                // The union is a deferred LINQ query, so it is enumerated when the grid reads it,
                // not here.
                grdProteinEntries.ItemsSource = unionItems;
            }
        }

        /// <summary>
        /// Converts a layout circle into pixel space. Equal RadiusX and RadiusY keep it a circle.
        /// </summary>
        private EllipseGeometry CreateEllipse<T>(VennCircle<T> circle, Func<double, double> xTransform, Func<double, double> yTransform, Func<double, double> rTransform)
        {
            return new EllipseGeometry()
            {
                Center = new Point(xTransform(circle.Center.X), yTransform(circle.Center.Y)),
                RadiusX = rTransform(circle.Radius),
                RadiusY = rTransform(circle.Radius),
            };
        }

        /// <summary>
        /// Adds one selectable region shape to lstCanvas and ignores empty geometries. The fill is
        /// transparent, so the visible lines come from the outline images in cnvCircles.
        /// </summary>
        private void WrapWithDrawingImage<T>(VennListView lstCanvas, PathGeometry geometry, Color color, VennRegion<T> dataContext)
        {
            if (geometry.IsEmpty())
                return;
            var image = new Image()
            {
                Source = new DrawingImage()
                {
                    Drawing = new GeometryDrawing()
                    {
                        Brush = new SolidColorBrush(Colors.Transparent),
                        Geometry = geometry,
                    }
                },
                DataContext = dataContext,
            };
            // The canvas position must be read from Bounds before the transform below is set,
            // because Bounds includes the geometry's Transform.
            image.SetValue(Canvas.TopProperty, geometry.Bounds.Top);
            image.SetValue(Canvas.LeftProperty, geometry.Bounds.Left);



            // Shifts the shape so its bounding box starts at (0, 0) inside the image. The Canvas
            // offsets above then put it back at its place in the diagram.
            geometry.Transform = new TranslateTransform(-geometry.Bounds.Left, -geometry.Bounds.Top);

            lstCanvas.Items.Add(image);
        }

        /// <summary>
        /// Builds an unfilled outline with a 2-pixel pen in the given color at the given canvas
        /// coordinates. The caller adds the result to cnvCircles.
        /// </summary>
        private UIElement WrapWithDrawingImage(Geometry geometry, Color color, double left, double top)
        {
            var image = new Image()
            {
                Source = new DrawingImage()
                {
                    Drawing = new GeometryDrawing()
                    {
                        Pen = new Pen(new SolidColorBrush(color), 2),
                        Geometry = geometry,
                    }
                }
            };
            image.SetValue(Canvas.TopProperty, top);
            image.SetValue(Canvas.LeftProperty, left);
            return image;
        }
    }
}
