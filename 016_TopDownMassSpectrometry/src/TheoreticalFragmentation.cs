/*
 * Builds the theoretical fragments of a residue sequence. N- and C-terminal running formulas, and
 * optionally internal spans, are accumulated residue by residue. Ion-type shifts are then applied
 * to the terminal fragments. Every resulting formula is pooled in one dictionary, so fragments of
 * equal composition share one TheoreticalChemicalFragment carrying several named fragments. The
 * string and proteoform entry points turn their input into residues and delegate to
 * CreateFromResidues. The resulting set can later be expanded into charged isotopic distributions,
 * filtered by m/z and sorted.
 */
using TopDown.Biochemistry;
using TopDown.Proteomics;
using TopDown.Tools;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;
using TopDownProteomics.MassSpectrometry;
using TopDownProteomics.Proteomics;
using TopDownProteomics.Tools;

namespace TopDown.MassSpectrometry
{
    /// <summary>
    /// Holds distinct chemical fragments; each may stand for several cleavage-site pairs or ion
    /// types sharing one formula.
    /// </summary>
    public class TheoreticalFragmentation
    {
        public TheoreticalFragmentation(ICollection<TheoreticalChemicalFragment> ions)
        {
            TheoreticalChemicalFragments = ions;
        }

        /// <summary>
        /// Each character is resolved to a residue by the provider; no residue or terminal
        /// modifications are applied on this path.
        /// </summary>
        public static TheoreticalFragmentation CreateFromSequence(string sequence, IEnumerable<IIonType> ionTypes, ICoreInformationProvider coreInformationProvider, int minimumFragmentSize = 2, bool includeInternalFragments = true, bool removeNTerminalProlineCZFragments = false, bool createWIons = false)
        {
            return CreateFromResidues(sequence.Select(coreInformationProvider.GetResidue).ToArray(), ionTypes, coreInformationProvider, minimumFragmentSize, includeInternalFragments, removeNTerminalProlineCZFragments: removeNTerminalProlineCZFragments, createWIons: createWIons);
        }

        public static TheoreticalFragmentation CreateFromProteoform(IChemicalProteoform proteoform, IEnumerable<IIonType> ionTypes, ICoreInformationProvider informationProvider, int minimumFragmentSize = 2, bool includeInternalFragments = true, bool removeNTerminalProlineCZFragments = false, bool createWIons = false)
        {
            IResidue[] residues = proteoform.Sequence.Select(informationProvider.GetResidue).ToArray();

            if (proteoform.Modifications != null)
            {
                foreach (IIndexedModificationIdentifier modInfo in proteoform.Modifications)
                {
                    IModification modification = informationProvider.GetModification(modInfo);
                    // Wraps the residue at the modification's index; a second entry for the same
                    // index wraps the already-wrapped residue.
                    residues[modInfo.Index] = new ModifiedResidue(residues[modInfo.Index], modification);
                }
            }

            // Terminal modifications are not attached to a residue but passed on to seed the
            // running N- and C-terminal formulas.
            IModification? nTerminalModification = proteoform.NTerminalModification != null ? informationProvider.GetModification(proteoform.NTerminalModification) : null;
            IModification? cTerminalModification = proteoform.CTerminalModification != null ? informationProvider.GetModification(proteoform.CTerminalModification) : null;
            return CreateFromResidues(residues, ionTypes, informationProvider, minimumFragmentSize, includeInternalFragments, nTerminalModification, cTerminalModification, removeNTerminalProlineCZFragments, createWIons);
        }

        /// <summary>
        /// Cleavage sites are indices between residues, 0 to sequenceLength. Example with 5
        /// residues and minimumFragmentSize 2: at i = 1 the N fragment spans residues 0–1 (sites
        /// 0..2) and is paired with residues[2]. The C fragment spans residues 3–4 (sites 3..5) and
        /// is paired with residues[3]. Both paired residues are the one just C-terminal of the
        /// cleavage.
        /// </summary>
        public static TheoreticalFragmentation CreateFromResidues(Memory<IResidue> residues, IEnumerable<IIonType> ionTypes, ICoreInformationProvider coreInformationProvider, int minimumFragmentSize = 2, bool includeInternalFragments = true, IModification? nTerminalModification = null, IModification? cTerminalModification = null, bool removeNTerminalProlineCZFragments = false, bool createWIons = false)
        {
            // Zero or one residue has no cleavage site, so the result is empty.
            if (residues.Length <= 1)
            {
                return new TheoreticalFragmentation(Array.Empty<TheoreticalChemicalFragment>());
            }

            // Formulas are read once here because the internal-fragment loop revisits each residue
            // many times.
            ChemicalFormula[] formulas = new ChemicalFormula[residues.Length];
            for (int i = 0; i < residues.Length; i++)
                formulas[i] = residues.Span[i].GetChemicalFormula();

            int sequenceLength = residues.Length;
            List<(TheoreticalChemicalFragment, IResidue)> nTerminalFragments = new();
            List<(TheoreticalChemicalFragment, IResidue)> cTerminalFragments = new();
            Dictionary<ChemicalFormula, TheoreticalChemicalFragment> uniqueFragments = new();

            // Seeding with the terminal modifications puts them into every N- or C-terminal
            // fragment. Internal fragments start from the bare residue formula and never include
            // them.
            ChemicalFormula currentNFormula = nTerminalModification?.GetChemicalFormula() ?? ChemicalFormula.Empty;
            ChemicalFormula currentCFormula = cTerminalModification?.GetChemicalFormula() ?? ChemicalFormula.Empty;
            List<IIonType> ionTypesList = ionTypes.ToList();
            for (int i = 0; i < sequenceLength; i++)
            {
                // No need to create C-terminal fragment for full length
                if (i < sequenceLength - 1)
                {
                    ChemicalFormula currentNFragmentNewResidue = formulas[i];
                    currentNFormula = currentNFormula.Add(currentNFragmentNewResidue);

                    ChemicalFormula currentCFragmentNewResidue = formulas[sequenceLength - i - 1];
                    currentCFormula = currentCFormula.Add(currentCFragmentNewResidue);

                    // i + 1 is the residue count of both terminal fragments at this step. Each
                    // gets exactly one named fragment, which CreateFragment relies on through
                    // Single(). These unshifted fragments are not stored in uniqueFragments.
                    if (i + 1 >= minimumFragmentSize)
                    {
                        TheoreticalChemicalFragment frag = new(currentNFormula);
                        frag.NamedFragments.Add(new TheoreticalNamedFragment(frag) { NTerminalCleavageSiteIndex = 0, CTerminalCleavageSiteIndex = i + 1 });
                        nTerminalFragments.Add((frag, residues.Span[i + 1]));

                        TheoreticalChemicalFragment frag2 = new(currentCFormula);
                        frag2.NamedFragments.Add(new TheoreticalNamedFragment(frag2) { NTerminalCleavageSiteIndex = sequenceLength - i - 1, CTerminalCleavageSiteIndex = sequenceLength });
                        cTerminalFragments.Add((frag2, residues.Span[sequenceLength - i - 1]));
                    }
                }

                // Handle cases where there are no non-electron requiring ion types
                bool hasNonElectronBasedInternalFragments = !removeNTerminalProlineCZFragments || HasNonElectronBasedInternalFragments(ionTypesList);

                // N-terminal to C-terminal internal fragments
                if (i != 0 && includeInternalFragments)
                {
                    // This only applies when proline filtering is on and no non-CZ ion pair has
                    // types on both termini. In that case an internal span starting at a proline
                    // is dropped, and continue moves on to the next start index.
                    if (!hasNonElectronBasedInternalFragments && !ShouldGenerateElectronBasedFragment(residues.Span[i], null))
                    {
                        continue;
                    }

                    // The for-increment adds formulas[j] after each pass, so when j is checked the
                    // formula covers residues i..j-1. Example: i = 1, j = 3 gives residues 1 and
                    // 2, i.e. j - i = 2 residues.
                    ChemicalFormula fragmentFormula = formulas[i];

                    // i starts at 1 and j stops below sequenceLength, so internal spans never
                    // touch either terminus.
                    for (int j = i + 1; j < sequenceLength; fragmentFormula = fragmentFormula.Add(formulas[j]), j++)
                    {
                        if (j - i >= minimumFragmentSize)
                        {
                            // residues[j] is the residue after the span's C-terminal site.
                            // continue still runs the increment, so the formula stays in step with
                            // j.
                            if (!hasNonElectronBasedInternalFragments && !ShouldGenerateElectronBasedFragment(residues.Span[j], null))
                            {
                                continue;
                            }

                            TheoreticalChemicalFragment fragment;
                            // Spans of equal composition from different sites share one fragment
                            // and collect one named fragment each. A shifted terminal ion with the
                            // same formula later lands on the same entry.
                            if (uniqueFragments.ContainsKey(fragmentFormula))
                            {
                                fragment = uniqueFragments[fragmentFormula];
                            }
                            else
                            {
                                fragment = new TheoreticalChemicalFragment(fragmentFormula);
                                uniqueFragments.Add(fragmentFormula, fragment);
                            }

                            fragment.NamedFragments.Add(new TheoreticalNamedFragment(fragment) { NTerminalCleavageSiteIndex = i, CTerminalCleavageSiteIndex = j });
                        }
                    }
                }
            }

            // Generate terminal ions
            foreach (IIonType ionType in ionTypesList)
            {
                // The shift is computed once per ion type and applied to every fragment of that
                // type's terminus.
                ChemicalFormula shiftFormula = ionType.GetTerminalShiftFormula(coreInformationProvider);

                // Any terminus other than N uses the C-terminal list.
                List<(TheoreticalChemicalFragment, IResidue)> items = ionType.Terminus == Terminus.N ? nTerminalFragments : cTerminalFragments;

                foreach ((TheoreticalChemicalFragment frag, IResidue residue) in items)
                {
                    CreateFragment(frag, shiftFormula, ionType, residue, removeNTerminalProlineCZFragments, uniqueFragments);
                }
            }

            if (createWIons)
            {
                // Indexed by residue symbol minus 'A'; an empty entry leaves that slot null, so no
                // W ion is made for that residue.
                string[] wIonLosses = new string[]{ "", "", "C3H4N", "CHO2", "C2H3O2", "", "", "", "C2H2", "", "C3H8N", "C3H7", "C2H5", "CH2NO", "", "C2H5O", "C2H4NO", "C3H8N3", "HO", "HO", "HSe", "CH3", "", "C3H7", "", ""};
                // W ion types copy the base formulas of the C-terminal CZ ion type and add the
                // residue-specific loss.
                IIonType zIonType = coreInformationProvider.GetIonType(IonPair.CZ, Terminus.C);
                WIonType[] wIonTypes = new WIonType[wIonLosses.Length];
                for (int i = 0; i < wIonTypes.Length; i++)
                {
                    if (wIonLosses[i] != string.Empty)
                        wIonTypes[i] = new WIonType(zIonType, wIonLosses[i], coreInformationProvider);
                }

                foreach ((TheoreticalChemicalFragment frag, IResidue residue) in cTerminalFragments)
                {
                    // Looked up by each C fragment's first residue; residues without an entry are
                    // skipped.
                    var wIon = wIonTypes[residue.Symbol - 'A'];
                    if (wIon != null)
                    {
                        ChemicalFormula shiftFormula = wIon.ShiftFormula;
                        CreateFragment(frag, shiftFormula, wIon, residue, removeNTerminalProlineCZFragments, uniqueFragments);
                    }
                }
            }

            // Only internal spans and shifted terminal ions are returned, never the unshifted
            // terminal formulas.
            return new TheoreticalFragmentation(uniqueFragments.Values);
        }

        /// <summary>
        /// Adds the shift to the root's formula and merges the result into uniqueFragments by
        /// formula. It then records a named fragment with the ion type and the root's cleavage
        /// sites. The root must hold exactly one named fragment, or Single() throws.
        /// </summary>
        private static void CreateFragment(TheoreticalChemicalFragment root, ChemicalFormula shiftFormula, IIonType ionType, IResidue residue, bool removeNTerminalProlineCZFragments, Dictionary<ChemicalFormula, TheoreticalChemicalFragment> uniqueFragments)
        {
            // For CZ types the paired residue is the one C-terminal of the cleavage, so a proline
            // there suppresses that ion. W ions have their own pair and are never filtered here.
            if (removeNTerminalProlineCZFragments && ionType.IonPair == IonPair.CZ)
            {
                if (!ShouldGenerateElectronBasedFragment(residue, ionType))
                {
                    return;
                }
            }

            ChemicalFormula adduct = root.ChemicalFormula.Add(shiftFormula);
            TheoreticalChemicalFragment frag;
            if (uniqueFragments.ContainsKey(adduct))
            {
                frag = uniqueFragments[adduct];
            }
            else
            {
                frag = new TheoreticalChemicalFragment(adduct);
                uniqueFragments.Add(adduct, frag);
            }

            frag.NamedFragments.Add(new TheoreticalNamedFragment(frag) { IonType = ionType, NTerminalCleavageSiteIndex = root.NamedFragments.Single().NTerminalCleavageSiteIndex, CTerminalCleavageSiteIndex = root.NamedFragments.Single().CTerminalCleavageSiteIndex });
        }

        /// <summary>
        /// Returns false only for proline when the ion type is null or of the CZ pair.
        /// </summary>
        private static bool ShouldGenerateElectronBasedFragment(IResidue residue, IIonType? ionType)
        {
            return residue.Symbol != 'P' || (ionType != null && ionType.IonPair != IonPair.CZ);
        }

        /// <summary>
        /// Returns true as soon as some non-CZ ion pair has types on both termini. List order does
        /// not matter, because each new type is checked against the types already seen for the
        /// other terminus.
        /// </summary>
        private static bool HasNonElectronBasedInternalFragments(List<IIonType> ionTypes)
        {
            ICollection<IIonType> nTerminalIonTypes = new List<IIonType>();
            ICollection<IIonType> cTerminalIonTypes = new List<IIonType>();
            foreach (IIonType ionType in ionTypes)
            {
                if (ionType.IonPair != IonPair.CZ)
                {
                    if (ionType.Terminus == Terminus.N)
                    {
                        foreach (IIonType cTerminalType in cTerminalIonTypes)
                            if (ionType.IonPair == cTerminalType.IonPair)
                                return true;
                        nTerminalIonTypes.Add(ionType);
                    } else
                    {
                        foreach (IIonType nTerminalType in nTerminalIonTypes)
                            if (ionType.IonPair == nTerminalType.IonPair)
                                return true;
                        cTerminalIonTypes.Add(ionType);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Set only in the constructor; after generation it holds the dictionary's values.
        /// </summary>
        public ICollection<TheoreticalChemicalFragment> TheoreticalChemicalFragments { get; private set; }

        /// <summary>
        /// One ion is produced per fragment and charge distribution from the generator, kept only
        /// if it is non-empty and its first m/z lies in the inclusive range. The list is sorted
        /// ascending by first m/z, so one fragment can appear once per charge.
        /// </summary>
        public IList<TheoreticalChargedIon> CreateSortedChargedIons(IIsotopicDistributionGenerator generator, int startCharge, int endCharge, double minimumMz, double maximumMz)
        {
            var list = new List<TheoreticalChargedIon>();
            foreach (TheoreticalChemicalFragment frag in TheoreticalChemicalFragments)
            {
                foreach (IChargedIsotopicDistribution charged in generator.GenerateChargedIsotopicDistributions(frag.ChemicalFormula, startCharge, endCharge))
                {
                    if (charged.Length > 0 && charged.FirstMz >= minimumMz && charged.FirstMz <= maximumMz)
                    {
                        list.Add(new TheoreticalChargedIon(frag, charged));
                    }
                }
            }

            list.Sort((x, y) => x.ChargedIsotopicDistribution.FirstMz.CompareTo(y.ChargedIsotopicDistribution.FirstMz));
            return list;
        }

        /// <summary>
        /// C-terminal ion type built on the CZ base formulas with an extra residue-specific
        /// subtraction.
        /// </summary>
        private class WIonType : IIonType
        {
            public WIonType(IIonType zIonType, string extraLoss, IElementProvider elementProvider)
            {
                BaseAdditionFormula = zIonType.BaseAdditionFormula;
                BaseSubtractFormula = zIonType.BaseSubtractFormula;
                CustomSubtractFormula = extraLoss;
                // Computed from the properties assigned above, so this assignment must stay last.
                ShiftFormula = this.GetTerminalShiftFormula(elementProvider);
            }

            public string Id => "W";
            public string ShortName => "W";
            public Terminus Terminus => Terminus.C;
            public IonPair IonPair => IonPair.W;
            public string BaseAdditionFormula { get; }
            public string BaseSubtractFormula { get; }
            public string? CustomAdditionFormula { get; }
            public string CustomSubtractFormula { get; }
            public ChemicalFormula ShiftFormula { get; } // Precalculated
            /// <summary>
            /// Compares Id, loss and base formulas only; CustomAdditionFormula is never set here
            /// and is not compared.
            /// </summary>
            public bool Equals(IIonType? other)
            {
                if (other == null)
                    return false;
                return Id == other.Id
                    && CustomSubtractFormula == other.CustomSubtractFormula
                    && BaseAdditionFormula == other.BaseAdditionFormula
                    && BaseSubtractFormula == other.BaseSubtractFormula;
            }

            public double GetMass(MassType massType)
            {
                return ShiftFormula.GetMass(massType);
            }
        }
    }
}
