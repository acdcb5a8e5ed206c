/*
 * Range modification dialog that closes with a true result on OK. It exposes the raw text of its
 * feature type, start index and end index boxes, and none of it is validated or parsed here.
 */
using System.Windows;

namespace TopDown.Annotator.Shared.Dialogs
{
    /// <summary>
    /// Interaction logic for AddEditRangeModificationDialog.xaml
    /// </summary>
    public partial class AddEditRangeModificationDialog : Window
    {
        public AddEditRangeModificationDialog()
        {
            this.InitializeComponent();
        }

        private void BtnOkClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        public string UniProtFeatureType { get { return this.uniProtFeatureType.Text; } }

        /// <summary>
        /// Returned exactly as typed, so it may be empty or non-numeric.
        /// </summary>
        public string StartIndex { get { return this.startIndex.Text; } }

        public string EndIndex { get { return this.endIndex.Text; } }
    }
}
