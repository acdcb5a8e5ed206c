/*
 * A DataGrid subclass that binds a count text to itself and turns a button in its template into an
 * Excel export. The button click walks the columns to collect headers and bindings. It then reads
 * each item's cell values through a short-lived binding target and applies any converter and
 * string format. The resulting table is written to a new .xlsx file in the temp folder, which is
 * then opened with the default application. The button and text are looked up in OnApplyTemplate,
 * so if the template lacks them there is no export button and no count wiring.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using EvleRen.OpenXml;
using EvleRen.Tools;

namespace TopDown.Windows.Controls
{
    public class AdvancedDataGrid : DataGrid
    {
        private TextBlock _txtCount;
        private Button _btnExcel;
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(AdvancedDataGrid), null);
        public static readonly DependencyProperty TitleStyleProperty = DependencyProperty.Register("TitleStyle", typeof(System.Windows.Style), typeof(AdvancedDataGrid), null);
        public static readonly DependencyProperty ButtonBarProperty = DependencyProperty.Register("ButtonBar", typeof(FrameworkElement), typeof(AdvancedDataGrid), new PropertyMetadata((object)null));
        public static readonly DependencyProperty SecondRowProperty = DependencyProperty.Register("SecondRow", typeof(FrameworkElement), typeof(AdvancedDataGrid), new PropertyMetadata((object)null));
        /// <summary>
        /// Defaults to true, so StringFormat is applied to float and double values unless a grid
        /// opts out.
        /// </summary>
        public static readonly DependencyProperty ExportStringFormatFloatingPointProperty = DependencyProperty.Register(nameof(ExportStringFormatFloatingPoint), typeof(bool), typeof(AdvancedDataGrid), new PropertyMetadata(true));

        static AdvancedDataGrid()
        {
            // Makes WPF look up the default style keyed by AdvancedDataGrid, whose template is
            // where the txtCount and btnExcel parts are searched for.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(AdvancedDataGrid), new FrameworkPropertyMetadata(typeof(AdvancedDataGrid)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _txtCount = GetTemplateChild("txtCount") as TextBlock;
            if (_txtCount != null)
            {
                // With the grid as DataContext, bindings on the count text resolve against this
                // grid's properties, such as ItemCount.
                _txtCount.DataContext = this;
            }

            _btnExcel = GetTemplateChild("btnExcel") as Button;
            if (_btnExcel != null)
            {
                _btnExcel.Click += _btnExcel_Click;
            }
        }

        private void _btnExcel_Click(object sender, RoutedEventArgs e)
        {
            // Called without the second argument, so only visible columns are exported.
            CreateExcel(this);
        }

        /// <summary>
        /// Builds parallel lists: header[i] is the title of column i, and bindings[i] supplies its
        /// path, converter and format for every row.
        /// </summary>
        private static void CreateExcel(AdvancedDataGrid grid, bool exportAllColumns = false)
        {
            if (grid?.ItemsSource == null) return;

            ObservableCollection<string> header = new ObservableCollection<string>();
            ObservableCollection<Binding> bindings = new ObservableCollection<Binding>();

            foreach (DataGridColumn col in grid.Columns)
            {
                // && binds tighter than ||, so a bound column is taken when it is visible or
                // exportAllColumns is set. A column of any other kind falls to the else branch.
                if (exportAllColumns && col is DataGridBoundColumn || col is DataGridBoundColumn && col.Visibility == Visibility.Visible)
                {
                    // Column shown
                    DataGridBoundColumn c = col as DataGridBoundColumn;
                    // Add header for the column
                    header.Add(c!.Header.ToString());
                    if (c.Binding != null)
                    {
                        // Only plain Binding objects are kept, since the row loop needs Path,
                        // Converter, ConverterParameter and StringFormat from them.
                        if (c.Binding is Binding binding) bindings.Add(binding);
                    }
                }
                else if (exportAllColumns || col.Visibility == Visibility.Visible)
                {
                    // Column hidden
                    if (col.SortMemberPath != null && !String.IsNullOrEmpty(col.SortMemberPath))
                    {
                        // Add header for the column
                        header.Add(col.Header.ToString());
                        // For columns without a binding, such as template columns, the sort path
                        // stands in as the value path, with no converter or format.
                        bindings.Add(new Binding(col.SortMemberPath));
                    }
                }
            }


            var values = new ObservableCollection<ObservableCollection<string>>();

            Type type = null;
            var exportStringFormatFloatingPoint = grid.ExportStringFormatFloatingPoint;
            foreach (var item in grid.ItemsSource)
            {
                ObservableCollection<string> row = new ObservableCollection<string>();

                if (type is null)
                    type = item.GetType();

                foreach (var binding in bindings)
                {
                    // Only binding.Path.Path is reused, with the item as Source, so the path is
                    // resolved directly against each item.
                    var bindingValueRetriever = new BindingValueRetriever(binding.Path.Path, item);
                    object value = bindingValueRetriever.Value;
                    if (value == null)
                    {
                        // A null value skips the converter and format and is stored as a null
                        // cell.
                        row.Add(null);
                        continue;
                    }

                    if (binding.Converter != null)
                    {
                        // The converter is called with target type object and the current culture,
                        // matching how the grid would display the value.
                        value = binding.Converter.Convert(value, typeof(object), binding.ConverterParameter, System.Globalization.CultureInfo.CurrentCulture);
                    }

                    // A bare format gets wrapped: "N2" becomes "{0:N2}", so 3.14159 exports as
                    // "3.14" in an en-US culture. A format containing '{', such as "{0} kg", is
                    // used unchanged.
                    if (!string.IsNullOrEmpty(binding.StringFormat) && ShouldApplyStringFormat(exportStringFormatFloatingPoint, value))
                        value = string.Format(binding.StringFormat.IndexOf('{') < 0 ? "{0:" + binding.StringFormat + "}" : binding.StringFormat, value);

                    // Add the value for the column
                    row.Add(value.ToString());
                }

                // Add the row of values to the dataset
                values.Add(row);
            }

            OpenXmlExport xml = new OpenXmlExport();
            // A GUID name gives each export its own file, so repeated clicks never overwrite an
            // open workbook.
            string fileName = System.IO.Path.GetTempPath() + Guid.NewGuid() + ".xlsx";
            var headerList = header.Select(s => new ExportColumn(s)).ToList();
            // The row lists become a jagged array in the same column order as headerList.
            string[][] valuesArray = new string[values.Count][];
            for (int i = 0; i < values.Count; i++)
                valuesArray[i] = values[i].ToArray();

            xml.CreatePackage(fileName, headerList, valuesArray);
            Utility.LaunchDefaultApplication(fileName);
        }

        private static bool ShouldApplyStringFormat(bool exportStringFormatFloatingPoint, object rawValue)
        {
            // Returns true when the flag is set or the value is not a float or double. With the
            // flag false, 1.5d returns false and is exported via ToString, while an int 3 returns
            // true. The check runs on the value after conversion.
            return exportStringFormatFloatingPoint || (rawValue is not float && rawValue is not double);
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public System.Windows.Style TitleStyle
        {
            get { return GetValue(TitleStyleProperty) as System.Windows.Style; }
            set { SetValue(TitleStyleProperty, value); }
        }

        public FrameworkElement ButtonBar
        {
            get { return (FrameworkElement)GetValue(ButtonBarProperty); }
            set { SetValue(ButtonBarProperty, value); }
        }

        public FrameworkElement SecondRow
        {
            get { return (FrameworkElement)GetValue(SecondRowProperty); }
            set { SetValue(SecondRowProperty, value); }
        }

        public bool ExportStringFormatFloatingPoint
        {
            get => (bool)GetValue(ExportStringFormatFloatingPointProperty);
            set => SetValue(ExportStringFormatFloatingPointProperty, value);
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
        }

        public int ItemCount
        {
            // A plain property with no change notification, so it reports Items.Count only at the
            // moment it is read.
            get { return this.Items.Count; }
        }

        /// <summary>
        /// A FrameworkElement used only as a binding target, so that WPF's binding engine resolves
        /// the path. Because the binding has an explicit Source, Value can be read straight after
        /// construction.
        /// </summary>
        private class BindingValueRetriever : System.Windows.FrameworkElement
        {
            public BindingValueRetriever(string path, object source)
            {
                Binding binding = new Binding(path) { Source = source };
                SetBinding(ValueProperty, binding);
            }

            public BindingValueRetriever(Binding binding)
            {
                SetBinding(ValueProperty, binding);
            }

            public object Value
            {
                get { return GetValue(ValueProperty); }
                set { SetValue(ValueProperty, value); }
            }

            /// <summary>
            /// The default is null, so a path that does not resolve leaves Value null, and
            /// CreateExcel records it as a null cell.
            /// </summary>
            public static readonly System.Windows.DependencyProperty ValueProperty = System.Windows.DependencyProperty.Register("Value", typeof(object), typeof(BindingValueRetriever), null);
        }
    }
}
