namespace TopDown.Viewer.Shared.Messages
{
    /// <summary>
    /// Enumeration of the message types related to context changes.
    /// </summary>
    public enum ContextChangedType
    {
        /// <summary>
        /// Current editing control is the main display window.
        /// </summary>
        GotFocus,

        /// <summary>
        /// Current editing control is no longer the main display window.
        /// </summary>
        LostFocus,

        /// <summary>
        /// A change was removed from the context.
        /// </summary>
        Removed,

        /// <summary>
        /// A change was added to the context.
        /// </summary>
        Added,

        /// <summary>
        /// A change in context was updated.
        /// </summary>
        Updated
    }
}
