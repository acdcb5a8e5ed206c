/*
 * Holds the display state shared by residues and termini, and raises PropertyChanged on each
 * change so bound controls update. Setting Modifications also announces the derived Modification
 * and IsModified. FixedModification announces HasFixedModification, and AmbiguousModifications
 * announces HasAmbiguousModification. Those derived properties have no setters of their own to
 * raise events.
 */
namespace TopDown.FragmentMap.ViewModels
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows.Media;

    /// <summary>
    /// Display state shared by residues and termini: the flags are worked out from the
    /// modification lists, and every change is announced so the controls bound to it redraw.
    /// </summary>
    public abstract class SequenceDisplayItemInfoBase : ISequenceDisplayItemInfo, INotifyPropertyChanged
    {
        private ICollection<IHasName> _modifications;
        private ICollection<IHasName> _ambiguousModifications;
        private IHasName _fixedModification;
        private Brush _modificationBrush;
        private Brush _ambiguousModificationBrush;
        private Brush _backgroundBrush;
        private bool _isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public ICollection<IHasName> Modifications
        {
            get => _modifications;
            set
            {
                _modifications = value;
                OnPropertyChanged();
                // Modification and IsModified both read this field, so both are announced here;
                // without this, controls bound to them would keep stale values.
                OnPropertyChanged(nameof(Modification));
                OnPropertyChanged(nameof(IsModified));
            }
        }

        /// <summary>
        /// The single modification of the item: setting it replaces the list with that one
        /// modification, and null clears it.
        /// </summary>
        public IHasName Modification
        {
            get => _modifications?.FirstOrDefault();
            // Setting null stores an empty list, not a null one, so IsModified becomes false and
            // the getter returns null through FirstOrDefault.
            set => Modifications = value == null ? new List<IHasName>() : new List<IHasName> { value };
        }

        public Brush ModificationBrush
        {
            get => _modificationBrush;
            set { _modificationBrush = value; OnPropertyChanged(); }
        }

        public IHasName FixedModification
        {
            get => _fixedModification;
            set { _fixedModification = value; OnPropertyChanged(); OnPropertyChanged(nameof(HasFixedModification)); }
        }

        public Brush BackgroundBrush
        {
            get => _backgroundBrush;
            set { _backgroundBrush = value; OnPropertyChanged(); }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // An unchanged value returns early so no event is raised; the other setters
                // announce every assignment, even an equal one.
                if (_isSelected == value)
                    return;

                _isSelected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A null list and an empty list both count as unmodified.
        /// </summary>
        public bool IsModified => _modifications != null && _modifications.Count > 0;

        public bool HasFixedModification => _fixedModification != null;

        public bool HasAmbiguousModification => _ambiguousModifications != null && _ambiguousModifications.Count > 0;

        public ICollection<IHasName> AmbiguousModifications
        {
            get => _ambiguousModifications;
            set { _ambiguousModifications = value; OnPropertyChanged(); OnPropertyChanged(nameof(HasAmbiguousModification)); }
        }

        public Brush AmbiguousModificationBrush
        {
            get => _ambiguousModificationBrush;
            set { _ambiguousModificationBrush = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this with no
        /// argument; the null-conditional skips raising when nothing is subscribed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
