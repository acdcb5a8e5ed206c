/*
 * Scores a two-parameter model, a scan count and a lambda, against observed isotope abundances for
 * MathNet's bounded BFGS minimizer. EvaluateAt fills Point, Value, Gradient and Fit, which the
 * minimizer reads after each call. CreateNew and Fork give it copies that read the same two lists.
 */
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Optimization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TopDown.Cadmium.SpectrumCreation
{
    public class PoissonModelObjectiveFunction : MathNet.Numerics.Optimization.IObjectiveFunction, MathNet.Numerics.Optimization.IObjectiveFunctionEvaluation
    {
        private IList<double> _theoreticalIsotopes;
        private IList<double> _observedIsotopes;
        private double _observedSumOfSquares;
        private object _padlock;

        public PoissonModelObjectiveFunction(IList<double> theoreticalIsotopes, IList<double> observedIsotopes)
        {
            _theoreticalIsotopes = theoreticalIsotopes;
            _observedIsotopes = observedIsotopes;
            // Computed once so each evaluation can scale its residual by it; an all-zero observed
            // list makes it zero.
            _observedSumOfSquares = observedIsotopes.Sum(d => d * d);
            _padlock = new object();
        }

        public MathNet.Numerics.LinearAlgebra.Vector<double> Point { get; private set; }

        public double Value { get; private set; }

        public bool IsGradientSupported { get { return true; } }

        public Vector<double> Gradient { get; private set; }


        public bool IsHessianSupported { get { return false; } }

        public Matrix<double> Hessian => throw new NotSupportedException();

        public IList<double> ExpectedIsotopesAtPoint { get; private set; }

        public IList<double> Fit { get; private set; }

        public PoissonModelObjectiveFunction CreateNewAux()
        {
            // Copies share the lock object with the original but start with no evaluated point.
            return new PoissonModelObjectiveFunction(_theoreticalIsotopes, _observedIsotopes) { _padlock = _padlock }; 
        }

        IObjectiveFunction IObjectiveFunctionEvaluation.CreateNew()
        {
            return CreateNewAux();
        }

        public void EvaluateAt(MathNet.Numerics.LinearAlgebra.Vector<double> point)
        {
            var scans = point[0];
            var lambda = point[1];
            var poisson = GetPoisson(lambda);
            var residualFunc = GetResidual(scans);
            var residual = 0.0;
            var l2X = 0.0;
            var l2LogXbar = 0.0;
            var expectedIsotopes = new double[_theoreticalIsotopes.Count];
            // Both lists are indexed up to the theoretical count, so the observed list needs at
            // least that many entries.
            for(int i = 0; i < _theoreticalIsotopes.Count; i++)
            {
                var thI = _theoreticalIsotopes[i];
                var obI = _observedIsotopes[i];
                // expI is lambda*t*exp(-lambda*t) for theoretical abundance t; r is scans*expI
                // minus the observed value, and Fit keeps scans*expI.
                var expI = poisson(thI);
                var r = residualFunc(obI, expI);
                expectedIsotopes[i] = expI * scans;
                residual += r * r;
                l2X += r * expI;
                l2LogXbar += r * expI * (1.0 / lambda - thI);
            }
            // With observed {3, 4} (sum of squares 25) and residuals {0.3, 0.4}, this gives
            // sqrt(0.25/25) = 0.1.
            residual = Math.Sqrt(residual / _observedSumOfSquares);
            // Both sums are divided by residual times the observed sum of squares, and the lambda
            // sum is also multiplied by scans. The results form the gradient in (scans, lambda)
            // order.
            l2X /= residual * _observedSumOfSquares;
            l2LogXbar /= residual * _observedSumOfSquares / scans;

            Point = point;
            Value = residual;
            var vectorBuilder = MathNet.Numerics.LinearAlgebra.Vector<double>.Build;
            Gradient = vectorBuilder.Dense(new double[] { l2X, l2LogXbar });
            Fit = expectedIsotopes;
        }

        /// <summary>
        /// Needs EvaluateAt to have run first, since it clones Point and Gradient.
        /// </summary>
        public IObjectiveFunction Fork()
        {
            var newObj = CreateNewAux();
            newObj.Point = Point.Clone();
            newObj.Value = Value;
            newObj.Gradient = Gradient.Clone();
            newObj._padlock = _padlock;
            return newObj;
        }

        private Func<double, double> GetPoisson(double lambda)
        {
            return t => lambda * t * Math.Exp(-lambda * t);
        }

        private Func<double, double, double> GetResidual(double a) // (observed, theory)
        {
            return (o, p) => p * a - o;
        }
    }
}
