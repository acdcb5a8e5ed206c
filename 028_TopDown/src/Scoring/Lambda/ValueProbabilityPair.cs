/*
 * Holds a Quad value paired with its Quad probability, set only through the constructor, with
 * exact field-wise equality and hashing plus a looser comparison that allows a relative tolerance
 * on both fields.
 */
using Quadruple;
using TopDown.Tools;

namespace TopDown.Scoring.Lambda
{
    public class ValueProbabilityPair
    {
        public ValueProbabilityPair(Quad value, Quad probability)
        {
            Value = value;
            Probability = probability;
        }

        public Quad Value { get; private set; }
        public Quad Probability { get; private set; }

        public override int GetHashCode()
        {
            // Multiplying by 397 before the XOR makes the order of the two fields matter, so
            // swapping value and probability usually gives a different hash.
            return Value.GetHashCode()*397 ^ Probability.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Comparing runtime types means a derived instance never equals a base instance, even
            // with identical fields.
            if (obj.GetType() != GetType()) return false;
            return Equals((ValueProbabilityPair) obj);
        }

        protected bool Equals(ValueProbabilityPair other)
        {
            if (!Value.Equals(other.Value))
                return false;
            return Probability.Equals(other.Probability);
        }

        /// <summary>
        /// Both fields must pass the same relative tolerance; GetHashCode ignores this tolerance,
        /// so pairs that count as equal here may still hash differently.
        /// </summary>
        public bool EqualWithinRelativeEpsilon(ValueProbabilityPair other, Quad relativeEpsilon)
        {
            return MathUtility.EqualWithinRelativeEpsilon(Value, other.Value, relativeEpsilon) &&
                   MathUtility.EqualWithinRelativeEpsilon(Probability, other.Probability, relativeEpsilon);
        }
    }
}
