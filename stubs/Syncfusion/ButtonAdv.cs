// Stand-in for Syncfusion's ButtonAdv (commercial, not served): a WPF button whose Label is its content.
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.Windows.Tools.Controls
{
    public class ButtonAdv : Button
    {
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(nameof(Label), typeof(string), typeof(ButtonAdv),
            new PropertyMetadata(null, (d, e) => ((ButtonAdv)d).Content = e.NewValue));

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }
    }
}
