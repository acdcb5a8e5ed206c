/*
 * Builds a WPF view of a protein sequence: residues are laid out in fixed-width rows inside the
 * templated "items" ItemsControl, with N- and C-terminus controls at the ends and fragment-match
 * markers placed between residues at their cleavage sites. OnApplyTemplate or a change to
 * ItemsPerRow or SequenceDisplayInfo triggers a rebuild, which runs BuildSequence first and
 * BuildMatchingFragments second, because the markers are inserted into the row Grids the first
 * step creates. Dictionaries map each view-model info object to the control built for it, so the
 * SelectedAminoAcid and SelectedTerminus callbacks can flip IsSelected on the matching control.
 * Click handlers keep at most one amino acid or terminus selected at a time. Double-clicking a
 * marker opens a detail dialog that uses the four mass format strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using TopDown.FragmentMap.Controls.DetailDialog;
using TopDown.FragmentMap.ValueConverters;
using TopDown.FragmentMap.ViewModels;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace TopDown.FragmentMap.Controls
{
	/// <summary>
	/// A look-less control whose template must contain an ItemsControl named "items"; every row is
	/// added to that control from code rather than generated from a bound collection.
	/// </summary>
	public class FragmentMapDisplay : Control
	{
		/// <summary>
		/// Filled by BuildSequence with one entry per residue and cleared at the start of each
		/// sequence rebuild; SelectAminoAcid looks controls up here by info object.
		/// </summary>
		private readonly Dictionary<SequenceDisplayAminoAcidInfo, AminoAcidControl> _aminoAcidControls = new Dictionary<SequenceDisplayAminoAcidInfo, AminoAcidControl>();
		/// <summary>
		/// Holds the N- and C-terminus controls of the current build, keyed by the terminus info
		/// objects from SequenceDisplayInfo.
		/// </summary>
		private readonly Dictionary<SequenceDisplayTerminusInfo, TerminusControl> _terminusControls = new Dictionary<SequenceDisplayTerminusInfo, TerminusControl>();
		/// <summary>
		/// Null until OnApplyTemplate finds the template part; while it is null, the rebuild and
		/// select methods do nothing.
		/// </summary>
		private ItemsControl _items;
		/// <summary>
		/// One marker per cleavage site index, so all matches at the same site accumulate in a
		/// single control's MatchingFragments.
		/// </summary>
		private readonly Dictionary<int, MatchingFragmentControl> _fragControls;
		/// <summary>
		/// Set only by the click handlers; selecting a terminus clears it and selecting an amino
		/// acid clears _selectedTerminusControl, so the two kinds of selection exclude each other.
		/// </summary>
		private AminoAcidControl _selectedAminoAcidControl;
		private TerminusControl _selectedTerminusControl;

		static FragmentMapDisplay()
		{
			// Makes the control look up its default style keyed by its own type, which is where
			// the "items" template part comes from.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(FragmentMapDisplay), new FrameworkPropertyMetadata(typeof(FragmentMapDisplay)));
		}

		public FragmentMapDisplay()
		{
			_fragControls = new Dictionary<int, MatchingFragmentControl>();
		}


		#region ItemsPerRow

		/// <summary>
		/// Sets the number of residue columns per row, 20 by default; the row width, the row
		/// numbers and the fragment marker positions are all derived from it, so a change triggers
		/// a full rebuild.
		/// </summary>
		public static readonly DependencyProperty ItemsPerRowProperty =
			DependencyProperty.Register("ItemsPerRow", typeof(int), typeof(FragmentMapDisplay),
				new UIPropertyMetadata(20, ItemsPerRowChangedCallback));

		public int ItemsPerRow
		{
			get => (int)GetValue(ItemsPerRowProperty);
			set => SetValue(ItemsPerRowProperty, value);
		}

		private static void ItemsPerRowChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			if (obj is FragmentMapDisplay control)
			{
				control.RebuildAll();
			}
		}

		#endregion

		#region DisableCreateDialog

		/// <summary>
		/// When true, double-clicking a fragment marker does not open the detail dialog.
		/// </summary>
		public static readonly DependencyProperty DisableCreateDialogProperty =
			DependencyProperty.Register("DisableCreateDialog", typeof(bool), typeof(FragmentMapDisplay),
				new UIPropertyMetadata());

		public bool DisableCreateDialog
		{
			get => (bool)GetValue(DisableCreateDialogProperty);
			set => SetValue(DisableCreateDialogProperty, value);
		}

		#endregion

		#region Sequence

		/// <summary>
		/// Replacing this value triggers RebuildAll with the old value, which can keep the existing
		/// residue rows when the sequence is unchanged.
		/// </summary>
		public static readonly DependencyProperty SequenceDisplayInfoProperty =
			DependencyProperty.Register("SequenceDisplayInfo", typeof(SequenceDisplayInfo), typeof(FragmentMapDisplay),
				new UIPropertyMetadata(null, SequenceDisplayInfoChangedCallback));

		public SequenceDisplayInfo SequenceDisplayInfo
		{
			get => (SequenceDisplayInfo)GetValue(SequenceDisplayInfoProperty);
			set => SetValue(SequenceDisplayInfoProperty, value);
		}

		private static void SequenceDisplayInfoChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			if (obj is FragmentMapDisplay control)
			{
				control.RebuildAll(args.OldValue as SequenceDisplayInfo);
			}
		}

		#endregion

		#region AllowAminoAcidSelection

		public static readonly DependencyProperty AllowAminoAcidSelectionProperty =
			DependencyProperty.Register("AllowAminoAcidSelection", typeof(bool), typeof(FragmentMapDisplay),
				new PropertyMetadata(false));

		public bool AllowAminoAcidSelection
		{
			get => (bool)GetValue(AllowAminoAcidSelectionProperty);
			set => SetValue(AllowAminoAcidSelectionProperty, value);
		}

		#endregion

		#region AllowTerminalSelection

		public static readonly DependencyProperty AllowTerminalSelectionProperty =
			DependencyProperty.Register("AllowTerminalSelection", typeof(bool), typeof(FragmentMapDisplay),
				new PropertyMetadata(false));

		public bool AllowTerminalSelection
		{
			get => (bool)GetValue(AllowTerminalSelectionProperty);
			set => SetValue(AllowTerminalSelectionProperty, value);
		}

		#endregion


		#region SelectedAminoAcid

		/// <summary>
		/// Two paths set this property: outside bindings, and tb_OnSelectionChanged. Either way,
		/// the callback moves the IsSelected flag from the old control to the new one.
		/// </summary>
		public static readonly DependencyProperty SelectedAminoAcidProperty =
			DependencyProperty.Register("SelectedAminoAcid", typeof(SequenceDisplayAminoAcidInfo), typeof(FragmentMapDisplay),
				new PropertyMetadata(null, SelectedAminoAcidChangedCallback));

		public SequenceDisplayAminoAcidInfo SelectedAminoAcid
		{
			get => (SequenceDisplayAminoAcidInfo)GetValue(SelectedAminoAcidProperty);
			set => SetValue(SelectedAminoAcidProperty, value);
		}

		private static void SelectedAminoAcidChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			if (obj is FragmentMapDisplay display)
			{
				var oldAminoAcid = args.OldValue as SequenceDisplayAminoAcidInfo;
				var newAminoAcid = args.NewValue as SequenceDisplayAminoAcidInfo;

				// The new value comes first and the old value second, matching SelectAminoAcid's
				// parameter order.
				display.SelectAminoAcid(newAminoAcid, oldAminoAcid);
			}
		}

		#endregion

		#region SelectedTerminus

		public static readonly DependencyProperty SelectedTerminusProperty =
			DependencyProperty.Register("SelectedTerminus", typeof(SequenceDisplayTerminusInfo), typeof(FragmentMapDisplay),
				new PropertyMetadata(null, SelectedTerminusChangedCallback));

		public SequenceDisplayTerminusInfo SelectedTerminus
		{
			get => (SequenceDisplayTerminusInfo)GetValue(SelectedTerminusProperty);
			set => SetValue(SelectedTerminusProperty, value);
		}

		private static void SelectedTerminusChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			if (obj is FragmentMapDisplay display)
			{
				var oldTerminus = args.OldValue as SequenceDisplayTerminusInfo;
				var newTerminus = args.NewValue as SequenceDisplayTerminusInfo;

				display.SelectTerminus(newTerminus, oldTerminus);
			}
		}

		#endregion

		#region BrushHelpers

		/// <summary>
		/// The cysteine and fixed-modification brushes are read only while the rows are built and
		/// stored as plain values, so changing them afterwards has no effect until the next
		/// rebuild.
		/// </summary>
		public static readonly DependencyProperty LightCysteineBrushProperty =
			DependencyProperty.Register("LightCysteineBrush", typeof(Brush), typeof(FragmentMapDisplay),
				new UIPropertyMetadata(null));

		public Brush LightCysteineBrush
		{
			get => (Brush)GetValue(LightCysteineBrushProperty);
			set => SetValue(LightCysteineBrushProperty, value);
		}

		public static readonly DependencyProperty DarkCysteineBrushProperty =
			DependencyProperty.Register("DarkCysteineBrush", typeof(Brush), typeof(FragmentMapDisplay),
				new UIPropertyMetadata(null));

		public Brush DarkCysteineBrush
		{
			get => (Brush)GetValue(DarkCysteineBrushProperty);
			set => SetValue(DarkCysteineBrushProperty, value);
		}

		public static readonly DependencyProperty FixedModificationBrushProperty =
			DependencyProperty.Register("FixedModificationBrush", typeof(Brush), typeof(FragmentMapDisplay),
				new UIPropertyMetadata(null));

		public Brush FixedModificationBrush
		{
			get => (Brush)GetValue(FixedModificationBrushProperty);
			set => SetValue(FixedModificationBrushProperty, value);
		}

		#endregion

		#region AutoColorModifiedResidues

		/// <summary>
		/// When true, each residue's and terminus's Foreground is bound to its ModificationBrush
		/// through PickContrastValueConverter, with the brush computed at build time as the
		/// fallback; it is read only during a build.
		/// </summary>
		public static readonly DependencyProperty AutoColorModifiedResiduesProperty =
			DependencyProperty.Register("AutoColorModifiedResidues", typeof(bool), typeof(FragmentMapDisplay),
				new PropertyMetadata(false));

		public bool AutoColorModifiedResidues
		{
			get => (bool)GetValue(AutoColorModifiedResiduesProperty);
			set => SetValue(AutoColorModifiedResiduesProperty, value);
		}

		#endregion

		#region DynamicallySetBindings

		/// <summary>
		/// When true, residue bindings are postponed to each AminoAcidControl's Loaded event
		/// instead of being set while the rows are built.
		/// </summary>
		public static readonly DependencyProperty DynamicallySetBindingsProperty =
			DependencyProperty.Register("DynamicallySetBindings", typeof(bool), typeof(FragmentMapDisplay),
				new PropertyMetadata(false));

		public bool DynamicallySetBindings
		{
			get => (bool)GetValue(DynamicallySetBindingsProperty);
			set => SetValue(DynamicallySetBindingsProperty, value);
		}

		#endregion


		#region Properties


		#region TheoreticalMassFormat

		/// <summary>
		/// These format strings are passed unchanged to the detail dialog; the default "N" is the
		/// standard .NET numeric format.
		/// </summary>
		public static readonly DependencyProperty TheoreticalMassFormatProperty =
			DependencyProperty.Register("TheoreticalMassFormat", typeof(string), typeof(FragmentMapDisplay), new PropertyMetadata("N"));

		public string TheoreticalMassFormat
		{
			get => (string)GetValue(TheoreticalMassFormatProperty);
			set => SetValue(TheoreticalMassFormatProperty, value);
		}

		#endregion

		#region ObservedMassFormat

		public static readonly DependencyProperty ObservedMassFormatProperty =
			DependencyProperty.Register("ObservedMassFormat", typeof(string), typeof(FragmentMapDisplay), new PropertyMetadata("N"));

		public string ObservedMassFormat
		{
			get => (string)GetValue(ObservedMassFormatProperty);
			set => SetValue(ObservedMassFormatProperty, value);
		}

		#endregion

		#region MassDifferenceFormat

		public static readonly DependencyProperty MassDifferenceFormatProperty =
			DependencyProperty.Register("MassDifferenceFormat", typeof(string), typeof(FragmentMapDisplay), new PropertyMetadata("N"));

		public string MassDifferenceFormat
		{
			get => (string)GetValue(MassDifferenceFormatProperty);
			set => SetValue(MassDifferenceFormatProperty, value);
		}

		#endregion

		#region MassDifferencePpmFormat

		public static readonly DependencyProperty MassDifferencePpmFormatProperty =
			DependencyProperty.Register("MassDifferencePpmFormat", typeof(string), typeof(FragmentMapDisplay), new PropertyMetadata("N"));

		public string MassDifferencePpmFormat
		{
			get => (string)GetValue(MassDifferencePpmFormatProperty);
			set => SetValue(MassDifferencePpmFormatProperty, value);
		}

		#endregion


		#region IsDarkMode

		/// <summary>
		/// This property has no change callback. Child controls follow it through bindings, but row
		/// numbers and fallback foreground brushes take its value at build time.
		/// </summary>
		public static readonly DependencyProperty IsDarkModeProperty =
			DependencyProperty.Register("IsDarkMode", typeof(bool), typeof(FragmentMapDisplay), new PropertyMetadata(false));

		public bool IsDarkMode
		{
			get => (bool)GetValue(IsDarkModeProperty);
			set => SetValue(IsDarkModeProperty, value);
		}

		#endregion

		#endregion

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// If the template lacks an ItemsControl named "items", _items stays null and nothing
			// is ever built.
			_items = GetTemplateChild("items") as ItemsControl;

			RebuildAll();

			// The rebuild creates new controls, so the current selections are applied again to the
			// controls that now represent those info objects.
			SelectAminoAcid(SelectedAminoAcid);
			SelectTerminus(SelectedTerminus);
		}


		/// <summary>
		/// Clears the old control's flag before setting the new one. An info object with no control
		/// in the current build, such as one from a replaced sequence, is ignored.
		/// </summary>
		private void SelectAminoAcid(SequenceDisplayAminoAcidInfo aminoAcid, SequenceDisplayAminoAcidInfo oldAminoAcid = null)
		{
			if (_items == null)
			{
				return;
			}

			if (oldAminoAcid != null && _aminoAcidControls.ContainsKey(oldAminoAcid))
			{
				_aminoAcidControls[oldAminoAcid].IsSelected = false;
			}

			if (aminoAcid != null && _aminoAcidControls.ContainsKey(aminoAcid))
			{
				_aminoAcidControls[aminoAcid].IsSelected = true;
			}
		}

		private void SelectTerminus(SequenceDisplayTerminusInfo terminus, SequenceDisplayTerminusInfo oldTerminus = null)
		{
			if (_items == null)
			{
				return;
			}

			if (oldTerminus != null && _terminusControls.ContainsKey(oldTerminus))
			{
				_terminusControls[oldTerminus].IsSelected = false;
			}

			if (terminus != null && _terminusControls.ContainsKey(terminus))
			{
				_terminusControls[terminus].IsSelected = true;
			}
		}

		/// <summary>
		/// Static, so this one lock object is shared by every FragmentMapDisplay instance;
		/// BuildStructure holds it for a complete sequence and fragment build.
		/// </summary>
		private static readonly object padlock = new object();

		/// <summary>
		/// Does nothing before the template is applied. A null SequenceDisplayInfo empties the
		/// rows; otherwise both the sequence and the fragments are rebuilt.
		/// </summary>
		private void RebuildAll()
		{
			if (_items != null)
			{
				if (SequenceDisplayInfo == null)
				{
					_items.Items.Clear();
				}
				else
				{
					BuildStructure(_items);
				}
			}
		}

		/// <summary>
		/// With no previous info, this falls back to a full rebuild. Otherwise the residue rows are
		/// rebuilt only when the Sequence values are not Equals, while the fragment markers are
		/// always rebuilt against the rows that exist.
		/// </summary>
		private void RebuildAll(SequenceDisplayInfo oldSequenceDisplayInfo)
		{
			if (oldSequenceDisplayInfo == null)
			{
				RebuildAll();
				return;
			}

			if (_items != null)
			{
				if (SequenceDisplayInfo == null)
				{
					_items.Items.Clear();
				}
				else
				{
					if (!Equals(oldSequenceDisplayInfo.Sequence, SequenceDisplayInfo.Sequence))
					{
						BuildSequence(_items);
					}

					BuildMatchingFragments(_items);
				}
			}
		}

		private void BuildStructure(ItemsControl items)
		{
			lock (padlock)
			{
				BuildSequence(items);
				BuildMatchingFragments(items);
			}
		}

		/// <summary>
		/// Each row is a Grid. Column 0 holds the left number, column 1 is an empty auto column
		/// used only by fragment markers, columns 2 to itemsPerRow+1 hold residues, and the last
		/// column holds the right number. For example, 45 residues at 20 per row give three rows:
		/// residues 1–20, 21–40 and 41–45.
		/// </summary>
		private void BuildSequence(ItemsControl items)
		{
			items.Items.Clear();
			_aminoAcidControls.Clear();
			_terminusControls.Clear();
			var itemsPerRow = ItemsPerRow;

			// An empty or missing sequence leaves the rows cleared and the dictionaries empty.
			if ((SequenceDisplayInfo?.Sequence?.Count ?? 0) == 0)
				return;

			var count = SequenceDisplayInfo.Sequence.Count;
			// Gives the digit count of the residue count, used to pad row numbers to one width;
			// for 45 residues, (int)1.65 + 1 = 2.
			var length = (int)Math.Log10(count) + 1;
			var i = 0;
			var margin = new Thickness(0);
			while (i < count)
			{
				// Allows 22 units for each residue column plus two extra columns; the Viewbox
				// below scales the whole row uniformly to the available width.
				var g = new Grid
				{
					Margin = new Thickness(0, 0, 0, 4),
					Width = (itemsPerRow + 2) * 22
				};
				g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				var itemNum = new TextBlock
				{
					Text = (i + 1).ToString(CultureInfo.InvariantCulture).PadLeft(length),
					Opacity = 0.3,
					Margin = new Thickness(0, 0, 5, 0),
					FontFamily = new FontFamily("Courier New"),
					FontWeight = FontWeights.Bold,
					VerticalAlignment = VerticalAlignment.Center,
					Foreground = GetForegroundBrush()
				};
				g.Children.Add(itemNum);

				// On the first row the left number is blanked, and the N-terminus control takes
				// column 0 in its place.
				if (i == 0)
				{
					itemNum.Text = string.Empty.PadLeft(length);

					var t = new TerminusControl();
					var terminus = SequenceDisplayInfo.NTerminus;
					t.SetBinding(DataContextProperty,
						new Binding()
						{
							Source = terminus
						});
					t.SetBinding(TerminusControl.AllowSelectionProperty,
						new Binding()
						{
							Source = this,
							Path = new PropertyPath("AllowTerminalSelection")
						});
					t.SetBinding(TerminusControl.IsSelectedProperty,
						new Binding()
						{
							Source = terminus,
							Path = new PropertyPath("IsSelected")
						});
					t.SetBinding(TerminusControl.IsModifiedProperty,
						new Binding()
						{
							Source = terminus,
							Path = new PropertyPath("IsModified")
						});
					t.SetBinding(TerminusControl.HasAmbiguousModificationProperty,
						new Binding()
						{
							Source = terminus,
							Path = new PropertyPath("HasAmbiguousModification")
						});
					t.SetBinding(TerminusControl.HasFixedModificationProperty,
						new Binding()
						{
							Source = terminus,
							Path = new PropertyPath("HasFixedModification")
						});
					t.SetBinding(TerminusControl.IsDarkModeProperty,
						new Binding()
						{
							Source = this,
							Path = new PropertyPath("IsDarkMode")
						});
					t.MaxWidth = 22;
					// The control's selection event is routed to terminus_OnSelectionChanged,
					// which keeps only one terminus or amino acid selected.
					t.OnSelectionChanged += terminus_OnSelectionChanged;
					var terminusForegroundBrush = GetForegroundBrush();
					// A fixed modification on the terminus replaces the light or dark default
					// foreground with FixedModificationBrush.
					if (t.HasFixedModification)
					{
						terminusForegroundBrush = FixedModificationBrush;
					}

					if (AutoColorModifiedResidues)
					{
						t.SetBinding(ForegroundProperty,
							new Binding()
							{
								Source = terminus,
								Path = new PropertyPath("ModificationBrush"),
								Converter = new PickContrastValueConverter(terminusForegroundBrush)
							});
					}
					else
					{
						t.SetValue(TextBlock.ForegroundProperty, terminusForegroundBrush);
					}

					g.Children.Add(t);
					_terminusControls.Add(terminus, t);
				}

				g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

				// Column definitions are added for every slot even after the sequence runs out, so
				// a short last row keeps the same column widths as full rows.
				for (var j = 2; j <= itemsPerRow + 1; j++)
				{
					g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
					if (i == count)
						continue;

					var aa = SequenceDisplayInfo.Sequence[i];
					var aac = new AminoAcidControl();
					_aminoAcidControls.Add(aa, aac);

					// With deferred bindings the DataContext starts as null and bindings are set
					// when the control loads; aa is declared inside the loop, so each handler
					// captures its own residue.
					if (DynamicallySetBindings)
					{
						aac.DataContext = null;
						aac.Loaded += (s, e) =>
						{
							var aac = s as AminoAcidControl;
							SetupAminoAcidBindings(aa, aac);
						};
					}
					else
					{
						SetupAminoAcidBindings(aa, aac);
					}

					if (aa.IsModified)
					{
						// Modified residues get an explicit zero Padding.
						aac.SetValue(PaddingProperty, margin);
					}

					aac.SetValue(Grid.ColumnProperty, j);
					g.Children.Add(aac);

					i++;
				}

				g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
				var numStr = string.Empty.PadLeft(length);
				// Shows the 1-based number of the row's last residue, which equals i after the
				// loop (20 for the first full row); the number is blank on the row where the
				// sequence ends.
				if (i != count)
				{
					numStr = i.ToString().PadRight(length);
				}

				var inum = new TextBlock
				{
					Text = numStr,
					Margin = new Thickness(5, 0, 0, 0),
					Opacity = 0.3,
					FontFamily = new FontFamily("Courier New"),
					FontWeight = FontWeights.Bold,
					VerticalAlignment = VerticalAlignment.Center,
					Foreground = GetForegroundBrush()
				};

				inum.SetValue(Grid.ColumnProperty, itemsPerRow + 2);
				g.Children.Add(inum);

				// The C terminus goes on the row where the last residue was placed.
				if (i >= count)
				{
					var t = new TerminusControl();
					var terminus = SequenceDisplayInfo.CTerminus;
					t.SetBinding(DataContextProperty,
						new Binding()
						{
							Source = terminus
						});
					t.SetBinding(TerminusControl.AllowSelectionProperty,
						new Binding()
						{
							Source = this,
							Path = new PropertyPath("AllowTerminalSelection")
						});
					t.SetBinding(TerminusControl.IsSelectedProperty,
						new Binding()
						{
							Source = terminus,
							Path = new PropertyPath("IsSelected")
						});
					t.SetBinding(TerminusControl.IsModifiedProperty,
						new Binding()
						{
							Source = terminus,
							Path = new PropertyPath("IsModified")
						});
					t.SetBinding(TerminusControl.HasAmbiguousModificationProperty,
						new Binding()
						{
							Source = terminus,
							Path = new PropertyPath("HasAmbiguousModification")
						});
					t.SetBinding(TerminusControl.HasFixedModificationProperty,
						new Binding()
						{
							Source = terminus,
							Path = new PropertyPath("HasFixedModification")
						});
					t.SetBinding(TerminusControl.IsDarkModeProperty,
						new Binding()
						{
							Source = this,
							Path = new PropertyPath("IsDarkMode")
						});
					t.OnSelectionChanged += terminus_OnSelectionChanged;
					// Places the C terminus just after the last residue. With 45 residues at 20
					// per row it goes in column 45 % 20 + 2 = 7. With 40 residues the last row is
					// full, so it takes column 22 in place of the blank right number.
					if (i % itemsPerRow == 0)
					{
						t.SetValue(Grid.ColumnProperty, itemsPerRow + 2);
					}
					else
					{
						t.SetValue(Grid.ColumnProperty, (i % itemsPerRow) + 2);
					}

					var terminusForegroundBrush = GetForegroundBrush();
					if (t.HasFixedModification)
					{
						terminusForegroundBrush = FixedModificationBrush;
					}

					if (AutoColorModifiedResidues)
					{
						t.SetBinding(ForegroundProperty,
							new Binding()
							{
								Source = terminus,
								Path = new PropertyPath("ModificationBrush"),
								Converter = new PickContrastValueConverter(terminusForegroundBrush)
							});
					}
					else
					{
						t.SetValue(TextBlock.ForegroundProperty, terminusForegroundBrush);
					}

					g.Children.Add(t);
					_terminusControls.Add(terminus, t);
				}

				// BuildMatchingFragments relies on every row being a Viewbox whose Child is the
				// row Grid.
				var v = new Viewbox
				{
					Stretch = Stretch.Uniform,
					Child = g
				};
				items.Items.Add(v);
			}
		}

		/// <summary>
		/// This is the default text colour for the current mode, black in light mode and white in
		/// dark mode, taken from the converter's shared brushes.
		/// </summary>
		private Brush GetForegroundBrush()
		{
			if (!IsDarkMode)
			{
				return PickContrastValueConverter.Black;
			}

			return PickContrastValueConverter.White;
		}

		/// <summary>
		/// Binds a residue control's state to its info object and to this control's selection and
		/// dark mode flags. For the foreground, a cysteine ('C') brush replaces the default, and a
		/// fixed modification replaces both.
		/// </summary>
		private void SetupAminoAcidBindings(SequenceDisplayAminoAcidInfo aa, AminoAcidControl aac)
		{
			aac.SetBinding(DataContextProperty,
				new Binding
				{
					Source = aa
				});
			aac.SetBinding(AminoAcidControl.AllowSelectionProperty,
				new Binding
				{
					Source = this,
					Path = new PropertyPath("AllowAminoAcidSelection")
				});
			aac.SetBinding(AminoAcidControl.IsSelectedProperty,
				new Binding
				{
					Source = aa,
					Path = new PropertyPath("IsSelected")
				});
			aac.SetBinding(AminoAcidControl.IsModifiedProperty,
				new Binding
				{
					Source = aa,
					Path = new PropertyPath("IsModified")
				});
			aac.SetBinding(AminoAcidControl.HasAmbiguousModificationProperty,
				new Binding
				{
					Source = aa,
					Path = new PropertyPath("HasAmbiguousModification")
				});
			aac.SetBinding(AminoAcidControl.HasFixedModificationProperty,
				new Binding
				{
					Source = aa,
					Path = new PropertyPath("HasFixedModification")
				});
			aac.SetBinding(AminoAcidControl.IsDarkModeProperty,
				new Binding
				{
					Source = this,
					Path = new PropertyPath("IsDarkMode")
				});
			// Clicks are routed to tb_OnSelectionChanged.
			aac.OnSelectionChanged += tb_OnSelectionChanged;
			var aaForegroundBrush = GetForegroundBrush();
			if (aa.Residue.Symbol == 'C')
			{
				aaForegroundBrush = IsDarkMode ? DarkCysteineBrush : LightCysteineBrush;
			}
			if (aa.HasFixedModification)
			{
				aaForegroundBrush = FixedModificationBrush;
			}

			if (AutoColorModifiedResidues)
			{
				aac.SetBinding(ForegroundProperty,
					new Binding
					{
						Source = aa,
						Path = new PropertyPath("ModificationBrush"),
						Converter = new PickContrastValueConverter(aaForegroundBrush)
					});
			}
			else
			{
				aac.SetValue(TextBlock.ForegroundProperty, aaForegroundBrush);
			}
		}

		/// <summary>
		/// First removes the markers of the previous build from their row Grids, then creates or
		/// reuses one marker per cleavage index. The marker is placed in row i / itemsPerRow,
		/// spanning columns col-1 and col, so it sits across the boundary before residue i.
		/// </summary>
		private void BuildMatchingFragments(ItemsControl items)
		{
			var itemsPerRow = ItemsPerRow;

			foreach (var fc in _fragControls.Values)
			{
				(fc.Parent as Grid)?.Children.Remove(fc);
			}
			_fragControls.Clear();

			// With no matches, the rows are left without markers.
			if (SequenceDisplayInfo.Matches == null)
				return;

			foreach (var match in SequenceDisplayInfo.Matches)
			{
				var i = match.MatchingTheoreticalFragment.CleavageSiteIndex;
				var row = i / itemsPerRow;

				// Indices past the last built row are skipped. For example, with 40 residues at 20
				// per row, index 40 maps to row 2, which does not exist.
				if (row > items.Items.Count - 1)
					continue;

				var g = (items.Items[row] as Viewbox)?.Child as Grid;

				if (g == null)
					continue;

				// For example, with 20 per row and index 23, the row is 1 and col is 5, so the
				// marker spans columns 4–5, which hold zero-based residues 22 and 23.
				var col = (i % itemsPerRow) + 2;

				MatchingFragmentControl mfc;
				if (!_fragControls.ContainsKey(i))
				{
					mfc = new MatchingFragmentControl();
					mfc.MouseDoubleClick += mfc_MouseDoubleClick;
					_fragControls.Add(i, mfc);
					g.Children.Add(mfc);
				}
				else
				{
					mfc = _fragControls[i];
				}

				// At the start of a row, the marker spans the empty column 1 and the first residue
				// column; it is left-aligned and pulled left by a negative margin.
				if (col == 2)
				{
					mfc.Margin = new Thickness(-5, 0, 2, 0);

					mfc.SetValue(Grid.ColumnProperty, col - 1);
					mfc.SetValue(Grid.ColumnSpanProperty, 2);
					mfc.HorizontalAlignment = HorizontalAlignment.Left;
					mfc.HorizontalContentAlignment = HorizontalAlignment.Left;
				}
				else
				{
					mfc.SetValue(Grid.ColumnProperty, col - 1);
					mfc.SetValue(Grid.ColumnSpanProperty, 2);
					mfc.HorizontalAlignment = HorizontalAlignment.Center;
					mfc.HorizontalContentAlignment = HorizontalAlignment.Center;
				}

				mfc.VerticalAlignment = VerticalAlignment.Center;

				// The DataContext is the marker's own collection of matches, so every match added
				// at this index is shown together.
				mfc.SetBinding(DataContextProperty,
					new Binding()
					{
						Source = mfc.MatchingFragments
					});
				mfc.SetBinding(MatchingFragmentControl.IsDarkModeProperty,
					new Binding
					{
						Source = this,
						Path = new PropertyPath("IsDarkMode")
					});

				mfc.MatchingFragments.Add(match);
			}
		}

		/// <summary>
		/// Ignores clicks when amino acid selection is off, when the control reports being
		/// deselected, or when the control is already the current one. Otherwise it clears any
		/// terminus selection, deselects the previous residue control and info, and records the new
		/// one.
		/// </summary>
		private void tb_OnSelectionChanged(object sender, EventArgs e)
		{
			if (!AllowAminoAcidSelection)
			{
				return;
			}
			if (!(sender is AminoAcidControl aaControl))
			{
				return;
			}

			if (!aaControl.IsSelected || _selectedAminoAcidControl == aaControl)
			{
				return;
			}

			if (_selectedTerminusControl != null)
			{
				_selectedTerminusControl.IsSelected = false;
				_selectedTerminusControl = null;
				SelectedTerminus = null;
			}

			if (_selectedAminoAcidControl != null)
			{
				_selectedAminoAcidControl.IsSelected = false;
			}

			_selectedAminoAcidControl = aaControl;
			if (SelectedAminoAcid != null)
			{
				SelectedAminoAcid.IsSelected = false;
			}

			// Setting the property fires SelectedAminoAcidChangedCallback, which also sets
			// IsSelected on the matching control; the info object is then marked as selected.
			SelectedAminoAcid = aaControl.DataContext as SequenceDisplayAminoAcidInfo;
			SelectedAminoAcid.IsSelected = true;
		}

		/// <summary>
		/// Works like the amino acid handler: it returns early for the same reasons, deselects the
		/// previous terminus, and clears any amino acid selection and its property before recording
		/// the new terminus.
		/// </summary>
		private void terminus_OnSelectionChanged(object sender, EventArgs e)
		{
			if (!AllowTerminalSelection)
			{
				return;
			}
			if (!(sender is TerminusControl terminusControl))
			{
				return;
			}

			if (!terminusControl.IsSelected || _selectedTerminusControl == terminusControl)
			{
				return;
			}

			if (_selectedTerminusControl != null)
			{
				_selectedTerminusControl.IsSelected = false;
			}

			if (_selectedAminoAcidControl != null)
			{
				_selectedAminoAcidControl.IsSelected = false;
				_selectedAminoAcidControl = null;
				SelectedAminoAcid = null;
			}

			_selectedTerminusControl = terminusControl;
			SelectedTerminus = terminusControl.DataContext as SequenceDisplayTerminusInfo;
		}

		/// <summary>
		/// Opens a modal dialog with every match collected at the clicked marker's cleavage site,
		/// formatted with the four mass format properties; ShowDialog blocks until the dialog
		/// closes.
		/// </summary>
		private void mfc_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (!DisableCreateDialog)
			{
				MatchingFragmentDetailDialog.CreateDialog((sender as MatchingFragmentControl).MatchingFragments, TheoreticalMassFormat, ObservedMassFormat, MassDifferenceFormat, MassDifferencePpmFormat).ShowDialog();
			}
		}
	}
}
