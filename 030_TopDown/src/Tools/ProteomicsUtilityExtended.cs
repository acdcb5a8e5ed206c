/*
 * Provides extension methods that compute monoisotopic and average masses and chemical formulas
 * for residue sequences and proteoforms, and convert between chemical proteoforms and ProForma
 * terms or strings. Masses and formulas start from one water and add each residue looked up
 * through the information provider, then add each modification's delta. ProForma text goes through
 * CreateProForma, which swaps the PSI-MOD header for MOD before parsing, then through
 * GetChemicalProteoform, which resolves each descriptor with GetModification. The reverse path
 * builds descriptors with GetProFormaDescriptor and GetEvidenceType, and WriteString applies the
 * same header swap to the written text. The only shared state is the two header constants.
 */
using TopDown.Biochemistry;
using TopDown.Proteomics;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;
using TopDownProteomics.IO.Serialization;
using TopDownProteomics.MassSpectrometry;
using TopDownProteomics.ProForma;
using TopDownProteomics.ProForma.Validation;
using TopDownProteomics.Proteomics;
using IResidue = TopDownProteomics.Biochemistry.IResidue;

namespace TopDown.Tools
{
    // This is a complete replacement for the normal ProteomicsUtility class located in 
    // the TopDownProteomics repository. It was imported on 10/29/2024. The class was renamed so 
    // that it would be distinguishable from the original class with a using statement. Some 
    // adjustments were made that will be detailed with comments.
    public static class ProteomicsUtilityExtended
    {
        #region Proteomics Utility Class Functions

        /// <summary>
        /// The swap is a plain substring replacement over the whole text, so every occurrence of
        /// "PSI-MOD" becomes "MOD" wherever it appears, both before parsing and after writing.
        /// </summary>
        private const string _obsoletePsiModId = "PSI-MOD";
        private const string _updatedPsiModId = "MOD";

        /// <summary>
        /// Gets the mass of a protein sequence assuming no modifications.
        /// </summary>
        /// <param name="sequence">The protein sequence.</param>
        /// <param name="infoProvider">The PTM information provider.</param>
        /// <returns>The mass of the protein sequence.</returns>
        public static IDualMass GetUnmodifiedSequenceMass(this string sequence, ICoreInformationProvider infoProvider)
        {
            // The water is added once for the whole chain and the residues are summed on top of
            // it. For "PEP" the result is water + P + E + P in each mass type.
            double monoMass = infoProvider.GetWaterMass(MassType.Monoisotopic);
            double avMass = infoProvider.GetWaterMass(MassType.Average);

            // An empty sequence skips the loop and returns the mass of water alone.
            foreach (char c in sequence)
            {
                var residue = infoProvider.GetResidue(c);

                monoMass += residue.GetMass(MassType.Monoisotopic);
                avMass += residue.GetMass(MassType.Average);
            }

            // MassPair takes the monoisotopic total first and the average total second.
            return new MassPair(monoMass, avMass);
        }

        /// <summary>
        /// Gets the mass of a protein sequence assuming no modifications.
        /// </summary>
        /// <param name="aminoAcids">The protein sequence.</param>
        /// <param name="infoProvider">The PTM information provider.</param>
        /// <returns>The mass of the protein sequence.</returns>
        public static IDualMass GetProteoformMassFromAminoAcids(this Memory<IResidue> aminoAcids, ICoreInformationProvider infoProvider)
        {
            // Covers the whole span with an inclusive right index of Length - 1. For an empty span
            // this is -1, which slices [0..0] and returns the water mass alone.
            return GetProteoformMassFromAminoAcids(aminoAcids, infoProvider, 0, aminoAcids.Length - 1);
        }

        /// <summary>
        /// The same for residues held in an array, e.g. sequence.Select(provider.GetResidue).ToArray().
        /// </summary>
        public static IDualMass GetProteoformMassFromAminoAcids(this IResidue[] aminoAcids, ICoreInformationProvider infoProvider)
        {
            // AsMemory wraps the array without copying, so the residues are read in place.
            return GetProteoformMassFromAminoAcids(aminoAcids.AsMemory(), infoProvider);
        }

        /// <summary>
        /// Gets the mass of a protein sequence assuming no modifications.
        /// </summary>
        /// <param name="aminoAcids">The protein sequence.</param>
        /// <param name="infoProvider">The PTM information provider.</param>
        /// <param name="leftIndex">The first index to count.</param>
        /// <param name="rightIndex">The final index to count.</param>
        /// <returns>The mass of the protein sequence.</returns>
        public static IDualMass GetProteoformMassFromAminoAcids(Memory<IResidue> aminoAcids, ICoreInformationProvider infoProvider, int leftIndex, int rightIndex)
        {
            // Any subrange also gets one water. Residues 2 to 4 give water plus three residue
            // masses.
            double monoMass = infoProvider.GetWaterMass(MassType.Monoisotopic);
            double avMass = infoProvider.GetWaterMass(MassType.Average);

            // rightIndex is inclusive, which is why 1 is added to it. With left 2 and right 4 the
            // slice is [2..5]. Bounds outside 0 <= left <= right + 1 <= Length make the slice
            // throw ArgumentOutOfRangeException.
            foreach (var residue in aminoAcids.Span[leftIndex..(rightIndex + 1)])
            {
                monoMass += residue.GetMass(MassType.Monoisotopic);
                avMass += residue.GetMass(MassType.Average);
            }

            return new MassPair(monoMass, avMass);
        }

        /// <summary>
        /// Get the dual mass of the proteoform.
        /// </summary>
        /// <param name="chemicalProteoform">The proteoform to get the mass of.</param>
        /// <param name="infoProvider">The PTM information provider.</param>
        /// <returns>The dual mass of the proteoform.</returns>
        public static IDualMass GetProteoformMass(this IChemicalProteoform chemicalProteoform, ICoreInformationProvider infoProvider)
        {
            // The base mass is computed from the Sequence string. The N-terminal, C-terminal and
            // internal deltas are then added to it one after another through UpdateMasses.
            IDualMass unmodifiedMass = GetUnmodifiedSequenceMass(chemicalProteoform.Sequence, infoProvider);

            double monoMass = unmodifiedMass.GetMass(MassType.Monoisotopic);
            double avMass = unmodifiedMass.GetMass(MassType.Average);

            var nMod = chemicalProteoform.NTerminalModification;

            // A missing terminal modification or a null Modifications collection is skipped and
            // adds nothing.
            if (nMod != null)
            {
                UpdateMasses(infoProvider, ref monoMass, ref avMass, nMod);
            }

            var cMod = chemicalProteoform.CTerminalModification;

            if (cMod != null)
            {
                UpdateMasses(infoProvider, ref monoMass, ref avMass, cMod);
            }

            if (chemicalProteoform.Modifications != null)
            {
                foreach (var nextMod in chemicalProteoform.Modifications)
                {
                    UpdateMasses(infoProvider, ref monoMass, ref avMass, nextMod);
                }
            }

            return new MassPair(monoMass, avMass);
        }

        /// <summary>
        /// Adds one modification's delta to both running totals through the ref parameters. Custom
        /// mass and formula identifiers are asked for their own modification object. All other
        /// identifiers are resolved through the provider.
        /// </summary>
        private static void UpdateMasses(ICoreInformationProvider infoProvider, ref double monoMass, ref double avMass, IModificationIdentifier mod)
        {
            if (mod.ModificationSetId == "CustomMass" || mod.ModificationSetId == "CustomFormula")
            {
                // If the identifier cannot produce a modification, or produces null, both totals
                // stay unchanged and no error is raised.
                if (mod.TryGetModification(out var modification) && modification != null)
                {
                    monoMass += modification.GetDeltaMass(MassType.Monoisotopic);
                    avMass += modification.GetDeltaMass(MassType.Average);
                }
            }
            else
            {
                // The non-custom path passes the identifier to the provider and adds whatever
                // deltas come back.
                var nextModification = infoProvider.GetModification(mod);
                monoMass += nextModification.GetDeltaMass(MassType.Monoisotopic);
                avMass += nextModification.GetDeltaMass(MassType.Average);
            }
        }

        /// <summary>
        /// Gets the combined ChemicalFormula of a chemical proteoform.
        /// </summary>
        /// <param name="chemicalProteoform">A chemical proteoform.</param>
        /// <param name="infoProvider">Information provider.</param>
        /// <returns>The proteoform formula.</returns>
        public static ChemicalFormula GetChemicalFormula(this IChemicalProteoform chemicalProteoform, ICoreInformationProvider infoProvider)
        {
            // Only the proteoform is checked for null here. The provider is used without a check.
            if (chemicalProteoform == null)
            {
                throw new ArgumentNullException(nameof(chemicalProteoform));
            }

            // Starts from one water, the same as the mass methods, so that formula and mass totals
            // line up.
            var form = ChemicalFormula.Water(infoProvider);

            var residues = chemicalProteoform.Sequence.Select(infoProvider.GetResidue).ToArray();

            for (int i = 0; i < residues.Length; i++)
            {
                // The loop reassigns form with the value Add returns, adding each residue's
                // formula in sequence order.
                form = form.Add(residues[i].GetChemicalFormula());
            }

            // With a null Modifications collection the null-conditional gives null, the comparison
            // is false, and the loop is skipped.
            if (chemicalProteoform.Modifications?.Count > 0)
            {
                foreach (var nextMod in chemicalProteoform.Modifications)
                {
                    // Here every identifier, custom or not, is resolved through the provider,
                    // unlike the mass path in UpdateMasses.
                    form = form.Add(GetFormulaForModificationIdentifier(nextMod, infoProvider));
                }
            }

            if (chemicalProteoform.NTerminalModification != null)
            {
                form = form.Add(GetFormulaForModificationIdentifier(chemicalProteoform.NTerminalModification, infoProvider));
            }

            if (chemicalProteoform.CTerminalModification != null)
            {
                form = form.Add(GetFormulaForModificationIdentifier(chemicalProteoform.CTerminalModification, infoProvider));
            }

            return form;
        }


        /// <summary>
        /// Resolves the identifier through the provider and returns that modification's formula.
        /// </summary>
        private static ChemicalFormula GetFormulaForModificationIdentifier(IModificationIdentifier modificationIdentifier, ICoreInformationProvider infoProvider)
        {
            return infoProvider.GetModification(modificationIdentifier).GetChemicalFormula();
        }

        /// <summary>
        /// Creates a collection of indexed modifications from the stored hash code.
        /// </summary>
        /// <param name="hashCode">The hash code string.</param>
        /// <param name="informationProvider">The PTM information provider.</param>
        /// <returns>A collection of indexed modifications.</returns>
        public static ICollection<IIndexedModification> CreateModificationsFromHash(string hashCode, ICoreInformationProvider informationProvider)
        {
            // ProteomicsUtility parses the hash into indexed identifiers. Each one is then
            // resolved through the provider and paired with its original index, and the parse
            // order is kept.
            var modIdentifiers = new List<IIndexedModification>();

            foreach (var modIdentifier in ProteomicsUtility.CreateModificationsFromHash(hashCode))
            {
                var mod = informationProvider.GetModification(modIdentifier);
                modIdentifiers.Add(new IndexedModification(mod, modIdentifier.Index));
            }

            return modIdentifiers;
        }

        /// <summary>
        /// Parses a Proforma accession into a modification identifier.
        /// </summary>
        /// <param name="proformaAccession">The PSI-MOD accession in ProForma format</param>
        /// <returns>A mod identifier, or null if the header is not supported.</returns>
        public static IModificationIdentifier CreateModificationIdentifierFromProformaAccession(string proformaAccession)
        {
            // Splits at the first colon, then lowercases and trims the header, so "MOD", "Mod" and
            // " mod" all match. With no colon, IndexOf returns -1 and the range [..-1] throws
            // ArgumentOutOfRangeException.
            int firstColon = proformaAccession.IndexOf(':');
            string header = proformaAccession[..firstColon].ToLower().Trim();

            // "MOD:00046" gives PSI-MOD 46. "RESID:AA0037" drops the two characters after the
            // colon and gives RESID 37. "UNIMOD:21" gives Unimod 21. Any other header gives null,
            // and a non-numeric id makes Convert.ToInt32 throw FormatException.
            return header switch
            {
                "mod" => new ModificationIdentifier("PSI-MOD", Convert.ToInt32(proformaAccession[(firstColon + 1)..])),
                "resid" => new ModificationIdentifier("RESID", Convert.ToInt32(proformaAccession[(firstColon + 1)..][2..])),
                "unimod" => new ModificationIdentifier("Unimod", Convert.ToInt32(proformaAccession[(firstColon + 1)..])),
                _ => null
            };
        }

        /// <summary>
        /// Writes a ProForma term as a string.
        /// </summary>
        /// <param name="proFormaText">The ProForma sequence text.</param>
        /// <returns>The ProForma term instance.</returns>
        /// <exception cref="Exception">Throws if the proforma sequence is not a valid sequence.</exception>
        public static ProFormaTerm CreateProForma(this string proFormaText)
        {
            var parser = new ProFormaParser();
            // The header swap happens before parsing, so text using the PSI-MOD header is parsed
            // as MOD.
            return parser.ParseString(proFormaText.Replace(_obsoletePsiModId, _updatedPsiModId));
        }


        public static string WriteString(this ProFormaTerm proForma)
        {
            var writer = new ProFormaWriter();
            // The written text gets the same swap, so output uses MOD for PSI-MOD identifiers.
            return writer.WriteString(proForma).Replace(_obsoletePsiModId, _updatedPsiModId);
        }

        /// <summary>
        /// Builds a single descriptor for an identifier. Sets mapped to no evidence type become a
        /// Mass or Formula descriptor, and the rest become an Identifier descriptor. A set that
        /// GetEvidenceType does not know throws NotSupportedException.
        /// </summary>
        public static ProFormaDescriptor GetProFormaDescriptor(this IModificationIdentifier modIdentifier)
        {
            // The success flag is ignored. mod is only read in the no-evidence branch, where a
            // failed lookup falls to the throwing arm.
            modIdentifier.TryGetModification(out var mod);
            var evidenceType = GetEvidenceType(modIdentifier);

            // If evidence type is none check if it is a mass modification
            if (evidenceType == ProFormaEvidenceType.None)
            {
                // A custom mass becomes a signed monoisotopic value such as "+15.9949". A custom
                // formula becomes its formula string. Anything else, including a null mod, throws
                // TopDownException.
                return mod switch
                {
                    CustomMassModification customMass => new ProFormaDescriptor(ProFormaKey.Mass, evidenceType, FormatSignedMass(customMass.GetDeltaMass(MassType.Monoisotopic))),
                    CustomFormulaModification customFormula => new ProFormaDescriptor(ProFormaKey.Formula, evidenceType, customFormula.CustomFormula.GetChemicalFormulaString()),
                    _ => throw new TopDownException("Unknown Modification with Evidence type of None.")
                };
            }

            // Ids are zero-padded to fixed widths. RESID 37 gives "RESID:AA0037", PSI-MOD 46 gives
            // "MOD:00046", and Unimod 21 gives "UNIMOD:21" without padding.
            string value = evidenceType switch
            {
                ProFormaEvidenceType.Resid => $"RESID:AA{modIdentifier.ModificationId:0000}",
                ProFormaEvidenceType.PsiMod => $"MOD:{modIdentifier.ModificationId:00000}",
                ProFormaEvidenceType.Unimod => $"UNIMOD:{modIdentifier.ModificationId}",
                _ => $"{modIdentifier.ModificationSetId}:{modIdentifier.ModificationId}"
            };

            return new ProFormaDescriptor(ProFormaKey.Identifier, evidenceType, value);
        }

        public static ProFormaTerm GetProForma(this IChemicalProteoform proteoform, IEnumerable<ProFormaTag>? additionalTags = null, IList<ProFormaUnlocalizedTag> unlocalizedTags = null)
        {
            // additionalTags is copied into a new list, so the caller's sequence is not appended
            // to. Modification tags are added after the additional tags.
            List<ProFormaTag> fullTags = additionalTags != null ? additionalTags.ToList() : null;
            // Terminal descriptor lists stay null, rather than empty, when the proteoform has no
            // terminal modification.
            List<ProFormaDescriptor> nDescriptors = null;
            List<ProFormaDescriptor> cDescriptors = null;

            if (proteoform.NTerminalModification != null)
            {
                var descriptor = proteoform.NTerminalModification.GetProFormaDescriptor();
                (nDescriptors ??= new List<ProFormaDescriptor>()).Add(descriptor);
            }

            if (proteoform.CTerminalModification != null)
            {
                var descriptor = proteoform.CTerminalModification.GetProFormaDescriptor();
                (cDescriptors ??= new List<ProFormaDescriptor>()).Add(descriptor);
            }

            // Each internal modification becomes its own tag with one descriptor at its Index. Two
            // modifications at the same index give two separate tags.
            if (proteoform.Modifications?.Any() == true)
            {
                foreach (var nextMod in proteoform.Modifications)
                {
                    var descriptor = nextMod.GetProFormaDescriptor();
                    (fullTags ??= new List<ProFormaTag>()).Add(new ProFormaTag(nextMod.Index, new List<ProFormaDescriptor>() { descriptor }));
                }
            }

            // The three null arguments leave the remaining ProForma parts empty, so the term
            // carries only the sequence, the localized tags, the terminal descriptors and any
            // unlocalized tags passed in.
            return new ProFormaTerm(proteoform.Sequence, fullTags, nDescriptors, cDescriptors, null, unlocalizedTags, null, null);
        }

        public static string GetProFormaString(this IChemicalProteoform proteoform, IEnumerable<ProFormaTag>? additionalTags = null, IList<ProFormaUnlocalizedTag> unlocalizedTags = null)
        {
            // Goes through WriteString, so the MOD header swap applies to this string too.
            return proteoform.GetProForma(additionalTags, unlocalizedTags).WriteString();
        }

        // Converts a ProFormaTerm to an IChemicalProteoform.
        // term may not have specified labile modifications.
        // Global modifications are mapped onto each possible index.
        public static IChemicalProteoform GetChemicalProteoform(this ProFormaTerm term, ICoreInformationProvider infoProvider, IProteoformModificationLookup modificationLookup = null)
        {
            // All three stay null unless the term supplies them. A term with no modifications
            // yields a proteoform whose Modifications is null.
            IModificationIdentifier nTerminalMod = null;
            IModificationIdentifier cTerminalMod = null;
            List<IIndexedModificationIdentifier> internalMods = null;

            // Not supporting unlocalized tags. Theoretically could support things like phosphosite localization ambiguity.
            if (term.UnlocalizedTags?.Any() == true)
            {
                throw new NotSupportedException("Unlocalized tags are not supported.");
            }

            if (term.LabileDescriptors?.Any() == true)
            {
                throw new NotSupportedException("Labile modifications are not supported.");
            }

            if (term.NTerminalDescriptors?.Any() == true)
            {
                // A proteoform holds one modification per terminus, so more than one descriptor at
                // a terminus is rejected.
                if (term.NTerminalDescriptors.Count > 1)
                {
                    throw new ProFormaProteoformConversionException(term);
                }

                nTerminalMod = GetModification(term.NTerminalDescriptors.First(), infoProvider, modificationLookup);
            }

            if (term.CTerminalDescriptors?.Any() == true)
            {
                if (term.CTerminalDescriptors.Count > 1)
                {
                    throw new ProFormaProteoformConversionException(term);
                }

                cTerminalMod = GetModification(term.CTerminalDescriptors.First(), infoProvider, modificationLookup);
            }

            // Each tag adds at most one indexed modification, chosen by GetTagDescriptors.
            if (term.Tags?.Any() == true)
            {
                foreach (var nextTag in term.Tags)
                {
                    (internalMods ??= new List<IIndexedModificationIdentifier>()).AddRange(GetIndexedModifications(nextTag, infoProvider, modificationLookup));
                }
            }

            // Each tag group resolves to a single modification, which is placed at every member
            // index.
            if (term.TagGroups?.Any() == true)
            {
                foreach (var nextTag in term.TagGroups)
                {
                    (internalMods ??= new List<IIndexedModificationIdentifier>()).AddRange(GetIndexedModifications(nextTag, infoProvider, modificationLookup));
                }
            }

            if (term.GlobalModifications?.Any() == true)
            {
                // Maps each target residue letter to the modifications a global rule puts on it.
                // Global rules without target residues are skipped.
                var globalMapping = new Dictionary<char, List<IModification>>();
                foreach (var nextGlobal in term.GlobalModifications)
                {
                    if (nextGlobal.TargetAminoAcids?.Any() == true)
                    {
                        foreach (char nextAminoAcid in nextGlobal.TargetAminoAcids)
                        {
                            foreach (var nextDesc in nextGlobal.Descriptors)
                            {
                                // Descriptors are resolved again for each target letter. A rule
                                // targeting "ST" with one descriptor resolves it twice, and S and
                                // T get separate modification objects.
                                var prtoMod = GetModification(nextDesc, infoProvider, modificationLookup);
                                if (!globalMapping.ContainsKey(nextAminoAcid))
                                {
                                    globalMapping[nextAminoAcid] = new List<IModification>();
                                }

                                globalMapping[nextAminoAcid].Add(prtoMod);
                            }
                        }
                    }
                }

                // Placed by scanning the sequence. For "ASTS" with a rule on S and T,
                // modifications go at indices 1, 2 and 3, after all tag and tag-group
                // modifications.
                if (globalMapping.Any())
                {
                    for (int i = 0; i < term.Sequence.Length; i++)
                    {
                        char nextAa = term.Sequence[i];

                        // Residues with no mapped entry are skipped.
                        if (globalMapping.TryGetValue(nextAa, out var list) && list != null)
                        {
                            foreach (var nextMod in list)
                            {
                                (internalMods ??= new List<IIndexedModificationIdentifier>()).Add(new IndexedModification(nextMod, i));
                            }
                        }
                    }
                }
            }

            return new ChemicalProteoform(term.Sequence)
            {
                NTerminalModification = nTerminalMod,
                CTerminalModification = cTerminalMod,
                Modifications = internalMods
            };
        }

        /// <summary>
        /// Resolves one descriptor to a modification. An optional lookup is tried first, then the
        /// descriptor's key decides the path. info is attached only to custom mass and formula
        /// modifications.
        /// </summary>
        public static IModification GetModification(this IProFormaDescriptor descriptor, ICoreInformationProvider infoProvider, IProteoformModificationLookup modificationLookup, string? info = null)
        {
            if (modificationLookup != null && modificationLookup.CanHandleDescriptor(descriptor))
            {
                // When the lookup claims the descriptor, only a Unimod ontology delta whose id
                // ends in a number after its last colon is accepted. "UNIMOD:35" gives Unimod 35.
                // Anything else the lookup claims throws without trying the built-in handling
                // below.
                if (modificationLookup.GetModification(descriptor) is IProteoformOntologyDelta ontology && ontology.EvidenceType == ProFormaEvidenceType.Unimod && int.TryParse(ontology.Id.Split(':').Last(), out int unimodId))
                {
                    return infoProvider.GetModification(new ModificationIdentifier("Unimod", unimodId));
                }
                else
                {
                    throw new ProFormaProteoformConversionException("Error parsing ProForma mod: " + descriptor.Value);
                }
            }

            switch (descriptor.Key)
            {
                case ProFormaKey.Identifier:
                    {
                        // RESID ids are read from the last four characters, so "RESID:AA0037"
                        // gives 37. A value shorter than four characters makes Substring throw. A
                        // RESID value whose tail is not numeric falls to the else branch, where
                        // the evidence switch throws NotSupportedException.
                        if (descriptor.EvidenceType == ProFormaEvidenceType.Resid && int.TryParse(descriptor.Value.Substring(descriptor.Value.Length - 4, 4), out int residId))
                        {
                            return infoProvider.GetModification(new ModificationIdentifier("RESID", residId));
                        }
                        else
                        {
                            // Only Unimod and PSI-MOD evidence are accepted on this path. Keys
                            // other than Identifier, Mass and Formula, such as Name, reach the
                            // final throw unless the lookup handled them.
                            string modificationSetId = descriptor.EvidenceType switch
                            {
                                ProFormaEvidenceType.Unimod => "Unimod",
                                ProFormaEvidenceType.PsiMod => "PSI-MOD",
                                    
                                _ => throw new NotSupportedException($"Modification set {descriptor.EvidenceType} not supported."),
                            };

                            // The id is the text after the last colon. "UNIMOD:21" gives 21, and
                            // "MOD:00046" gives 46 because leading zeros are dropped.
                            if (int.TryParse(descriptor.Value.Split(':').Last(), out int modId))
                            {
                                return infoProvider.GetModification(new ModificationIdentifier(modificationSetId, modId));
                            }
                            else
                            {
                                throw new ProFormaProteoformConversionException("Error parsing ProForma mod: " + descriptor.Value);
                            }
                        }
                    }
                case ProFormaKey.Mass:
                    // Signed values such as "+15.9949" or "-18.0106" parse to the delta. A parse
                    // failure breaks out to the final throw.
                    if (double.TryParse(descriptor.Value, out double mass))
                    {
                        return new CustomMassModification(mass, info);
                    }
                    break;
                case ProFormaKey.Formula:
                    return new CustomFormulaModification(ChemicalFormula.ParseString(descriptor.Value, infoProvider), info);
            }

            throw new ProFormaProteoformConversionException("Error parsing ProForma mod: " + descriptor.Value);
        }

        public static IList<IIndexedModification> GetIndexedModifications(this ProFormaTag tag, ICoreInformationProvider infoProvider, IProteoformModificationLookup modificationLookup = null)
        {
            // A tag maps to at most one modification. Extra descriptors in the same tag are not
            // applied.
            var mappedMods = new List<IIndexedModification>(tag.Descriptors.Count);
            var (info, descriptor) = GetTagDescriptors(tag.Descriptors);

            // A tag with only Info descriptors, or none usable, produces an empty list.
            if (descriptor != null)
            {
                var mod = GetModification(descriptor, infoProvider, modificationLookup, info);

                // This check runs after resolution, so a descriptor that cannot be resolved throws
                // before a range tag is reported.
                if (tag.ZeroBasedEndIndex != tag.ZeroBasedStartIndex)
                {
                    throw new ProFormaProteoformConversionException("Modifications with range indices are not supported.");
                }

                mappedMods.Add(new IndexedModification(mod, tag.ZeroBasedStartIndex));
            }

            return mappedMods;
        }

        // Picks the info text and the single descriptor to use for a tag, preferring identifiers, then formulas, then masses.
        private static (string info, ProFormaDescriptor descriptor) GetTagDescriptors(IList<ProFormaDescriptor> descriptors)
        {
            // Takes the value of the first Info descriptor, or null if the tag has none.
            string info = descriptors.FirstOrDefault(x => x.Key == ProFormaKey.Info)?.Value;

            // Descriptors [+79.966, Formula:HO3P, UNIMOD:21] pick UNIMOD:21 even though it comes
            // last. Name descriptors count as identifiers here.
            var identifier = descriptors.FirstOrDefault(x => x.Key == ProFormaKey.Identifier || x.Key == ProFormaKey.Name);
            if (identifier != null)
            {
                return (info, identifier);
            }

            var formula = descriptors.FirstOrDefault(x => x.Key == ProFormaKey.Formula);
            if (formula != null)
            {
                return (info, formula);
            }

            var mass = descriptors.FirstOrDefault(x => x.Key == ProFormaKey.Mass);
            if (mass != null)
            {
                return (info, mass);
            }

            // A null descriptor tells the caller that nothing can be resolved from this tag.
            return (info, null);
        }

        private static IList<IIndexedModification> GetIndexedModifications(this ProFormaTagGroup tagGroup, ICoreInformationProvider infoProvider, IProteoformModificationLookup modificationLookup = null)
        {
            var mappedMods = new List<IIndexedModification>(tagGroup.Members.Count);
            // The group itself is passed as the descriptor and resolved once. The same
            // modification object is shared by every member index, and a group with no members
            // returns an empty list.
            var mod = GetModification(tagGroup, infoProvider, modificationLookup);

            foreach (var nextDescriptor in tagGroup.Members)
            {
                if (nextDescriptor.ZeroBasedEndIndex != nextDescriptor.ZeroBasedStartIndex)
                {
                    throw new ProFormaProteoformConversionException("Modifications with range indices are not supported.");
                }

                mappedMods.Add(new IndexedModification(mod, nextDescriptor.ZeroBasedStartIndex));
            }

            return mappedMods;
        }

        /// <summary>
        /// Gets the associated residues for a sequence.
        /// </summary>
        /// <param name="infoProvider">The PTM information provider.</param>
        /// <returns>An array of residues.</returns>
        public static IResidue[] GetResidues(this IChemicalProteoform chemicalProteoform, ICoreInformationProvider infoProvider)
        {
            // Array position i holds the residue for sequence character i.
            var residueSet = new IResidue[chemicalProteoform.Sequence.Length];

            for (int i = 0; i < chemicalProteoform.Sequence.Length; i++)
            {
                var nextResidue = infoProvider.GetResidue(chemicalProteoform.Sequence[i]);
                residueSet[i] = nextResidue;
            }

            //Apply modifications
            if (chemicalProteoform.Modifications != null)
            {
                foreach (var nextMod in chemicalProteoform.Modifications)
                {
                    // Null or unresolvable entries are skipped. Two modifications at one index
                    // nest, with the second wrapping the already modified residue. An index
                    // outside the sequence throws IndexOutOfRangeException. Terminal modifications
                    // are not applied here.
                    if (nextMod != null && nextMod.TryGetModification(out var mod) && mod != null)
                    {
                        residueSet[nextMod.Index] = new ModifiedResidue(residueSet[nextMod.Index], mod);
                    }
                }
            }

            return residueSet;
        }

        /// <summary>
        /// Calculates the average monoisotopic mass of the isotopic distribution.
        /// </summary>
        /// <param name="distribution">The isotopic distribution.</param>
        /// <returns>The average mass.</returns>
        public static double GetAverageMass(this IIsotopicDistribution distribution)
        {
            // Intensity-weighted sum of the masses. Masses [1000, 1001] with intensities [0.6,
            // 0.4] give 1000.4. This is a weighted mean only when the intensities sum to one,
            // because no normalization happens here.
            double averageMass = 0;

            // Length bounds both the Masses and Intensities arrays.
            for (int i = 0; i < distribution.Length; i++)
            {
                averageMass += distribution.Masses[i] * distribution.Intensities[i];
            }

            return averageMass;
        }

        // Writes a mass delta with an explicit sign and full round-trip precision.
        private static string FormatSignedMass(double mass)
        {
            // "R" keeps round-trip precision and the invariant culture forces a period as the
            // decimal point. 15.9949 becomes "+15.9949", -18.0106 stays as written, and zero
            // becomes "+0".
            string text = mass.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
            return text.StartsWith("-") ? text : "+" + text;
        }

        private static ProFormaEvidenceType GetEvidenceType(IModificationIdentifier mod)
        {
            // "DeltaM" also maps to no evidence, so GetProFormaDescriptor needs such an identifier
            // to resolve to a custom mass or formula modification. Any unlisted set throws
            // NotSupportedException.
            return mod.ModificationSetId switch
            {
                "PSI-MOD" => ProFormaEvidenceType.PsiMod,
                "Unimod" => ProFormaEvidenceType.Unimod,
                "CustomFormula" or "CustomMass" or "DeltaM" => ProFormaEvidenceType.None,
                "RESID" => ProFormaEvidenceType.Resid,
                _ => throw new NotSupportedException("Modification set not supported.")
            };
        }

        #endregion
    }
}
