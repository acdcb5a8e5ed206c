// Stand-in for Syncfusion's SfSkinManager (commercial, not served): keeps the theme set on an element in
// an attached property; drawing is left to plain WPF.
using System.Windows;

namespace Syncfusion.SfSkinManager
{
    public static class SfSkinManager
    {
        public static readonly DependencyProperty ThemeProperty = DependencyProperty.RegisterAttached("Theme", typeof(Theme), typeof(SfSkinManager),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static Theme GetTheme(DependencyObject element) => (Theme)element.GetValue(ThemeProperty);

        public static void SetTheme(DependencyObject element, Theme theme) => element.SetValue(ThemeProperty, theme);
    }
}
