/*
 * Declares an empty abstract subclass of CustomValueEditor that adds no members.
 */
using Thermo.Discoverer.EntityDataFramework.Controls.GenericGridControl.CustomValueEditors;

namespace TopDown.Thermo.Discoverer
{
    public abstract class LocalCustomValueEditor : CustomValueEditor
    {
    }
}
