/*
 * Scores, for each charge state of a target mass, how cleanly that charge's m/z could be isolated
 * from other ions. Run sorts the charge-assigned ions by m/z, splits them by whether their neutral
 * mass lies within half of massSearchWidth of the target, and takes the charge range from the
 * targeted ions. It then counts targeted ions per charge and, for each charge, the other ions
 * whose m/z falls within half of mzIsolationWidth of the target's m/z at that charge. The score is
 * the targeted share of those counts, and one FisherTarget per charge is returned, highest charge
 * first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TopDown.Cadmium.ChargeAssignment;
using TopDown.Tools;

namespace TopDown.Cadmium
{
    public class Fisher
    {
        private Parameters _parameters;

        public Fisher(Parameters parameters)
        {
            _parameters = parameters;
        }

        public FisherTarget[] Run(double mass, IChargeAssignedIon[] chargeAssignedIons)
        {
            double mzWidth = _parameters.GetParameter<double>(Parameters.mzIsolationWidth);
            double massWidth = _parameters.GetParameter<double>(Parameters.massSearchWidth);

            // Sorts the caller's array in place.
            Array.Sort(chargeAssignedIons, (x, y) => x.Mz.CompareTo(y.Mz));
            var (targetedIons, otherIons) = SortIons(chargeAssignedIons, mass, massWidth);
            // An empty targeted set is rejected because the charge range is read from its first
            // and last ions.
            if (targetedIons.Length == 0) throw new Exception("No ions in mass window");
            var (maxZ, numZ) = GetPossibleChargeStates(targetedIons);
            var numTargeted = CountTargetedIons(targetedIons, maxZ, numZ);
            var numOthers = CountOtherIons(otherIons, maxZ, numZ, mass, mzWidth);
            var scoresFisher = ScoreFisher(numTargeted, numOthers);

            return CreateTargets(mass, maxZ, numZ, numTargeted, numOthers, scoresFisher);
        }

        /// <summary>
        /// maxZ is the charge of the lowest-m/z targeted ion, and the range reaches the charge of
        /// the highest-m/z one. Charges 20 and 15 give maxZ 20 and numZ 6, covering 20 down to 15.
        /// The counters use slot maxZ - charge, so every targeted charge must lie in that range.
        /// </summary>
        internal static (int max, int diff) GetPossibleChargeStates(IChargeAssignedIon[] targetedIons)
        {
            var maxZ = targetedIons[0].Charge;
            var numZ = Math.Abs(maxZ - targetedIons[targetedIons.Length - 1].Charge) + 1;
            return (maxZ, numZ);
        }

        internal (IChargeAssignedIon[], IChargeAssignedIon[]) SortIons(IChargeAssignedIon[] ions, double mass, double massSearchWidth)
        {
            ICollection<IChargeAssignedIon> targeted = new List<IChargeAssignedIon>();
            ICollection<IChargeAssignedIon> other = new List<IChargeAssignedIon>();

            for (int i = 0; i < ions.Length; i++)
            {
                // The test is strict, so with the default width of 20 an ion's neutral mass must
                // be less than 10 away from the target.
                if (Math.Abs(mass - ChargeAssignmentUtility.GetMass(ions[i])) < 0.5 * massSearchWidth)
                {
                    targeted.Add(ions[i]);
                }
                else
                {
                    other.Add(ions[i]);
                }
            }
            var targetedIonsArray = targeted.ToArray();
            var otherIonsArray = other.ToArray();
            Array.Sort(targetedIonsArray, (x, y) => x.Mz.CompareTo(y.Mz));
            Array.Sort(otherIonsArray, (x, y) => x.Mz.CompareTo(y.Mz));
            return (targetedIonsArray, otherIonsArray);
        }

        internal int[] CountTargetedIons(IChargeAssignedIon[] ions, int maxZ, int numZ)
        {
            int[] numIons = new int[numZ];
            foreach (var ion in ions)
            {
                // Slot 0 is maxZ; a targeted ion whose charge lies outside the range from
                // GetPossibleChargeStates would index outside the array.
                numIons[maxZ - ion.Charge]++;
            }
            return numIons;
        }

        internal int[] CountOtherIons(IChargeAssignedIon[] ions, int maxZ, int numZ, double mass, double mzIsoWidth)
        {
            int[] numIons = new int[numZ];
            foreach (var ion in ions)
            {
                // Rounds the charge that FindCharge gives for the target mass at this ion's m/z,
                // and ignores ions whose rounded charge falls outside the targeted range.
                var z = (int)Math.Round(ProteomicsUtility.FindCharge(mass, ion.Mz, true), 0);
                if (z <= maxZ && z >= maxZ - numZ + 1)
                {
                    // An ion counts as a co-isolate when its m/z is less than half of
                    // mzIsolationWidth (0.4 by default) from the target's m/z at that charge.
                    // CreateTargets uses the same constant, so the counted window is centred on
                    // the reported Mz.
                    var md = ProteomicsUtility.ConvertMassToMz(mass, z, 1.007276466);
                    if (Math.Abs(ion.Mz - md) < 0.5 * mzIsoWidth) numIons[maxZ - z]++;
                }
            }
            return numIons;
        }

        internal double[] ScoreFisher(int[] numTarget, int[] numOther)
        {
            double[] scoresFisher = new double[numTarget.Length];
            for (int i = 0; i < numTarget.Length; i++)
            {
                // Converting to double avoids integer division. Three targeted and one other ion
                // give 0.75, while a charge with no ions of either kind gives 0/0, which is NaN.
                scoresFisher[i] = Convert.ToDouble(numTarget[i]) / Convert.ToDouble(numOther[i] + numTarget[i]);
            }
            return scoresFisher;
        }

        internal FisherTarget[] CreateTargets(double mass, int maxZ, int numZ, int[] numTarget, int[] numOther,
            double[] scores)
        {
            List<FisherTarget> targets = new List<FisherTarget>();
            // Walks from maxZ down through numZ charges, so index maxZ - z reads the matching slot
            // of each count and score array.
            for (int z = maxZ; z > maxZ - numZ; z--)
            {
                double precursorMz = ProteomicsUtility.ConvertMassToMz(mass, z, 1.007276466);
                targets.Add(new FisherTarget {
                    Mass = mass,
                    Mz = precursorMz,
                    Charge = z, 
                    NumTargetedIons = numTarget[maxZ - z],
                    NumOtherIons = numOther[maxZ - z],
                    Score = scores[maxZ - z],
                });
            }
            return targets.ToArray();
        }

        /// <summary>
        /// The static fields hold the parameter keys, each equal to its own name.
        /// EnsureDefaultValues passes 0.8 for mzIsolationWidth and 20.0 for massSearchWidth.
        /// </summary>
        public class Parameters : ParametersBase
        {
            [Description("The search width for coisolates relative to a target m/z peak")]
            public static string mzIsolationWidth = nameof(mzIsolationWidth);
            [Description("The search width assigning ions to a conglomerate target mass peak")]
            public static string massSearchWidth = nameof(massSearchWidth);

            public override void EnsureDefaultValues()
            {
                SetParameter(mzIsolationWidth, 0.8, false);
                SetParameter(massSearchWidth, 20.0, false);
            }
        }

        public class FisherTarget
        {
            public double Mass { get; set; }
            public double Mz { get; set; }
            public int Charge { get; set; }
            public int NumTargetedIons { get; set; }
            public int NumOtherIons { get; set; }
            public double Score { get; set; }
        }
    }
}
