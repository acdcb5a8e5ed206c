using TopDown.Proteomics;

namespace TopDown.Viewer.Shared.Messages
{
    /// <summary>
    /// Sent when another hit is selected: the hit and the proteoform it identified.
    /// </summary>
    public class HitContextChangedMessage
    {
        public HitContextChangedMessage(IChemicalProteoform chemicalProteoform, int hitId)
        {
            ChemicalProteoform = chemicalProteoform;
            HitId = hitId;
        }

        public IChemicalProteoform ChemicalProteoform { get; }

        public int HitId { get; }
    }
}
