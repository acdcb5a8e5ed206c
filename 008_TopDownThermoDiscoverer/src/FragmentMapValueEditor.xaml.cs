using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Thermo.Discoverer.EntityDataFramework.Controls.GenericGridControl.CustomValueEditors;
using Thermo.Magellan.BL.Data;
using Thermo.Magellan.EntityDataFramework;
using Thermo.Magellan.EntityDataFramework.ReportFile;
using MessageBox = System.Windows.MessageBox;

namespace TopDown.Thermo.Discoverer
{
    [ApplicationExtension("WPFGridControlExtension", "96E57C2A-1D74-4636-B64B-E4ADB60D611F", typeof (ICustomValueEditor))]
    public class FragmentMapValueEditor : LocalCustomValueEditor, ICustomValueEditor,
        System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        private readonly Dictionary<DataPresenterBase, Field> _fields;

        private bool _contentLoaded;

        public FragmentMapValueEditor()
        {
            _fields = new Dictionary<DataPresenterBase, Field>();

            InitializeComponent();
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            FrameworkElement hyperlink = sender as FrameworkElement;
            if (hyperlink == null)
                return;

            DataRecord record = hyperlink.DataContext as DataRecord;
            if (record == null)
                return;

            EntityItemData entity = record.DataItem as EntityItemData;

            DataPresenterBase dataPresenterBase = record.DataPresenter;

            if (_fields.ContainsKey(dataPresenterBase) && entity != null)
            {
                string pcml = (string) record.Cells[_fields[dataPresenterBase]].ConvertedValue;

                if (!string.IsNullOrEmpty(pcml))
                {
                    string tempPath = Path.GetTempPath();
                    string filename = string.Format("{0}.pcml", Guid.NewGuid());

                    string path = Path.Combine(tempPath, filename);

                    File.WriteAllText(path, pcml);

                    Process.Start(path);
                }
                else
                {
                    MessageBox.Show("No search result or fragment map associated with this button.", "ProSightPD Error",
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                }
            }
        }

        public void PrepareEditorDataField(Field dataField, IEntityDataService entityDataService,
            PropertyColumn propertyColumn)
        {
            DataPresenterBase dataPresenterBase = dataField.Owner.DataPresenter;

            if (!_fields.ContainsKey(dataPresenterBase))
            {
                _fields.Add(dataPresenterBase, dataField);
            }
            PrepareEditorStyle<FragmentMapValueEditor>(dataField);
        }

        public override bool CanEditType(Type type)
        {
            return false;
        }

        public override bool CanRenderType(Type type)
        {
            return true;
        }

        #region GENERATED

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Uri resourceLocater =
                new Uri("/TopDown.Thermo.Discoverer;component/value%20editors/fragmentmapvalueeditor.xaml",
                    UriKind.Relative);
            Application.LoadComponent(this, resourceLocater);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            _contentLoaded = true;
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target)
        {
            if (connectionId == 1)
            {
                ((Button) (target)).Click += ButtonBase_OnClick;
            }
        }

        #endregion
    }
}
