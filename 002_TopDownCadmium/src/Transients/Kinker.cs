namespace TopDown.Cadmium.Transients;

/// <summary>
/// Finds kinks in a plot: the plot is convolved with a bilinear kernel (the least-squares slope of
/// the kinkLength points after a point minus that of the kinkLength points before it), and the
/// local optima of that second derivative are the kinks. Strengths are scaled by maxValue.
/// </summary>
public class Kinker
{
    public virtual IEnumerable<Tuple<int, float>> GetKinks(Span<float> y, float maxValue, int kinkLength)
    {
        var kinks = new List<Tuple<int, float>>();
        if (kinkLength < 1 || y.Length < 2 * kinkLength + 1)
            return kinks;

        double weightSum = 0;
        for (int j = 1; j <= kinkLength; j++)
            weightSum += (double)j * j;

        var secondDerivative = new float[y.Length];
        for (int i = kinkLength; i < y.Length - kinkLength; i++)
        {
            double right = 0, left = 0;
            for (int j = 1; j <= kinkLength; j++)
            {
                right += j * (y[i + j] - y[i]);
                left += j * (y[i] - y[i - j]);
            }
            secondDerivative[i] = (float)((right - left) / weightSum);
        }

        float scale = maxValue == 0 ? 1 : maxValue;
        for (int i = kinkLength + 1; i < y.Length - kinkLength - 1; i++)
        {
            float value = Math.Abs(secondDerivative[i]);
            if (value > 0 && value >= Math.Abs(secondDerivative[i - 1]) && value > Math.Abs(secondDerivative[i + 1]))
            {
                kinks.Add(new Tuple<int, float>(i, secondDerivative[i] / scale));
            }
        }

        return kinks;
    }
}
