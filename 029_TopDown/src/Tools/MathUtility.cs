using Quadruple;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace TopDown.Tools
{
    /// <summary>
    /// Shared numeric helpers. Ties go to the earliest element, and empty input throws rather than
    /// returning a default.
    /// </summary>
    public static class MathUtility
    {
        #region Math Tools

        /// <summary>
        /// Adjusts the value referenced by the "oldMinimum" parameter if the specified value is less than it.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReplaceIfLess(double newValue, ref double oldMinimum)
        {
            if (newValue < oldMinimum)
            {
                oldMinimum = newValue;
            }
        }

        /// <summary>
        /// Adjusts the value referenced by the "oldMinimum" parameter if the specified value is less than it.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReplaceIfLess(int newValue, ref int oldMinimum)
        {
            if (newValue < oldMinimum)
            {
                oldMinimum = newValue;
            }
        }

        /// <summary>
        /// Adjusts the value referenced by the "oldMaximum" parameter if the specified value is greater than it.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReplaceIfMore(double newValue, ref double oldMaximum)
        {
            if (newValue > oldMaximum)
            {
                oldMaximum = newValue;
            }
        }

        /// <summary>
        /// Adjusts the value referenced by the "oldMaximum" parameter if the specified value is greater than it.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReplaceIfMore(int newValue, ref int oldMaximum)
        {
            if (newValue > oldMaximum)
            {
                oldMaximum = newValue;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReplaceIfMore(Quad newValue, ref Quad oldMaximum)
        {
            if (newValue > oldMaximum)
            {
                oldMaximum = newValue;
            }
        }

        /// <summary>
        /// Uses strict '&gt;', so among equal maxima the first one is returned. NaN never replaces
        /// the current best, so a NaN from the first element sticks.
        /// </summary>
        public static TSource FirstWithMax<TSource>(this IEnumerable<TSource> source, Func<TSource, double> selector)
        {
            using (IEnumerator<TSource> e = source.GetEnumerator())
            {
                // An empty sequence throws instead of returning default(TSource).
                if (!e.MoveNext())
                {
                    throw new InvalidOperationException("Sequence has no elements.");
                }

                TSource max = e.Current;
                double maxValue = selector(max);
                while (e.MoveNext())
                {
                    double value = selector(e.Current);
                    if (value > maxValue)
                    {
                        maxValue = value;
                        max = e.Current;
                    }
                }

                return max;
            }
        }

        /// <summary>
        /// Same tie rule as the double overload: the earliest maximum wins.
        /// </summary>
        public static TSource FirstWithMax<TSource>(this IEnumerable<TSource> source, Func<TSource, Quad> selector)
        {
            using (IEnumerator<TSource> e = source.GetEnumerator())
            {
                if (!e.MoveNext())
                {
                    throw new InvalidOperationException("Sequence has no elements.");
                }

                TSource max = e.Current;
                Quad maxValue = selector(max);
                while (e.MoveNext())
                {
                    Quad value = selector(e.Current);
                    if (value > maxValue)
                    {
                        maxValue = value;
                        max = e.Current;
                    }
                }

                return max;
            }
        }

        /// <summary>
        /// Negating the selector turns the minimum search into a maximum search and keeps the
        /// first-wins tie rule.
        /// </summary>
        public static TSource FirstWithMin<TSource>(this IEnumerable<TSource> source, Func<TSource, double> selector)
        {
            return source.FirstWithMax(t => -selector(t));
        }

        /// <summary>
        /// Casts to ReadOnlySpan so both span kinds share one loop.
        /// </summary>
        public static T FirstWithMax<T>(this Span<T> source, Func<T, double> selector)
        {
            return ((ReadOnlySpan<T>)source).FirstWithMax(t => selector(t));
        }

        public static T FirstWithMin<T>(this Span<T> source, Func<T, double> selector)
        {
            return ((ReadOnlySpan<T>)source).FirstWithMin(t => selector(t));
        }

        public static T FirstWithMax<T>(this ReadOnlySpan<T> source, Func<T, double> selector)
        {
            if (source.IsEmpty || source.Length == 0)
            {
                throw new InvalidOperationException("Sequence has no elements.");
            }

            T max = source[0];
            double maxValue = selector(max);
            for (int i = 1; i < source.Length; i++)
            {
                double value = selector(source[i]);
                if (value > maxValue)
                {
                    maxValue = value;
                    max = source[i];
                }
            }

            return max;
        }

        public static T FirstWithMin<T>(this ReadOnlySpan<T> source, Func<T, double> selector)
        {
            return source.FirstWithMax(t => -selector(t));
        }

        /// <summary>
        /// Distance is absolute, so a value 0.5 below the target ties with one 0.5 above it. The
        /// earlier element is returned.
        /// </summary>
        public static T FirstClosestTo<T>(this IEnumerable<T> source, double value, Func<T, double> selector)
        {
            return source.FirstWithMin(t => Math.Abs(selector(t) - value));
        }

        /// <summary>
        /// Returns the index of the first maximum.
        /// </summary>
        public static int IndexOfMax<T>(this IList<T> source, Func<T, double> selector)
        {
            if (source == null || source.Count == 0)
            {
                throw new ArgumentException("source must contain values", nameof(source));
            }

            int index = -1;
            // Starts below every finite value. If every selector result is NaN or negative
            // infinity, nothing beats it and the result stays -1.
            double maxValue = double.MinValue;
            for (int i = 0; i < source.Count; i++)
            {
                double value = selector(source[i]);
                if (value > maxValue)
                {
                    index = i;
                    maxValue = value;
                }
            }

            return index;
        }

        /// <summary>
        /// Returns the index of the first element in a sequence that satisfies a specified condition, or -1 if there is none.
        /// </summary>
        /// <param name="items"></param>
        /// <param name="predicate"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">items or predicate is null</exception>
        public static int FindIndex<T>(this IEnumerable<T> items, Func<T, bool> predicate)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            if (predicate == null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }

            // Counts only the elements visited. Enumeration stops at the first match, so later
            // elements are never pulled.
            int i = 0;
            foreach (T t in items)
            {
                if (predicate(t))
                {
                    return i;
                }

                i++;
            }

            return -1;
        }

        /// <summary>
        /// Returns the index of the first element in a list that satisfies a specified condition, or -1 if there is none.
        /// </summary>
        /// <param name="items"></param>
        /// <param name="predicate"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">items or predicate is null</exception>
        public static int FindIndex<T>(this IList<T> items, Func<T, bool> predicate)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            if (predicate == null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }

            for (int i = 0; i < items.Count; i++)
            {
                if (predicate(items[i]))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns a value indicating whether the specified numbers are equal to within a specified epsilon scaled by the sizes
        /// of the numbers.
        /// </summary>
        /// <remarks>
        /// Adapted from <see href="http://floating-point-gui.de/errors/comparison/"/> and <see href="http://stackoverflow.com/a/18894304"/>. 
        /// </remarks>
        public static bool EqualWithinRelativeEpsilon(double x, double y, double relativeEpsilon = 1E-15)
        {
            // Exact equality also covers 0 versus -0. If one value is zero and the other is not,
            // the tolerance is scaled by the nonzero one and never passes. NaN fails every
            // comparison, so it returns false.
            if (x == y)
                return true; // This handles infinities

            double absoluteX = Math.Abs(x);
            double absoluteY = Math.Abs(y);

            // The tolerance scales with the larger magnitude. With x = 1e6 and y = 1e6 + 1e-10,
            // the difference 1e-10 is below 1e6 * 1e-15 = 1e-9, so this returns true.
            if (absoluteX > absoluteY)
            {
                return Math.Abs(x - y) < absoluteX * relativeEpsilon;
            }

            return Math.Abs(x - y) < absoluteY * relativeEpsilon;
        }

        /// <summary>
        /// Returns a value indicating whether the specified numbers are equal to within a specified epsilon scaled by the sizes
        /// of the numbers.
        /// </summary>
        public static bool EqualWithinRelativeEpsilon(Quad x, Quad y, Quad relativeEpsilon)
        {
            if (x == y)
                return true; // This handles infinities

            Quad absoluteX = Quad.Abs(x);
            Quad absoluteY = Quad.Abs(y);

            if (absoluteX > absoluteY)
            {
                return Quad.Abs(x - y) < absoluteX * relativeEpsilon;
            }

            return Quad.Abs(x - y) < absoluteY * relativeEpsilon;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double LinearInterpolationToFindX(double y, double x0, double y0, double x1, double y1)
        {
            // Requires y0 != y1, otherwise the division gives infinity or NaN. Values outside the
            // segment are extrapolated. For y = 5 between (0,0) and (10,10), this gives 5.
            return ((y - y0) * (x1 - x0)) / (y1 - y0) + x0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double LinearInterpolationToFindY(double x, double x0, double y0, double x1, double y1)
        {
            // Requires x0 != x1. Values outside the segment are extrapolated on the same line.
            return (x - x0) * (y1 - y0) / (x1 - x0) + y0;
        }

        /// <summary>
        /// Get coefficient of determination (R^2) for linear regression.
        /// </summary>
        public static double CoefficientOfDetermination(IList<double> y, IList<double> fitY)
        {
            // Average throws on an empty list. fitY must have at least as many items as y.
            double mean = y.Average();
            double totalError = 0;
            double mseTotal = 0;

            for (int i = 0; i < y.Count; i++)
            {
                totalError += Math.Pow(y[i] - fitY[i], 2.0);
                mseTotal += Math.Pow(y[i] - mean, 2.0);
            }

            // If all y are equal, mseTotal is 0 and the result is infinite or NaN. The result goes
            // negative when the fit is worse than the mean.
            return 1.0 - totalError / mseTotal;
        }

        public static double CoefficientOfDetermination(IList<double> x, IList<double> y, Func<double, double> fitFunction)
        {
            // Evaluates the fit at each x, so x and y must line up one to one.
            IList<double> fitY = x.Select(fitFunction).ToList();
            return CoefficientOfDetermination(y, fitY);
        }
        
        /// <summary>
        /// Fits a quadratic to three points and returns coefficients "a", "b", and "c".
        /// </summary>
        public static Tuple<double, double, double> FitQuadraticToThreePoints(double x1, double x2, double x3, double y1, double y2, double y3)
        {
            // All three x values must differ. For (0,0), (1,1), (2,4) this gives a = 1, b = 0, c =
            // 0, which is y = x².
            double a = ((y2 - y1) / (x2 - x1) + (y3 - y1) / (x1 - x3)) / (x2 - x3);
            double b = (y2 - y1) / (x2 - x1) - a * (x2 + x1);
            double c = y1 - a * x1 * x1 - b * x1;

            return Tuple.Create(a, b, c);
        }

        public readonly record struct QuadraticFit(double a, double b, double c, double vertexX, double vertexY);

        /// <summary>
        /// Fits a quadratic to three points and returns coefficients "a", "b", and "c" and the vertex.
        /// </summary>
        public static QuadraticFit FitQuadraticAndFindVertex(double x1, double x2, double x3, double y1, double y2, double y3)
        {
            // Shifting x so the middle point sits at 0 keeps the squared terms small for large x,
            // which limits cancellation. The coefficients are mapped back below.
            double normalization = x2;
            x1 -= normalization;
            x2 -= normalization;
            x3 -= normalization;

            (double a, double b, double c) = FitQuadraticToThreePoints(x1, x2, x3, y1, y2, y3);

            // Collinear points give a = 0, which makes the vertex infinite or NaN.
            double vertexX = -b / (2.0 * a);
            // c - b²/(4a) written without squaring b. A shift in x does not change vertexY.
            double vertexY = vertexX * b / 2.0 + c;

            // Undoes the shift: b' = b - 2an and c' = an² - bn + c. For x = 99, 100, 101 and y =
            // 6, 5, 6, the shifted fit is a = 1, b = 0, c = 5. This maps back to b = -200, c =
            // 10005 and a vertex at (100, 5).
            var fit = new QuadraticFit(
                a,
                b - 2.0 * a * normalization,
                (a * normalization * normalization) - (b * normalization) + c,
                vertexX + normalization,
                vertexY);

            return fit;
        }

        public static Func<double, double> LinearInterpolationToFindY(double x0, double y0, double x1, double y1)
        {
            // The slope is computed once and captured by the returned function.
            double slope = (y1 - y0) / (x1 - x0);
            return x => (x - x0) * slope + y0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Log(Quad quad, Quad logBase)
        {
            // Change of base. A logBase of 1 divides by a zero log.
            return Quad.Log(quad) / Quad.Log(logBase);
        }

        #endregion

        /// <summary>
        /// Gets the Cartesian product of the specified sequences as ordered lists,
        /// one item taken from each sequence.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> CartesianProduct<T>(this IEnumerable<IEnumerable<T>> sequences)
        {
            // Seeded with one empty sequence, so empty input yields a single empty product. Any
            // empty inner sequence makes the whole result empty. Inner sequences are enumerated
            // repeatedly and lazily. For example, {1,2} × {a} gives {1,a}, {2,a}.
            IEnumerable<IEnumerable<T>> emptyProduct = new[] { Enumerable.Empty<T>() };
            return sequences.Aggregate(
              emptyProduct,
              (accumulator, sequence) =>
                  from accseq in accumulator
                  from item in sequence
                  select accseq.Concat(new[] { item })
                  );
        }

        #region Statistics-related calculations

        /// <summary>
        /// Values 10 and 20 with weights 1 and 3 give (10 + 60) / 4 = 17.5.
        /// </summary>
        public static double WeightedAverage<T>(this IEnumerable<T> records, Func<T, double> value, Func<T, double> weight)
        {
            if (records == null)
            {
                throw new ArgumentNullException(nameof(records), "records is null.");
            }

            var count = 0;
            double valueSum = 0;
            double weightSum = 0;

            foreach (T record in records)
            {
                count++;

                double weightValue = weight(record);
                valueSum += value(record) * weightValue;
                weightSum += weightValue;
            }

            if (count == 0)
                throw new ArgumentException("records is empty.");
            // A single record returns its value even when its weight is 0. The source is
            // enumerated a second time here, so a lazy sequence must yield the same record again.
            if (count == 1) // No need for calculating weighted average if there is only one value.
                return value(records.Single());
            // Mixed-sign weights that cancel to zero also fall through to the exception.
            if (weightSum != 0)
                return valueSum / weightSum;

            // If we reach this point, all weights were 0.
            throw new DivideByZeroException($"Division of {valueSum} by zero.");
        }

        /// <summary>
        /// The rank of each value (1 for the smallest); tied values share their average rank.
        /// </summary>
        public static IList<double> GetRanks(this IList<double> values)
        {
            return MathNet.Numerics.Statistics.Statistics.Ranks(values);
        }

        /// <summary>
        /// Pearson correlation coefficient of two equally long lists.
        /// </summary>
        public static double CorrelationCoefficient(this IList<double> x, IList<double> y)
        {
            return MathNet.Numerics.Statistics.Correlation.Pearson(x, y);
        }

        #region Gamma Distribution

        /// <summary>
        /// Fits a gamma distribution to n positive values by maximum likelihood, given their sum and
        /// the sum of their logarithms. The shape k solves ln(k) - digamma(k) = ln(mean) - mean of the
        /// logarithms; it starts from the usual closed-form estimate and is refined by Newton steps
        /// until a step is below the tolerance. The rate is k / mean.
        /// </summary>
        public static MathNet.Numerics.Distributions.Gamma FitGammaDistributionMaximumLikelihood(double sum, double sumLog, int n, double tolerance)
        {
            double mean = sum / n;
            double s = Math.Log(mean) - sumLog / n;
            double shape = (3 - s + Math.Sqrt((s - 3) * (s - 3) + 24 * s)) / (12 * s);

            for (int iteration = 0; iteration < 100; iteration++)
            {
                double f = Math.Log(shape) - MathNet.Numerics.SpecialFunctions.DiGamma(shape) - s;
                double h = shape * 1e-5;
                double trigamma = (MathNet.Numerics.SpecialFunctions.DiGamma(shape + h) - MathNet.Numerics.SpecialFunctions.DiGamma(shape - h)) / (2 * h);
                double step = f / (1 / shape - trigamma);
                // The shape stays positive: a step past zero is halved instead.
                double next = shape - step;
                shape = next > 0 ? next : shape / 2;
                if (Math.Abs(step) < tolerance)
                {
                    break;
                }
            }

            return new MathNet.Numerics.Distributions.Gamma(shape, shape / mean);
        }

        #endregion

        #endregion
    }
}
