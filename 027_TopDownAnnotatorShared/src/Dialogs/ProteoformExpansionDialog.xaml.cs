/*
 * WPF dialog code-behind: the constructor loads the XAML layout and the OK handler accepts the
 * dialog.
 */
using System.Windows;

namespace TopDown.Annotator.Shared.Dialogs
{
    public partial class ProteoformExpansionDialog
    {
        public ProteoformExpansionDialog()
        {
            InitializeComponent();
        }

        private void BtnOkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
