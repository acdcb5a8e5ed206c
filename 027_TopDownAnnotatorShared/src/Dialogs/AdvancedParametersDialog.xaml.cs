/*
 * Dialog that closes with a true result on OK and exposes the maximum isoform mass text box as an
 * unparsed string.
 */
using System.Windows;

namespace TopDown.Annotator.Shared.Dialogs
{
    /// <summary>
    /// Interaction logic for AdvancedParametersDialog.xaml
    /// </summary>
    public partial class AdvancedParametersDialog : Window
    {
        public AdvancedParametersDialog()
        {
            this.InitializeComponent();
        }

        private void BtnOkClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// Raw text of the box, so any numeric conversion happens wherever this is read.
        /// </summary>
        public string MaxIsoformMass { get { return this.maxIsoformMass.Text; } }
    }
}
