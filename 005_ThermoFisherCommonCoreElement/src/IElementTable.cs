namespace ThermoFisher.CommonCore.Element
{
    /// <summary>
    /// A table of elements and their isotopes.
    /// </summary>
    public interface IElementTable
    {
        /// <summary>
        /// The isotopes of the element with this symbol (most abundant first), or null when the
        /// table has no such element.
        /// </summary>
        ElementIsotopes FindIsotopes(string symbol);
    }
}
