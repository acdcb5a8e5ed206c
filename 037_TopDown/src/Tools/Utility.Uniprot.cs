namespace TopDown.Tools
{
    public static partial class Utility
    {
        /// <summary>
        /// The modification name of a UniProt feature description as the resid_swissprot table
        /// holds it: the text before any "; ..." note, without a closing period or surrounding
        /// spaces. For example, "Phosphoserine; by CK2." gives "Phosphoserine".
        /// </summary>
        public static string CleanUniprotIdentifier(string identifier)
        {
            var clean = identifier;
            var note = clean.IndexOf(';');

            if (note >= 0)
            {
                clean = clean.Substring(0, note);
            }

            return clean.Trim().TrimEnd('.').Trim();
        }
    }
}
