/*
 * Assigns each ion a charge from its own slope alone, with no neighbouring ions, giving one result
 * per input ion in input order.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TopDown;

namespace TopDown.Cadmium.ChargeAssignment;

public class SingleIonChargeAssigner : IChargeAssigner
{
    public SingleIonChargeAssigner(IChargeFinder chargeFinder)
    {
        ChargeFinder = chargeFinder;
    }

    public IChargeFinder ChargeFinder { get; }

    public IEnumerable<IChargeAssignedIon> Assign(IList<ISingleIon> cips, CancellationToken token = default, IProgress<double> progress = null)
    {
        // The output holds exactly cips.Count entries.
        var results = new List<IChargeAssignedIon>(cips.Count);
        for (var i = 0; i < cips.Count; i++)
        {
            var chargeResult = ChargeFinder.FindCharge(cips[i].Slope);

            results.Add(new WrappingChargeAssignedIon(cips[i], chargeResult.BestResult.Charge, 1, 0));
        }

        return results;
    }
}
