/*
 * Serves a small, fixed set of chemistry and proteomics reference data for tests through the core
 * information provider interface. Element and residue lookups go to mock providers created with
 * each instance, and the residue provider is built on that same element provider. Everything else
 * is built fresh on each call from constants: one trypsin rule, six fragmentation methods, six ion
 * types over three ion pairs, a few RESID, PSI-MOD and Unimod modifications, and fixed particle
 * masses. Unknown ion types, unknown method ids in the per-method lookup and unknown modifications
 * throw rather than return null.
 */
using System;
using System.Collections.Generic;
using TopDown.Biochemistry;
using TopDown.Digestion;
using TopDown.MassSpectrometry;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Proteomics;

using IEnzyme = TopDown.Digestion.ICleavageRule;
using IModification = TopDown.Biochemistry.IModification;
using Modification = TopDown.Biochemistry.Modification;
using ModificationType = TopDown.Biochemistry.ModificationType;
using IIonType = TopDown.MassSpectrometry.IIonType;
using ModificationSet = TopDown.Biochemistry.ModificationSet;
using IModificationSet = TopDown.Biochemistry.IModificationSet;
using FragmentationMethod = TopDown.MassSpectrometry.FragmentationMethod;
using IFragmentationMethod = TopDown.MassSpectrometry.IFragmentationMethod;
using IModificationGroup = TopDown.Biochemistry.IModificationGroup;
using IResidue = TopDownProteomics.Biochemistry.IResidue;
using IResidueProvider = TopDownProteomics.Biochemistry.IResidueProvider;

namespace TopDown.Tests
{
    public class MockCoreInformationProvider : ICoreInformationProvider
    {
        public MockCoreInformationProvider()
        {
            // Field initializers run before the constructor body, so _elementProvider already
            // holds its mock when it is passed to the residue provider.
            _residueProvider = new MockAminoAcidProvider(_elementProvider);
        }

        private IResidueProvider _residueProvider;
        /// <summary>
        /// Shared by the element lookups below and by the residue provider, so residues and
        /// elements come from one source.
        /// </summary>
        private IElementProvider _elementProvider = new MockElementProvider();

        public IEnumerable<IEnzyme> GetCleavageRules()
        {
            // A new rule is built on each call, with cut rules for R and K and an inhibitor for P
            // tied to the C terminus.
            var trypsin = new CleavageRule("trypsin", "Trypsin", "Trypsin", new List<EnzymeCut>
            {
                new EnzymeCut("R", 1),
                new EnzymeCut("K", 1)
            }, new List<CleavageInhibitor>
            {
                new CleavageInhibitor("P", Terminus.C)
            });

            return new IEnzyme[]
            {
                trypsin
            };
        }

        public IElement GetElement(int atomicNumber)
        {
            return _elementProvider.GetElement(atomicNumber);
        }

        public IElement GetElement(string symbol)
        {
            return _elementProvider.GetElement(symbol);
        }

        /// <summary>
        /// A call such as GetElement(6) binds to the one-parameter overload above, because C#
        /// prefers an overload that needs no omitted optional arguments; this one is reached only
        /// when fixedIsotopeNumber is passed.
        /// </summary>
        public IElement GetElement(int atomicNumber, int? fixedIsotopeNumber = null)
        {
            return _elementProvider.GetElement(atomicNumber, fixedIsotopeNumber);
        }

        /// <summary>
        /// The span-based overload forwards the symbol and isotope number unchanged to the element
        /// provider.
        /// </summary>
        public IElement GetElement(ReadOnlySpan<char> symbol, int? fixedIsotopeNumber = null)
        {
            return _elementProvider.GetElement(symbol, fixedIsotopeNumber);
        }

        public IEnumerable<IElement> GetElements()
        {
            return _elementProvider.GetElements();
        }

        /// <summary>
        /// Any id, even an unknown one, gives a new method carrying that id; the other two
        /// arguments are empty.
        /// </summary>
        public IFragmentationMethod GetFragmentationMethod(string id)
        {
            return new FragmentationMethod(id, "", "");
        }

        public IEnumerable<IFragmentationMethod> GetFragmentationMethods()
        {
            // Lists the six method ids in the order ETD, ECD, HCD, CID, IRMPD, UVPD; each one is
            // also handled by GetIonTypesByFragmentationMethodId.
            return new List<IFragmentationMethod>()
            {
                GetFragmentationMethod(MethodIdETD),
                GetFragmentationMethod(MethodIdECD),
                GetFragmentationMethod(MethodIdHCD),
                GetFragmentationMethod(MethodIdCID),
                GetFragmentationMethod(MethodIdIRMPD),
                GetFragmentationMethod(MethodIdUVPD)
            };
        }

        /// <summary>
        /// Picks an ion first by pair and then by terminus; a terminus other than N or C breaks out
        /// of its case and reaches the throw below, as does any pair not listed.
        /// </summary>
        public IIonType GetIonType(IonPair pair, Terminus terminus)
        {
            switch(pair)
            {
                case IonPair.AX:
                    if (terminus == Terminus.N)
                    {
                        // The a ion is the only one of the six with a negative mass offset.
                        return new IonType(IonTypeIdA, IonTypeIdA, pair, terminus, -27.994915, -28.0101, null, "CO", null, null);
                    }
                    if (terminus == Terminus.C)
                    {
                        return new IonType(IonTypeIdX, IonTypeIdX, pair, terminus, 43.98983, 44.0095, "CO2", null, null, null);
                    }
                    break;
                case IonPair.BY:
                    if (terminus == Terminus.N)
                    {
                        // The b ion has zero mass offsets and no formula text, so it adds nothing
                        // beyond the residues.
                        return new IonType(IonTypeIdB, IonTypeIdB, pair, terminus, 0, 0, null, null, null, null);
                    }
                    if (terminus == Terminus.C)
                    {
                        return new IonType(IonTypeIdY, IonTypeIdY, pair, terminus, 18.010565, 18.01528, "H2O", null, null, null);
                    }
                    break;
                case IonPair.CZ:
                    if (terminus == Terminus.N)
                    {
                        return new IonType(IonTypeIdC, IonTypeIdC, pair, terminus, 17.0263, 17.03052, "NH3", null, null, null);
                    }
                    if (terminus == Terminus.C)
                    {
                        // The id is "Zdot" but the symbol is its first character, "Z"; this is the
                        // only ion given two formula arguments.
                        return new IonType(IonTypeIdZ, IonTypeIdZ.Substring(0, 1), pair, terminus, 1.9918, 1.9927, "O", "N", null, null);
                    }
                    break;
            }

            // Reached by any pair and terminus combination that the cases above do not return.
            throw new TopDownException("Cannot find ion type.");
        }

        /// <summary>
        /// These must be constants because the switch in GetIonTypesByFragmentationMethodId uses
        /// them as case labels.
        /// </summary>
        const string IonTypeIdA = "A";       
        const string IonTypeIdB = "B";       
        const string IonTypeIdC = "C";
        const string IonTypeIdX = "X";
        const string IonTypeIdY = "Y";
        const string IonTypeIdZ = "Zdot";

        const string MethodIdUVPD = "UVPD";
        const string MethodIdETD = "ETD";
        const string MethodIdECD = "ECD";
        const string MethodIdHCD = "HCD";
        const string MethodIdCID = "CID";
        const string MethodIdIRMPD = "IRMPD";

        /// <summary>
        /// Lazy: each enumeration builds six new ion type objects, in the order a, x, b, y, c, z.
        /// </summary>
        public IEnumerable<IIonType> GetIonTypes()
        {
            yield return GetIonType(IonPair.AX, Terminus.N);
            yield return GetIonType(IonPair.AX, Terminus.C);
            yield return GetIonType(IonPair.BY, Terminus.N);
            yield return GetIonType(IonPair.BY, Terminus.C);
            yield return GetIonType(IonPair.CZ, Terminus.N);
            yield return GetIonType(IonPair.CZ, Terminus.C);
        }

        /// <summary>
        /// CID, IRMPD and HCD give b and y ions, ECD and ETD give c and z ions, and UVPD gives all
        /// six. Matching is exact and case-sensitive, so "cid" throws ArgumentOutOfRangeException.
        /// </summary>
        public IEnumerable<IIonType> GetIonTypesByFragmentationMethodId(string fragmentationMethodId)
        {
            var ionTypes = new List<IIonType>();

            switch (fragmentationMethodId)
            {
                case MethodIdCID:
                    ionTypes.Add(GetIonType(IonPair.BY, Terminus.N));
                    ionTypes.Add(GetIonType(IonPair.BY, Terminus.C));
                    break;
                case MethodIdECD:
                    ionTypes.Add(GetIonType(IonPair.CZ, Terminus.N));
                    ionTypes.Add(GetIonType(IonPair.CZ, Terminus.C));
                    break;
                case MethodIdIRMPD:
                    ionTypes.Add(GetIonType(IonPair.BY, Terminus.N));
                    ionTypes.Add(GetIonType(IonPair.BY, Terminus.C));
                    break;
                case MethodIdHCD:
                    ionTypes.Add(GetIonType(IonPair.BY, Terminus.N));
                    ionTypes.Add(GetIonType(IonPair.BY, Terminus.C));
                    break;
                case MethodIdETD:
                    ionTypes.Add(GetIonType(IonPair.CZ, Terminus.N));
                    ionTypes.Add(GetIonType(IonPair.CZ, Terminus.C));
                    break;
                case MethodIdUVPD:
                    ionTypes.Add(GetIonType(IonPair.AX, Terminus.N));
                    ionTypes.Add(GetIonType(IonPair.AX, Terminus.C));
                    ionTypes.Add(GetIonType(IonPair.BY, Terminus.N));
                    ionTypes.Add(GetIonType(IonPair.BY, Terminus.C));
                    ionTypes.Add(GetIonType(IonPair.CZ, Terminus.N));
                    ionTypes.Add(GetIonType(IonPair.CZ, Terminus.C));
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(fragmentationMethodId));
            }

            return ionTypes;
        }

        /// <summary>
        /// Unpacks the identifier into its set id and numeric id and defers to the overload below.
        /// </summary>
        public IModification GetModification(IModificationIdentifier modification)
        {
            return GetModification(modification.ModificationSetId, modification.ModificationId);
        }

        public IModification GetModification(string modificationSetId, int id)
        {
            // Every modification returned shares this single type value, whatever its chemistry.
            var modType = new ModificationType(2, "Acetylation", "f00");
            Modification modification = null;

            // Set ids are compared by exact, case-sensitive string equality; an unlisted set or id
            // leaves modification null.
            if (modificationSetId == "RESID")
            {
                switch (id)
                {
                    case 51: modification = new Modification("RESID", 51, "N-acetyl-L-serine", "C2H2O", 42.010565, 42.04, new List<char> { 'S' }, ModificationTerminalSpecificity.N, modType); break;
                    case 55: modification = new Modification("RESID", 55, "N6-acetyl-L-lysine", "C2H2O", 42.010565, 42.04, new List<char> { 'K' }, ModificationTerminalSpecificity.None, modType); break;
                    case 75: modification = new Modification("RESID", 75, "N6,N6-dimethyl-L-lysine", "C2H4", 28.0313, 28.05, new List<char>{ 'K' }, ModificationTerminalSpecificity.None, modType); break;
                }
            }
            else if (modificationSetId == "PSI-MOD")
            {
                switch (id)
                {
                    case 60: modification = new Modification("PSI-MOD", 60, "N-acetyl-L-serine", "C2H2O", 42.010565, 42.04, new List<char> { 'S' }, ModificationTerminalSpecificity.N, modType); break;
                    case 64: modification = new Modification("PSI-MOD", 64, "N6-acetyl-L-lysine", "C2H2O", 42.010565, 42.04, new List<char> { 'K' }, ModificationTerminalSpecificity.None, modType); break;
                    // This entry has no residue list (null) and relies only on N-terminal
                    // specificity.
                    case 1458: modification = new Modification("PSI-MOD", 1458, "alpha-amino acetylated residue", "C2H2O", 42.010565, 42.04, null, ModificationTerminalSpecificity.N, modType); break;
                    // Both the formula counts and the mass are negative here, so applying it takes
                    // mass away.
                    case 1643: modification = new Modification("PSI-MOD", 1643, "L-methionine removal", "C-5H-9N-1O-1S-1", -131.040485, -131.19, new List<char> { 'M' }, ModificationTerminalSpecificity.None, modType); break;
                }
            }
            else if (modificationSetId == "Unimod" && id == 1)
            {
                // Only id 1 is known in the Unimod set; it lists seven residues and allows any
                // terminus.
                modification = new Modification("Unimod", id, "Acetyl", "H2C2O", 42.010565, 42.0367, new List<char> { 'K', 'C', 'S', 'T', 'Y', 'H', 'R' }, ModificationTerminalSpecificity.Any, modType);
            }

            // Any set or id not matched above ends here, so callers never get null back.
            if (modification == null)
            {
                throw new TopDownException("This mock provider only has RESID:51 for a modification.");
            }

            // Each modification is handed this provider through SetChemicalFormula before it is
            // returned.
            modification.SetChemicalFormula(this);

            return modification;
        }

        public IEnumerable<IModification> GetModifications()
        {
            // Builds three modifications through GetModification, so each goes through the same
            // formula step; the other ids that GetModification knows are not listed here.
            return new IModification[]
            {
                GetModification("RESID", 51),
                GetModification("PSI-MOD", 60),
                GetModification("Unimod", 1)
            };
        }

        /// <summary>
        /// Always returns an empty list, so group-based code sees no groups.
        /// </summary>
        public IEnumerable<IModificationGroup> GetModificationGroups()
        {
            return new List<IModificationGroup>()
            {

            };
        }

        /// <summary>
        /// Ignores the group and always returns an empty list.
        /// </summary>
        public IEnumerable<IModification> GetModificationsByGroup(IModificationGroup group)
        {
            return new List<IModification>()
            {

            };
        }

        public IEnumerable<IModificationSet> GetModificationSets()
        {
            // Only the PSI-MOD and RESID sets are listed, built fresh on each call.
            return new ModificationSet[]
            {
                new ModificationSet("PSI-MOD", "PSI-MOD", "http://psimod.com", "http://psimod.com/{0}"),
                new ModificationSet("RESID", "RESID", "http://resid.com", "http://resid.com/{0}")
            };
        }

        public IResidue GetResidue(char symbol)
        {
            return _residueProvider.GetResidue(symbol);
        }

        public IEnumerable<IResidue> GetResidues()
        {
            return _residueProvider.GetResidues();
        }

        /// <summary>
        /// Only the monoisotopic and average mass types are accepted; any other value throws.
        /// </summary>
        public double GetWaterMass(MassType massType)
        {
            if (massType == MassType.Monoisotopic)
            {
                return 18.01056469;
            }
            else if (massType == MassType.Average)
            {
                return 18.01528;
            }

            throw new TopDownException("Unknown mass type.");
        }

        /// <summary>
        /// Unlike GetWaterMass, this never throws: every mass type other than monoisotopic gets the
        /// average value.
        /// </summary>
        public double GetHydrogenMass(MassType massType)
        {
            if (massType != MassType.Monoisotopic)
            {
                return 1.00794;
            }
            else
            {
                return 1.00782503;
            }
        }

        /// <summary>
        /// The proton, electron, neutron and isotope-difference masses are fixed constants that
        /// take no mass type.
        /// </summary>
        public double GetProtonMass()
        {
            return 1.00727646688;
        }

        public double GetElectronMass()
        {
            return 0.00054857990945;
        }

        public double GetNeutronMass()
        {
            return 1.0086649156;
        }

        public double GetIsotopeDifferenceMass()
        {
            return 1.003354838;
        }
    }
}
