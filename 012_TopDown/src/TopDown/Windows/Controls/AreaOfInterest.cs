/*
 * Holds a named rectangle with a three-state check flag that starts false, and raises
 * PropertyChanged only when IsChecked actually changes; Name and Rectangle raise no notifications.
 */
using System.ComponentModel;
using System.Windows;

namespace TopDown.Windows.Controls
{
    public class AreaOfInterest : INotifyPropertyChanged
    {
        public const string IsCheckedPropertyName = "IsChecked";
        private bool? _isChecked = false;

        public string Name { get; set; }

        public Rect Rectangle { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool? IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                // Setting the same value, including null to null, returns early so no redundant
                // event fires.
                if (_isChecked == value) return;
                _isChecked = value;
                RaisePropertyChanged(IsCheckedPropertyName);
            }
        }
    }
}
