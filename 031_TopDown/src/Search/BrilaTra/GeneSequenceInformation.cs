/*
 * Plain data holder for a gene's Id, description and sequence text.
 */
namespace TopDown.Search.BrilaTra
{
    public class GeneSequenceInformation
    {
        public int GeneId { get; set; }
        public string Description { get; set; }
        public string Sequence { get; set; }
    }
    
}
