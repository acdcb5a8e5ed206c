namespace TopDown.Annotator.Shared.Models
{
    /// <summary>
    /// Represents an enumeration to describe the location of a modification on a feature map.
    /// </summary>
    public enum ModLocationType
    {
        /// <summary>
        /// The modification was detected/located on the N-terminal end of the protein.
        /// </summary>
        NTerminal,

        /// <summary>
        /// The modification was detected/located towards the middle of the protein.
        /// </summary>
        Internal,

        /// <summary>
        /// The modification was detected/located on the C-terminal end of the protein.
        /// </summary>
        CTerminal
    }
}
