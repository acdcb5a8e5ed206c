using System.Windows;
using TopDown.InstrumentData;

namespace TopDown.Viewer.Shared.Dialogs
{
    /// <summary>
    /// Edits the category it is given in place; OK closes with true, Cancel with false.
    /// </summary>
    public partial class AddEditProjectCategoryDialog : Window
    {
        public AddEditProjectCategoryDialog(ProjectCategory category)
        {
            InitializeComponent();
            DataContext = category;
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
