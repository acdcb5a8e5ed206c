using MathNet.Numerics.Optimization;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TopDown.Cadmium.SpectrumCreation
{
    /// <summary>
    /// Fits a two-parameter Poisson-style model (scan count and lambda) to observed isotope
    /// abundances by restarting a bounded BFGS minimizer from several starting points and keeping
    /// the lowest residual.
    /// </summary>
    public class MultiIonPoissonModeller
    {
        /// <summary>
        /// The last four tolerances and the iteration cap are passed straight to each
        /// BfgsBMinimizer; maxIterations bounds the number of restarts, not the minimizer's own
        /// iterations.
        /// </summary>
        public MultiIonPoissonModeller(double residualTolerance = 0.1, int maxIterations = 9, double gradientTolerance = 1e-10, double parameterTolerance = 1e-10, double functionProgressTolerance = 1e-10, int minimizerMaxIterations= 1000)
        {
            _residualTolerance = residualTolerance;
            _maxIterations = maxIterations;
            _gradientTolerance = gradientTolerance;
            _parameterTolerance = parameterTolerance;
            _functionProgressTolerance = functionProgressTolerance;
            _minimizerMaxIterations = minimizerMaxIterations;
        }

        /// <summary>
        /// Given some theoretical isotope masses and abundances, estimate the parameters that best describe the observed isotope abundances.
        /// The theoretical abundance is the "expectation" of the poisson distribution. Unlike a normal distribution, there is only one parameter.
        /// The abundance is the only independent variable. Some things we do know about the observed abundances (I1, I2 I3, etc) is that they are not
        /// random. The ration I1:I2 should be L :(2 * L^2/2!), at least in theory. Therefore there are several variables we are interested in from an output standpoint:
        /// We want to estimate:
        ///    * The number of scans used to generate the final abundance.
        ///    * The true abundance of the signal (lambda), considering we are sampling at a discrete number of scans.
        /// Proposal is to create some objective function with the two cariables that the algorithm wil minimize. However, for any value of lambda, if one increases the number of 
        /// epsilon, then the value will always provide a better fit than a smaller number of scans. We know there is a max number of scans that are kept in any set, typically between 3 and 9.
        /// Therefore, we need to make the guess of lambda proportional to the number of scans, and ensure these parameters cannot differ more than an order of magnitude (max scan : lambda = 9 : 1;epsilon ).
        /// </summary>
        /// <param name="theoreticalIsotopes">The theoretical isotope abundances.</param>
        /// <param name="observedIsotopes">The observed isotope abundances.</param>
        /// <returns>The parameters that would theoretically generate the observed isotope abundances.</returns>
        public Result FitMultiIons(IList<double> theoreticalIsotopes, IList<double> observedIsotopes, double initialGuessNumScans, double initialGuessLambda)
        {
            // Starting from the initial guess, lambda is first doubled step by step and then halved step by step while the residual stays above tolerance.

            var vectorBuilder = MathNet.Numerics.LinearAlgebra.Vector<double>.Build;
            // Kept so the halving phase restarts from the caller's guess rather than from the last
            // doubled lambda.
            var initialGuess = vectorBuilder.Dense(new double[] { initialGuessNumScans, initialGuessLambda });
            var initialParameters = initialGuess;
            var objectiveFunction = new PoissonModelObjectiveFunction(theoreticalIsotopes, observedIsotopes);
            var i = 0;
            var minimizer = new BfgsBMinimizer(_gradientTolerance, _parameterTolerance, _functionProgressTolerance, _minimizerMaxIterations);
            // Lower bounds keep scans at least 1 and lambda just above zero, since the gradient
            // divides by lambda. Upper bounds scale with the start, e.g. scans 5 and lambda 0.2
            // give limits 500000 and 200000.
            var minimumResult = minimizer.FindMinimum(objectiveFunction, vectorBuilder.Dense(new double[] { 1.0, 0.0000000001 }),
                    vectorBuilder.Dense(new double[] { initialParameters[0] * 100000, initialParameters[1] * 1000000.0 }), initialParameters);
            // This phase runs maxIterations minus (maxIterations-1)/2 times; with the default 9
            // that is 9 - 4 = 5 doubling restarts, reaching 32 times the starting lambda.
            while (i < _maxIterations - (int)(((double)_maxIterations - 1.0) / 2.0))
            {
                if (minimumResult.FunctionInfoAtMinimum.Value < _residualTolerance)
                {
                    break;
                }
                // The scan guess stays fixed and only lambda moves, so each restart probes a
                // different lambda scale.
                initialParameters = vectorBuilder.Dense(new double[] { initialParameters[0], initialParameters[1] * 2 });
                i++;
                var newResult = minimizer.FindMinimum(objectiveFunction, vectorBuilder.Dense(new double[] { 1.0, 0.0000000001 }),
                    vectorBuilder.Dense(new double[] { initialParameters[0] * 100000, initialParameters[1] * 1000000.0 }), initialParameters);
                // A restart that does no better is dropped, so the kept residual never increases.
                if (newResult.FunctionInfoAtMinimum.Value < minimumResult.FunctionInfoAtMinimum.Value)
                {
                    minimumResult = newResult;
                }
            }
            initialParameters = initialGuess;
            i = 0;
            // The counter is reset, so this loop runs while i is below (maxIterations-1)/2,
            // giving up to (maxIterations-1)/2 halving restarts after the doubling phase.
            while (i < (_maxIterations - 1) / 2)
            {
                if (minimumResult.FunctionInfoAtMinimum.Value < _residualTolerance)
                {
                    break;
                }
                initialParameters = vectorBuilder.Dense(new double[] { initialParameters[0], initialParameters[1] / 2 });
                i++;
                var newResult = minimizer.FindMinimum(objectiveFunction, vectorBuilder.Dense(new double[] { 1.0, 0.0000000001 }),
                   vectorBuilder.Dense(new double[] { initialParameters[0] * 100000, initialParameters[1] * 1000000.0 }), initialParameters);
                if (newResult.FunctionInfoAtMinimum.Value < minimumResult.FunctionInfoAtMinimum.Value)
                {
                    minimumResult = newResult;
                }
            }
            // The cast relies on the minimizer returning this objective type. Fit is read from the
            // evaluation at the minimum, so it matches the returned point.
            var fit = ((PoissonModelObjectiveFunction)minimumResult.FunctionInfoAtMinimum).Fit;
            return new Result(minimumResult.FunctionInfoAtMinimum.Value, minimumResult.MinimizingPoint[0], minimumResult.MinimizingPoint[1], fit);
        }

        /// <summary>
        /// Alternative fit that restarts from the best point found so far instead of rescaling
        /// lambda, for up to maxIterations restarts.
        /// </summary>
        public Result FitMultiIons2(IList<double> theoreticalIsotopes, IList<double> observedIsotopes, double initialGuessNumScans, double initialGuessLambda)
        {
            var vectorBuilder = MathNet.Numerics.LinearAlgebra.Vector<double>.Build;
            var initialGuess = vectorBuilder.Dense(new double[] { initialGuessNumScans, initialGuessLambda });
            var initialParameters = initialGuess;
            var objectiveFunction = new PoissonModelObjectiveFunction(theoreticalIsotopes, observedIsotopes);
            var i = 0;
            var minimizer = new BfgsBMinimizer(_gradientTolerance, _parameterTolerance, _functionProgressTolerance, _minimizerMaxIterations);
            // The first pass restricts both parameters to at most twice the initial guess; later
            // restarts widen the bounds to the same scale FitMultiIons uses.
            var minimumResult = minimizer.FindMinimum(objectiveFunction, vectorBuilder.Dense(new double[] { 1.0, 0.0000000001 }),
                    vectorBuilder.Dense(new double[] { initialParameters[0] * 2.0, initialParameters[1] * 2.0 }), initialParameters);
            while (i < _maxIterations)
            {
                if (minimumResult.FunctionInfoAtMinimum.Value < _residualTolerance)
                {
                    break;
                }
                // The starting point must lie within the bounds derived from it, which holds
                // because the scale factors are at least 1 and the values are positive.
                initialParameters = minimumResult.MinimizingPoint;
                i++;
                var newResult = minimizer.FindMinimum(objectiveFunction, vectorBuilder.Dense(new double[] { 1.0, 0.0000000001 }),
                   vectorBuilder.Dense(new double[] { initialParameters[0] * 100000.0, initialParameters[1] * 1000000.0 }), initialParameters);
                if (newResult.FunctionInfoAtMinimum.Value < minimumResult.FunctionInfoAtMinimum.Value)
                {
                    minimumResult = newResult;
                }
            }
            var fit = ((PoissonModelObjectiveFunction)minimumResult.FunctionInfoAtMinimum).Fit;
            return new Result(minimumResult.FunctionInfoAtMinimum.Value, minimumResult.MinimizingPoint[0], minimumResult.MinimizingPoint[1], fit);
        }

        public class Result
        {
            public Result(double residual, double estimatedNumScans, double estimatedLambda, IList<double> fit)
            {
                Residual = residual;
                EstimatedNumScans = estimatedNumScans;
                EstimatedLambda = estimatedLambda;
                Fit = fit;
            }

            public double Residual { get; }
            public double EstimatedNumScans { get; }
            public double EstimatedLambda { get; }
            /// <summary>
            /// Total abundance is the scan count times the per-scan lambda, e.g. 4 scans × 0.25 =
            /// 1.0.
            /// </summary>
            public double EstimatedAbundance { get { return EstimatedNumScans * EstimatedLambda; } }
            public IList<double> Fit { get; }
        }

        private double _residualTolerance;
        private int _maxIterations;
        private double _gradientTolerance;
        private double _parameterTolerance;
        private double _functionProgressTolerance;
        private int _minimizerMaxIterations;
    }
}
