/*
 * Reports viewer: creates a ReportViewModel that holds a reference to this control, sets it as
 * DataContext, and overrides DisplayName and the ImageSource icon.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TopDown.Viewer.Shared.ViewModel;

namespace TopDown.Viewer.Shared.Viewers
{
    /// <summary>
    /// Interaction logic for ReportViewer.xaml
    /// </summary>
    public partial class ReportViewer
    {
        public ReportViewer()
        {
            InitializeComponent();
            this.DataContext = new ReportViewModel(this);
        }

        public override string DisplayName => "Reports";

        public override ImageSource ImageSource => new BitmapImage(new Uri("/TopDown.Viewer.Shared;component/Images/document3.png", UriKind.Relative));
    }
}
