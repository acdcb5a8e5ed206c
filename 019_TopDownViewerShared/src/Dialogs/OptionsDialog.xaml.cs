/*
 * Options window bound to a new OptionsDialogViewModel each time one is built; OK ends a modal
 * ShowDialog with true.
 */
using System.Windows;
using TopDown.Viewer.Shared.ViewModel;

namespace TopDown.Viewer.Shared.Dialogs
{
    public partial class OptionsDialog : Window
    {
        public OptionsDialog()
        {
            InitializeComponent();
            DataContext = new OptionsDialogViewModel();
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
