/*
 * Holds a sampled complex trace with its time axis and describes how its magnitude rises and then
 * levels off. The two-argument factory works from the samples alone. It turns them into magnitudes
 * and draws a chord from the first point, then recurses to the point lying furthest above that
 * chord. It fits a least-squares line up to the point where that recursion stops, which gives a
 * slope and a time of death. The seven-argument factory takes slope, time of death and fit scores
 * computed elsewhere. It finds the matching index and then scores numeric first and second
 * derivatives up to that index. All derived values are private-set properties filled during
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TopDown.Tools;
using System.Numerics;
using MathNet.Numerics;
using System.Runtime.CompilerServices;
using System.IO;

namespace TopDown.Cadmium
{
    /// <summary>
    /// Instances come only from the Create factories; the constructors store the time and values
    /// array references as passed, so later changes to those arrays show through Time and Values.
    /// </summary>
    public class CIP
    {
        private CIP(double[] time, Complex[] values)
        {
            Time = time;
            Values = values;
        }

        /// <summary>
        /// Derivatives are computed only when time has at least two points; otherwise Derivative
        /// and SecondDerivative stay null and both derivative scores stay 0. Magnitudes are indexed
        /// over values while derivatives read Time at the same indices, so time needs at least as
        /// many points as values.
        /// </summary>
        private CIP(double[] time, Complex[] values, double slope, double timeOfDeath, double slopeRSquared, double realRSquared, double imagRSquared) : this(time, values)
        {
            Slope = slope;
            TimeOfDeath = timeOfDeath;
            SlopeRSquared = slopeRSquared;
            RealRSquared = realRSquared;
            ImaginaryRSquared = imagRSquared;
            if (time != null && time.Length >= 2)
            {
                double[] magnitude = new double[values.Length];
                for (int i = 0; i < values.Length; i++)
                    magnitude[i] = values[i].Magnitude;
                // Finds the last index whose time is at or before timeOfDeath, assuming time
                // ascends. With time {0,1,2,3} and timeOfDeath 1.5 the loop stops at 1. A
                // timeOfDeath before time[1] leaves 0, and one past the end gives the last index.
                int index = 0;
                while (index < time.Length - 1 && time[index + 1] <= timeOfDeath)
                    index++;
                IndexOfToD = index;
                // Runs after Slope is set, because the derivative fit compares against it;
                // IndexOfToD is taken from the time of death above.
                CalculateAndSetDerivatives(magnitude);
            }
        }

        /// <summary>
        /// Counts values, which need not match the number of Time entries.
        /// </summary>
        public int Length => Values.Length;
        public double[] Time { get; }
        public Complex[] Values { get; }
        
        
        public double[] Derivative { get; private set; }
        public double[] SecondDerivative { get; private set; }
        /// <summary>
        /// On the Create(time, values) path this equals the index whose time became TimeOfDeath; on
        /// the seven-argument path it is located from the supplied TimeOfDeath.
        /// </summary>
        public int IndexOfToD { get; private set; }
        public double Slope { get; private set; }
        public double TimeOfDeath { get; private set; }
        public double SlopeRSquared { get; private set; }
        public double DerivativeRSquared { get; private set; }
        public double SecondDerivativeRSquared { get; private set; }
        public double RealRSquared { get; private set; }
        public double ImaginaryRSquared { get; private set; }

        /// <summary>
        /// Fits from scratch: DetermineSlope fills Slope, TimeOfDeath, IndexOfToD and
        /// SlopeRSquared, while the derivative arrays stay null and the real, imaginary and
        /// derivative scores stay 0.
        /// </summary>
        public static CIP Create(double[] time, Complex[] values)
        {
            var output = new CIP(time, values);
            double[] magnitude = new double[values.Length];
            for (int i = 0; i < values.Length; i++)
                magnitude[i] = values[i].Magnitude;
            output.DetermineSlope(magnitude, null, null);
            return output;
        }
        /// <summary>
        /// Trusts the supplied fit values and only derives IndexOfToD and the derivative arrays and
        /// scores from them.
        /// </summary>
        public static CIP Create(double[] time, Complex[] values, double slope, double timeOfDeath, double slopeRSquared, double realRSquared, double imagRSquared)
        {
            return new CIP(time, values, slope, timeOfDeath, slopeRSquared, realRSquared, imagRSquared);
        }

        private void CalculateAndSetDerivatives(double[] magnitude)
        {
            Derivative = CalcDerivative(magnitude);
            // Applying the same difference scheme to the first derivative means each
            // second-derivative value draws on up to two neighbours on each side.
            SecondDerivative = CalcDerivative(Derivative);

            // Only points 0..IndexOfToD are scored, so everything after the time of death is
            // ignored; size + 1 slots are needed because IndexOfToD is inclusive.
            var size = IndexOfToD;
            double[] time = new double[size + 1];
            double[] deriv = new double[size + 1];
            double[] deriv2 = new double[size + 1];
            double[] slopeValues = new double[size + 1];
            double[] syValues = new double[size + 1];
            for (int i = 0; i <= size; i++)
            {
                time[i] = Time[i];
                deriv[i] = Derivative[i];
                deriv2[i] = SecondDerivative[i];
                slopeValues[i] = Slope;
            }

            // CoefficientOfDetermination(modelled, observed) is 1 - SSres/SStot. It is near 1 when
            // the derivative stays close to the constant fitted slope. It drops below 0 when the
            // derivative scatters around the slope more than around its own mean.
            DerivativeRSquared = MathNet.Numerics.GoodnessOfFit.CoefficientOfDetermination(slopeValues, deriv);
            // syValues is never written, so it holds zeros and the second derivative is scored
            // against a flat zero line.
            SecondDerivativeRSquared = GoodnessOfFit.CoefficientOfDetermination(syValues, deriv2);

        }

        private void DetermineSlope(double[] magnitude, double[] real, double[] imaginary)
        {

            // Starts the recursion over the whole trace; the top-level call cannot return null
            // because the stop test is skipped on the first iteration, so these properties are
            // always set on this path.
            var slopeInfo = DetermineSlopeAux(Time, magnitude, Values.Length - 1, true);
            if (slopeInfo != null)
            {
                Slope = slopeInfo.Slope;
                TimeOfDeath = slopeInfo.TimeOfDeath;
                IndexOfToD = slopeInfo.IndexOfToD;
                SlopeRSquared = slopeInfo.RSquared;
            }

        }

        private double DetermineSlope2()
        {
            double intensity0 = Values[0].Magnitude;
            double intensity1 = Values[Length - 1].Magnitude;

            double minJunk      = double.PositiveInfinity;
            double minSlopeVal  = 0.0;

            for (int i = 1; i < Length-1; i++)
            {
                double val = Values[i].Magnitude;
                double slope = (val - intensity0) / (i);
                double mse = 0.0;

                for (int j = 1; j < i; j++)
                {
                    double predictedVal = intensity0 + (j - 1) * slope;
                    mse += Math.Pow(Values[j].Magnitude - predictedVal, 2);
                }
                for (int j = i + 1; j < Length; j++)
                {
                    mse += Math.Pow(Values[j].Magnitude - val, 2);
                }
                if (mse <= minJunk)
                {
                    minJunk      = mse;
                    minSlopeVal  = slope;
                }
            }

            return minSlopeVal;
        }

        private double DetermineSlope3()
        {
            double intensity0 = Values[0].Magnitude;
            double intensity1 = Values[Length - 1].Magnitude;
            double timeLength = Time[Length-1] - Time[0];

            var slope = (intensity1 - intensity0) / timeLength;

            var diff = new double[Length];
            var line = new double[Length];
            var maxDiff = 0.0;
            int maxIndex = -1;
            for(int i = 0; i < Length; i++)
            {
                var value = slope *Time[i]+Time[0];
                diff[i] = Values[i].Magnitude - value;
                line[i] = value;
                if (diff[i] > maxDiff)
                {
                   maxDiff = diff[i];
                  maxIndex = i;
                }
            }

            using (var writer = new StreamWriter("slope.txt"))
            {
                writer.WriteLine("x\ty\tline");
                for (int i = 0; i < Length; i+=2000)
                {
                    writer.WriteLine($"{Time[i]}\t{diff[i]}\t{line[i]}");
                }
            }

            return (Values[maxIndex].Magnitude - intensity0) / (Time[maxIndex] - Time[0]);
        }

        /// <summary>
        /// Draws a chord from point 0 to endIndex and finds the point lying furthest above it, then
        /// recurses on the prefix ending there. Deeper calls return null when that rise is under
        /// 10% of the largest magnitude seen, or when nothing lies above the chord. The caller then
        /// fits its own prefix instead. Example: magnitudes {0,10,20,30,30,30} at times 0..5 give
        /// chord slope 6 and index 3 sitting 12 above it. The call on 0..3 finds nothing above its
        /// chord, so the fit covers 0..3 with slope 10 and time of death 3.
        /// </summary>
        private SlopeInfo DetermineSlopeAux(double[] time, double[] cip, int endIndex, bool firstIteration) //determine slope by fitting to a line
        {
            //recursively get slopes

            double cip0 = cip[0];
            double cipEnd = cip[endIndex];
            double timeRange = time[endIndex] - time[0];

            double slope = (cipEnd - cip0) / timeRange; // rise/run

            // maxY starts at 0 and tracks the largest value in the prefix; magnitudes are
            // non-negative, so it is the true maximum used by the 10% test.
            double maxY = 0.0;
            double maxSlope = 0.0;
            int indexOfMax = -1; // the largest distance from the line 
            for (int i = 0; i <= endIndex; i++)
            {
                // The line starts at the first point.
                double lineY = cip0 + slope * (time[i] - time[0]);

                // diff between actual and slope
                double diffY = cip[i] - lineY;

                // update
                if (diffY > maxSlope)
                {
                    // update
                    maxSlope = diffY;
                    // Only strictly positive distances are taken, so point 0, which lies on its
                    // own chord, is never chosen; each recursive call therefore works on a shorter
                    // prefix ending after index 0.
                    indexOfMax = i;
                }
                if(cip[i] > maxY)
                {
                    maxY = cip[i];
                }
            }

            if(!firstIteration)
            {              
                // Stops when the bend is too small to matter relative to the signal size, or when
                // no point lies above the chord, so the caller's prefix is the one fitted.
                if (maxSlope < .1 * maxY || indexOfMax < 0)
                {                
                    return null; // stop recursion
                }
            }

            // recursion
            if (indexOfMax < 0)
                return CalculateSlopeLeastSquares(cip, time, endIndex);
            // A non-null result from deeper down wins, so the shortest prefix that still passes
            // the 10% test decides the slope and time of death.
            var output = DetermineSlopeAux(time, cip, indexOfMax, false);
            if (output != null)
                return output;

            // return result of terminating case
            return CalculateSlopeLeastSquares(cip, time, indexOfMax);
        }
                                                 
        private SlopeInfo CalculateSlope(IList<Complex> cip, IList<double> time, double mag0, int indexOfMax)
        {
            var slope = (cip[indexOfMax].Magnitude - mag0) / (time[indexOfMax] - time[0]);
            var rSquared = MathUtility.CoefficientOfDetermination(time.Take(indexOfMax + 1).ToList(), cip.Take(indexOfMax + 1).Select(c => c.Magnitude).ToList(), t => slope * t);
            return new SlopeInfo
            {
                Slope = slope,
                TimeOfDeath = time[indexOfMax],
                IndexOfToD = indexOfMax,
                RSquared = rSquared
            };
        }

        // least squares best fit arithmetic method
        private SlopeInfo CalculateSlopeLeastSquares(double[] cip, double[] time, int indexOfMax)
        {

            // create a smaller array of the CIP
            var cipSmaller = new double[indexOfMax + 1];
            // Only points 0..indexOfMax are fitted, so the line describes the rise up to the time
            // of death. Fit.Line returns the intercept first and the slope second, which is why y
            // is the intercept.
            var timePart = new double[indexOfMax + 1];
            Array.Copy(time, 0, timePart, 0, indexOfMax + 1);
            Array.Copy(cip, 0, cipSmaller, 0, indexOfMax + 1);

            // call best-fit line function from package
            var (y, slope) = Fit.Line(timePart, cipSmaller);

            var estimates = new double[indexOfMax+1];
 
            for (int i =0; i<timePart.Length; i++)
            {
                // time[i] equals timePart[i] for every i fitted here, so the estimates line up
                // with cipSmaller.
                estimates[i] = slope * time[i] + y;
            }

            // GoodnessOfFit.RSquared is the squared correlation between fitted and observed
            // values, so a good straight rise scores near 1.
            var rSquared = MathNet.Numerics.GoodnessOfFit.RSquared(estimates, cipSmaller);
           
           return new SlopeInfo
            {
                Slope = slope,
                TimeOfDeath = time[indexOfMax],
                IndexOfToD = indexOfMax,
                RSquared = rSquared
            };
        }

        /// <summary>
        /// Uses a forward difference at the first point, a backward difference at the last, and
        /// central differences in between. Example: values {0,1,4,9} at times {0,1,2,3} give
        /// {1,2,4,5}. Needs at least two points.
        /// </summary>
        private double[] CalcDerivative(double[] values) // values is CIP but in magnitude
        {
            double[] output = new double[values.Length];

            // slope at first point
            output[0] = CalcDifferenceQuotient(Time, values, 0, 1);

            // each point in between first and last, from previous point to next point
            for (int i = 1; i < values.Length - 1; i++)
            {
                output[i] = CalcDifferenceQuotient(Time, values, i - 1, i + 1);
            }

            // last value is difference quotient with last value and second to last value
            output[output.Length - 1] = CalcDifferenceQuotient(Time, values, values.Length - 2, values.Length - 1);
            
            // output array is the derivative
            return output;
        }

        // method is allowed to be inlined
        // a difference quotient is an approximation of a derivative
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private double CalcDifferenceQuotient(double[] x, double[] y, int index1, int index2)
        {
            // Equal x values make this double division yield infinity or NaN rather than throw.
            return (y[index2] - y[index1]) / (x[index2] - x[index1]);
        }

        /// <summary>
        /// Carries one fit result out of the recursion so DetermineSlope can copy it into the CIP's
        /// properties.
        /// </summary>
        private class SlopeInfo
        {
            public double Slope { get; set; }
            public double TimeOfDeath { get; set; }
            public int IndexOfToD { get; set; }
            public double RSquared { get; set; }
        }
    }
}
