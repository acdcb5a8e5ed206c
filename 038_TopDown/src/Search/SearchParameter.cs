/*
 * Holds one search setting as an immutable string key and value, stored exactly as passed with no
 * validation.
 */
using TopDown.Biochemistry;
using TopDown.MassSpectrometry;
using TopDownProteomics.Proteomics;

namespace TopDown.Search
{
    #region Search parameter (base)

    public class SearchParameter : ISearchParameter
    {
        public SearchParameter(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }

        public string Value { get; }
    }
    #endregion
}
