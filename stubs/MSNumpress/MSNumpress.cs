// Stand-in for the MS-Numpress codec (outside mzML numeric compression library, not served here): written from its
// callers in this tree and from the published description of the three Numpress encodings (linear, pic and slof).
using System;
using System.Collections.Generic;

/// <summary>
/// MS-Numpress encodings of double arrays, chosen by their controlled-vocabulary accession:
/// MS:1002312 linear prediction (m/z, retention times), MS:1002313 positive integers (ion
/// counts), MS:1002314 short logged float (intensities).
/// </summary>
public static class MSNumpress
{
    private const string ACC_NUMPRESS_LINEAR = "MS:1002312";
    private const string ACC_NUMPRESS_PIC = "MS:1002313";
    private const string ACC_NUMPRESS_SLOF = "MS:1002314";

    /// <summary>
    /// Encodes the first <paramref name="dataSize"/> values with the codec named by the accession.
    /// </summary>
    public static byte[] encode(string cvAccession, double[] data, int dataSize)
    {
        switch (cvAccession)
        {
            case ACC_NUMPRESS_LINEAR:
                return encodeLinear(data, dataSize, optimalLinearFixedPoint(data, dataSize));
            case ACC_NUMPRESS_PIC:
                return encodePic(data, dataSize);
            case ACC_NUMPRESS_SLOF:
                return encodeSlof(data, dataSize, optimalSlofFixedPoint(data, dataSize));
            default:
                throw new ArgumentException("Unknown numpress accession: " + cvAccession);
        }
    }

    /// <summary>
    /// Decodes the first <paramref name="dataSize"/> bytes with the codec named by the accession.
    /// </summary>
    public static double[] decode(string cvAccession, byte[] data, int dataSize)
    {
        switch (cvAccession)
        {
            case ACC_NUMPRESS_LINEAR:
                return decodeLinear(data, dataSize);
            case ACC_NUMPRESS_PIC:
                return decodePic(data, dataSize);
            case ACC_NUMPRESS_SLOF:
                return decodeSlof(data, dataSize);
            default:
                throw new ArgumentException("Unknown numpress accession: " + cvAccession);
        }
    }

    // ---- fixed point header: the 8 bytes of the IEEE double, most significant first ----

    private static void encodeFixedPoint(double fixedPoint, List<byte> result)
    {
        byte[] bytes = BitConverter.GetBytes(fixedPoint);
        if (BitConverter.IsLittleEndian)
            Array.Reverse(bytes);
        result.AddRange(bytes);
    }

    private static double decodeFixedPoint(byte[] data)
    {
        byte[] bytes = new byte[8];
        Array.Copy(data, 0, bytes, 0, 8);
        if (BitConverter.IsLittleEndian)
            Array.Reverse(bytes);
        return BitConverter.ToDouble(bytes, 0);
    }

    // ---- variable-length integers as half-bytes ----
    // The first half-byte tells how many leading half-bytes of the 32-bit value were all 0
    // (0..8) or, plus 8, all 1 (F); the remaining half-bytes follow, least significant first.

    private static void encodeInt(long x, List<byte> halfBytes)
    {
        int value = (int)x;
        const uint mask = 0xf0000000;
        uint ux = (uint)value;
        uint init = ux & mask;
        int l;

        if (init == 0)
        {
            l = 8;
            for (int i = 0; i < 8; i++)
            {
                uint m = mask >> (4 * i);
                if ((ux & m) != 0)
                {
                    l = i;
                    break;
                }
            }
            halfBytes.Add((byte)l);
        }
        else if (init == mask)
        {
            l = 7;
            for (int i = 0; i < 8; i++)
            {
                uint m = mask >> (4 * i);
                if ((ux & m) != m)
                {
                    l = i;
                    break;
                }
            }
            halfBytes.Add((byte)(l | 8));
        }
        else
        {
            l = 0;
            halfBytes.Add(0);
        }

        for (int i = l; i < 8; i++)
            halfBytes.Add((byte)((ux >> (4 * (i - l))) & 0xf));
    }

    private sealed class HalfByteReader
    {
        private readonly byte[] _data;
        private readonly int _end;
        private int _index;
        private bool _low;

        public HalfByteReader(byte[] data, int start, int end)
        {
            _data = data;
            _index = start;
            _end = end;
        }

        /// <summary>
        /// True while a value may still follow. A lone half-byte 0 in the low half of the last byte
        /// is padding, not a value (a head of 0 would need 8 more half-bytes).
        /// </summary>
        public bool HasMore
        {
            get
            {
                if (_index >= _end)
                    return false;
                if (_low && _index == _end - 1 && (_data[_index] & 0xf) == 0)
                    return false;
                return true;
            }
        }

        public int Next()
        {
            if (_index >= _end)
                throw new FormatException("Numpress data ends inside a value.");
            int hb;
            if (!_low)
            {
                hb = (_data[_index] >> 4) & 0xf;
                _low = true;
            }
            else
            {
                hb = _data[_index] & 0xf;
                _low = false;
                _index++;
            }
            return hb;
        }
    }

    private static int decodeInt(HalfByteReader reader)
    {
        int head = reader.Next();
        uint res = 0;
        int n;
        if (head <= 8)
        {
            n = head;
        }
        else
        {
            n = head - 8;
            const uint mask = 0xf0000000;
            for (int i = 0; i < n; i++)
                res |= mask >> (4 * i);
        }

        for (int i = n; i < 8; i++)
        {
            uint hb = (uint)reader.Next();
            res |= hb << ((i - n) * 4);
        }

        return (int)res;
    }

    private static void packHalfBytes(List<byte> halfBytes, List<byte> result)
    {
        for (int i = 0; i < halfBytes.Count; i += 2)
        {
            int high = halfBytes[i];
            int low = i + 1 < halfBytes.Count ? halfBytes[i + 1] : 0;
            result.Add((byte)((high << 4) | low));
        }
    }

    // ---- linear prediction ----

    private static double optimalLinearFixedPoint(double[] data, int dataSize)
    {
        if (dataSize == 0)
            return 0;
        if (dataSize == 1)
            return Math.Floor(0x7FFFFFFF / Math.Max(Math.Abs(data[0]), 1));

        double maxDouble = Math.Max(Math.Abs(data[0]), Math.Abs(data[1]));
        for (int i = 2; i < dataSize; i++)
        {
            double extrapolation = data[i - 1] + (data[i - 1] - data[i - 2]);
            double difference = data[i] - extrapolation;
            maxDouble = Math.Max(maxDouble, Math.Ceiling(Math.Abs(difference) + 1));
        }

        return Math.Floor(0x7FFFFFFF / Math.Max(maxDouble, 1));
    }

    /// <summary>
    /// Header (fixed point, then the first two values as 4-byte little-endian integers), then each
    /// further value as its difference from the straight-line extrapolation of the two before.
    /// </summary>
    private static byte[] encodeLinear(double[] data, int dataSize, double fixedPoint)
    {
        var result = new List<byte>();
        encodeFixedPoint(fixedPoint, result);
        if (dataSize == 0)
            return result.ToArray();

        long[] ints = new long[3];
        ints[1] = (long)(data[0] * fixedPoint + 0.5);
        result.AddRange(BitConverter.GetBytes((int)ints[1]));
        if (dataSize == 1)
            return result.ToArray();

        ints[2] = (long)(data[1] * fixedPoint + 0.5);
        result.AddRange(BitConverter.GetBytes((int)ints[2]));

        var halfBytes = new List<byte>();
        for (int i = 2; i < dataSize; i++)
        {
            ints[0] = ints[1];
            ints[1] = ints[2];
            ints[2] = (long)(data[i] * fixedPoint + 0.5);
            long extrapolation = ints[1] * 2 - ints[0];
            long difference = ints[2] - extrapolation;
            encodeInt(difference, halfBytes);
        }

        packHalfBytes(halfBytes, result);
        return result.ToArray();
    }

    private static double[] decodeLinear(byte[] data, int dataSize)
    {
        if (dataSize == 8)
            return new double[0];
        if (dataSize < 8)
            throw new FormatException("Corrupt numpress linear data: no fixed point.");
        if (dataSize < 12)
            throw new FormatException("Corrupt numpress linear data: first value incomplete.");

        double fixedPoint = decodeFixedPoint(data);
        var result = new List<double>();

        long[] ints = new long[3];
        ints[1] = BitConverter.ToInt32(data, 8);
        result.Add(ints[1] / fixedPoint);
        if (dataSize == 12)
            return result.ToArray();
        if (dataSize < 16)
            throw new FormatException("Corrupt numpress linear data: second value incomplete.");

        ints[2] = BitConverter.ToInt32(data, 12);
        result.Add(ints[2] / fixedPoint);

        var reader = new HalfByteReader(data, 16, dataSize);
        while (reader.HasMore)
        {
            long difference = decodeInt(reader);
            ints[0] = ints[1];
            ints[1] = ints[2];
            long extrapolation = ints[1] * 2 - ints[0];
            ints[2] = extrapolation + difference;
            result.Add(ints[2] / fixedPoint);
        }

        return result.ToArray();
    }

    // ---- positive integer compression ----

    /// <summary>Each value rounded to a non-negative integer, written as half-bytes.</summary>
    private static byte[] encodePic(double[] data, int dataSize)
    {
        var halfBytes = new List<byte>();
        for (int i = 0; i < dataSize; i++)
        {
            long count = (long)(data[i] + 0.5);
            encodeInt(count, halfBytes);
        }

        var result = new List<byte>();
        packHalfBytes(halfBytes, result);
        return result.ToArray();
    }

    private static double[] decodePic(byte[] data, int dataSize)
    {
        var result = new List<double>();
        var reader = new HalfByteReader(data, 0, dataSize);
        while (reader.HasMore)
            result.Add((uint)decodeInt(reader));
        return result.ToArray();
    }

    // ---- short logged float ----

    private static double optimalSlofFixedPoint(double[] data, int dataSize)
    {
        if (dataSize == 0)
            return 0;

        double maxDouble = 1;
        for (int i = 0; i < dataSize; i++)
            maxDouble = Math.Max(maxDouble, Math.Log(data[i] + 1));

        return Math.Floor(0xFFFF / maxDouble);
    }

    /// <summary>Header (fixed point), then log(value + 1) per value as a 2-byte little-endian fixed-point number.</summary>
    private static byte[] encodeSlof(double[] data, int dataSize, double fixedPoint)
    {
        var result = new List<byte>();
        encodeFixedPoint(fixedPoint, result);
        for (int i = 0; i < dataSize; i++)
        {
            ushort x = (ushort)(Math.Log(data[i] + 1) * fixedPoint + 0.5);
            result.Add((byte)(x & 0xff));
            result.Add((byte)(x >> 8));
        }
        return result.ToArray();
    }

    private static double[] decodeSlof(byte[] data, int dataSize)
    {
        if (dataSize < 8)
            throw new FormatException("Corrupt numpress slof data: no fixed point.");

        double fixedPoint = decodeFixedPoint(data);
        var result = new double[(dataSize - 8) / 2];
        for (int i = 8, r = 0; i + 1 < dataSize; i += 2, r++)
        {
            int x = data[i] | (data[i + 1] << 8);
            result[r] = Math.Exp(x / fixedPoint) - 1;
        }
        return result;
    }
}
