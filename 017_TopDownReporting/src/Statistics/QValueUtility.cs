using System;
using System.Collections.Generic;
using System.Linq;

namespace TopDown.Reporting.Statistics;

/// <summary>
/// Merges the q-value lists of several searches into global q-values
/// </summary>
public static class QValueUtility
{
    /// <summary>
    /// Merges lists of (hit, local q-value) pairs: at each q-value threshold the expected false discoveries of
    /// every list (its threshold times the hits it passes) are summed and divided by the number of distinct hits
    /// passed over all lists (hits equal under the comparer count once; a null comparer counts every hit).
    /// Every input pair comes back with the global q-value of the best occurrence of its hit.
    /// </summary>
    public static IEnumerable<IHitScorePair<T>> MergeAndCorrectQValues<T>(IEnumerable<IList<IHitScorePair<T>>> lists, IEqualityComparer<T> comparer)
    {
        var sortedLists = lists.Select(l => l.OrderBy(x => x.Score).ToList()).ToList();
        var all = sortedLists
            .SelectMany((l, listIndex) => l.Select(p => (Pair: p, List: listIndex)))
            .OrderBy(x => x.Pair.Score)
            .ToList();

        if (all.Count == 0)
        {
            return Enumerable.Empty<IHitScorePair<T>>();
        }

        var thresholds = all.Select(x => x.Pair.Score).Distinct().OrderBy(x => x).ToList();

        // Group number of each pair: equal hits share one group (its first, best occurrence)
        var groups = new int[all.Count];
        var seen = comparer == null ? null : new Dictionary<T, int>(comparer);
        for (var i = 0; i < all.Count; i++)
        {
            if (seen == null || all[i].Pair.Hit == null)
            {
                groups[i] = i;
            }
            else if (seen.TryGetValue(all[i].Pair.Hit, out var group))
            {
                groups[i] = group;
            }
            else
            {
                seen.Add(all[i].Pair.Hit, i);
                groups[i] = i;
            }
        }

        // Raw FDR at each threshold
        var raw = new double[thresholds.Count];
        var position = 0;
        var distinct = new HashSet<int>();
        var passed = new int[sortedLists.Count];
        var listThreshold = new double[sortedLists.Count];
        for (var t = 0; t < thresholds.Count; t++)
        {
            while (position < all.Count && all[position].Pair.Score <= thresholds[t])
            {
                distinct.Add(groups[position]);
                passed[all[position].List]++;
                listThreshold[all[position].List] = all[position].Pair.Score;
                position++;
            }

            var falseCount = 0.0;
            for (var l = 0; l < sortedLists.Count; l++)
            {
                falseCount += listThreshold[l] * passed[l];
            }

            raw[t] = Math.Min(1.0, falseCount / distinct.Count);
        }

        // Monotone: the q-value at a threshold is the lowest FDR at it or any looser threshold
        var corrected = new Dictionary<double, double>();
        var best = 1.0;
        for (var t = thresholds.Count - 1; t >= 0; t--)
        {
            best = Math.Min(best, raw[t]);
            corrected[thresholds[t]] = best;
        }

        var groupScore = new Dictionary<int, double>();
        for (var i = 0; i < all.Count; i++)
        {
            if (!groupScore.ContainsKey(groups[i]))
            {
                groupScore.Add(groups[i], corrected[all[i].Pair.Score]);
            }
        }

        return all.Select((x, i) => (IHitScorePair<T>)new HitScorePair<T>(x.Pair.Hit, groupScore[groups[i]])).ToList();
    }
}
