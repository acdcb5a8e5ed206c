/*
 * Builds the columns of a WPF DataGrid in code through extension methods on a column collection.
 * Fixed columns show an Id, a description or plain text; two methods add one score column per
 * result set or per score type. Score columns bind to an indexed SearchScores property on each
 * row. They also attach a comparer and a default sort direction through CustomSortBehaviour, so
 * sorting follows the score's direction.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using TopDown.ResultReport;
using TopDown.Viewer.Shared.Behaviors;
using TopDown.Viewer.Shared.ValueConverters;
using TopDown.Viewer.Shared.ViewModel;

namespace TopDown.Viewer.Shared
{
    public static class DataGridColumnUtility
    {
        /// <summary>
        /// The column is visible only when the grid's data context offers a true IsDeveloperMode
        /// value.
        /// </summary>
        public static void AddIdColumn(this ICollection<DataGridColumn> columns, string bindingPath = "Id")
        {
            var column = new DataGridTextColumn
            {
                Header = "Id",
                Binding = new Binding(bindingPath)
            };
            // A column is not part of the visual tree, so this binding may fail to resolve;
            // FallbackValue then keeps the column collapsed rather than shown.
            BindingOperations.SetBinding(column, DataGridColumn.VisibilityProperty, new Binding("IsDeveloperMode")
            {
                Converter = new BooleanToVisibilityConverter(),
                FallbackValue = Visibility.Collapsed
            });
            columns.Add(column);
        }

        /// <summary>
        /// The star width makes this column take the grid's remaining width, and the style keeps
        /// each cell on one line, trimming overflow with an ellipsis.
        /// </summary>
        public static void AddDescriptionColumn(this ICollection<DataGridColumn> columns)
        {
            var descriptionElementStyle = new Style(typeof(TextBlock));
            descriptionElementStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.NoWrap));
            descriptionElementStyle.Setters.Add(new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis));
            columns.Add(new DataGridTextColumn
            {
                Header = "Description",
                Binding = new Binding("Description"),
                Width = new DataGridLength(1, DataGridLengthUnitType.Star),
                ElementStyle = descriptionElementStyle
            });
        }

        /// <summary>
        /// Uses the binding path as the header text, so AddTextColumn("Mass") shows a column headed
        /// "Mass".
        /// </summary>
        public static void AddTextColumn(this ICollection<DataGridColumn> columns, string bindingPath)
        {
            columns.AddTextColumn(bindingPath, bindingPath);
        }

        public static void AddTextColumn(this ICollection<DataGridColumn> columns, string header, string bindingPath, string stringFormat = null)
        {
            var binding = new Binding(bindingPath);
            // A null or empty format leaves the binding's StringFormat unset, so the value is
            // shown as-is.
            if (!string.IsNullOrEmpty(stringFormat))
                binding.StringFormat = stringFormat;
            columns.Add(new DataGridTextColumn
            {
                Header = header,
                Binding = binding
            });
        }

        /// <summary>
        /// Adds a coloured cell column for each checked result set, using that set's default score
        /// type for colour, tooltip and sort direction. The two counters differ: headers count
        /// every set, while bindings count only checked ones. For sets [checked, unchecked,
        /// checked], the headers are S1 and S3 and the cells read SearchScores[0] and
        /// SearchScores[1].
        /// </summary>
        public static void AddResultSetColumns(this ICollection<DataGridColumn> columns, IEnumerable<CheckableViewModel<IResultSetSummary>> resultSets)
        {
            int allResultSetColumnNumber = 0;
            int checkedResultSetColumnNumber = 0;
            foreach (var resultSetWrapper in resultSets)
            {
                if (resultSetWrapper.IsChecked)
                {
                    var resultSet = resultSetWrapper.Value;
                    var scoreType = resultSet.ScoreTypes[resultSet.DefaultScoreIndex];
                    var headerStyle = new Style(typeof(DataGridColumnHeader));
                    // The short header is expanded by a tooltip that carries the wrapper's full
                    // name.
                    headerStyle.Setters.Add(new Setter(FrameworkElement.ToolTipProperty, resultSetWrapper.Name));
                    var column = new DataGridTemplateColumn
                    {
                        Header = string.Format("S{0}", allResultSetColumnNumber + 1),
                        HeaderStyle = headerStyle,
                        SortMemberPath = string.Format("SearchScores[{0}]", checkedResultSetColumnNumber),
                        CanUserResize = false
                    };
                    column.SetValue(CustomSortBehaviour.CustomSorterProperty, new CustomScoreComparer(checkedResultSetColumnNumber));
                    // Higher-is-better scores sort descending by default, so the best hits appear
                    // first on the first click.
                    column.SetValue(CustomSortBehaviour.DefaultSortDirectionProperty, scoreType.ScoreDirection==ScoreDirection.HigherIsBetter ? ListSortDirection.Descending : ListSortDirection.Ascending);
                    var converter = new ScoreToColorConverter(scoreType.BadValueRange, scoreType.GoodValueRange, scoreType.IsLogScale);
                    // Each cell is a Rectangle whose Fill comes from the score through
                    // ScoreToColorConverter, which is built from the bad and good value ranges and
                    // the log-scale flag.
                    var starFactory = new FrameworkElementFactory(typeof(System.Windows.Shapes.Rectangle));
                    starFactory.SetBinding(System.Windows.Shapes.Rectangle.FillProperty, new Binding(string.Format("SearchScores[{0}]", checkedResultSetColumnNumber))
                    {
                        Converter = converter
                    });
                    // The doubled braces leave a placeholder in the format; for a score type named
                    // "Score" with format "F2", this gives "Score: {0:F2}".
                    var tooltip = new ToolTip
                    {
                        ContentStringFormat = string.Format("{0}: {{0:{1}}}", scoreType.Name, scoreType.Format)
                    };
                    // A null score shows "No result" in place of a number.
                    BindingOperations.SetBinding(tooltip, ContentControl.ContentProperty, new Binding(string.Format("SearchScores[{0}]", checkedResultSetColumnNumber))
                    {
                        TargetNullValue = "No result"
                    });
                    starFactory.SetValue(FrameworkElement.ToolTipProperty, tooltip);
                    column.CellTemplate = new DataTemplate
                    {
                        VisualTree = starFactory
                    };
                    columns.Add(column);
                    checkedResultSetColumnNumber++;
                }
                allResultSetColumnNumber++;
            }
        }

        /// <summary>
        /// Adds one text column per score type, with position i bound to SearchScores[i]; unlike
        /// AddResultSetColumns, no entry is skipped. The text uses the score type's format, and the
        /// header tooltip shows its description.
        /// </summary>
        public static void AddScoreTypeColumns(this ICollection<DataGridColumn> columns, IEnumerable<IScoreType> scoreTypes)
        {
            int index = 0;
            foreach (var scoreType in scoreTypes)
            {
                var headerStyle = new Style(typeof(DataGridColumnHeader));
                headerStyle.Setters.Add(new Setter(FrameworkElement.ToolTipProperty, scoreType.Description));
                var column = new DataGridTextColumn
                {
                    Header = scoreType.Name,
                    HeaderStyle = headerStyle,
                    Binding = new Binding(string.Format("SearchScores[{0}]", index)) { StringFormat = scoreType.Format },
                    CanUserResize = false
                };
                column.SetValue(CustomSortBehaviour.CustomSorterProperty, new CustomScoreComparer(index));
                column.SetValue(CustomSortBehaviour.DefaultSortDirectionProperty, scoreType.ScoreDirection == ScoreDirection.HigherIsBetter ? ListSortDirection.Descending : ListSortDirection.Ascending);
                columns.Add(column);
                index++;
            }
        }
    }
}
