using System;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>
    /// The elements of proteins and their modifications (H, C, N, O, P, S, Se, Na, K), with
    /// isotope masses and natural abundances from the published IUPAC tables.
    /// </summary>
    [Serializable]
    public class ProteinElements : ElementTableBase
    {
        public ProteinElements()
        {
            ElementData.AddProteinElements(AddElement);
        }
    }
}
