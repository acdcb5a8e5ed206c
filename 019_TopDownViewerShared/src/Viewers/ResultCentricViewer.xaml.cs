/*
 * Proteins viewer: a ViewerBase that creates a ResultCentricViewerViewModel with a reference to
 * itself and uses it as DataContext. DisplayName and ImageSource override the ViewerBase defaults.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TopDown.Viewer.Shared.ViewModel;

namespace TopDown.Viewer.Shared.Viewers
{
    /// <summary>
    /// Interaction logic for ResultCentricViewer.xaml
    /// </summary>
    public partial class ResultCentricViewer : ViewerBase
    {
        private readonly ResultCentricViewerViewModel _resultCentricViewerViewModel;

        public ResultCentricViewer()
        {
            InitializeComponent();
            _resultCentricViewerViewModel = new ResultCentricViewerViewModel(this);
            this.DataContext = _resultCentricViewerViewModel;
        }

        public override string DisplayName => "Proteins";

        /// <summary>
        /// Each read of ImageSource creates a new BitmapImage from the packed resource path.
        /// </summary>
        public override ImageSource ImageSource => new BitmapImage(new Uri("/TopDown.Viewer.Shared;component/Images/data2.png", UriKind.Relative));
    }
}
