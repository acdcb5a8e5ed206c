/*
 * Defines two exceptions derived from TopDownException, each building its message from the
 * identifiers passed to its constructor.
 */
namespace TopDown
{
    public class ModificationNotFoundException : TopDownException
    {
        public ModificationNotFoundException(string modificationSetId, int modificationId)
            : base($"Modification set: {modificationSetId}, modification ID: {modificationId}") { }
    }

    public class InvalidScanException : TopDownException
    {
        /// <summary>
        /// The message puts the scan number first, then the caller's reason.
        /// </summary>
        public InvalidScanException(int scanNumber, string message)
            : base($"Scan {scanNumber} is invalid: {message}") { }
    }
}
