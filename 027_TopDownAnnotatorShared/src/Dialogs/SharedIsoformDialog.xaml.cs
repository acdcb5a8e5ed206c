/*
 * WPF dialog code-behind whose OK handler ends ShowDialog with a true result.
 */
using System.Windows;

namespace TopDown.Annotator.Shared.Dialogs
{
    public partial class SharedIsoformDialog
    {
        public SharedIsoformDialog()
        {
            InitializeComponent();
        }
        private void BtnOkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
