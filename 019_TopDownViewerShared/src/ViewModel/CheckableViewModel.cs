/*
 * Wraps a named value with a check flag that raises property change notifications.
 * AddResultSetColumns reads this flag to decide which result sets get a column.
 */
using GalaSoft.MvvmLight;

namespace TopDown.Viewer.Shared.ViewModel
{
    public class CheckableViewModel<T> : ValueWrapperViewModel<T>
    {
        /// <summary>
        /// New wrappers start checked unless the caller passes false.
        /// </summary>
        public CheckableViewModel(string name, T value, bool isChecked = true)
            : base(name, value)
        {
            IsChecked = isChecked;
        }

        public const string IsCheckedPropertyName = "IsChecked";
        private bool _isChecked;
        public bool IsChecked
        {
            get
            {
                return this._isChecked;
            }
            set
            {
                // Assigning the current value again raises no notification.
                if (this._isChecked == value) return;
                this._isChecked = value;
                this.RaisePropertyChanged(IsCheckedPropertyName);
            }
        }
    }
}
