/*
 * Proteoforms viewer: a ViewerBase that creates a ProteoformCentricViewModel with a reference to
 * itself and uses it as DataContext. DisplayName and ImageSource override the ViewerBase defaults.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TopDown.Viewer.Shared.ViewModel;

namespace TopDown.Viewer.Shared.Viewers
{
    /// <summary>
    /// Interaction logic for ProteoformCentricViewer.xaml
    /// </summary>
    public partial class ProteoformCentricViewer : ViewerBase
    {
        private readonly ProteoformCentricViewModel _resultCentricViewerViewModel;

        public ProteoformCentricViewer()
        {
            InitializeComponent();
            _resultCentricViewerViewModel = new ProteoformCentricViewModel(this);
            this.DataContext = _resultCentricViewerViewModel;
        }

        public override string DisplayName => "Proteoforms";

        /// <summary>
        /// Each read of ImageSource creates a new BitmapImage from the packed resource path.
        /// </summary>
        public override ImageSource ImageSource => new BitmapImage(new Uri("/TopDown.Viewer.Shared;component/Images/iconredo.png", UriKind.Relative));

    }
}
