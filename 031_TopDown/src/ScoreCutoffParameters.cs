using System.Collections.Generic;
using System.Globalization;
using TopDown.InstrumentData;

namespace TopDown
{
    /// <summary>
    /// The score cutoffs stored in a project's parameter set, by name.
    /// </summary>
    public class ScoreCutoffParameters
    {
        public IDictionary<string, double> Cutoffs { get; } = new Dictionary<string, double>();

        /// <summary>
        /// Each entry of the set is read as one cutoff (invariant culture).
        /// </summary>
        public static ScoreCutoffParameters CreateFromParameterSet(ParameterSet parameterSet)
        {
            var parameters = new ScoreCutoffParameters();
            foreach (var entry in parameterSet.Parameters)
            {
                parameters.Cutoffs[entry.Key] = double.Parse(entry.Value, CultureInfo.InvariantCulture);
            }
            return parameters;
        }
    }
}
