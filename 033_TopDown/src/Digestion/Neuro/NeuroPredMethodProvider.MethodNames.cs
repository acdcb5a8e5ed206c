/*
 * Holds this provider's fixed list of twelve prediction method names and gives it a parameterless
 * constructor that does no setup.
 */
using TopDown.Interfaces;

namespace TopDown.Digestion.Neuro
{
    public partial class NeuroPredMethodProvider : INeuroPredMethodProvider
    {
        /// <summary>
        /// The names are stored in this fixed order, and the array is readonly.
        /// </summary>
        private readonly string[] _methodNames = new string[]{"Known Motif", "Basic Sites","Mammal","Mollusc", "Mollusc_Basic","Drosophila","Insect","Apis","Human","Bovine","Mouse","Rat"};

        /// <summary>
        /// Constructor
        /// </summary>
        public NeuroPredMethodProvider()
        {
        }
    }
}
