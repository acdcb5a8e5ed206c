// Stand-in for the nodes' host program SDK (Thermo.Discoverer.EntityDataFramework.Controls.GenericGridControl.CustomValueEditors): a custom editor of result-grid cells, written from the 008 value editor's calls.
using System;
using Infragistics.Windows.DataPresenter;
using Thermo.Magellan.EntityDataFramework;

namespace Thermo.Discoverer.EntityDataFramework.Controls.GenericGridControl.CustomValueEditors
{
    public interface ICustomValueEditor
    {
        void PrepareEditorDataField(Field dataField, IEntityDataService entityDataService, PropertyColumn propertyColumn);
        bool CanEditType(Type type);
        bool CanRenderType(Type type);
    }
}
