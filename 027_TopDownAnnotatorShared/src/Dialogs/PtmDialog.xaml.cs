/*
 * Code-behind for a WPF dialog that closes with a true result when its OK button is pressed.
 */
using System.Windows;
using TopDown.Annotator.Shared.ViewModels;

namespace TopDown.Annotator.Shared.Dialogs
{
    public partial class PtmDialog
    {
        private readonly FilterAvailablePtmsViewModel _viewModel;
        public PtmDialog()
        {
            // Builds the controls declared in the paired XAML.
            InitializeComponent();
        }
        private void BtnOkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
