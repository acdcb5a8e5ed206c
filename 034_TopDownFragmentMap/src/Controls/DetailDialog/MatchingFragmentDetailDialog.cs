/*
 * Turns the matches of a cleavage site into a read-only grid dialog. CreateDialog flattens each
 * match's theoretical fragment into one row per observed mass, or into a single row with empty
 * observed columns when nothing matched. It then binds the rows to a grid whose numeric columns
 * use the format strings the caller passes. The private constructor only sets up the window frame,
 * so CreateDialog is the way to get a dialog.
 */
namespace TopDown.FragmentMap.Controls.DetailDialog
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using TopDown.FragmentMap.ViewModels;

    /// <summary>
    /// Lists the matched fragments of one cleavage site: one row per observed mass, with the
    /// theoretical mass and the mass error, each shown in the format the map was given.
    /// </summary>
    public class MatchingFragmentDetailDialog : Window
    {
        private MatchingFragmentDetailDialog()
        {
            Title = "Matching Fragments";
            Width = 520;
            Height = 300;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Outside a running WPF application Application.Current is null, and the
            // null-conditional then leaves Owner null instead of throwing.
            Owner = Application.Current?.MainWindow;
        }

        public static MatchingFragmentDetailDialog CreateDialog(IEnumerable<SequenceDisplayMatchInfo> matches, string theoreticalMassFormat,
            string observedMassFormat, string massDifferenceFormat, string massDifferencePpmFormat)
        {
            var rows = new List<FragmentRow>();
            foreach (var fragment in matches.Select(x => x.MatchingTheoreticalFragment))
            {
                // A fragment with no matches still gets one row so it stays listed; its observed
                // mass and both differences stay null, so those cells are blank.
                if (fragment.Matches == null || fragment.Matches.Count == 0)
                {
                    rows.Add(new FragmentRow { Name = fragment.Name, IonType = fragment.IonType?.ShortName, TheoreticalMass = fragment.TheoreticalMass });
                    continue;
                }

                // Example: a fragment with two matches gives two rows that repeat its name, ion
                // type and theoretical mass, each with its own observed mass and errors.
                rows.AddRange(fragment.Matches.Select(m => new FragmentRow
                {
                    Name = fragment.Name,
                    IonType = fragment.IonType?.ShortName,
                    TheoreticalMass = fragment.TheoreticalMass,
                    ObservedMass = m.Mass,
                    MassDifference = m.MassDifferenceDaltons,
                    MassDifferencePpm = m.MassDifferencePpm
                }));
            }

            // AutoGenerateColumns is off so only the six columns added below appear, each bound by
            // property name to FragmentRow.
            var grid = new DataGrid
            {
                AutoGenerateColumns = false,
                IsReadOnly = true,
                ItemsSource = rows
            };
            grid.Columns.Add(new DataGridTextColumn { Header = "Name", Binding = new Binding(nameof(FragmentRow.Name)) });
            grid.Columns.Add(new DataGridTextColumn { Header = "Ion Type", Binding = new Binding(nameof(FragmentRow.IonType)) });
            // Each StringFormat comes straight from the caller; a null format leaves the value in
            // default formatting.
            grid.Columns.Add(new DataGridTextColumn { Header = "Theoretical Mass", Binding = new Binding(nameof(FragmentRow.TheoreticalMass)) { StringFormat = theoreticalMassFormat } });
            grid.Columns.Add(new DataGridTextColumn { Header = "Observed Mass", Binding = new Binding(nameof(FragmentRow.ObservedMass)) { StringFormat = observedMassFormat } });
            grid.Columns.Add(new DataGridTextColumn { Header = "Mass Difference (Da)", Binding = new Binding(nameof(FragmentRow.MassDifference)) { StringFormat = massDifferenceFormat } });
            grid.Columns.Add(new DataGridTextColumn { Header = "Mass Difference (ppm)", Binding = new Binding(nameof(FragmentRow.MassDifferencePpm)) { StringFormat = massDifferencePpmFormat } });

            return new MatchingFragmentDetailDialog { Content = grid };
        }

        private class FragmentRow
        {
            public string Name { get; set; }
            public string IonType { get; set; }
            public double TheoreticalMass { get; set; }
            public double? ObservedMass { get; set; }
            public double? MassDifference { get; set; }
            public double? MassDifferencePpm { get; set; }
        }
    }
}
