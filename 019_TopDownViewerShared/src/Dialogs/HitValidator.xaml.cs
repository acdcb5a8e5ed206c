/*
 * Loads the window's XAML; HitValidatorHitHandler sets its DataContext and Owner.
 */
using System.Windows;

namespace TopDown.Viewer.Shared.Dialogs
{
    public partial class HitValidator : Window
    {
        public HitValidator()
        {
            InitializeComponent();
        }
    }
}
