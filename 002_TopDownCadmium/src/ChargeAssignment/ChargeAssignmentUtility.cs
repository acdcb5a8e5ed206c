/*
 * Extension giving an ion's mass from its m/z and charge, with a fixed constant.
 */
namespace TopDown.Cadmium.ChargeAssignment;

public static class ChargeAssignmentUtility
{
    public static double GetMass(this IMzCharge ion)
    {
        return Tools.ProteomicsUtility.ConvertMzToMass(ion.Mz, ion.Charge, 1.007276466);
    }

}
