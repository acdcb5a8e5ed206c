// Stand-in for the commercial Windows Forms control suite (grid and tab controls), written from
// its callers; it runs on the framework's own DataGridView and TabControl.
namespace Infragistics.Win.UltraWinGrid
{
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// A data grid bound to a DataSet or DataTable, shown through a DataGridView that fills the
    /// control. Binding raises InitializeLayout with one band for the bound table, and the column
    /// settings made there (read-only, width, alignment, fixed header) are put on the shown
    /// columns.
    /// </summary>
    public class UltraGrid : Control, ISupportInitialize
    {
        private readonly DataGridView _view;
        private object _dataSource;

        public UltraGrid()
        {
            this.DisplayLayout = new UltraGridLayout();
            this._view = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false
            };
            // Columns made by the binding exist only once it completes, so the layout is put on
            // them again then.
            this._view.DataBindingComplete += (sender, e) => this.ApplyLayout();
            this.Controls.Add(this._view);
            this.Rows = new RowsCollection(this._view);
        }

        /// <summary>
        /// Raised each time a data source is bound.
        /// </summary>
        public event InitializeLayoutEventHandler InitializeLayout;

        /// <summary>
        /// A DataSet shows its first table; a DataTable shows itself; null empties the grid.
        /// </summary>
        public object DataSource
        {
            get
            {
                return this._dataSource;
            }

            set
            {
                this._dataSource = value;

                DataTable table = null;
                if (value is DataSet)
                {
                    var dataSet = (DataSet)value;
                    table = dataSet.Tables.Count > 0 ? dataSet.Tables[0] : null;
                }
                else if (value is DataTable)
                {
                    table = (DataTable)value;
                }

                // The shown grid is bound to the table itself
                this._view.DataSource = table;

                // One band for the table, with one column per data column.
                this.DisplayLayout.Bands.Clear();
                if (table != null)
                {
                    var band = new UltraGridBand(table.TableName);
                    foreach (DataColumn dataColumn in table.Columns)
                    {
                        band.Columns.Add(new UltraGridColumn(dataColumn.ColumnName));
                    }

                    this.DisplayLayout.Bands.Add(band);
                    if (this.InitializeLayout != null)
                    {
                        this.InitializeLayout(this, new InitializeLayoutEventArgs(this.DisplayLayout));
                    }
                }

                this.ApplyLayout();
            }
        }

        public UltraGridLayout DisplayLayout { get; private set; }

        public RowsCollection Rows { get; private set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
            this.ApplyLayout();
        }

        private static DataGridViewContentAlignment ToAlignment(HAlign align)
        {
            switch (align)
            {
                case HAlign.Left:
                    return DataGridViewContentAlignment.MiddleLeft;
                case HAlign.Center:
                    return DataGridViewContentAlignment.MiddleCenter;
                case HAlign.Right:
                    return DataGridViewContentAlignment.MiddleRight;
                default:
                    return DataGridViewContentAlignment.NotSet;
            }
        }

        /// <summary>
        /// Puts the layout's grid-wide and per-column settings on the DataGridView.
        /// </summary>
        private void ApplyLayout()
        {
            UltraGridLayout layout = this.DisplayLayout;
            UltraGridOverride settings = layout.Override;

            if (layout.Appearance.BackColor != Color.Empty)
            {
                this._view.BackgroundColor = layout.Appearance.BackColor;
            }

            if (settings.RowAppearance.BackColor != Color.Empty)
            {
                this._view.DefaultCellStyle.BackColor = settings.RowAppearance.BackColor;
            }

            if (settings.ActiveRowAppearance.BackColor != Color.Empty)
            {
                this._view.DefaultCellStyle.SelectionBackColor = settings.ActiveRowAppearance.BackColor;
            }

            if (settings.ActiveRowAppearance.ForeColor != Color.Empty)
            {
                this._view.DefaultCellStyle.SelectionForeColor = settings.ActiveRowAppearance.ForeColor;
            }

            this._view.ColumnHeadersDefaultCellStyle.Alignment = ToAlignment(settings.HeaderAppearance.TextHAlign);
            this._view.RowHeadersVisible = settings.RowSelectors != DefaultableBoolean.False;
            this._view.EditMode = settings.CellClickAction == CellClickAction.EditAndSelectText
                                      ? DataGridViewEditMode.EditOnEnter
                                      : DataGridViewEditMode.EditOnKeystrokeOrF2;

            if (layout.Bands.Count == 0)
            {
                return;
            }

            bool sortable = settings.HeaderClickAction == HeaderClickAction.SortSingle
                            || settings.HeaderClickAction == HeaderClickAction.SortMulti;

            foreach (UltraGridColumn column in layout.Bands[0].Columns)
            {
                DataGridViewColumn shown = this._view.Columns[column.Key];
                if (shown == null)
                {
                    continue;
                }

                shown.ReadOnly = column.CellActivation != Activation.AllowEdit;
                shown.SortMode = sortable ? DataGridViewColumnSortMode.Automatic : DataGridViewColumnSortMode.NotSortable;
                shown.DefaultCellStyle.Alignment = ToAlignment(column.CellAppearance.TextHAlign);
                shown.HeaderCell.Style.Alignment = ToAlignment(column.Header.Appearance.TextHAlign);
                if (column.Width > 0)
                {
                    shown.Width = column.Width;
                }

                // A frozen column stays in view when the grid scrolls sideways (freezing one
                // column also freezes those to its left).
                shown.Frozen = layout.UseFixedHeaders && column.Header.Fixed;
            }
        }
    }
}
