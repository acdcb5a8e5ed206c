// Stand-in for the outside Quadruple library (its Quad type), which no registry here serves. Written from
// the callers in parts 028, 029, 031 and 038: a binary float with a double significand and a 64-bit
// exponent, so that products and sums of probabilities far below double's range (1e-400 * 1e-400) keep
// about double precision. Each operation rounds once, as double arithmetic does.
using System.Globalization;

namespace Quadruple;

/// <summary>
/// A float worth <c>significand * 2^exponent</c>. A finite non-zero value holds a significand with
/// 1 &lt;= |significand| &lt; 2; zero holds 0 (so <c>default(Quad)</c> is zero); infinities and NaN hold
/// the double infinity or NaN as significand and exponent 0.
/// </summary>
public struct Quad : IComparable<Quad>, IComparable, IEquatable<Quad>
{
    /// <summary>Largest exponent a finite value holds; above it a result becomes infinite.</summary>
    private const long MaxExponent = long.MaxValue / 4;

    /// <summary>Smallest exponent a non-zero value holds; below it a result becomes zero.</summary>
    private const long MinExponent = -MaxExponent;

    /// <summary>Beyond this many binary places the smaller addend is below half an ulp of the larger.</summary>
    private const long AddAlignLimit = 60;

    private const double Ln2 = 0.69314718055994530941723212145818;

    private double _significand;
    private long _exponent;

    public static readonly Quad Zero = default;
    public static readonly Quad One = new Quad(1.0);
    public static readonly Quad MaxValue = Make(BitConverter.Int64BitsToDouble(0x3FFFFFFFFFFFFFFF), MaxExponent);
    public static readonly Quad PositiveInfinity = Make(double.PositiveInfinity, 0);
    public static readonly Quad NegativeInfinity = Make(double.NegativeInfinity, 0);
    public static readonly Quad NaN = Make(double.NaN, 0);

    public Quad(double value)
    {
        this = Normalize(value, 0);
    }

    private static Quad Make(double significand, long exponent)
    {
        Quad q;
        q._significand = significand;
        q._exponent = exponent;
        return q;
    }

    /// <summary>Brings significand * 2^exponent to the held form (|significand| in [1, 2)).</summary>
    private static Quad Normalize(double significand, long exponent)
    {
        if (significand == 0)
        {
            return Zero;
        }
        if (double.IsNaN(significand) || double.IsInfinity(significand))
        {
            return Make(significand, 0);
        }

        int shift = Math.ILogB(significand);
        significand = Math.ScaleB(significand, -shift);
        exponent += shift;
        if (exponent > MaxExponent)
        {
            return significand > 0 ? PositiveInfinity : NegativeInfinity;
        }
        if (exponent < MinExponent)
        {
            return Zero;
        }
        return Make(significand, exponent);
    }

    private bool IsFiniteNonZero => _significand != 0 && double.IsFinite(_significand);

    public static bool IsNaN(Quad value) => double.IsNaN(value._significand);

    public static bool IsInfinity(Quad value) => double.IsInfinity(value._significand);

    public static bool IsPositiveInfinity(Quad value) => double.IsPositiveInfinity(value._significand);

    public static bool IsNegativeInfinity(Quad value) => double.IsNegativeInfinity(value._significand);

    // ---- conversions ----

    public static implicit operator Quad(double value) => new Quad(value);

    public static implicit operator Quad(long value) => new Quad(value);

    public static implicit operator Quad(int value) => new Quad(value);

    /// <summary>Gives 0 below double's range and infinity above it.</summary>
    public static explicit operator double(Quad value)
    {
        if (!value.IsFiniteNonZero)
        {
            return value._significand;
        }
        if (value._exponent > 1024)
        {
            return value._significand > 0 ? double.PositiveInfinity : double.NegativeInfinity;
        }
        if (value._exponent < -1080)
        {
            return value._significand > 0 ? 0.0 : -0.0;
        }
        return Math.ScaleB(value._significand, (int)value._exponent);
    }

    /// <summary>Whole part, as a double's cast to long gives it.</summary>
    public static explicit operator long(Quad value) => (long)(double)value;

    // ---- arithmetic ----

    public static Quad operator -(Quad value) => Make(-value._significand, value._exponent);

    public static Quad operator +(Quad value) => value;

    public static Quad operator +(Quad a, Quad b)
    {
        if (!double.IsFinite(a._significand) || !double.IsFinite(b._significand))
        {
            return Make(a._significand + b._significand, 0);
        }
        if (a._significand == 0)
        {
            return b;
        }
        if (b._significand == 0)
        {
            return a;
        }
        if (a._exponent < b._exponent)
        {
            (a, b) = (b, a);
        }

        long gap = a._exponent - b._exponent;
        if (gap > AddAlignLimit)
        {
            return a;
        }
        // Both parts are normal doubles here, so the one double addition rounds the exact sum once.
        return Normalize(a._significand + Math.ScaleB(b._significand, -(int)gap), a._exponent);
    }

    public static Quad operator -(Quad a, Quad b) => a + (-b);

    public static Quad operator *(Quad a, Quad b)
    {
        // Zero, infinity and NaN carry exponent 0 and follow double's rules through the significands.
        return Normalize(a._significand * b._significand, a._exponent + b._exponent);
    }

    public static Quad operator /(Quad a, Quad b)
    {
        return Normalize(a._significand / b._significand, a._exponent - b._exponent);
    }

    /// <summary>Adds other to this value in place.</summary>
    public void Add(Quad other)
    {
        this = this + other;
    }

    /// <summary>Subtracts other from this value in place.</summary>
    public void Subtract(Quad other)
    {
        this = this - other;
    }

    /// <summary>Multiplies this value by other in place.</summary>
    public void Multiply(Quad other)
    {
        this = this * other;
    }

    /// <summary>Divides this value by other in place.</summary>
    public void Divide(Quad other)
    {
        this = this / other;
    }

    public static Quad Abs(Quad value) => Make(Math.Abs(value._significand), value._exponent);

    /// <summary>value raised to power; whole powers by repeated squaring, others through log2.</summary>
    public static Quad Pow(Quad value, double power)
    {
        if (power == 0)
        {
            return One;
        }
        if (double.IsNaN(power) || IsNaN(value))
        {
            return NaN;
        }
        if (!value.IsFiniteNonZero || double.IsInfinity(power))
        {
            if (value.IsFiniteNonZero)
            {
                // Infinite power: only the magnitude against 1 matters.
                int toOne = Abs(value).CompareTo(One);
                double magnitude = toOne == 0 ? 1.0 : toOne > 0 ? 2.0 : 0.5;
                return new Quad(Math.Pow(value._significand < 0 ? -magnitude : magnitude, power));
            }
            return new Quad(Math.Pow(value._significand, power));
        }

        if (Math.Floor(power) == power && Math.Abs(power) <= 9007199254740992.0)
        {
            ulong n = (ulong)Math.Abs(power);
            Quad result = One;
            Quad square = value;
            while (n != 0)
            {
                if ((n & 1) != 0)
                {
                    result *= square;
                }
                n >>= 1;
                if (n != 0)
                {
                    square *= square;
                }
            }
            return power < 0 ? One / result : result;
        }

        if (value._significand < 0)
        {
            return NaN;
        }

        // log2(value^power) = power * exponent + power * log2(significand); the first product's
        // rounding error is recovered with a fused multiply-add so the whole part stays exact.
        double exponentPart = power * value._exponent;
        if (Math.Abs(exponentPart) > MaxExponent)
        {
            return exponentPart > 0 ? PositiveInfinity : Zero;
        }
        double exponentError = Math.FusedMultiplyAdd(power, value._exponent, -exponentPart);
        double whole = Math.Floor(exponentPart);
        double fraction = (exponentPart - whole) + exponentError + power * Math.Log2(value._significand);
        double fractionWhole = Math.Floor(fraction);
        return Normalize(Math.Pow(2.0, fraction - fractionWhole), (long)whole + (long)fractionWhole);
    }

    /// <summary>Pow, telling whether the result is NaN.</summary>
    public static Quad Pow(Quad value, double power, out bool isNaN)
    {
        Quad result = Pow(value, power);
        isNaN = IsNaN(result);
        return result;
    }

    /// <summary>Natural logarithm, as a double (it stays in range for every Quad).</summary>
    public static double Log(Quad value)
    {
        if (!value.IsFiniteNonZero)
        {
            return Math.Log(value._significand);
        }
        if (value._significand < 0)
        {
            return double.NaN;
        }
        return Math.Log(value._significand) + value._exponent * Ln2;
    }

    /// <summary>Logarithm of this value in the given base, as a double.</summary>
    public double Log(double logBase) => Log(this) / Math.Log(logBase);

    // ---- comparison ----

    /// <summary>Order of two values that are not NaN.</summary>
    private static int Compare(Quad a, Quad b)
    {
        if (a._significand == b._significand && a._exponent == b._exponent)
        {
            return 0;
        }
        // A correctly rounded difference keeps the sign of the exact one.
        double difference = (a - b)._significand;
        return difference > 0 ? 1 : difference < 0 ? -1 : 0;
    }

    public static bool operator ==(Quad a, Quad b) => a._significand == b._significand && (a._exponent == b._exponent);

    public static bool operator !=(Quad a, Quad b) => !(a == b);

    public static bool operator <(Quad a, Quad b) => !IsNaN(a) && !IsNaN(b) && Compare(a, b) < 0;

    public static bool operator >(Quad a, Quad b) => !IsNaN(a) && !IsNaN(b) && Compare(a, b) > 0;

    public static bool operator <=(Quad a, Quad b) => !IsNaN(a) && !IsNaN(b) && Compare(a, b) <= 0;

    public static bool operator >=(Quad a, Quad b) => !IsNaN(a) && !IsNaN(b) && Compare(a, b) >= 0;

    /// <summary>Orders as double.CompareTo does: NaN before every other value and equal to itself.</summary>
    public int CompareTo(Quad other)
    {
        if (IsNaN(this))
        {
            return IsNaN(other) ? 0 : -1;
        }
        if (IsNaN(other))
        {
            return 1;
        }
        return Compare(this, other);
    }

    public int CompareTo(object obj)
    {
        if (obj == null)
        {
            return 1;
        }
        if (obj is Quad other)
        {
            return CompareTo(other);
        }
        throw new ArgumentException("Object must be of type Quad.", nameof(obj));
    }

    public bool Equals(Quad other) => this == other || (IsNaN(this) && IsNaN(other));

    public override bool Equals(object obj) => obj is Quad other && Equals(other);

    public override int GetHashCode()
    {
        // Zero is held as 0 with exponent 0; -0.0 and 0.0 must hash alike.
        double significand = _significand == 0 ? 0.0 : _significand;
        return HashCode.Combine(significand, _exponent);
    }

    // ---- text ----

    /// <summary>Written as a double when in double's range, else as mantissa and decimal exponent.</summary>
    public override string ToString()
    {
        if (!IsFiniteNonZero || (_exponent >= -1020 && _exponent <= 1020))
        {
            return ((double)this).ToString(CultureInfo.CurrentCulture);
        }

        // The decimal exponent comes from log10; the mantissa from dividing by that power of ten in
        // Quad arithmetic, which keeps its digits.
        double log10 = Math.Log10(Math.Abs(_significand)) + _exponent * 0.30102999566398119521373889472449;
        double decimalExponent = Math.Floor(log10);
        double mantissa = (double)(Abs(this) / Pow(new Quad(10.0), decimalExponent));
        if (mantissa == 0 || double.IsInfinity(mantissa))
        {
            // Near the ends of the exponent range the power of ten itself leaves the range.
            mantissa = Math.Pow(10.0, log10 - decimalExponent);
        }
        if (mantissa >= 10.0)
        {
            mantissa /= 10.0;
            decimalExponent += 1;
        }
        else if (mantissa < 1.0)
        {
            mantissa *= 10.0;
            decimalExponent -= 1;
        }
        mantissa = Math.Round(mantissa, 14);
        if (mantissa >= 10.0)
        {
            mantissa /= 10.0;
            decimalExponent += 1;
        }
        if (_significand < 0)
        {
            mantissa = -mantissa;
        }
        return mantissa.ToString("0.##############", CultureInfo.CurrentCulture) + "E"
            + (decimalExponent >= 0 ? "+" : "-")
            + Math.Abs(decimalExponent).ToString("0", CultureInfo.InvariantCulture);
    }
}
