/*
 * Generic list of charge-state entries whose finalizer empties it when collected; GroupResultData
 * stores its per-charge matches in one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.ProteinDeconvolution.DataStructure
{
    [Serializable]
    public class CollectionChargeStates<T> : List<T>
    {
        // dtor
        ~CollectionChargeStates()
        {
            if (this.Count() > 0)
            {
                this.Clear();
            }
        }
    }
}
