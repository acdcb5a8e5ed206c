/*
 * Setup viewer: a ViewerBase whose DataContext is a DesignViewModel holding a reference to this
 * control. It forwards files dropped onto it to that view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TopDown.Viewer.Shared.ViewModel;

namespace TopDown.Viewer.Shared.Viewers
{
    /// <summary>
    /// Interaction logic for DesignViewer.xaml
    /// </summary>
    public partial class DesignViewer : ViewerBase
    {
        private readonly DesignViewModel _viewModel;

        public DesignViewer()
        {
            InitializeComponent();
            _viewModel = new DesignViewModel(this);
            DataContext = _viewModel;
        }

        public override string DisplayName => "Setup";

        public override ImageSource ImageSource => new BitmapImage(new Uri("/TopDown.Viewer.Shared;component/Images/pin56.png", UriKind.Relative));

        /// <summary>
        /// Only file-drop data is handled. If the payload is not a string array, the as cast yields
        /// null, and that null is still passed to HandleFiles.
        /// </summary>
        private void DgFiles_OnDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var data = e.Data.GetData(DataFormats.FileDrop, true) as string[];
                _viewModel.HandleFiles(data);
            }
        }
    }
}
