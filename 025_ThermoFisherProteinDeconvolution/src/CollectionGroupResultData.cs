/*
 * List of GroupResultData groups; each element's own constructor, not this list, limits which item
 * type T may be.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.ProteinDeconvolution.DataStructure
{
    [Serializable]
    public class CollectionGroupResultData<T> : List<GroupResultData<T>>
    {
        ~CollectionGroupResultData()
        {
            if (this.Count() > 0)
            {
                this.Clear();
            }
        }
    }
}
