/*
 * Copies a protein feature into a stored feature of one isoform. It keeps the feature's type,
 * span, replacement sequence, description, modification identifiers and prior weight.
 */
using System;
using TopDown.Biochemistry;

namespace TopDown.Database.ProteoformMapping
{
    public class IsoformProteinFeatureNh : ProteinFeatureNh
    {
        #region Public Properties

        public static IsoformProteinFeatureNh Wrap(TopDown.Proteomics.IProteinFeature feature, ProteinIsoformNh isoform)
        {
            // The feature must also implement IModificationIdentifier, or the casts throw. Prior
            // weight comes from a domain ProteinFeature first, then from a stored
            // ProteinFeatureNh, and is 1 otherwise. This means re-wrapping an already stored
            // feature keeps its weight.
            return new IsoformProteinFeatureNh
            {
                Isoform = isoform,
                Type = feature.Type,
                StartIndex = feature.StartIndex,
                EndIndex = feature.EndIndex,
                ReplacementSequence = feature.ReplacementSequence,
                OriginalType = feature.OriginalType,
                Description = feature.Description,
                ModificationSetId = ((IModificationIdentifier)feature).ModificationSetId,
                ModificationId = ((IModificationIdentifier)feature).ModificationId,
                PriorWeight = (feature as TopDown.Proteomics.ProteinFeature)?.PriorWeight ?? (feature as ProteinFeatureNh)?.PriorWeight ?? 1
            };
        }

        public ProteinIsoformNh Isoform { get; set; }

        #endregion Public Properties
    }
}
