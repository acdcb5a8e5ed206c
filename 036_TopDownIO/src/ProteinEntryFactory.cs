/*
 * Turns parsed FASTA records and UniProt entries into protein entries with checked sequences. Both
 * paths may put an M in front of a sequence that lacks one, and the returned offset then moves
 * every 1-based UniProt position when CreateFeatures turns it into a 0-based index. The UniProt
 * path first builds the canonical isoform and its features. Each alternative isoform then rebuilds
 * its sequence from the unprefixed displayed sequence, keeps the canonical features that end
 * before its first splice, and shifts them to its own offset. Features that can't be placed or
 * mapped become FeatureErrors strings, while bad sequences and isoforms throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.Biochemistry;
using TopDown.IO.UniProt;
using TopDown.Proteomics;

namespace TopDown.IO
{
    /// <summary>
    /// Builds protein entries from parsed FASTA records and UniProt entries. Feature positions
    /// become 0-based inclusive indexes; features that cannot be placed or mapped are left out and
    /// reported in the info's FeatureErrors.
    /// </summary>
    public static class ProteinEntryFactory
    {
        /// <summary>
        /// One entry with one canonical isoform and no features. A header without a
        /// "xx|ACCESSION|" part takes the first word of its description as accession.
        /// </summary>
        public static IProteinEntryInfo Create(FastaSequenceEntry entry, bool ensureInitialMethionine)
        {
            string accession = entry.AccessionNumber ?? entry.Description.Split(' ', 2)[0];
            // FASTA entries carry no features, so the offset from a prefixed M is not needed and
            // is discarded.
            string sequence = EnsureInitialMethionine(entry.Sequence, ensureInitialMethionine, out _);

            // Without an information provider, only emptiness and upper-case ASCII letters are
            // checked, so a letter unknown to the core information still passes here.
            ValidateSequence(accession, sequence);

            var proteinEntry = new ProteinEntry(accession, null, entry.Description);
            var isoform = (ProteinIsoform)proteinEntry.CreateIsoform(accession, entry.Description, sequence);
            isoform.IsCanonical = true;
            isoform.Features = new List<IProteinFeature>();

            return new ProteinEntryInfo(proteinEntry, new List<string>());
        }

        /// <summary>
        /// One entry with the displayed sequence as canonical isoform, plus one isoform per
        /// described alternative isoform, built by applying its splice features. Residues are
        /// checked against the information provider; modified residues are mapped by the mapper.
        /// </summary>
        public static IProteinEntryInfo Create(UniProtEntry entry, ICoreInformationProvider informationProvider, IUniprotModificationMapper mapper, bool ensureInitialMethionine)
        {
            // Falls back to the entry name when the entry lists no accession.
            string accession = entry.AccessionNumbers.FirstOrDefault() ?? entry.Id;
            string description = entry.RecommendedName?.Full;
            // Genes whose Names is null add nothing, so the gene name is the first name found
            // across all genes, or null when there is none.
            string geneName = entry.Genes.SelectMany(x => x.Names ?? new List<UniProtName>()).FirstOrDefault()?.Full;
            var featureErrors = new List<string>();

            var proteinEntry = new ProteinEntry(accession, geneName, description, entry.TaxonId);

            string sequence = EnsureInitialMethionine(entry.Sequence, ensureInitialMethionine, out int offset);
            ValidateSequence(accession, sequence, informationProvider);

            var canonical = (ProteinIsoform)proteinEntry.CreateIsoform(accession, description, sequence);
            canonical.IsCanonical = true;
            // Features are placed against the possibly prefixed sequence, so the offset is passed
            // on: with an added M, a UniProt position 5 becomes index 5.
            var features = CreateFeatures(entry, sequence, offset, mapper, featureErrors);
            canonical.Features = features;

            // Only splice features with an id can be named by an isoform. ToDictionary throws on
            // two splice features with the same id.
            var splices = entry.Features.Where(x => x.Type == UniprotFeatureType.VarSeq && x.Id != null).ToDictionary(x => x.Id);

            // Isoforms without feature ids are skipped. This also guarantees that changes is never
            // empty in CreateAlternateIsoform, which its Min call relies on.
            foreach (var isoform in entry.Isoforms.Where(x => x.FeatureIds.Count > 0))
            {
                // The raw entry.Sequence is passed, not the prefixed one, because splice positions
                // count from the displayed sequence. Each isoform decides about its own M.
                var alternate = CreateAlternateIsoform(proteinEntry, isoform, description, entry.Sequence, splices, ensureInitialMethionine, informationProvider, features, offset);
                if (alternate != null)
                {
                    proteinEntry.Isoforms.Add(alternate);
                }
            }

            return new ProteinEntryInfo(proteinEntry, featureErrors);
        }

        /// <summary>
        /// Applies the isoform's splice features to the displayed sequence, last first, so earlier
        /// positions stay valid. The isoform keeps the features that end before its first change.
        /// </summary>
        private static ProteinIsoform CreateAlternateIsoform(ProteinEntry proteinEntry, UniProtIsoform isoform, string description, string displayedSequence,
            IDictionary<string, UniProtFeature> splices, bool ensureInitialMethionine, ICoreInformationProvider informationProvider, IReadOnlyCollection<IProteinFeature> canonicalFeatures, int canonicalOffset)
        {
            var changes = new List<UniProtFeature>();
            foreach (string id in isoform.FeatureIds)
            {
                if (!splices.TryGetValue(id, out var splice))
                {
                    // An isoform that names a splice id the entry doesn't define can't be built,
                    // so the whole entry fails rather than yielding a partial isoform.
                    throw new InvalidIsoformException(new ProteinIsoform(isoform.Id, proteinEntry, description, displayedSequence) { IsAlternateIsoform = true });
                }

                changes.Add(splice);
            }

            string sequence = displayedSequence;
            // Changes are applied from the highest start down, so a change that alters the length
            // never moves the positions of changes still to come.
            foreach (var change in changes.OrderByDescending(x => x.StartPosition))
            {
                int start = change.StartPosition - 1;
                int length = change.EndPosition - change.StartPosition + 1;

                // Rejects a change that lies outside the current sequence or whose Original text
                // doesn't match there. A null Original skips the text check.
                if (start < 0 || start + length > sequence.Length || (change.Original != null && sequence.Substring(start, length) != change.Original))
                {
                    throw new InvalidIsoformException(new ProteinIsoform(isoform.Id, proteinEntry, description, sequence) { IsAlternateIsoform = true });
                }

                // A null Variation deletes the range. For example, "MABCDE" with positions 2-3
                // replaced by "X" gives start 1, length 2 and "MXDE".
                sequence = sequence.Substring(0, start) + (change.Variation ?? string.Empty) + sequence.Substring(start + length);
            }

            // The spliced sequence may start differently from the canonical one, so its M prefix,
            // and with it its offset, can differ from canonicalOffset.
            sequence = EnsureInitialMethionine(sequence, ensureInitialMethionine, out int offset);
            ValidateSequence(isoform.Id, sequence, informationProvider);

            // Converts the first splice position to a 0-based index in the canonical, possibly
            // prefixed, sequence, the same space the canonical features' EndIndex uses.
            int firstChange = changes.Min(x => x.StartPosition) - 1 + canonicalOffset;
            var alternate = new ProteinIsoform(isoform.Id, proteinEntry, description, sequence)
            {
                IsAlternateIsoform = true,
                Features = canonicalFeatures.Where(x => x.EndIndex < firstChange).Select(x => offset == canonicalOffset ? x : x.ShiftRight(offset - canonicalOffset)).ToList()
            };

            return alternate;
        }

        private static List<IProteinFeature> CreateFeatures(UniProtEntry entry, string sequence, int offset, IUniprotModificationMapper mapper, ICollection<string> featureErrors)
        {
            var features = new List<IProteinFeature>();

            foreach (var feature in entry.Features)
            {
                // Converts 1-based UniProt positions to 0-based inclusive indexes, shifted by one
                // when an M was added. For example, 10-12 with offset 1 gives 10-12.
                int start = feature.StartPosition - 1 + offset;
                int end = feature.EndPosition - 1 + offset;
                // A feature counts as placed only if its whole range lies inside the sequence and
                // does not run backwards.
                bool placed = start >= 0 && end >= start && end < sequence.Length;

                switch (feature.Type)
                {
                    case UniprotFeatureType.ModRes:
                        if (!placed)
                        {
                            featureErrors.Add(FormatError("Modified residue", feature));
                        }
                        else if (mapper != null && mapper.TryGetModification(feature.Description, out IModificationIdentifier modification))
                        {
                            var ptm = ProteinFeature.CreatePtm(start, modification);
                            ptm.FeatureId = feature.Id;
                            ptm.Description = feature.Description;
                            features.Add(ptm);
                        }
                        else
                        {
                            featureErrors.Add($"Unknown modification '{feature.Description}' at position {feature.StartPosition}.");
                        }
                        break;
                    case UniprotFeatureType.DisulfId:
                        if (placed)
                        {
                            // A disulfide bond spans its start and end indexes, which are the two
                            // linked cysteines.
                            features.Add(ProteinFeature.CreateDisulfideBond(start, end, "disulfide bond", feature.Description));
                        }
                        else
                        {
                            featureErrors.Add(FormatError("Disulfide bond", feature));
                        }
                        break;
                    case UniprotFeatureType.Signal:
                    case UniprotFeatureType.Propep:
                    case UniprotFeatureType.Transit:
                    case UniprotFeatureType.Chain:
                    case UniprotFeatureType.Peptide:
                        if (placed)
                        {
                            var range = ProteinFeature.CreateRangeProteinFeature(start, end, GetRangeType(feature.Type), feature.Type.ToString(), feature.Description);
                            range.FeatureId = feature.Id;
                            features.Add(range);
                        }
                        else
                        {
                            featureErrors.Add(FormatError(feature.Type.ToString(), feature));
                        }
                        break;
                    // Feature types without a case here, including VarSeq, are skipped without an
                    // error; splices are used only for isoforms.
                    case UniprotFeatureType.Variant:
                        if (!placed || feature.Variation == null)
                        {
                            featureErrors.Add(FormatError("Sequence variant", feature));
                        }
                        else if (feature.Variation.Length == 1 && start == end)
                        {
                            var snp = ProteinFeature.CreateSnp(start, feature.Variation);
                            snp.FeatureId = feature.Id;
                            features.Add(snp);
                        }
                        else if (feature.Variation.Length != end - start + 1)
                        {
                            var indel = ProteinFeature.CreateInDel(start, end, feature.Variation);
                            indel.FeatureId = feature.Id;
                            features.Add(indel);
                        }
                        else
                        {
                            // The remaining case is a replacement of the same length over more
                            // than one residue.
                            features.Add(ProteinFeature.CreateVariant(feature.Id, start, end, feature.Variation));
                        }
                        break;
                }
            }

            return features;
        }

        private static ProteinFeatureType GetRangeType(UniprotFeatureType type)
        {
            switch (type)
            {
                case UniprotFeatureType.Signal:
                    return ProteinFeatureType.Signal;
                case UniprotFeatureType.Propep:
                    return ProteinFeatureType.Propep;
                case UniprotFeatureType.Transit:
                    return ProteinFeatureType.Transit;
                case UniprotFeatureType.Chain:
                    return ProteinFeatureType.Chain;
                // Reached only for Peptide, since CreateFeatures calls this just for the five
                // range types.
                default:
                    return ProteinFeatureType.Peptide;
            }
        }

        private static string FormatError(string kind, UniProtFeature feature)
        {
            return $"{kind} '{feature.Description}' at {feature.StartPosition}-{feature.EndPosition} is outside the sequence.";
        }

        private static string EnsureInitialMethionine(string sequence, bool ensureInitialMethionine, out int offset)
        {
            offset = 0;

            // A null or empty sequence is returned unchanged with offset 0, and ValidateSequence
            // then rejects it.
            if (ensureInitialMethionine && !string.IsNullOrEmpty(sequence) && sequence[0] != 'M')
            {
                offset = 1;
                return "M" + sequence;
            }

            return sequence;
        }

        private static void ValidateSequence(string accession, string sequence, ICoreInformationProvider informationProvider = null)
        {
            if (string.IsNullOrEmpty(sequence))
            {
                throw new InvalidSequenceException($"Entry '{accession}' has no sequence.");
            }

            // Each distinct residue is checked once, so a long sequence costs one provider lookup
            // per residue kind.
            foreach (char residue in sequence.Distinct())
            {
                // Only 'A' to 'Z' pass, so lower-case letters, digits, '*' and '-' are rejected.
                if (!char.IsAsciiLetterUpper(residue))
                {
                    throw new InvalidSequenceException($"Entry '{accession}' has invalid residue '{residue}'.");
                }

                if (informationProvider != null)
                {
                    // The provider signals an unknown residue by throwing a TopDownException,
                    // which is turned into an UnknownResidException naming the entry.
                    try
                    {
                        informationProvider.GetResidue(residue);
                    }
                    catch (TopDownException)
                    {
                        throw new UnknownResidException($"Entry '{accession}' has unknown residue '{residue}'.");
                    }
                }
            }
        }
    }
}
