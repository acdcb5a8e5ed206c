/*
 * Code-behind of the About window; it only loads its XAML.
 */
using System.Windows;

namespace TopDown.Viewer.Shared.Dialogs
{
    public partial class AboutDialog : Window
    {
        public AboutDialog()
        {
            InitializeComponent();
        }
    }
}
