/*
 * Proteoform dialog that closes with a true result on OK. Clicks on the start and end index boxes
 * record on the AddProteoformViewModel which index is being chosen. Each handler sets one flag and
 * clears the other, so the two stay mutually exclusive.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TopDown.Annotator.Shared.ViewModels;
using TopDown.FragmentMap;

namespace TopDown.Annotator.Shared.Dialogs
{
    /// <summary>
    /// Interaction logic for AddProteoformDialog.xaml
    /// </summary>
    public partial class AddProteoformDialog : Window
    {
        public AddProteoformDialog()
        {
            this.InitializeComponent();
        }

        private void BtnOkClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }



        /// <summary>
        /// DataContext must be an AddProteoformViewModel; otherwise viewModel is null and this
        /// throws.
        /// </summary>
        public void startIndex_MouseDown(object sender, MouseEventArgs e)
        {
            var viewModel = DataContext as AddProteoformViewModel;
            viewModel.StartIndexSelected = true;
            viewModel.EndIndexSelected = false;
        }

        /// <summary>
        /// Selects the end index and clears the start flag, the reverse of the handler above.
        /// </summary>
        public void endIndex_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var viewModel = DataContext as AddProteoformViewModel;
            viewModel.StartIndexSelected = false;
            viewModel.EndIndexSelected = true;
        }
    }
}
