/*
 * Holds a discrete distribution of likelihood values, binned in log space, together with an
 * aggregate probability for mass already known to fall below a target likelihood. Convolute
 * combines two models pair by pair. A product whose best and worst possible completions both stay
 * below the target is folded into the aggregate. A product whose completions both reach the target
 * is dropped. Only undecided products are kept in new bins. Divide rescales every value and leaves
 * the aggregate as it was.
 */
namespace TopDown.Scoring.Lambda
{
    using Quadruple;
    using System.Collections.Generic;

    public class DiscreteProbabilityModel
    {
        private LogSpaceBinner _probabilities;

        public DiscreteProbabilityModel(LogSpaceBinner probabilities, Quad aggregateProbability)
        {
            _probabilities = probabilities;
            AggregateProbability = aggregateProbability;
        }

        public IEnumerable<ValueProbabilityPair> Probabilities => _probabilities;

        public DiscreteProbabilityModel ConvoluteWithSelf(int totalFragments, int currentFragments, Quad likelihood, Quad worstScore, Quad bestScore)
        {
            return Convolute(this, totalFragments, currentFragments, likelihood, worstScore, bestScore);
        }

        public Quad AggregateProbability { get; private set; }

        public DiscreteProbabilityModel Convolute(DiscreteProbabilityModel other, int totalFragments, int currentFragments, Quad likelihood, Quad worstScore, Quad bestScore)
        {
            var probabilities = new LogSpaceBinner(_probabilities.LogBinSize);
            // The two aggregates are combined as a union of independent events, a + b − ab; for
            // example, 0.2 and 0.5 give 0.6.
            Quad aggregateProbability = AggregateProbability + other.AggregateProbability - AggregateProbability * other.AggregateProbability;

            // These bound the product of the factors not yet convolved, totalFragments −
            // currentFragments of them; with 10 in total and 4 so far, the bound is the score to
            // the 6th power.
            Quad worstPossibleLikelihood = Quad.Pow(worstScore, (totalFragments - currentFragments));
            Quad bestPossibleLikelihood = Quad.Pow(bestScore, (totalFragments - currentFragments));

            foreach (ValueProbabilityPair pair1 in _probabilities)
            {
                foreach (ValueProbabilityPair pair2 in other._probabilities)
                {
                    Quad value = pair1.Value * pair2.Value;
                    Quad probability = pair1.Probability * pair2.Probability;

                    Quad minLikelihood = value * worstPossibleLikelihood;
                    Quad maxLikelihood = value * bestPossibleLikelihood;

                    if (minLikelihood < likelihood && maxLikelihood < likelihood)
                    {
                        // This pair can only finish below the target, so its probability goes
                        // straight into the aggregate and is not binned.
                        aggregateProbability.Add(probability);
                        continue;
                    }

                    // This pair can only finish at or above the target, so it is discarded and
                    // adds to neither the aggregate nor the bins.
                    if (minLikelihood >= likelihood && maxLikelihood >= likelihood)
                        continue;

                    probabilities.Add(value, probability);
                }
            }

            return new DiscreteProbabilityModel(probabilities, aggregateProbability);
        }

        public DiscreteProbabilityModel Divide(Quad divisor)
        {
            var newBins = new LogSpaceBinner(_probabilities.LogBinSize);
            foreach (ValueProbabilityPair pair in _probabilities)
            {
                // Only the value is scaled, and the pair is re-added to a binner of the same bin
                // size; the probabilities stay unchanged.
                newBins.Add(pair.Value / divisor, pair.Probability);
            }

            return new DiscreteProbabilityModel(newBins, AggregateProbability);
        }
    }
}
