/*
 * Code-behind of the fragment map window; it only loads its XAML.
 */
using System.Windows;

namespace TopDown.Viewer.Shared.Dialogs
{
    public partial class FragmentMapDialog : Window
    {
        public FragmentMapDialog()
        {
            InitializeComponent();
        }
    }
}
