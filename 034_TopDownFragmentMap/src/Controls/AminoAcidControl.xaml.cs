/*
 * A button that stands for one amino acid position and holds its state as dependency properties
 * (selected, modified, ambiguous or fixed modification, selection allowed, dark mode) for its
 * style to read. Setting IsSelected, IsModified, HasAmbiguousModification, HasFixedModification or
 * AllowSelection through its CLR property raises OnSelectionChanged, so listeners can re-read the
 * state after each change. A click selects the control only when selection is allowed, and a click
 * never clears a selection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using FontFamily = System.Windows.Media.FontFamily;
using FontFamilyConverter = System.Windows.Media.FontFamilyConverter;

namespace TopDown.FragmentMap.Controls
{
    internal class AminoAcidControl: Button
    {
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius",
            typeof(CornerRadius), typeof(AminoAcidControl), new UIPropertyMetadata());

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected",
            typeof(bool), typeof(AminoAcidControl), new UIPropertyMetadata());

        public static readonly DependencyProperty IsModifiedProperty = DependencyProperty.Register("IsModified",
            typeof(bool), typeof(AminoAcidControl), new UIPropertyMetadata());

        public static readonly DependencyProperty HasAmbiguousModificationProperty =
            DependencyProperty.Register("HasAmbiguousModification", typeof(bool), typeof(AminoAcidControl), new UIPropertyMetadata());

        public static readonly DependencyProperty HasFixedModificationProperty =
            DependencyProperty.Register("HasFixedModification", typeof(bool), typeof(AminoAcidControl), new UIPropertyMetadata());

        public static readonly DependencyProperty AllowSelectionProperty = DependencyProperty.Register("AllowSelection",
            typeof(bool), typeof(AminoAcidControl), new UIPropertyMetadata());

        static AminoAcidControl()
        {
            // Without this override the control keeps Button's default style key, so a theme style
            // that targets AminoAcidControl would not be applied.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AminoAcidControl), new FrameworkPropertyMetadata(typeof(AminoAcidControl)));
        }

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set
            {
                // The event fires after the value is stored, even when the new value equals the
                // old one. Values set by a binding or by calling SetValue directly skip this
                // setter and raise no event.
                SetValue(IsSelectedProperty, value);

                OnSelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsModified
        {
            get => (bool)GetValue(IsModifiedProperty);
            set
            {
                SetValue(IsModifiedProperty, value);

                OnSelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool HasAmbiguousModification
        {
            get => (bool)GetValue(HasAmbiguousModificationProperty);
            set
            {
                SetValue(HasAmbiguousModificationProperty, value);

                OnSelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool HasFixedModification
        {
            get => (bool)GetValue(HasFixedModificationProperty);
            set
            {
                SetValue(HasFixedModificationProperty, value);

                OnSelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool AllowSelection
        {
            get => (bool)GetValue(AllowSelectionProperty);
            set
            {
                SetValue(AllowSelectionProperty, value);

                OnSelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public static readonly DependencyProperty IsDarkModeProperty =
            DependencyProperty.Register("IsDarkMode", typeof(bool), typeof(AminoAcidControl),
                new PropertyMetadata(false));

        public bool IsDarkMode
        {
            // Defaults to false, and changing it raises no event, unlike the five state flags.
            get => (bool) GetValue(IsDarkModeProperty);
            set => SetValue(IsDarkModeProperty, value);
        }

        /// <summary>
        /// Despite its name, this is raised by all five state setters, not only by selection
        /// changes. The sender is the control and the args are empty.
        /// </summary>
        public event EventHandler OnSelectionChanged;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Click += AminoAcidControl_Click;
        }

        private void AminoAcidControl_Click(object sender, RoutedEventArgs e)
        {
            // With AllowSelection true and IsSelected false, a click sets IsSelected to true,
            // which raises OnSelectionChanged. A second click does nothing, so deselecting has to
            // be done by other code through the IsSelected setter.
            if (AllowSelection && !IsSelected)
            {
                IsSelected = true;
            }
        }
    }
}
