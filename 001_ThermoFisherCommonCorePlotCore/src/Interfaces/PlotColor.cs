/*
 * An ARGB colour value with constructors, named colours, and equality and hashing that compare all
 * four channels, so colours can be compared or used as dictionary keys. The named colours are
 * built fresh on each read through FromRgb or FromArgb.
 */
using System;

namespace ThermoFisher.CommonCore.PlotCore.Interfaces
{
    /// <summary>
    /// An ARGB colour. Two colours are equal when all four channels are.
    /// </summary>
    [Serializable]
    public struct PlotColor : IEquatable<PlotColor>
    {
        /// <summary>
        /// The arguments run alpha first, then red, green and blue, the same order FromArgb and
        /// ToString use.
        /// </summary>
        public PlotColor(byte a, byte r, byte g, byte b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }

        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public static PlotColor White => FromRgb(255, 255, 255);

        public static PlotColor Black => FromRgb(0, 0, 0);

        public static PlotColor DarkOliveGreen => FromRgb(85, 107, 47);

        public static PlotColor DimGray => FromRgb(105, 105, 105);

        /// <summary>
        /// Transparent is white with alpha 0, so it does not equal a colour such as FromArgb(0, 0,
        /// 0, 0).
        /// </summary>
        public static PlotColor Transparent => FromArgb(0, 255, 255, 255);

        /// <summary>
        /// Alpha is 255, so the colour is fully opaque.
        /// </summary>
        public static PlotColor FromRgb(byte r, byte g, byte b)
        {
            return new PlotColor(255, r, g, b);
        }

        public static PlotColor FromArgb(byte a, byte r, byte g, byte b)
        {
            return new PlotColor(a, r, g, b);
        }

        public bool Equals(PlotColor other)
        {
            return A == other.A && R == other.R && G == other.G && B == other.B;
        }

        public override bool Equals(object obj)
        {
            return obj is PlotColor other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Packs the channels into one int, one byte each, so equal colours always get equal
            // hashes.
            return (A << 24) | (R << 16) | (G << 8) | B;
        }

        public static bool operator ==(PlotColor left, PlotColor right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(PlotColor left, PlotColor right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            // Writes #AARRGGBB in hexadecimal; for example, DimGray (255, 105, 105, 105) gives
            // "#FF696969".
            return "#" + A.ToString("X2") + R.ToString("X2") + G.ToString("X2") + B.ToString("X2");
        }
    }
}
