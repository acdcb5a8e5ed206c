namespace TopDown.Results
{
    /// <summary>
    /// Also provides the members of IDualMass.
    /// </summary>
    public interface IIonType: IDualMass
    {
        /// <summary>
        /// Name of the ion type, ex. B, A, Y
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Same as name, ex. B, A, Y
        /// </summary>
        string ShortName { get; }

        /// <summary>
        /// Terminus bounded to the ion type, either N or C terminal
        /// </summary>
        Terminus Terminus { get; }

        /// <summary>
        /// Reference to the other member of the pair, ex. if this is A, then B Terminus pair
        /// is expected to be N-terminal
        /// </summary>
        IonPair IonPair { get; }        
    }
}
