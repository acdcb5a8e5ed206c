/*
 * Expands each isoform candidate of a protein entry into protein forms and passes genes and forms
 * to an IGeneSubmitter. For each candidate the loader drops unwanted candidates and copies the
 * candidate's possible modifications into a private SequenceFeatures. It prunes those features by
 * mass and by modification filters, and can digest the sequence into peptides. Each piece then
 * goes through initial-methionine expansion, optional terminal-modification expansion and shotgun
 * annotation. Every resulting form is converted and queued under the gene id of the most recent
 * gene insert, so a gene insert must come before the forms that reference it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.Biochemistry;
using TopDown.Interfaces;
using TopDown.IO;
using TopDown.Proteomics;
using TopDown.Digestion;
using TopDown.Tools;

namespace TopDown.Database
{
    /// <summary>
    /// Has no fields; each call builds its own expander and digestor, so one instance can be reused
    /// across entries.
    /// </summary>
    public class DatabaseLoader
    {
        /// <summary>
        /// Makes only the InsertOnSubmit calls on geneSubmitter and never calls Submit itself.
        /// minimumMass, maximumMass and maximumMissCleavages matter only when cleavageRule is
        /// non-null; with the null default each candidate is processed as one whole sequence.
        /// </summary>
        public void LoadShotgunAnnotatedEntry(ProteinEntry entry, IGeneSubmitter geneSubmitter, ICoreInformationProvider infoProvider, IEnumerable<TerminalModification> terminalModifications = null, bool includeSnps = false, bool includePtms = true, ICollection<int> residsToConsider = null, ICollection<int> residsToExclude = null, bool includeEndogenousCleavages = true, int maxFeatures = 13, bool includeOneOfEachFeature = true, int molecularWeightCutOff = 70000, CleavageRule cleavageRule = null, int maximumMissCleavages = 4, Double minimumMass = 500, double maximumMass = 10000)
        {
            var expander = new ProteinFormExpander();
            // Masses are computed as monoisotopic, the same mass type used for the
            // molecularWeightCutOff check below.
            var digestor = new ProteinDigestor(infoProvider, MassType.Monoisotopic);

            foreach (var isoform in entry.Isoforms)
            {
                // Reset for each isoform, so a variant candidate never reuses a gene id from a
                // different isoform.
                int geneId = -1;
 
                // The check runs per isoform inside the loop. If a later isoform has no
                // candidates, the exception comes after forms of earlier isoforms have already
                // been passed to the submitter.
                if (isoform.CandidateIsoformSequences == null || isoform.CandidateIsoformSequences.Count == 0)
                {
                    throw new Exception("You must populate the candidates before calling this method.");
                }

                foreach (var candidate in isoform.CandidateIsoformSequences)
                {
                    // skip if we don't want endogenous cleavages and it contains one
                    if (!includeEndogenousCleavages && candidate.ContainsEndogenousCleavage)
                    {
                        continue;
                    }

                    // skip if we don't want SNPs and it contains one
                    if (!includeSnps && candidate.ContainsSequenceVariant)
                    {
                        continue;
                    }

                    // Wrapping copies the candidate's possible modifications into a new list, so
                    // the Clear and RemoveAll filters below change only this copy.
                    var isoformSequence = new SequenceFeatures(candidate);
                    //remove features if too big
                    if (candidate.GetMinimumMass(MassType.Monoisotopic) >= molecularWeightCutOff)
                    {
                        isoformSequence.Features.Clear();
                    }

                    // apply general modification filter
                    if (!includePtms)
                    {
                        isoformSequence.Features.RemoveAll(x => x.Type == TopDown.Proteomics.ProteinFeatureType.ModifiedResidue);
                    }

                    // apply modification filters
                    if (residsToConsider != null)
                    {
                        isoformSequence.Features.RemoveAll(x => x.Type == TopDown.Proteomics.ProteinFeatureType.ModifiedResidue && ((IModificationIdentifier)x).ModificationSetId == "RESID" && !residsToConsider.Contains(((IModificationIdentifier)x).ModificationId));
                    }

                    // Runs after the residsToConsider filter, so a RESID id survives only if it is
                    // in the consider list (when one is given) and absent from the exclude list.
                    if (residsToExclude != null)
                    {
                        isoformSequence.Features.RemoveAll(x => x.Type == TopDown.Proteomics.ProteinFeatureType.ModifiedResidue && ((IModificationIdentifier)x).ModificationSetId == "RESID" 
                            && residsToExclude.Contains(Convert.ToInt32(((IModificationIdentifier)x).ModificationId)));
                    }

                    IEnumerable<ISequenceFeatures> sequenceFeaturesToProcess;

                    // With a rule, the digestor gets the sequence and the pruned features, and
                    // each returned peptide is rewrapped with the candidate's names and
                    // descriptions. The List runs the digestion once, so the loop below does not
                    // repeat it.
                    if (cleavageRule != null)
                    {
                        sequenceFeaturesToProcess = new List<ISequenceFeatures>(digestor.DigestProtein(isoformSequence.Sequence, cleavageRule, isoformSequence.Features, maximumMissCleavages, minimumMass, maximumMass).Select(x => new SequenceFeatures(x, candidate)));
                    }
                    else
                    {
                        sequenceFeaturesToProcess = new[] { isoformSequence };
                    }

                    // Reset per candidate, so each candidate without a sequence variant gets its
                    // own gene insert on its first piece.
                    bool geneInsertedForCandidate = false;
                    foreach (var sequenceFeatures in sequenceFeaturesToProcess)
                    {
                        var fasta = GetFullDescription(candidate);

                        // The first piece of the first processed candidate in an isoform always
                        // inserts a gene. After that, a candidate without a sequence variant
                        // inserts once, while a variant candidate reuses the last inserted id.
                        // Example with includeSnps set: candidates A (canonical), B (SNP) and C
                        // (canonical), each cut into three peptides, insert genes for A and C
                        // only, and B's forms go under A's id. A candidate that yields no pieces
                        // inserts no gene.
                        if (geneId < 0 || (!candidate.ContainsSequenceVariant && !geneInsertedForCandidate))
                        {
                            geneId = geneSubmitter.InsertGeneOnSubmit(candidate.Isoform.AccessionNumber, fasta, candidate.Isoform.Sequence);
                            geneInsertedForCandidate = true;
                        }
                        // Methionine-cleavage variants come first, then each gets
                        // terminal-modification variants, and each result is shotgun annotated
                        // with maxFeatures and includeOneOfEachFeature passed through.
                        var toShotgunAnnotate = expander.ExpandInitialMethionineCleavage(sequenceFeatures);
                        if (terminalModifications != null)
                        {
                            toShotgunAnnotate = expander.ExpandTerminalModifications(toShotgunAnnotate, terminalModifications);
                        }

                        foreach (var sd in toShotgunAnnotate)
                        {
                            foreach (var se in expander.ShotgunAnnotate(sd, maxFeatures, includeOneOfEachFeature))
                            {
                                // Every form is queued under geneId with the candidate's header,
                                // not a per-peptide one.
                                var proteinForm = TopDownDataSource.ConvertProteinEntryToProteinForm(se, infoProvider, geneSubmitter);
                                geneSubmitter.InsertProteinFormOnSubmit(geneId, fasta, proteinForm);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds "&gt;GeneName, Accession; ", then optional fragments joined by ", " and followed
        /// by " in ", then the entry description. Example: gene ABC, accession ACC1 of an alternate
        /// isoform described as "2", with a cleavage of OriginalType Chain, no description, indices
        /// 0 to 21, and entry description Kinase gives "&gt;ABC, ACC1; Alt Splice Form 2, Chain
        /// [1-22] in Kinase". Without fragments, the null argument formats as empty: "&gt;ABC,
        /// ACC1; Kinase".
        /// </summary>
        private string GetFullDescription(ICandidateIsoformSequence candidate)
        {
            var descriptionFragments = new List<string>();
 
            if (candidate.Isoform.IsAlternateIsoform)
            {
                descriptionFragments.Add(string.Format("Alt Splice Form {0}", candidate.Isoform.Description));
            }

            if (candidate.AppliedSequenceFeatures != null && candidate.ContainsEndogenousCleavage)
            {
                // SingleOrDefault throws if more than one endogenous cleavage feature is applied,
                // and returns null when there is none, which skips the fragment.
                IProteinFeature cleavage = candidate.AppliedSequenceFeatures.SingleOrDefault(x => x.Type == TopDown.Proteomics.ProteinFeatureType.EndogenousCleavage);
                if (cleavage != null)
                {
                    // Indices are shown one-based, so start 0 and end 21 appear as [1-22].
                    descriptionFragments.Add(string.Format("{0}{1} [{2}-{3}]",
                        cleavage.OriginalType,
                        string.IsNullOrEmpty(cleavage.Description) ? null : string.Format(" ({0})", cleavage.Description),
                        cleavage.StartIndex + 1,
                        cleavage.EndIndex + 1));
                }
            }

            string processedDescription = descriptionFragments.Count > 0 ? string.Join(", ", descriptionFragments) + " in " : null;

            var fasta = String.Format(">{0}, {1}; {2}{3}",
                candidate.Isoform.ProteinEntry.GeneName, candidate.Isoform.AccessionNumber, processedDescription,
                candidate.Isoform.ProteinEntry.Description);

            return fasta;
        }

        /// <summary>
        /// ISequenceFeatures carrier handed to the expander. Each instance owns a mutable Features
        /// list, and its description parts supply the header returned by GetFullDescription.
        /// </summary>
        private class SequenceFeatures : ISequenceFeatures
        {
 
            /// <summary>
            /// Runs the candidate constructor first, then overwrites the sequence and terminus
            /// flags with the peptide's values and replaces the feature list with a copy of the
            /// peptide's features. Description fragments added by the chained constructor remain.
            /// </summary>
            public SequenceFeatures(IPeptide peptide, ICandidateIsoformSequence candidate) : this(candidate)
            {
                Sequence = peptide.Sequence;
                IsModified = candidate.ContainsSequenceVariant;
                IsAlternateIsoform = candidate.Isoform.IsAlternateIsoform;
                ContainsNTerminus = peptide.ContainsNTerminus;
                ContainsCTerminus = peptide.ContainsCTerminus;
                UniProtId = candidate.Isoform.ProteinEntry.GeneName;
                AccessionNumber = candidate.Isoform.AccessionNumber;
                BaseDescription = candidate.Isoform.ProteinEntry.Description;
                if (!string.IsNullOrEmpty(peptide.Description))
                {
                    AddDescriptionFragment(string.Format("Alt Splice Form {0}", candidate.Isoform.Description));
                }
                Features = new List<IProteinFeature>(peptide.Features);
            }


            public SequenceFeatures(ICandidateIsoformSequence candidate)
            {
                Sequence = candidate.Sequence;
                IsModified = candidate.ContainsSequenceVariant;
                IsAlternateIsoform = candidate.Isoform.IsAlternateIsoform;
                ContainsNTerminus = candidate.ContainsNTerminus;
                ContainsCTerminus = candidate.ContainsCTerminus;
                UniProtId = candidate.Isoform.ProteinEntry.GeneName;
                AccessionNumber = candidate.Isoform.AccessionNumber;
                BaseDescription = candidate.Isoform.ProteinEntry.Description;
                AddDescriptionFragments(candidate);
                Features = new List<IProteinFeature>(candidate.PossibleModifications);
            }

            /// <summary>
            /// Uses the same fragment rules as the outer GetFullDescription. The fragments are
            /// stored in DescriptionFragments, where later AddDescriptionFragment calls can append
            /// more.
            /// </summary>
            private void AddDescriptionFragments(ICandidateIsoformSequence candidate)
            {
                if (candidate.Isoform.IsAlternateIsoform)
                {
                    AddDescriptionFragment(string.Format("Alt Splice Form {0}", candidate.Isoform.Description));
                }

                if (candidate.AppliedSequenceFeatures != null && candidate.ContainsEndogenousCleavage)
                {
                    IProteinFeature cleavage = candidate.AppliedSequenceFeatures.SingleOrDefault(x => x.Type == TopDown.Proteomics.ProteinFeatureType.EndogenousCleavage);
                    if (cleavage != null)
                    {
                        AddDescriptionFragment(string.Format("{0}{1} [{2}-{3}]",
                        cleavage.OriginalType,
                        string.IsNullOrEmpty(cleavage.Description) ? null : string.Format(" ({0})", cleavage.Description),
                        cleavage.StartIndex + 1,
                        cleavage.EndIndex + 1));
                    }
                }
            }
 
            public string Sequence { set; get; }
 
            public bool IsModified { set; get; }

            public bool ContainsNTerminus { get; set; }

            public bool ContainsCTerminus { get; set; }

            public ICollection<IProteinFeature> Features { get; private set; }

            public bool IsAlternateIsoform { set; get; }

            /// <summary>
            /// Null until the first AddDescriptionFragment call; GetFullDescription treats null and
            /// empty alike.
            /// </summary>
            public IList<string> DescriptionFragments { get; set; }
 
            public string BaseDescription { get; private set; }
 
            private string UniProtId { set; get; }
 
            private string AccessionNumber { set; get; }

            /// <summary>
            /// Same header layout as the outer method, but built from the stored names, with an
            /// empty string instead of null when there are no fragments.
            /// </summary>
            public string GetFullDescription()
            {
                string processedDescription = string.Empty;

                if (DescriptionFragments != null && DescriptionFragments.Count > 0)
                {
                    processedDescription = string.Join(", ", DescriptionFragments) + " in ";
                }

                var fasta = String.Format(">{0}, {1}; {2}{3}",
                    UniProtId, AccessionNumber, processedDescription,
                    BaseDescription);

                return fasta;
            }


            public void AddDescriptionFragment(string fragment)
            {
                if (DescriptionFragments == null)
                {
                    DescriptionFragments = new List<string>();
                }

                DescriptionFragments.Add(fragment);
            }

            public ISequenceFeatures Clone()
            {
                return CloneWithDifferentFeatures(Features);
            }

            public ISequenceFeatures CloneWithNoFeatures()
            {
                return CloneWithDifferentFeatures(null);
            }

            /// <summary>
            /// MemberwiseClone copies references, so the clone shares DescriptionFragments with the
            /// original and a fragment added to one appears in both. Features always gets a new
            /// list (empty when null is passed), so feature edits stay separate.
            /// </summary>
            public ISequenceFeatures CloneWithDifferentFeatures(IEnumerable<IProteinFeature> differentFeatures)
            {
                var clone = (SequenceFeatures)MemberwiseClone();
                if (differentFeatures != null)
                {
                    clone.Features = new List<IProteinFeature>(differentFeatures);
                }
                else
                {
                    clone.Features = new List<IProteinFeature>();
                }
                return clone;
            }
        }
    }
}
