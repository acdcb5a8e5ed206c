/*
 * Exports the fragment map shown for the selected result as a PNG. After the user picks a file, an
 * off-screen FragmentMapDisplay is built with the same data and row length as the visible one. It
 * is placed in a Grid as wide as the on-screen map, laid out by hand, and saved through
 * WindowsUtility.SaveScreenShot.
 */
using Microsoft.Win32;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using TopDown.FragmentMap.Controls;
using TopDown.Windows;

namespace TopDown.Viewer.Shared.UserControls
{
    /// <summary>
    /// Interaction logic for HitExplorer.xaml
    /// </summary>
    public partial class HitExplorer : UserControl
    {
        public HitExplorer()
        {
            this.InitializeComponent();
        }

        private void BtnExport_OnClick(object sender, RoutedEventArgs e)
        {
            var saveFileDialog = new SaveFileDialog { Filter = "Portable Network Graphic|*.png" };
            if (saveFileDialog.ShowDialog() == true)
            {
                // An empty delegate invoked at Background priority returns only after the
                // dispatcher has handled pending work of higher priority, such as layout and
                // rendering left over from the closed dialog.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));

                var explorerDisplay = new FragmentMapDisplay
                {
                    Background = new SolidColorBrush(Colors.Transparent),
                    VerticalAlignment = VerticalAlignment.Top,
                    FixedModificationBrush = new SolidColorBrush(Colors.Blue)
                };
                // Bound to the SelectedProteoformResult on this control's DataContext, so it draws
                // the same sequence as the visible map.
                explorerDisplay.SetBinding(FragmentMapDisplay.SequenceDisplayInfoProperty, new Binding("SelectedProteoformResult.SequenceDisplayInfo")
                {
                    Source = DataContext,
                });
                // Tracks the on-screen map's ItemsPerRow, so the exported rows wrap the same way.
                explorerDisplay.SetBinding(FragmentMapDisplay.ItemsPerRowProperty, new Binding("ItemsPerRow")
                {
                    Source = fragmentMapDisplay
                });

                var grid = new Grid
                {
                    Width = fragmentMapDisplay.ActualWidth
                };

                grid.Children.Add(explorerDisplay);
                // The grid is never added to a window, so no layout happens on its own; measuring
                // with unlimited height yields the height the map needs at this width.
                grid.Measure(new Size(grid.Width, double.PositiveInfinity)); // Calculate required size.
                // Arranging at the measured size gives the element real bounds to render into the
                // image.
                grid.Arrange(new Rect(new Size(grid.Width, grid.DesiredSize.Height)));

                // Lets the bindings and layout just set up take effect before the capture.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));

                WindowsUtility.SaveScreenShot(grid, ImageFormat.Png, saveFileDialog.FileName, 4, 100);
            }
        }
    }
}
