/*
 * Enumerates instrument kinds with fixed values: Orbitrap 0, ICR 1, TOF 2.
 */
namespace TopDown
{
    public enum Instrument
    {
        Orbitrap = 0,
        ICR = 1,
        TOF = 2
    }
}
