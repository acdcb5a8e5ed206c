using System;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>
    /// The elements of proteins plus those common in small molecules (B, F, Si, Cl, Br, I, Fe),
    /// with isotope masses and natural abundances from the published IUPAC tables.
    /// </summary>
    [Serializable]
    public class RepresentativeElements : ElementTableBase
    {
        public RepresentativeElements()
        {
            ElementData.AddProteinElements(AddElement);
            ElementData.AddSmallMoleculeElements(AddElement);
        }
    }
}
