// Stand-in for Syncfusion's IntegerTextBox (commercial, not served): a text box whose Value is its text
// read as a whole number.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.Windows.Shared
{
    /// <summary>
    /// Text sets Value (null if not whole); a changed Value rewrites Text, so typed "007" shows
    /// "7".
    /// </summary>
    public class IntegerTextBox : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(long?), typeof(IntegerTextBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((IntegerTextBox)d).ShowValue()));

        public IntegerTextBox()
        {
            TextChanged += (s, e) => Value = long.TryParse(Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long value) ? value : null;
        }

        public long? Value
        {
            get => (long?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        private void ShowValue()
        {
            string text = Value?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            if (Text != text)
                Text = text;
        }
    }
}
