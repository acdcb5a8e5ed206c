/*
 * A WPF control for a terminus that keeps its display state (corner radius, selection,
 * modification flags, text opacity, dark mode) in dependency properties for its default style's
 * template to bind to. Setting any of the five boolean state properties other than IsDarkMode
 * through its CLR wrapper raises OnSelectionChanged, so listeners can react to selection and
 * modification changes. The static constructor links the control to its default style, and
 * OnApplyTemplate wires a mouse-up handler that selects the control when selection is allowed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using TopDown.Interfaces;
using System.Runtime.CompilerServices;

namespace TopDown.FragmentMap.Controls
{
    class TerminusControl : Control
    {
        /// <summary>
        /// Raised only by the CLR setters after SetValue, even when the new value equals the old
        /// one; bindings or direct SetValue calls do not raise it.
        /// </summary>
        public event EventHandler OnSelectionChanged;
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(TerminusControl), new UIPropertyMetadata());
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(TerminusControl), new UIPropertyMetadata());
        public static readonly DependencyProperty IsModifiedProperty = DependencyProperty.Register("IsModified", typeof(bool), typeof(TerminusControl), new UIPropertyMetadata());
        public static readonly DependencyProperty HasAmbiguousModificationProperty = DependencyProperty.Register("HasAmbiguousModification", typeof(bool), typeof(TerminusControl), new UIPropertyMetadata());
        public static readonly DependencyProperty HasFixedModificationProperty = DependencyProperty.Register("HasFixedModification", typeof(bool), typeof(TerminusControl), new UIPropertyMetadata());
        public static readonly DependencyProperty AllowSelectionProperty = DependencyProperty.Register("AllowSelection", typeof(bool), typeof(TerminusControl), new UIPropertyMetadata());
        /// <summary>
        /// TextOpacity defaults to 1.0 (fully opaque) and IsDarkMode to false; the other properties
        /// use empty metadata, so they start at their type defaults.
        /// </summary>
        public static readonly DependencyProperty TextOpacityProperty = DependencyProperty.Register("TextOpacity", typeof(double), typeof(TerminusControl), new PropertyMetadata(1.0));
        public static readonly DependencyProperty IsDarkModeProperty = DependencyProperty.Register("IsDarkMode", typeof(bool), typeof(TerminusControl), new PropertyMetadata(false));

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); OnSelectionChanged?.Invoke(this, EventArgs.Empty); }
        }
        public bool IsModified
        {
            get { return (bool)GetValue(IsModifiedProperty); }
            set { SetValue(IsModifiedProperty, value); OnSelectionChanged?.Invoke(this, EventArgs.Empty); }
        }
        public bool HasAmbiguousModification
        {
            get { return (bool)GetValue(HasAmbiguousModificationProperty); }
            set { SetValue(HasAmbiguousModificationProperty, value); OnSelectionChanged?.Invoke(this, EventArgs.Empty); }
        }
        public bool HasFixedModification
        {
            get { return (bool)GetValue(HasFixedModificationProperty); }
            set { SetValue(HasFixedModificationProperty, value); OnSelectionChanged?.Invoke(this, EventArgs.Empty); }
        }
        public bool AllowSelection
        {
            get { return (bool)GetValue(AllowSelectionProperty); }
            set { SetValue(AllowSelectionProperty, value); OnSelectionChanged?.Invoke(this, EventArgs.Empty); }
        }
        public double TextOpacity
        {
            get { return (double)GetValue(TextOpacityProperty); }
            set { SetValue(TextOpacityProperty, value); }
        }
        public bool IsDarkMode
        {
            get { return (bool)GetValue(IsDarkModeProperty); }
            set { SetValue(IsDarkModeProperty, value); }
        }

        static TerminusControl()
        {
            // Without this override the control would use the base Control style, so its own
            // themed template would not be applied.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TerminusControl), new FrameworkPropertyMetadata(typeof(TerminusControl)));
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The handler is attached only once the template is applied, so clicks before that do
            // nothing.
            MouseUp += AminoAcidControlMouseUp;
        }
        private void AminoAcidControlMouseUp(object sender, MouseButtonEventArgs e)
        {

            // Clicks only select and never deselect; for example, with AllowSelection true and
            // IsSelected false a mouse-up sets IsSelected and raises OnSelectionChanged once,
            // while a second click changes nothing.
            if (AllowSelection && !IsSelected)
            {
                IsSelected = true;
            }
        }
    }
}
