// Stand-in for the nodes' host program SDK (Thermo.Discoverer.EntityDataFramework.Controls.GenericGridControl.CustomValueEditors): the base of custom result-grid cell editors (WPF), written from the 008 value editor's calls.
using System;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;

namespace Thermo.Discoverer.EntityDataFramework.Controls.GenericGridControl.CustomValueEditors
{
    public abstract class CustomValueEditor : ContentControl
    {
        public abstract bool CanEditType(Type type);

        public abstract bool CanRenderType(Type type);

        /// <summary>Shows the field's cells with an editor of type T.</summary>
        protected void PrepareEditorStyle<T>(Field dataField) where T : FrameworkElement, new()
        {
            var style = new Style(typeof(T));
            style.Setters.Add(new Setter(FrameworkElement.TagProperty, dataField.Name));
            dataField.CellValuePresenterStyle = style;
        }
    }
}
