/*
 * Units for mass values or tolerances: absolute daltons, or relative parts per million.
 */
namespace TopDown
{
    public enum MassUnit
    {
        Da,
        ppm
    }
}
