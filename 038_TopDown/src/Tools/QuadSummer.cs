/*
 * Sums quad-precision values with error compensation, in four variants that share _sum and _error.
 * The base class keeps the rounding loss in _error and the loss of that second addition in
 * _error2. ChainedQuadSummer pushes each error into a nested summer of its own kind.
 * KahanBabuskaSummer keeps a single error term, and DoublyCompensatedSummer renormalizes the sum
 * and error on each step. Callers Add values one at a time and then read GetSum, which adds the
 * error terms back.
 */
namespace TopDown.Tools;

/// <summary>
/// Not Thread safe; no lock
/// </summary>
public class QuadSummer
{
    protected Quadruple.Quad _sum;
    protected Quadruple.Quad _error;
    protected Quadruple.Quad _error2;

    public QuadSummer()
    {
        _sum = Quadruple.Quad.Zero;
        _error = Quadruple.Quad.Zero;
        _error2 = Quadruple.Quad.Zero;
    }

    public virtual void Add(Quadruple.Quad value)
    {
        var sum = _sum + value;
        Quadruple.Quad correction;
        if (Quadruple.Quad.Abs(_sum) >= Quadruple.Quad.Abs(value))
        {
            // When |_sum| >= |value|, (_sum - sum) + value recovers the part of value lost to
            // rounding; the other branch swaps the roles.
            correction = (_sum - sum) + value;
        }
        else
        {
            correction = (value - sum) + _sum;
        }

        _sum = sum;

        // The correction is itself added with compensation, and what that addition loses
        // accumulates in _error2.
        var errorSum = _error + correction;
        Quadruple.Quad secondCorrection;
        if (Quadruple.Quad.Abs(_error) >= Quadruple.Quad.Abs(correction))
        {
            secondCorrection = (_error - errorSum) + correction;
        }
        else
        {
            secondCorrection = (correction - errorSum) + _error;
        }

        _error = errorSum;
        _error2 += secondCorrection;
    }

    /// <summary>
    /// Orders the operands so that a has the larger magnitude. Then error = b - ((a + b) - a) is
    /// the part of b dropped by rounding; ChainedQuadSummer's Add calls this.
    /// </summary>
    protected virtual Quadruple.Quad GetSumAndError(Quadruple.Quad a, Quadruple.Quad b, out Quadruple.Quad error)
    {
        // Neumaier's improvement to Kahan's
        if (Quadruple.Quad.Abs(b) > Quadruple.Quad.Abs(a))
        {
            var t = a;
            a = b;
            b = t;
        }
        var sum = (a + b);
        var c = sum - a;
        error = b - c;
        return sum;
    }

    public virtual Quadruple.Quad GetSum()
    {
        return _sum + _error + _error2;
    }

    public virtual Quadruple.Quad GetSumMinusValue(Quadruple.Quad value)
    {
        // The value is subtracted from the main sum before the error terms are added.
        return _sum - value + _error + _error2;
    }
}

/// <summary>
/// Not thread safe; No lock
/// </summary>
public class ChainedQuadSummer : QuadSummer
{
    private ChainedQuadSummer _errorSummer;
    public ChainedQuadSummer() : this(Quadruple.Quad.Zero)
    {
    }

    public ChainedQuadSummer(Quadruple.Quad initialSum)
    {
        _sum = initialSum;
        _errorSummer = null;
    }

    public override void Add(Quadruple.Quad value)
    {
        _sum = GetSumAndError(_sum, value, out var error);

        if (_errorSummer != null)
        {
            // Opposite signs mean the main sum and the error sum partly cancel, so they are
            // re-added and the nested summer keeps only the new remainder.
            if (_sum * _errorSummer._sum < 0)
            {
                // Now combine split
                var sum = GetSumAndError(_sum, _errorSummer._sum, out var error2);
                _sum = sum;
                _errorSummer._sum = error2;
            }
        }

        // A nested summer is created only at the first nonzero error, so exact additions build no
        // chain; each level can create its own.
        if (error != 0)
        {
            if (_errorSummer == null)
            {
                _errorSummer = new ChainedQuadSummer(error);
            }
            else
            {
                _errorSummer.Add(error);
            }
        }
    }
    public override Quadruple.Quad GetSum()
    {
        return _sum + GetErrorSum();
    }

    public override Quadruple.Quad GetSumMinusValue(Quadruple.Quad value)
    {
        return _sum - value + GetErrorSum();
    }

    private Quadruple.Quad GetErrorSum()
    {
        // With no nested summer the error contribution is zero.
        return _errorSummer?.GetSum() ?? 0;
    }
}

/// <summary>
/// Not Thread safe, No Lock 
/// </summary>
public class KahanBabuskaSummer : QuadSummer
{
    public KahanBabuskaSummer()
    {
    }
    public override void Add(Quadruple.Quad value)
    {
        var sum = _sum + value;
        if (Quadruple.Quad.Abs(_sum) >= Quadruple.Quad.Abs(value))
        {
            // A single-level correction, the same as the first step of the base Add, without the
            // second error term.
            _error += ((_sum - sum) + value);
        }
        else
        {
            _error += ((value - sum) + _sum);
        }

        _sum = sum;
    }
}

/// <summary>
/// Not thread safe; No lock
/// </summary>
public class DoublyCompensatedSummer : QuadSummer
{
    public DoublyCompensatedSummer()
    {
    }
    public override void Add(Quadruple.Quad value)
    {
        // The swap puts the larger-magnitude operand into _sum.
        if (Quadruple.Quad.Abs(_sum) < Quadruple.Quad.Abs(value))
        {
            var t = _sum;
            _sum = value;
            value = t;
        }

        // h is what adding value to the pending error lost, and jj is what adding y to the sum
        // lost. Their total sy is folded into _sum, and _error keeps the rounding of that final
        // addition.
        var y = _error + value;
        var h = value - (y - _error);

        var ty = _sum + y;
        var jj = y - (ty - _sum);

        var sy = h + jj;

        _sum = ty + sy;
        _error = sy - (_sum - ty);
    }
}
