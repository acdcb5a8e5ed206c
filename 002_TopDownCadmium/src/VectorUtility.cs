using System.Numerics;
using System.Runtime.Intrinsics;

namespace TopDown.Cadmium;

/// <summary>
/// Packs complex values two to a Vector128 of floats (re, im, re, im) and multiplies such packed
/// runs.
/// </summary>
public static class VectorUtility
{
    public static Vector128<float>[] ConvertToVectorPairs(Span<Complex> values)
    {
        return ConvertToVectorPairs(values, 0f, 0);
    }

    /// <summary>
    /// Packs the values from offset on; an odd count leaves the last vector's second value as
    /// padValue.
    /// </summary>
    public static Vector128<float>[] ConvertToVectorPairs(Span<Complex> values, float padValue, int offset)
    {
        int count = Math.Max(0, values.Length - offset);
        var result = new Vector128<float>[(count + 1) / 2];
        for (int i = 0; i < result.Length; i++)
        {
            var first = values[offset + 2 * i];
            int secondIndex = offset + 2 * i + 1;
            if (secondIndex < values.Length)
            {
                var second = values[secondIndex];
                result[i] = Vector128.Create((float)first.Real, (float)first.Imaginary, (float)second.Real, (float)second.Imaginary);
            }
            else
            {
                result[i] = Vector128.Create((float)first.Real, (float)first.Imaginary, padValue, padValue);
            }
        }

        return result;
    }

    /// <summary>
    /// Sum of the complex products of the values packed in a and b, pair by pair.
    /// </summary>
    public static Complex DotProductComplex2(Span<Vector128<float>> a, Span<Vector128<float>> b)
    {
        var real = Vector128<float>.Zero;
        var imaginary = Vector128<float>.Zero;
        for (int i = 0; i < b.Length; i++)
        {
            var x = a[i];
            var y = b[i];
            // y with re and im swapped in each pair: (im, re, im, re)
            var ySwapped = Vector128.Shuffle(y, Vector128.Create(1, 0, 3, 2));
            real += x * y;
            imaginary += x * ySwapped;
        }

        // real holds (xr*yr, xi*yi, ...): re = xr*yr - xi*yi. imaginary holds (xr*yi, xi*yr, ...).
        double re = real.GetElement(0) - real.GetElement(1) + real.GetElement(2) - real.GetElement(3);
        double im = imaginary.GetElement(0) + imaginary.GetElement(1) + imaginary.GetElement(2) + imaginary.GetElement(3);
        return new Complex(re, im);
    }
}
