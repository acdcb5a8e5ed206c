namespace ThermoFisher.CreatePSIFile
{
    /// <summary>
    /// Extension methods on strings used by the dialog.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Returns true when the text is null or has no characters, the same test as
        /// string.IsNullOrEmpty, written as a call on the text itself.
        /// </summary>
        /// <param name="text">
        /// The text to test.
        /// </param>
        /// <returns>
        /// True for null or an empty string.
        /// </returns>
        public static bool IsNullOrEmpty(this string text)
        {
            return string.IsNullOrEmpty(text);
        }
    }
}
