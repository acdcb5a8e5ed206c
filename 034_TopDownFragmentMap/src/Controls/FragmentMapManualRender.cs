/*
 * A WPF control that exposes the fragment map's settings as dependency properties and hands them
 * to one templated part, which does the drawing. When the template is applied, the part named
 * PART_Internal is fetched and the current value of each forwarded property is written straight
 * into its fields. The theme-dependent brushes are then chosen from IsDarkMode, and the part is
 * told to render. After that, change callbacks on some properties push the new value into the part
 * and ask it to rebuild or re-render. Before the template exists, those callbacks do nothing and
 * the values wait for OnApplyTemplate to copy them. The part's fields are the shared state, so
 * each write must come before the Render or RebuildAll call that reads it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TopDown.FragmentMap.ViewModels;
using TopDownProteomics.AminoAcidPolymer;

namespace TopDown.FragmentMap.Controls;

public class FragmentMapManualRender : Control
{
    /// <summary>
    /// Set only in OnApplyTemplate. The null-forgiving initializer quiets the nullable warning, so
    /// every callback checks this field for null, because dependency properties can change before
    /// the template is applied.
    /// </summary>
    private FragmentMapManualRenderInternal _internal = null!;

    /// <summary>
    /// Theme brushes are created once per control and handed to the internal part by
    /// SetLightDarkResources. An alpha of 76 out of 255 gives about 30% opacity, so the side brush
    /// is translucent black in light mode and translucent white in dark mode.
    /// </summary>
    private readonly Brush _sideLightBrush = new SolidColorBrush(Color.FromArgb(76, 0, 0, 0));
    private readonly Brush _sideDarkBrush = new SolidColorBrush(Color.FromArgb(76, 255, 255, 255));
    private readonly Brush _hoverLightBrush = new SolidColorBrush(Color.FromArgb(255, 153, 153, 153));
    private readonly Brush _hoverDarkBrush = new SolidColorBrush(Color.FromArgb(255, 85, 85, 85));
    private readonly Brush _selectLightBrush = Brushes.Black;
    private readonly Brush _selectDarkBrush = new SolidColorBrush(Color.FromArgb(255, 221, 221, 221));
    /// <summary>
    /// Light-mode fragment colors use named WPF colors, while the dark-mode ones below are fixed
    /// opaque ARGB values. SetLightDarkResources swaps each set in together.
    /// </summary>
    private readonly Brush _fragGreenLightBrush = new SolidColorBrush(Colors.Green);
    private readonly Brush _fragBlueLightBrush = new SolidColorBrush(Colors.Blue);
    private readonly Brush _fragRedLightBrush = new SolidColorBrush(Colors.Red);
    private readonly Brush _fragGreenDarkBrush = new SolidColorBrush(Color.FromArgb(255, 78, 170, 147));
    private readonly Brush _fragBlueDarkBrush = new SolidColorBrush(Color.FromArgb(255, 65, 103, 180));
    private readonly Brush _fragRedDarkBrush = new SolidColorBrush(Color.FromArgb(255, 182, 92, 115));

    public static readonly DependencyProperty ItemsPerRowProperty;
    public static readonly DependencyProperty DisableCreateDialogProperty;
    public static readonly DependencyProperty SequenceDisplayInfoProperty;
    public static readonly DependencyProperty AllowAminoAcidSelectionProperty;
    public static readonly DependencyProperty AllowTerminalSelectionProperty;
    public static readonly DependencyProperty SelectedAminoAcidProperty;
    public static readonly DependencyProperty SelectedTerminusProperty;
    public static readonly DependencyProperty LightCysteineBrushProperty;
    public static readonly DependencyProperty DarkCysteineBrushProperty;
    public static readonly DependencyProperty FixedModificationBrushProperty;
    public static readonly DependencyProperty AutoColorModifiedResiduesProperty;
    public static readonly DependencyProperty DynamicallySetBindingsProperty;
    public static readonly DependencyProperty TheoreticalMassFormatProperty;
    public static readonly DependencyProperty ObservedMassFormatProperty;
    public static readonly DependencyProperty MassDifferenceFormatProperty;
    public static readonly DependencyProperty MassDifferencePpmFormatProperty;
    public static readonly DependencyProperty IsDarkModeProperty;

    /// <summary>
    /// Registers each dependency property once for the type. Only ItemsPerRow, SequenceDisplayInfo,
    /// SelectedAminoAcid, SelectedTerminus and IsDarkMode get change callbacks, so the other copied
    /// properties reach the internal part only when OnApplyTemplate runs.
    /// </summary>
    static FragmentMapManualRender()
    {
        // Defaults to 25 items per row. A change rebuilds the whole map through
        // ItemsPerRowChangedCallback.
        ItemsPerRowProperty = DependencyProperty.Register("ItemsPerRow", typeof(int), typeof(FragmentMapManualRender), new UIPropertyMetadata(25, ItemsPerRowChangedCallback));

        DisableCreateDialogProperty = DependencyProperty.Register("DisableCreateDialog", typeof(bool), typeof(FragmentMapManualRender), new UIPropertyMetadata());

        SequenceDisplayInfoProperty = DependencyProperty.Register("SequenceDisplayInfo", typeof(SequenceDisplayInfo),
            typeof(FragmentMapManualRender), new UIPropertyMetadata(default(SequenceDisplayInfo), SequenceDisplayInfoChangedCallback));

        AllowAminoAcidSelectionProperty = DependencyProperty.Register("AllowAminoAcidSelection", typeof(bool), typeof(FragmentMapManualRender),
            new PropertyMetadata(false));

        AllowTerminalSelectionProperty = DependencyProperty.Register("AllowTerminalSelection", typeof(bool), typeof(FragmentMapManualRender),
            new PropertyMetadata(false));

        SelectedAminoAcidProperty = DependencyProperty.Register("SelectedAminoAcid", typeof(SequenceDisplayAminoAcidInfo),
            typeof(FragmentMapManualRender), new PropertyMetadata(default(SequenceDisplayAminoAcidInfo), SelectedAminoAcidChangedCallback));

        SelectedTerminusProperty = DependencyProperty.Register("SelectedTerminus", typeof(SequenceDisplayTerminusInfo),
            typeof(FragmentMapManualRender), new PropertyMetadata(default(SequenceDisplayTerminusInfo), SelectedTerminusChangedCallback));

        // Passing only a null callback leaves the default value null, so the cysteine and
        // fixed-modification brushes are null until a caller sets them.
        LightCysteineBrushProperty = DependencyProperty.Register("LightCysteineBrush", typeof(Brush), typeof(FragmentMapManualRender), new UIPropertyMetadata(default(PropertyChangedCallback)));
        DarkCysteineBrushProperty = DependencyProperty.Register("DarkCysteineBrush", typeof(Brush), typeof(FragmentMapManualRender), new UIPropertyMetadata(default(PropertyChangedCallback)));
        FixedModificationBrushProperty = DependencyProperty.Register("FixedModificationBrush", typeof(Brush), typeof(FragmentMapManualRender), new UIPropertyMetadata(default(PropertyChangedCallback)));

        AutoColorModifiedResiduesProperty = DependencyProperty.Register("AutoColorModifiedResidues", typeof(bool), typeof(FragmentMapManualRender), new PropertyMetadata(false));

        DynamicallySetBindingsProperty = DependencyProperty.Register("DynamicallySetBindings", typeof(bool), typeof(FragmentMapManualRender), new PropertyMetadata(false));

        // Each mass format defaults to "N", the standard .NET numeric format string with group
        // separators.
        TheoreticalMassFormatProperty = DependencyProperty.Register("TheoreticalMassFormat", typeof(string), typeof(FragmentMapManualRender), new PropertyMetadata("N"));
        ObservedMassFormatProperty = DependencyProperty.Register("ObservedMassFormat", typeof(string), typeof(FragmentMapManualRender), new PropertyMetadata("N"));
        MassDifferenceFormatProperty = DependencyProperty.Register("MassDifferenceFormat", typeof(string), typeof(FragmentMapManualRender), new PropertyMetadata("N"));
        MassDifferencePpmFormatProperty = DependencyProperty.Register("MassDifferencePpmFormat", typeof(string), typeof(FragmentMapManualRender), new PropertyMetadata("N"));

        IsDarkModeProperty = DependencyProperty.Register("IsDarkMode", typeof(bool), typeof(FragmentMapManualRender), new PropertyMetadata(false, IsDarkModeChangedCallback));

        // Makes WPF resolve the default style, and so the template that must contain
        // PART_Internal, by this type instead of by Control.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(FragmentMapManualRender), new FrameworkPropertyMetadata(typeof(FragmentMapManualRender)));
    }

    public override void OnApplyTemplate()
    {
        // The template must contain an element named PART_Internal of type
        // FragmentMapManualRenderInternal. A missing or differently typed element throws
        // InvalidOperationException rather than leaving the field null. If the template is applied
        // again, the part is fetched again and every value is copied again.
        _internal = GetTemplateChild("PART_Internal") as FragmentMapManualRenderInternal ?? throw new InvalidOperationException("PART_Internal not found");

        // The back-reference lets the internal part reach this control. The copies below take the
        // current property values, including any set before the template existed, when the
        // callbacks skipped forwarding.
        _internal._parent = this;
        _internal._itemsPerRow = ItemsPerRow;
        _internal._disableCreateDialog = DisableCreateDialog;
        _internal._sequenceDisplayInfo = SequenceDisplayInfo;
        _internal._allowAminoAcidSelection = AllowAminoAcidSelection;
        _internal._allowTerminalSelection = AllowTerminalSelection;
        _internal._selectedAminoAcid = SelectedAminoAcid;
        _internal._selectedTerminus = SelectedTerminus;
        _internal._lightCysteineBrush = LightCysteineBrush;
        _internal._darkCysteineBrush = DarkCysteineBrush;
        _internal._fixedModificationBrush = FixedModificationBrush;
        _internal._autoColorModifiedResidues = AutoColorModifiedResidues;
        _internal._theoreticalMassFormat = TheoreticalMassFormat;
        _internal._observedMassFormat = ObservedMassFormat;
        _internal._massDifferenceFormat = MassDifferenceFormat;
        _internal._massDifferencePpmFormat = MassDifferencePpmFormat;
        _internal._isDarkMode = IsDarkMode;

        // Brush selection must come after the copies and before Render, since
        // SetLightDarkResources needs _internal assigned and Render draws with the brushes it
        // sets.
        SetLightDarkResources();
        _internal.Render();
    }

    /// <summary>
    /// Chooses the eight theme-dependent brushes from IsDarkMode and writes them into the internal
    /// part. It does not draw, so callers follow it with Render or RebuildAll.
    /// </summary>
    private void SetLightDarkResources()
    {
        if (IsDarkMode)
        {
            _internal._textBrush = Brushes.White;
            _internal._sideBrush = _sideDarkBrush;
            // The cysteine brush is read from the caller-set property at this moment and may be
            // null. LightCysteineBrush and DarkCysteineBrush have no callback, so a later change
            // to them takes effect only on the next theme switch or template application.
            _internal._cysteineBrush = DarkCysteineBrush;
            _internal._hoverBrush = _hoverDarkBrush;
            _internal._selectBrush = _selectDarkBrush;
            _internal._fragGreenBrush = _fragGreenDarkBrush;
            _internal._fragBlueBrush = _fragBlueDarkBrush;
            _internal._fragRedBrush = _fragRedDarkBrush;
        }
        else
        {
            _internal._textBrush = Brushes.Black;
            _internal._sideBrush = _sideLightBrush;
            _internal._cysteineBrush = LightCysteineBrush;
            _internal._hoverBrush = _hoverLightBrush;
            _internal._selectBrush = _selectLightBrush;
            _internal._fragGreenBrush = _fragGreenLightBrush;
            _internal._fragBlueBrush = _fragBlueLightBrush;
            _internal._fragRedBrush = _fragRedLightBrush;
        }
    }

    /// <summary>
    /// The selection callbacks call this, while the layout and theme callbacks call RebuildAll on
    /// the internal part instead.
    /// </summary>
    private void Render()
    {
        _internal.Render();
    }

    public int ItemsPerRow
    {
        get => (int)GetValue(ItemsPerRowProperty);
        set => SetValue(ItemsPerRowProperty, value);
    }

    private static void ItemsPerRowChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        // Before OnApplyTemplate, _internal is null and the new value is only stored in the
        // property. For example, ItemsPerRow set to 40 in XAML before the template loads skips
        // this block, and the part receives 40 when OnApplyTemplate copies it.
        if (obj is FragmentMapManualRender ctl && ctl._internal != null)
        {
            ctl._internal._itemsPerRow = (int)args.NewValue;
            ctl._internal.RebuildAll();
        }
    }

    public bool DisableCreateDialog
    {
        get => (bool)GetValue(DisableCreateDialogProperty);
        set => SetValue(DisableCreateDialogProperty, value);
    }

    public SequenceDisplayInfo SequenceDisplayInfo
    {
        get => (SequenceDisplayInfo)GetValue(SequenceDisplayInfoProperty);
        set => SetValue(SequenceDisplayInfoProperty, value);
    }

    private static void SequenceDisplayInfoChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        if (obj is FragmentMapManualRender ctl && ctl._internal != null)
        {
            // The as-cast gives null when the property is cleared, so the rebuild then runs with a
            // null sequence.
            ctl._internal._sequenceDisplayInfo = args.NewValue as SequenceDisplayInfo;
            ctl._internal.RebuildAll();
        }
    }

    public bool AllowAminoAcidSelection
    {
        get => (bool)GetValue(AllowAminoAcidSelectionProperty);
        set => SetValue(AllowAminoAcidSelectionProperty, value);
    }

    public bool AllowTerminalSelection
    {
        get => (bool)GetValue(AllowTerminalSelectionProperty);
        set => SetValue(AllowTerminalSelectionProperty, value);
    }

    public SequenceDisplayAminoAcidInfo SelectedAminoAcid
    {
        get => (SequenceDisplayAminoAcidInfo)GetValue(SelectedAminoAcidProperty);
        set => SetValue(SelectedAminoAcidProperty, value);
    }

    /// <summary>
    /// A selection change updates only the selection field and redraws through Render; it does not
    /// rebuild the map.
    /// </summary>
    private static void SelectedAminoAcidChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        if (obj is FragmentMapManualRender ctl && ctl._internal != null)
        {
            var newVal = args.NewValue as SequenceDisplayAminoAcidInfo;
            ctl._internal._selectedAminoAcid = newVal;
            ctl.Render();
        }
    }

    public SequenceDisplayTerminusInfo SelectedTerminus
    {
        get => (SequenceDisplayTerminusInfo)GetValue(SelectedTerminusProperty);
        set => SetValue(SelectedTerminusProperty, value);
    }

    /// <summary>
    /// Mirrors the amino-acid selection callback for the terminus: the field is stored, then the
    /// part redraws through Render.
    /// </summary>
    private static void SelectedTerminusChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        if (obj is FragmentMapManualRender ctl && ctl._internal != null)
        {
            var newVal = args.NewValue as SequenceDisplayTerminusInfo;
            ctl._internal._selectedTerminus = newVal;
            ctl.Render();
        }
    }

    public Brush LightCysteineBrush
    {
        get => (Brush)GetValue(LightCysteineBrushProperty);
        set => SetValue(LightCysteineBrushProperty, value);
    }
    public Brush DarkCysteineBrush
    {
        get => (Brush)GetValue(DarkCysteineBrushProperty);
        set => SetValue(DarkCysteineBrushProperty, value);
    }
    public Brush FixedModificationBrush
    {
        get => (Brush)GetValue(FixedModificationBrushProperty);
        set => SetValue(FixedModificationBrushProperty, value);
    }

    public bool AutoColorModifiedResidues
    {
        get => (bool)GetValue(AutoColorModifiedResiduesProperty);
        set => SetValue(AutoColorModifiedResiduesProperty, value);
    }

    public bool DynamicallySetBindings
    {
        get => (bool)GetValue(DynamicallySetBindingsProperty);
        set => SetValue(DynamicallySetBindingsProperty, value);
    }

    public string TheoreticalMassFormat
    {
        get => (string)GetValue(TheoreticalMassFormatProperty);
        set => SetValue(TheoreticalMassFormatProperty, value);
    }

    public string ObservedMassFormat
    {
        get => (string)GetValue(ObservedMassFormatProperty);
        set => SetValue(ObservedMassFormatProperty, value);
    }

    public string MassDifferenceFormat
    {
        get => (string)GetValue(MassDifferenceFormatProperty);
        set => SetValue(MassDifferenceFormatProperty, value);
    }
    public string MassDifferencePpmFormat
    {
        get => (string)GetValue(MassDifferencePpmFormatProperty);
        set => SetValue(MassDifferencePpmFormatProperty, value);
    }

    public bool IsDarkMode
    {
        get => (bool)GetValue(IsDarkModeProperty);
        set => SetValue(IsDarkModeProperty, value);
    }

    /// <summary>
    /// Swaps in the new theme's brushes before rebuilding, so the rebuild draws with them.
    /// </summary>
    private static void IsDarkModeChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        if (obj is FragmentMapManualRender ctl && ctl._internal != null)
        {
            ctl.SetLightDarkResources();
            ctl._internal.RebuildAll();
        }
    }
}
