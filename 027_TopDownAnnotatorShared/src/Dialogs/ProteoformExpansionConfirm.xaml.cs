/*
 * A WPF dialog whose two buttons store "Add" or "Replace" in Status and close it with DialogResult
 * true, so a caller of ShowDialog reads Status afterwards.
 */
using System.Windows;
using Syncfusion.Windows.Tools.Controls;

namespace TopDown.Annotator.Shared.Dialogs
{
    /// <summary>
    /// Interaction logic for ProteoformExpansionConfirm.xaml
    /// </summary>
    public partial class ProteoformExpansionConfirm : Window
    {
        public string Status;
        public ProteoformExpansionConfirm()
        {
            // Status stays empty if the window is closed any other way, marking a cancel.
            Status = string.Empty;
            InitializeComponent();
        }

        private void BtnAddClick(object sender, RoutedEventArgs e)
        {
            Status = "Add";
            this.DialogResult = true; // closes the window
        }

        private void BtnReplaceClick(object sender, RoutedEventArgs e)
        {
            Status = "Replace";
            this.DialogResult = true;
        }
    }
}
