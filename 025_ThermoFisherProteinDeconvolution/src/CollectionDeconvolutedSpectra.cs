/*
 * List of ItemDeconvolutedSpectrum objects; its finalizer empties the list, if it holds any items,
 * when the garbage collector finalizes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.ProteinDeconvolution.DataStructure
{
    [Serializable]
    public class CollectionDeconvolutedSpectra : List<ItemDeconvolutedSpectrum>
    {
        // dtor
        ~CollectionDeconvolutedSpectra()
        {
            if (this.Count() > 0)
            {
                this.Clear();
            }
        }
    }
}
