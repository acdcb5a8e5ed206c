/*
 * Evaluates a WPF binding from code: the constructor attaches the binding to the Value dependency
 * property, and reading Value returns whatever the binding currently resolves to.
 */
using System.Windows;
using System.Windows.Data;

namespace TopDown.Windows.Controls
{
    public class BindingValueRetriever : FrameworkElement
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(BindingValueRetriever), null);

        public BindingValueRetriever(string path, object source)
        {
            // The path is resolved against the given source object instead of a DataContext.
            var binding = new Binding(path) { Source = source };
            SetBinding(ValueProperty, binding);
        }

        public BindingValueRetriever(Binding binding)
        {
            SetBinding(ValueProperty, binding);
        }

        public object Value { get { return GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }
    }
}
