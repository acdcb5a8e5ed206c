/*
 * Statistics viewer: creates a StatsViewModel that holds a reference to this control, sets it as
 * DataContext, and overrides DisplayName and the ImageSource icon.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TopDown.Viewer.Shared.ViewModel;

namespace TopDown.Viewer.Shared.Viewers
{
    /// <summary>
    /// Interaction logic for StatsViewer.xaml
    /// </summary>
    public partial class StatsViewer
    {
        public StatsViewer()
        {
            InitializeComponent();
            this.DataContext = new StatsViewModel(this);
        }

        public override string DisplayName => "Statistics";

        public override ImageSource ImageSource => new BitmapImage(new Uri("/TopDown.Viewer.Shared;component/Images/stat.png", UriKind.Relative));
    }
}
