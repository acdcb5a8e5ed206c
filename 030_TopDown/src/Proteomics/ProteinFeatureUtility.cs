using System;

namespace TopDown.Proteomics
{
    /// <summary>
    /// Index arithmetic for features. Results are not checked against sequence bounds and may go
    /// negative.
    /// </summary>
    public static class ProteinFeatureUtility
    {
        /// <summary>
        /// Create a copy of the <see cref="IProteinFeature"/> that has been shifted to the left by a certain amount of residues (for example, when searching fragments).
        /// </summary>
        /// <param name="feature"> The feature to shift. </param>
        /// <param name="amount"> The number of residues to shift the feature by. </param>
        /// <returns> A feature that is shifted to the left. </returns>
        public static IProteinFeature ShiftLeft(this IProteinFeature feature, int amount)
        {
            // For example, start 10 and end 12 shifted by 4 become 6 and 8.
            int start = feature.StartIndex - amount;
            int end = feature.EndIndex - amount;
            return feature.CloneWithDifferentIndexes(start, end);
        }

        /// <summary>
        /// Create a copy of the <see cref="IProteinFeature"/> that has been shifted to the right by a certain amount of residues (for example, when searching fragments).
        /// </summary>
        /// <param name="feature"> The feature to shift. </param>
        /// <param name="amount"> The number of residues to shift the feature by. </param>
        /// <returns> A feature that is shifted to the right. </returns>
        public static IProteinFeature ShiftRight(this IProteinFeature feature, int amount)
        {
            return ShiftLeft(feature, -amount);
        }

        public static IProteinFeature ShiftEndLeft(this IProteinFeature feature, int amount)
        {
            // Moves only the end, so the feature shrinks by amount residues. A large amount can
            // leave the end before the start.
            return feature.CloneWithDifferentIndexes(feature.StartIndex, feature.EndIndex - amount);
        }

        /// <summary>
        /// Checks if <see cref="IProteinFeature"/> overlaps another.  If either of the features is a disulfide bond feature, then the collision must exactly align with the disulfide bond feature.
        /// </summary>
        /// <param name="feature"> The feature we are determining whether it overlaps this one. </param>
        /// <param name="otherFeature"> The feature being tested for a collision with this one. </param>
        /// <returns> Whether or not the two features overlap. </returns>
        public static bool CollidesWith(this IProteinFeature feature, IProteinFeature otherFeature)
        {
            int otherStart = otherFeature.StartIndex;
            int otherEnd = otherFeature.EndIndex;

            // handle when two features are DisulfideBonds
            if (feature.Type == ProteinFeatureType.DisulfideBond && otherFeature.Type == ProteinFeatureType.DisulfideBond)
            {
                // Two bonds collide when they share any end residue. Bonds that lie inside each
                // other without sharing an end do not count.
                return feature.StartIndex == otherStart || feature.StartIndex == otherEnd || feature.EndIndex == otherStart || feature.EndIndex == otherEnd;
            }

            // handle if only this is a DisulfideBond
            if (feature.Type == ProteinFeatureType.DisulfideBond)
            {
                // Only the bond's two end residues count, not the residues between them.
                return CollidesWith(otherFeature, feature.StartIndex, feature.StartIndex) || CollidesWith(otherFeature, feature.EndIndex, feature.EndIndex);
            }

            // handle if the other feature is a DisulfideBond
            if (otherFeature.Type == ProteinFeatureType.DisulfideBond)
            {
                return CollidesWith(feature, otherStart, otherStart) || CollidesWith(feature, otherEnd, otherEnd);
            }

            return CollidesWith(feature, otherStart, otherEnd);
        }

        /// <summary>
        /// Checks if <see cref="IProteinFeature"/> collides with a range.  If the <see cref="IProteinFeature"/> is a disulfide bond, then the collision must have both of the disulfide bond feature's indices inside the range.
        /// </summary>
        /// <param name="startIndex"> The first position in the original sequence where the feature occurs. </param>
        /// <param name="endIndex"> The last position in the original sequence where the feature occurs. </param>
        /// <param name="feature"> The feature being tested for a collision with the range. </param>
        /// <returns> Whether or not the two features overlap. </returns>
        private static bool CollidesWith(this IProteinFeature feature, int startIndex, int endIndex)
        {
            // True when the feature overlaps the inclusive range at any point. For example,
            // feature 3-5 against range 5-9 collides, while 3-4 does not.
            return (feature.StartIndex >= startIndex || feature.EndIndex >= startIndex) && (feature.StartIndex <= endIndex || feature.EndIndex <= endIndex);
        }

        /// <summary>
        /// Checks if <see cref="IProteinFeature"/> is associated with this region. Both <see cref="IProteinFeature"/> start and end must be contained by this region.
        /// </summary>
        /// <param name="feature"> The feature to check if it is associated with this region. </param>
        /// <param name="startIndex"> The first position in the original sequence where the feature occurs. </param>
        /// <param name="endIndex"> The last position in the original sequence where the feature occurs. </param>
        /// <returns>Whether the ProteinFeature is inside this region.</returns>
        public static bool InsideOf(this IProteinFeature feature, int startIndex, int endIndex)
        {
            // True only when the whole feature lies within the inclusive range.
            return feature.StartIndex >= startIndex && feature.EndIndex <= endIndex;
        }
    }
}
