/*
 * Chooses one of two normalisation modes: PercentBase or Absolute.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ThermoFisher.CommonCore.MassSpecPlot
{
    public enum NormalMode
    {
        PercentBase,
        Absolute
    }
}
