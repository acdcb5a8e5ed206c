/*
 * Static helpers for proteomics bookkeeping: m/z and mass conversion, mass error in daltons and
 * ppm, index conversions between sequence and fragment positions, and arithmetic on paired
 * monoisotopic and average masses. CreateHashFromModifications and CreateModificationsFromHash
 * share one text layout, 'SetID:value@Index' entries joined by '|', so a modification set can be
 * stored as a string and rebuilt later. The m/z conversions pass straight through to
 * TopDownProteomics.Utility. Nothing here keeps state, so the methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using TopDown.Biochemistry;
using TopDown.MassSpectrometry;
using TopDown.Proteomics;
using TopDown.Search;
using TopDown.SpectralProcessing;
using TopDownProteomics;
using TopDownProteomics.Biochemistry;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Proteomics;
using Utility = TopDownProteomics.Utility;

namespace TopDown.Tools
{
    public static class ProteomicsUtility
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Obsolete("Use ConvertMzToMass(double, int, double) instead.")]
        public static double ConvertMzToMass(double mz, int charge, bool positiveCharge)
        {
            // Forwards to the library overload that takes a charge-sign flag rather than a carrier
            // mass.
            return Utility.ConvertMzToMass(mz, charge, positiveCharge);
        }

        /// <summary>
        /// The default carrier 1.007276466 is the proton mass in daltons, so by default the charge
        /// is assumed to come from protons.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double ConvertMzToMass(double mz, int charge,
            double chargeCarrier = 1.007276466) =>
            Utility.ConvertMzToMass(mz, charge, chargeCarrier);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Obsolete("Use ConvertMassToMz(double, int, double) instead.")]
        public static double ConvertMassToMz(double mass, int charge, bool positiveCharge)
        {
            return Utility.ConvertMassToMz(mass, charge, positiveCharge);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double ConvertMassToMz(double mass, int charge,
            double chargeCarrier = 1.007276466) =>
            Utility.ConvertMassToMz(mass, charge, chargeCarrier);

        /// <summary>
        /// Solves the m/z relation for charge and returns it unrounded: mass 1000 at m/z
        /// 501.007276466 gives 1000 / 500 = 2. In negative mode the proton mass is added instead of
        /// subtracted.
        /// </summary>
        public static double FindCharge(double mass, double mz, bool isPositiveCharge = true)
        {
            if (isPositiveCharge)
            {
                return (mass) / (mz - 1.007276466);
            }
            else
            {
                return (mass) / (mz + 1.007276466);
            }
        }

        public static MassDifference GetMassDifference(double theoreticalMass, double observedMass)
        {
            var difference = observedMass - theoreticalMass;
            // The second value is the error in ppm of the theoretical mass. For theoretical 1000
            // and observed 1000.01 it is 0.01 Da and 10 ppm. A theoretical mass of 0 yields an
            // infinite or NaN ppm rather than an exception.
            return new MassDifference(difference, difference * 1e6 / theoreticalMass);
        }

        /// <summary>
        /// Gets a string hash from modifications based on their modification IDs.
        /// Return format is 'SetID:ID@Index|SetID:ID@Index'.
        /// </summary>
        public static string CreateHashFromModifications(IEnumerable<IIndexedModificationIdentifier> modifications)
        {
            if (modifications != null)
            {
                var indexedMods = modifications.ToArray();
                // The copy is sorted so that the same set of modifications gives the same string
                // whatever order it arrives in.
                Array.Sort(indexedMods);

                var sb = new StringBuilder();
                for (int i = 0; i < indexedMods.Length; i++)
                {
                    var currentMod = indexedMods[i];
                    // Custom mass modifications are written as their monoisotopic delta mass, and
                    // custom formula modifications as their formula text. All others are written
                    // as their numeric modification ID.
                    if (currentMod.TryGetModification(out var identifiedMod) && identifiedMod is CustomMassModification customModification)
                        sb.Append($"{currentMod.ModificationSetId}:{customModification.GetDeltaMass(MassType.Monoisotopic)}@{currentMod.Index}");
                    else if (currentMod.TryGetModification(out identifiedMod) && identifiedMod is CustomFormulaModification customFormulaModification)
                        sb.Append($"{currentMod.ModificationSetId}:{ChemistryUtility.GetChemicalFormulaString(customFormulaModification.CustomFormula)}@{currentMod.Index}");
                    else
                        sb.Append($"{currentMod.ModificationSetId}:{currentMod.ModificationId}@{currentMod.Index}");

                    // The separator goes only between entries, so an empty collection gives an
                    // empty string, just as null does.
                    if (i != indexedMods.Length - 1)
                    {
                        sb.Append("|");
                    }
                }

                return sb.ToString();
            }
            else
            {
                return string.Empty;
            }
        }
        
        public static IEnumerable<IIndexedModificationIdentifier> CreateModificationsFromHash(string hashCode, IElementProvider elementProvider = null)
        {
            // Null or empty text decodes to no modifications.
            if (string.IsNullOrEmpty(hashCode))
            {
                return Enumerable.Empty<IIndexedModificationIdentifier>();
            }
            
            var indexedMods = new List<IIndexedModificationIdentifier>();
            
            var hashes = hashCode.Split('|');

            for (int i = 0; i < hashes.Length; i++)
            {
                // Each entry is split at its first ':' and first '@'. "X:5@12" gives set "X",
                // value "5" and index 12. An entry lacking either character makes Substring or
                // Convert throw.
                var parseIndex = hashes[i].IndexOf(":", StringComparison.Ordinal);
                var atIndex = hashes[i].IndexOf("@", StringComparison.Ordinal);
                
                var index = Convert.ToInt32(hashes[i].Substring(atIndex + 1));
                
                var type = hashes[i].Substring(0, parseIndex);
                var value = hashes[i].Substring(parseIndex + 1, atIndex - parseIndex - 1);

                // Custom formula entries hold the formula text, parsed with the element provider.
                // For other set IDs the value is cast to an int identifier, which truncates any
                // fraction.
                IModificationIdentifier modification = type switch
                {
                    "CustomFormula" => new CustomFormulaModification(ChemicalFormula.ParseString(value.AsSpan(), elementProvider)),
                    "CustomMass" => new CustomMassModification(Convert.ToDouble(value), null, null),
                    "DeltaM" => new DeltaMModification(Convert.ToDouble(value)),
                    _ => new ModificationIdentifier(type, (int)Convert.ToDouble(value))
                };

                // Every rebuilt modification gets the same fixed third argument, 1.0, whatever the
                // hash held.
                var indexedMod = new IndexedModificationIdentifier(modification, index, 1.0);

                indexedMods.Add(indexedMod);
            }

            return indexedMods;
        }

        /// <summary>
        /// For a sequence of length 10 and index 3, the N-terminal ion number is 4 and the
        /// C-terminal one is 7.
        /// </summary>
        public static int ConvertSequenceIndexToIonNumber(int sequenceIndex, int sequenceLength, Terminus terminus)
        {
            return terminus == Terminus.N ? sequenceIndex + 1 : sequenceLength - sequenceIndex;
        }

        /// <summary>
        /// On the N terminus the cleavage index is one past the sequence index; on the C terminus
        /// the two are equal. ConvertCleavageIndexToSequenceIndex undoes this mapping.
        /// </summary>
        public static int ConvertSequenceIndexToCleavageIndex(int sequenceIndex, Terminus terminus)
        {
            return terminus == Terminus.N ? sequenceIndex + 1 : sequenceIndex;
        }

        public static int ConvertCleavageIndexToSequenceIndex(int cleavageIndex, Terminus terminus)
        {
            return terminus == Terminus.N ? cleavageIndex - 1 : cleavageIndex;
        }

        public static void SortByMass(this List<IInferredNeutralMass> neutralMasses)
        {
            // Sorts in place in ascending order of mass.
            neutralMasses.Sort((x, y) => x.Mass.CompareTo(y.Mass));
        }

        public static void Sort(this List<IResidue> aminoAcids, MassType massType)
        {
            // The mass type chosen picks which of the two masses sets the ascending order.
            aminoAcids.Sort((x, y) => x.GetMass(massType).CompareTo(y.GetMass(massType)));
        }

        public static void Sort(this List<IDualMass> dualMasses, MassType massType)
        {
            dualMasses.Sort((x, y) => x.GetMass(massType).CompareTo(y.GetMass(massType)));
        }

        /// <summary>
        /// Parses an UniProtKB isoform accession number for its entry accession by removing the isoform suffix after the dash.
        /// </summary>
        /// <param name="isoformAccession">UniProtKB isoform accession number.</param>
        /// <returns></returns>
        /// <example>Input: Q12345-1 Output: Q12345</example>
        /// <seealso href="https://www.uniprot.org/help/accession_numbers"/>
        /// <seealso href="https://www.uniprot.org/help/isoform_ids"/>
        public static string GetUniProtEntryAccession(string isoformAccession)
        {
            if (isoformAccession == null)
            {
                throw new ArgumentNullException(nameof(isoformAccession));
            }

            // Only the text before the first dash is kept, so anything after it, including further
            // dashes, is dropped.
            if (!isoformAccession.Contains("-"))
            {
                return isoformAccession;
            }

            int length = isoformAccession.IndexOf("-", StringComparison.Ordinal);
            return isoformAccession.Substring(0, length);
        }

        public static IDualMass Add(this IDualMass dualMass1, IDualMass dualMass2)
        {
            // Monoisotopic and average masses are summed separately and paired again in a new
            // MassPair.
            var monoMass = dualMass1.GetMass(MassType.Monoisotopic) + dualMass2.GetMass(MassType.Monoisotopic);
            var averageMass = dualMass1.GetMass(MassType.Average) + dualMass2.GetMass(MassType.Average);

            return new MassPair(monoMass, averageMass);
        }

        public static IDualMass Subtract(this IDualMass dualMass1, IDualMass dualMass2)
        {
            var monoMass = dualMass1.GetMass(MassType.Monoisotopic) - dualMass2.GetMass(MassType.Monoisotopic);
            var averageMass = dualMass1.GetMass(MassType.Average) - dualMass2.GetMass(MassType.Average);

            return new MassPair(monoMass, averageMass);
        }

        /// <summary>
        /// The second operand only needs to be IHasMass, but it must still answer for both mass
        /// types.
        /// </summary>
        public static IDualMass Subtract(this IDualMass mass1, IHasMass mass2)
        {
            var monoMass = mass1.GetMass(MassType.Monoisotopic) - mass2.GetMass(MassType.Monoisotopic);
            var averageMass = mass1.GetMass(MassType.Average) - mass2.GetMass(MassType.Average);

            return new MassPair(monoMass, averageMass);
        }

        public static int GetProteoformCount(ICandidateIsoformSequence sequence, int nTerminalModificationCount = 0, int cTerminalModificationCount = 0)
        {
            int count = 1;

            if (sequence.PossibleModifications != null)
            {
                // Possible modifications are counted per residue index. Several candidates at one
                // index are alternatives, not a combination.
                var indices = new Dictionary<int, int>();
                
                foreach (IProteinFeature mod in sequence.PossibleModifications)
                {
                    if (indices.ContainsKey(mod.Index))
                        indices[mod.Index] += 1;
                    
                    else
                        indices[mod.Index] = 1;
                }

                foreach (var kvp in indices)
                {
                    // An index with k candidates allows k + 1 states: unmodified or one of the k.
                    // Two candidates at index 5 and one at index 9 give 3 × 2 = 6.
                    count *= (kvp.Value + 1);
                }
            }

            // Each terminus adds one more choice on top of its modifications. With the 6 above and
            // one N-terminal modification, the count is 6 × 2 × 1 = 12. A sequence with no
            // possible modifications counts as 1 before the terminal factors.
            return count * (nTerminalModificationCount + 1) * (cTerminalModificationCount + 1);
        }

        public static double GetAveragineScaledIntensity(double maxIntensity, double scalingFactor, double yScale)
        {
            // A maxIntensity of 0 gives an infinite or NaN result rather than an exception.
            return scalingFactor * yScale / maxIntensity;
        }

        public static string GetFragmentIonName(IIonType ionType, int fragmentLength)
        {
            // The fragment length goes after the first character of the short name, and any
            // remaining characters follow it: short name "ab" with length 7 gives "a7b". A
            // one-character name gives just that character and the length.
            return $"{ionType.ShortName[0]}{fragmentLength}{(ionType.ShortName.Length <= 1 ? null : ionType.ShortName[1..])}";
        }
    }
}
