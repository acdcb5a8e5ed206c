namespace TopDown.Viewer.Shared.ViewModel
{
    /// <summary>
    /// Interface for commands applied to decoys.
    /// </summary>
    public interface IProteinCommand
    {
        /// <summary>
        /// Gets the name of the command. 
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the description of the command. 
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets whether the command been previously executed.
        /// </summary>
        bool HasExecuted { get; }

        /// <summary>
        /// Executes the command.
        /// </summary>
        void Execute();

        /// <summary>
        /// Reverses an operation (typically distinct to removing the 
        /// command from a Queue).
        /// </summary>
        void UnDo();
    }
}
