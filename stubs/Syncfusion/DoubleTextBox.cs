// Stand-in for Syncfusion's DoubleTextBox (commercial, not served): a text box whose Value is its text
// read as a number (invariant culture).
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.Windows.Shared
{
    /// <summary>
    /// Text sets Value (null if unparsable); a changed Value rewrites Text unless Text already
    /// parses to it.
    /// </summary>
    public class DoubleTextBox : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double?), typeof(DoubleTextBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DoubleTextBox)d).ShowValue()));

        public DoubleTextBox()
        {
            TextChanged += (s, e) => Value = double.TryParse(Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : null;
        }

        public double? Value
        {
            get => (double?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        private void ShowValue()
        {
            string text = Value?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            if (Text != text && !(double.TryParse(Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double shown) && shown == Value))
                Text = text;
        }
    }
}
