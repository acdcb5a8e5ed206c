using System.Collections.Generic;
using TopDown.Search;

namespace TopDown
{
    /// <summary>
    /// The settings of one search run: its mode (absolute mass, biomarker, delta M), tolerances,
    /// modifications and the limits on what is reported.
    /// </summary>
    public class SearchParameters
    {
        /// <summary>
        /// An absolute-mass search with a 2.2 Da precursor window and 10 ppm fragments, no delta M,
        /// no decoys, hits ranked by P-score, at most 10 per target, each with at least 4 matching
        /// fragments.
        /// </summary>
        public static SearchParameters GetDefaultSearchParameters()
        {
            return new SearchParameters
            {
                AbsoluteMass = true,
                Biomarker = false,
                BiomarkerIncludePtms = false,
                BiomarkerTolerance = Tolerance.Create(10),
                PrecursorWindowTolerance = Tolerance.Create(2.2, MassUnit.Da),
                FragmentTolerance = Tolerance.Create(10),
                DeltaM = false,
                RunDecoySearch = false,
                RankByCScore = false,
                MaxHitsPerTarget = 10,
                MinimumMatchingFragments = 4,
                MaxPScoreAllowed = 1,
                MaximumFragmentIsotopeOffsets = 0,
                PsiModListType = ListType.All,
                PsiModListIds = new List<int>(),
                ModificationList = new ModificationList()
            };
        }

        /// <summary>
        /// The defaults, with each stored entry that names a bool, int or double setting read in
        /// (invariant culture); other entries are left at their defaults.
        /// </summary>
        public static SearchParameters CreateFromParameterSet(TopDown.InstrumentData.ParameterSet parameterSet)
        {
            var parameters = GetDefaultSearchParameters();
            foreach (var entry in parameterSet.Parameters)
            {
                var property = typeof(SearchParameters).GetProperty(entry.Key);
                if (property == null || !(property.PropertyType == typeof(bool) || property.PropertyType == typeof(int) || property.PropertyType == typeof(double))) continue;
                property.SetValue(parameters, System.Convert.ChangeType(entry.Value, property.PropertyType, System.Globalization.CultureInfo.InvariantCulture));
            }
            return parameters;
        }

        public bool AbsoluteMass { get; set; }

        public bool Biomarker { get; set; }

        public bool BiomarkerIncludePtms { get; set; }

        public Tolerance BiomarkerTolerance { get; set; }

        public Tolerance PrecursorWindowTolerance { get; set; }

        public Tolerance FragmentTolerance { get; set; }

        public bool DeltaM { get; set; }

        public bool RunDecoySearch { get; set; }

        public bool RankByCScore { get; set; }

        public int MaxHitsPerTarget { get; set; }

        public int MinimumMatchingFragments { get; set; }

        /// <summary>
        /// Targets whose best hit has a larger P-score are dropped.
        /// </summary>
        public double MaxPScoreAllowed { get; set; }

        public int MaximumFragmentIsotopeOffsets { get; set; }

        public int MaximumPTMsPerIsoform { get; set; }

        public ListType PsiModListType { get; set; }

        public ICollection<int> PsiModListIds { get; set; }

        public ModificationList ModificationList { get; set; }
    }
}
