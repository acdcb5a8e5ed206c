// Stand-in for the nodes' host program SDK (Thermo.Magellan.EntityDataFramework): one result item shown in a grid row, written from the 008 value editor's calls.
using System;

namespace Thermo.Magellan.EntityDataFramework
{
    public class EntityItemData
    {
        public EntityItemData()
        {
            Values = new System.Collections.Generic.Dictionary<string, object>();
        }

        /// <summary>The item's values by column name.</summary>
        public System.Collections.Generic.IDictionary<string, object> Values { get; private set; }
    }
}
