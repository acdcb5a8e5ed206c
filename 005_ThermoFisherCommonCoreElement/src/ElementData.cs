/*
 * Supplies element data by calling the given add delegate once per element. Each call passes the
 * symbol, the rings-plus-double-bonds value and an array that alternates isotope mass and
 * abundance. The protein set and the small-molecule set are separate methods, so a table can take
 * either or both.
 */
using System;

namespace ThermoFisher.CommonCore.Data.Business
{
    /// <summary>
    /// Isotope masses (u) and natural abundances (fractions) of the elements the built-in tables
    /// hold, with the rings-plus-double-bonds contribution of one atom ((valence - 2) / 2).
    /// </summary>
    internal static class ElementData
    {
        internal static void AddProteinElements(Action<string, double, double[]> add)
        {
            // For example H gives (1 - 2) / 2 = -0.5 and C gives (4 - 2) / 2 = 1.0. Each element's
            // abundances here add up to 1.
            add("H", -0.5, new[] { 1.00782503207, 0.999885, 2.0141017778, 0.000115 });
            add("C", 1.0, new[] { 12.0, 0.9893, 13.0033548378, 0.0107 });
            add("N", 0.5, new[] { 14.0030740048, 0.99636, 15.0001088982, 0.00364 });
            add("O", 0.0, new[] { 15.99491461956, 0.99757, 16.99913170, 0.00038, 17.9991610, 0.00205 });
            add("P", 0.5, new[] { 30.97376163, 1.0 });
            add("S", 0.0, new[] { 31.97207100, 0.9499, 32.97145876, 0.0075, 33.96786690, 0.0425, 35.96708076, 0.0001 });
            add("Se", 0.0, new[] { 73.9224764, 0.0089, 75.9192136, 0.0937, 76.9199140, 0.0763, 77.9173091, 0.2377, 79.9165213, 0.4961, 81.9166994, 0.0873 });
            add("Na", -0.5, new[] { 22.9897692809, 1.0 });
            add("K", -0.5, new[] { 38.96370668, 0.932581, 39.96399848, 0.000117, 40.96182576, 0.067302 });
        }

        internal static void AddSmallMoleculeElements(Action<string, double, double[]> add)
        {
            // Pairs are listed by rising mass, not by abundance. Single-isotope elements such as F
            // carry an abundance of 1.0.
            add("B", 0.5, new[] { 10.0129370, 0.199, 11.0093054, 0.801 });
            add("F", -0.5, new[] { 18.99840322, 1.0 });
            add("Si", 1.0, new[] { 27.9769265325, 0.92223, 28.976494700, 0.04685, 29.97377017, 0.03092 });
            add("Cl", -0.5, new[] { 34.96885268, 0.7576, 36.96590259, 0.2424 });
            add("Br", -0.5, new[] { 78.9183371, 0.5069, 80.9162906, 0.4931 });
            add("I", -0.5, new[] { 126.904473, 1.0 });
            add("Fe", 0.0, new[] { 53.9396105, 0.05845, 55.9349375, 0.91754, 56.9353940, 0.02119, 57.9332756, 0.00282 });
        }
    }
}
