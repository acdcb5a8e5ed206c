using System.Globalization;
using System.Threading.Tasks;
using System.Xml;

namespace TopDown.Tools
{
    /// <summary>
    /// Reads typed element content asynchronously, which XmlReader offers only as text.
    /// </summary>
    public static class XmlReaderUtility
    {
        /// <summary>
        /// Reads the current element's text as an invariant-culture integer and moves past the
        /// element.
        /// </summary>
        public static async Task<long> ReadElementContentAsLongAsync(XmlReader reader)
        {
            string text = await reader.ReadElementContentAsStringAsync();

            return long.Parse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
        }
    }
}
