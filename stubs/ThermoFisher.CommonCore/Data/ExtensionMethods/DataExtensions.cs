// Stand-in for the instrument vendor's CommonCore data SDK (extension methods namespace).
// Written from the callers in this tree; it is not the vendor's library.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ThermoFisher.CommonCore.Data.ExtensionMethods
{
    /// <summary>
    /// The extension-method namespace callers import (006's IonMapSpectrumPlotControl). No caller in the tree uses
    /// a member of it, so it holds none.
    /// </summary>
    public static class DataExtensions
    {
    }
}
