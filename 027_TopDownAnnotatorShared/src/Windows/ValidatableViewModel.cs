/*
 * Hooks its own PropertyChanged so that each raised change re-validates that one property, found
 * by reflection, against its attributes. Messages are kept per property name, and HasErrors stays
 * true while any property has them. ErrorsChanged fires only when a property had errors before or
 * has them now.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace TopDown.Windows
{
    /// <summary>
    /// A view model that checks each changed property against its data-annotation attributes
    /// ([Required], [Range]...) and reports the failures through INotifyDataErrorInfo, so bound
    /// inputs show them.
    /// </summary>
    public abstract class ValidatableViewModel : ViewModelBase, INotifyDataErrorInfo
    {
        private readonly Dictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();

        protected ValidatableViewModel()
        {
            PropertyChanged += (sender, e) => ValidateProperty(e.PropertyName);
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public bool HasErrors => _errors.Count > 0;

        public IEnumerable GetErrors(string propertyName)
        {
            return propertyName != null && _errors.TryGetValue(propertyName, out var errors) ? errors : Enumerable.Empty<string>();
        }

        private void ValidateProperty(string propertyName)
        {
            // A null or empty name means all properties changed. It is skipped here because
            // GetProperty(null) would throw.
            var property = propertyName == null ? null : GetType().GetProperty(propertyName);
            // Indexers are skipped because GetValue without index arguments would throw.
            if (property == null || property.GetIndexParameters().Length > 0)
            {
                return;
            }

            var results = new List<ValidationResult>();
            Validator.TryValidateProperty(property.GetValue(this), new ValidationContext(this) { MemberName = propertyName }, results);

            // The old errors are removed first, so a property that now passes is cleared.
            bool had = _errors.Remove(propertyName);
            if (results.Count > 0)
            {
                _errors[propertyName] = results.Select(x => x.ErrorMessage).ToList();
            }

            if (had || results.Count > 0)
            {
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }
    }
}
