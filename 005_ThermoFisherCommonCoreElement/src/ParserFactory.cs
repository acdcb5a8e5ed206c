/*
 * Creates amino-acid peptide parsers over a supplied element table.
 */
namespace ThermoFisher.CommonCore.Element
{
	public class ParserFactory
	{
		public IPeptideParser CreatePeptideParser(IElementTable elements)
		{
			return new AminoAcidParser(elements);
		}
	}
}
