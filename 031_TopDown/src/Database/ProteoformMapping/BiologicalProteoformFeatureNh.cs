/*
 * Copies a protein feature into a stored record that belongs to one biological proteoform. The
 * record keeps the feature's type, span, replacement sequence, description, modification
 * identifiers and prior weight, and keeps a link back to that proteoform.
 */
using TopDown.Biochemistry;
using TopDown.Proteomics;

namespace TopDown.Database.ProteoformMapping
{
    public class BiologicalProteoformFeatureNh : ProteinFeatureNh
    {
        #region Public Properties

        /// <summary>
        /// The feature must also implement IModificationIdentifier, or the casts throw; a feature
        /// that carries no prior weight gets 1.
        /// </summary>
        public static BiologicalProteoformFeatureNh Wrap(IProteinFeature feature, BiologicalProteoformNh biologicalProteoform)
        {
            // Start and end indexes are copied as given, with no check on bounds or order.
            // FeatureId, IsoformAccessionFilter and IsAlwaysPresent are not copied, so they keep
            // their default values. The proteoform link set here is the value the mapping writes
            // as BiologicalProteoformId.
            return new BiologicalProteoformFeatureNh
            {
                BiologicalProteoform = biologicalProteoform,
                Type = feature.Type,
                StartIndex = feature.StartIndex,
                EndIndex = feature.EndIndex,
                ReplacementSequence = feature.ReplacementSequence,
                OriginalType = feature.OriginalType,
                Description = feature.Description,
                ModificationSetId = ((IModificationIdentifier)feature).ModificationSetId,
                ModificationId = ((IModificationIdentifier)feature).ModificationId,
                PriorWeight = (feature as ProteinFeature)?.PriorWeight ?? 1
            };
        }

        public BiologicalProteoformNh BiologicalProteoform { get; set; }

        #endregion Public Properties
    }
}
