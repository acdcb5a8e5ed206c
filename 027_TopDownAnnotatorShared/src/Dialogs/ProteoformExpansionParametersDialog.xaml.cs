/*
 * WPF dialog code-behind that builds its XAML layout on construction and reports acceptance when
 * OK is clicked.
 */
using System.Windows;
using TopDown.Annotator.Shared.ViewModels;

namespace TopDown.Annotator.Shared.Dialogs
{
    public partial class ProteoformExpansionParametersDialog
    {
        private readonly ProteoformExpansionParametersViewModel _viewModel;
        public ProteoformExpansionParametersDialog()
        {
            InitializeComponent();
        }
        private void BtnOkClick(object sender, RoutedEventArgs e)
        {
            // When the window was opened with ShowDialog, this closes it and makes ShowDialog
            // return true.
            DialogResult = true;
        }
    }
}
