/*
 * Cuts protein sequences into peptides and computes their masses. GetCutPoints finds cleavage
 * positions from regular-expression enzyme cuts, minus inhibited ones. DigestProteinAux pairs each
 * start with the following cut points up to a missed-cleavage limit and keeps peptides inside a
 * mass window, and the rule-based DigestProtein labels them. DigestSequence runs that digestion
 * without a mass window, derives each peptide's mass range from its modified residues, applies the
 * optional filter and publishes the range through MinMass and MaxMass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TopDownProteomics.Chemistry;
using TopDownProteomics.Proteomics;
using TopDown.Proteomics;
using TopDown.Tools;


namespace TopDown.Digestion
{
    public class ProteinDigestor
    {
        /// <summary>
        /// Leaves Rule and Filter null and MaximumMissCleavages 0; it defaults to average mass,
        /// while the other constructor defaults to monoisotopic.
        /// </summary>
        public ProteinDigestor(ICoreInformationProvider infoProvider, MassType massType = MassType.Average)
        {

            InfoProvider = infoProvider;
            MassType = massType;
        }

        /// <summary>
        /// A digestor that keeps the rule, the missed-cleavage limit and a filter for
        /// DigestSequence; the filter sees each peptide with its minimum and maximum mass.
        /// </summary>
        public ProteinDigestor(ICoreInformationProvider infoProvider, ICleavageRule rule, int maximumMissCleavages,
            Func<IPeptide, IDualMass, IDualMass, bool> filter, MassType massType = MassType.Monoisotopic) : this(infoProvider, massType)
        {
            Rule = rule;
            MaximumMissCleavages = maximumMissCleavages;
            Filter = filter;
        }

        public ICoreInformationProvider InfoProvider { get; }
        public MassType MassType { get; }
        public ICleavageRule Rule { get; }
        public int MaximumMissCleavages { get; }
        public Func<IPeptide, IDualMass, IDualMass, bool> Filter { get; }

        /// <summary>
        /// Mass range of the peptide DigestSequence yielded last.
        /// </summary>
        public IDualMass MinMass { get; private set; }
        public IDualMass MaxMass { get; private set; }

        /// <summary>
        /// Lazily digests the sequence with the given rule and the digestor's missed-cleavage limit,
        /// without a mass window; yields only the peptides the filter keeps, and sets MinMass and
        /// MaxMass to each peptide's range (unmodified mass widened by its modified residues)
        /// before yielding it.
        /// </summary>
        public IEnumerable<IPeptide> DigestSequence(ICleavageRule rule, string sequence, IEnumerable<IProteinFeature> features = null)
        {
            // DigestProtein builds the whole list before the first yield; only the mass and filter
            // work below is deferred per peptide. Bounds 0 and double.MaxValue let every peptide
            // through, with masses in the digestor's MassType.
            foreach (Peptide peptide in DigestProtein(sequence, rule, features, MaximumMissCleavages, 0, double.MaxValue))
            {
                // Features is a list built for every peptide, empty when none fall inside, so
                // these checks never see null.
                peptide.ContainsEndogenousCleavage = peptide.Features.Any(f => ProteinFeature.IsEndogenousCleavage(f.Type));
                peptide.ContainsSequenceVariant = peptide.Features.Any(f => f.Type == ProteinFeatureType.SequenceVariation);

                IDualMass unmodified = peptide.Sequence.GetUnmodifiedSequenceMass(InfoProvider);
                double minMono = unmodified.GetMass(MassType.Monoisotopic), minAverage = unmodified.GetMass(MassType.Average);
                double maxMono = minMono, maxAverage = minAverage;
                // Positive deltas raise only the maximum and the rest lower only the minimum, so
                // the range covers the peptide with any subset of its modifications present.
                // Example: unmodified 1000 with deltas +80 and -18 gives 982 to 1080. The sign is
                // judged on the monoisotopic delta, and the average delta follows it.
                foreach (IProteinFeature feature in peptide.Features.Where(f => f.Type == ProteinFeatureType.ModifiedResidue))
                {
                    var modification = InfoProvider.GetModification(feature);
                    double mono = modification.GetDeltaMass(MassType.Monoisotopic), average = modification.GetDeltaMass(MassType.Average);
                    if (mono > 0) { maxMono += mono; maxAverage += average; }
                    else { minMono += mono; minAverage += average; }
                }

                IDualMass minMass = new MassPair(minMono, minAverage);
                IDualMass maxMass = new MassPair(maxMono, maxAverage);
                if (Filter != null && !Filter(peptide, minMass, maxMass))
                {
                    continue;
                }

                // Set only for peptides that pass, right before yielding, so the properties
                // describe the peptide the caller currently holds.
                MinMass = minMass;
                MaxMass = maxMass;
                yield return peptide;
            }
        }


        public List<IPeptide> DigestProtein(string sequence, ICleavageRule rule, IEnumerable<IProteinFeature> features = null,
            int maximumMissCleavages = 4, double minimumMass = 500, double maximumMass = 10000)
        {
            // Ascending 1-based end positions, the last always the sequence length.
            IList<int> cutPoints = GetCutPoints(sequence, rule.EnzymeCuts, rule.CleavageInhibitors);
            List<IPeptide> peptides = DigestProtein(sequence, cutPoints, features, maximumMissCleavages, minimumMass, maximumMass);
            foreach (Peptide peptide in peptides)
            {
                // Example: a peptide over residues 5 to 12 with one missed cleavage ends in
                // "digest [5-12] (with 1 missed cleavages)" after the rule's description.
                peptide.Description = $"{rule.Description} digest [{peptide.NTerminalCutPoint}-{peptide.CTerminalCutPoint}] (with {peptide.MissedCleavages} missed cleavages)";
            }

            return peptides;
        }

        public List<IPeptide> DigestProtein(string sequence, IList<int> cutPoints, IEnumerable<IProteinFeature> features = null,
            int maximumMissCleavages = 4, double minimumMass = 500, double maximumMass = 10000)
        {
            return DigestProteinAux(sequence, cutPoints, features, maximumMissCleavages, minimumMass, maximumMass);
        }

        private List<IPeptide> DigestProteinAux(string sequence, IList<int> cutPoints, IEnumerable<IProteinFeature> features,
            int maximumMissCleavages, double minimumMass, double maximumMass)
        {
            if (cutPoints == null)
            {
                throw new ArgumentNullException(nameof(cutPoints));
            }

            List<IPeptide> peptides = new List<IPeptide>();

            // 1-based first residue of the current peptide; a cut point c ends a peptide at
            // residue c, so the next starts at c + 1.
            int peptideStart = 1;

            // Example: length 10, cut points [3, 7, 10] and limit 1 give 1-3, 1-7, 4-7, 4-10 and
            // 8-10; from 8, one missed cleavage would pass the last cut point, so the inner loop
            // breaks.
            for (int i = 0; i < cutPoints.Count; i++)
            {
                int cutPoint = cutPoints[i];
                for (int missedCleavages = 0; missedCleavages <= maximumMissCleavages; missedCleavages++)
                {
                    if (i + missedCleavages >= cutPoints.Count)
                    {
                        break;
                    }

                    int nextCutPoint = cutPoints[i + missedCleavages];
                    double currentMass = GetSequenceMass(sequence, peptideStart, nextCutPoint, MassType);
                    // Inclusive on both ends; peptides outside the window are dropped, but the
                    // start still advances after the inner loop.
                    if (currentMass >= minimumMass && currentMass <= maximumMass)
                    {
                        int length = nextCutPoint - peptideStart + 1;
                        var featuresInRange = new List<IProteinFeature>();

                        if (features != null)
                        {
                            foreach (IProteinFeature feature in features)
                            {
                                // Receives the peptide's 0-based first and last indices. Folding
                                // regions keep parent coordinates, while other features shift left
                                // by peptideStart - 1 so they index into the peptide.
                                if (feature.InsideOf(peptideStart - 1, nextCutPoint - 1))
                                {
                                    if (feature.Type == ProteinFeatureType.FoldingRegion)
                                    {
                                        featuresInRange.Add(feature);
                                    }
                                    else
                                    {
                                        featuresInRange.Add(feature.ShiftLeft(peptideStart - 1));
                                    }
                                }
                            }
                        }

                        // N-terminus flag when the peptide starts at residue 1; C-terminus flag
                        // when it ends at the last residue.
                        peptides.Add(new Peptide(sequence.Substring(peptideStart - 1, length), featuresInRange, peptideStart, nextCutPoint,
                            peptideStart == 1, nextCutPoint == sequence.Length, missedCleavages));
                    }
                }

                peptideStart = cutPoint + 1;
            }

            return peptides;
        }


        /// <summary>
        /// A cut point is the match index plus the cut's Location, i.e. the number of residues
        /// before the cleavage. Regex.Matches returns non-overlapping matches, so overlapping motif
        /// occurrences yield only some of their cuts.
        /// </summary>
        private static IList<int> GetCutPoints(string sequence, ICollection<IEnzymeCut> cutList, ICollection<ICleavageInhibitor> cleavageInhibitors)
        {
            if (cutList == null)
            {
                throw new ArgumentNullException(nameof(cutList));
            }

            var cutPoints = new List<int>();

            foreach (IEnzymeCut cut in cutList)
            {
                MatchCollection matches = Regex.Matches(sequence, cut.MatchSequence);
                foreach (Match match in matches)
                {
                    int cutPoint = match.Index;
                    // A cut placed before the very first residue is never produced.
                    if (cutPoint + cut.Location <= 0)
                    {
                        continue;
                    }

                    bool inhibited = false;

                    // Cuts at or past the sequence end are dropped here; the end is appended once
                    // below.
                    if (cutPoint + cut.Location < sequence.Length)
                    {
                        if (cleavageInhibitors != null)
                        {
                            foreach (ICleavageInhibitor inhibitor in cleavageInhibitors)
                            {
                                // An N-terminal inhibitor applies only to cuts placed before the
                                // match (Location 0) and blocks when the characters just before
                                // the match equal the inhibiting sequence; with the > 0 check, an
                                // inhibitor starting at the first residue is not tested.
                                if (inhibitor.Terminus == Terminus.N && cut.Location == 0 && cutPoint - inhibitor.InhibitingSequence.Length > 0 &&
                                    sequence.Substring(cutPoint - inhibitor.InhibitingSequence.Length).StartsWith(inhibitor.InhibitingSequence))
                                {
                                    inhibited = true;
                                    break;
                                }

                                // A C-terminal inhibitor applies only to cuts placed after the
                                // whole match and blocks when the residues right after the cut
                                // start with the inhibiting sequence.
                                if (inhibitor.Terminus == Terminus.C && cut.Location == cut.MatchSequence.Length &&
                                    cutPoint + inhibitor.InhibitingSequence.Length < sequence.Length &&
                                    sequence.Substring(cutPoint + cut.Location).StartsWith(inhibitor.InhibitingSequence))
                                {
                                    inhibited = true;
                                    break;
                                }
                            }
                        }


                        if (!inhibited)
                        {
                            cutPoints.Add(cutPoint + cut.Location);
                        }
                    }
                }
            }

            // The set removes cut points produced by several enzyme cuts or matches; the > 0 check
            // repeats the earlier filter.
            var temp = new HashSet<int>();
            foreach (int cutPoint in cutPoints)
            {
                if (cutPoint > 0)
                {
                    temp.Add(cutPoint);
                }
            }

            // Set order is unspecified, so the end position is appended and the array sorted.
            // Example: cuts 7, 3 and 3 on a 10-residue sequence give [3, 7, 10].
            var cutsPointList = temp.ToArray();
            Array.Resize(ref cutsPointList, cutsPointList.Count() + 1);
            cutsPointList[temp.Count] = sequence.Length; // add the very last end!
            Array.Sort(cutsPointList);

            return cutsPointList;
        }

        /// <summary>
        /// Mass of residues start to end, 1-based and inclusive, plus one water; start 4 and end 7
        /// sum seq[3] to seq[6].
        /// </summary>
        private double GetSequenceMass(string seq, int start, int end, MassType massType)
        {
            double mass = InfoProvider.GetWaterMass(massType);
            for (int i = start - 1; i < end; i++)
            {
                mass += InfoProvider.GetResidue(seq[i]).GetMass(massType);
            }

            return mass;
        }
    }
}
