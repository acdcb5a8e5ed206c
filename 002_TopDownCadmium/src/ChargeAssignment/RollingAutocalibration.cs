/*
 * Scores candidate charge-to-slope coefficients by how tightly the resulting masses cluster.
 * AppendIons divides each slope by ChargeToSlope. For every scale factor k from startK in steps of
 * stepK, it rounds raw charge over k to a whole charge, turns m/z into mass and counts ions per
 * mass bin. Counts build up over repeated calls. GetScores reduces each k's histogram to one
 * score, reported against k times ChargeToSlope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.Statistics;

namespace TopDown.Cadmium.ChargeAssignment;

public class RollingAutocalibration
{
    private readonly Dictionary<int, long>[] _bins;
    private int binDensity = 10;
    private double startK = 0.75;
    private double stopK = 1.33;
    private double stepK = 0.0025;

    public RollingAutocalibration(double initialCoefficient)
    {
        ChargeToSlope = initialCoefficient;
        // One histogram per candidate k; with these defaults (stopK - startK) / stepK is about
        // 232.
        var numberOfBins = (int) Math.Ceiling((stopK - startK) / stepK);
        _bins = new Dictionary<int, long>[numberOfBins];
    }

    public double ChargeToSlope { get; }

    public void AppendIons(ICollection<ISingleIon> ions)
    {
        var calibratedIons = ions.Select(x => new AutoCalIon(x.Mz, x.Slope / ChargeToSlope)).ToArray();

        var minMz = double.MaxValue;
        var maxMz = double.MinValue;
        foreach (var ion in calibratedIons)
        {
            minMz = Math.Min(minMz, ion.Mz);
            maxMz = Math.Max(maxMz, ion.Mz);
        }

        var k = startK;
        for (var bin = 0; bin < _bins.Length; bin++)
        {
            _bins[bin] ??= new Dictionary<int, long>();
            foreach (var ion in calibratedIons)
            {
                // Rounds to the nearest whole charge: RawCharge 10.2 at k 1.0 gives floor(10.7) =
                // 10.
                var chargeGuess = Math.Floor(ion.RawCharge / k + 0.5);
                var mass = mzToMass(ion.Mz, chargeGuess);
                var massIndex = binIndex(mass);

                if (!_bins[bin].ContainsKey(massIndex))
                {
                    _bins[bin][massIndex] = 1;
                }
                else
                {
                    _bins[bin][massIndex] = _bins[bin][massIndex] + 1;
                }
            }

            k += stepK;
        }
    }

    public List<ScorePair> GetScores()
    {
        var scores = new List<ScorePair>();
        var k = startK;
        for (var bin = 0; bin < _bins.Length; bin++)
        {
            var score = 0.0;
            foreach (var kvp in _bins[bin])
            {
                // Squared counts favour ions piled into few bins: one bin of 4 scores 16, four
                // bins of 1 score 4.
                score += kvp.Value * kvp.Value;
            }

            scores.Add(new ScorePair(k * ChargeToSlope, score));
            k += stepK;
        }

        // Takes out the straight line from the first to the last score, so scores[i] loses i times
        // the average rise per step.
        var trend = (scores[scores.Count - 1].Score - scores[0].Score) / scores.Count;
        for (var i = 0; i < scores.Count; i++)
        {
            scores[i] = new ScorePair(scores[i].Coefficient, scores[i].Score - i * trend);
        }

        return scores;
    }

    private double mzToMass(double mz, double charge)
    {
        return (mz - 1.007825) * charge;
    }

    private int binIndex(double mass)
    {
        // Ten bins per mass unit: mass 10000 gives index 100001.
        return (int) (mass * binDensity + 1.0);
    }
}
