/*
 * Builds a mass-domain profile spectrum on a fixed grid running from MinMass in steps of
 * SampleRate. Create allocates the grid and an intensity buffer that AdjustAndCreate keeps adding
 * to and never clears, so each call adds onto the totals left by earlier calls. AdjustAndCreate
 * groups ions by charge and converts each m/z to mass. It then adds kernel density around that
 * mass, positive for the current charge and negative for a previous charge. Groups run in
 * parallel, so every write to the buffer is atomic.
 */
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using TopDown.Cadmium.ChargeAssignment;
using TopDown.Cadmium.Kernel;
using TopDown.MassSpectrometry;
using TopDown.SpectralProcessing;
using TopDown.Tools;

namespace TopDown.Cadmium.SpectrumCreation
{
    public class RollingKdeMzToMassSpectrumCreator : IRollingSpectrumCreator
    {
        private ParallelOptions _po;
        private INoiseCalculator _noiseCalculator;
        private double[] _masses;
        private double[] _intensities;

        /// <summary>
        /// Private, so instances come only from Create, which also allocates the arrays.
        /// </summary>
        private RollingKdeMzToMassSpectrumCreator(IKernelFactory kernelFactory, ParallelOptions po, INoiseCalculator noiseCalculator = null)
        {
            KernelFactory = kernelFactory;
            _po = po;
            _noiseCalculator = noiseCalculator;
        }

        public static IRollingSpectrumCreator Create(RollingKdeMzToMassSpectrumCreator.Parameters parameters, IKernelFactory kernelFactory, double minMass, double maxMass, int minCharge, int maxCharge, ParallelOptions po, INoiseCalculator noiseCalculator = null)
        {
            double sampleRate = parameters.GetParameter<double>(Parameters.SampleRate);

            var c = new RollingKdeMzToMassSpectrumCreator(kernelFactory, po, noiseCalculator)
            {
                SampleRate = sampleRate,
                Cutoff = parameters.GetParameter<double>(Parameters.Cutoff),
                MinMass = minMass,
                MaxMass = maxMass,
                MinCharge = minCharge,
                MaxCharge = maxCharge,
            };

            // The +1 keeps MaxMass on the grid: min 1000, max 1010, rate 0.5 gives 21 points from
            // 1000 to 1010.
            var massVals = (int)((maxMass - minMass) / sampleRate) + 1;
            var masses = new double[massVals];
            TaskUtility2.RunParallelOrSerialFor(0, massVals, po, i =>
            {
                double mass = minMass + i * sampleRate;
                masses[i] = mass;
            });
            // Both arrays have the same length; every later index is bounded by the length of
            // _masses.
            c._masses = masses;
            c._intensities = new double[massVals];
            return c;
        }

        public IKernelFactory KernelFactory { get; }

        public double SampleRate { get; private init; }

        public double Cutoff { get; private init; }

        public double MinMass { get; private init; }

        public double MaxMass { get; private init; }

        public double MinCharge { get; private init; }

        public double MaxCharge { get; private init; }


        /// <summary>
        /// Creates the mass spectrum from the given ions. This method requires that all mass to charges have a density that operates in a mass space. This will function with t-Gaussian distributions and Normal distributions.
        /// </summary>
        /// <returns></returns>
        public IProfileSpectrum AdjustAndCreate(IChargeDeltaIon[] singleIons)
        {
            // The first step is to group the ions by charge; ions with a previous charge are also added under the negated previous charge.

            var sampleRate = SampleRate;
            var cutoff = Cutoff;
            var minMass = MinMass;
            var minCharge = MinCharge;
            var maxCharge = MaxCharge;
            // Key is the charge for current charges and the negated previous charge for previous
            // ones, so one ion can appear under two keys. The cast to ISpectralIon throws if the
            // ion does not implement it.
            var chargeCips = new Dictionary<int, List<ISpectralIon>>();
            foreach (var ion in singleIons)
            {
                // Traditional charge
                if (ion.Charge >= minCharge && ion.Charge <= maxCharge)
                {
                    if (!chargeCips.ContainsKey(ion.Charge))
                    {
                        chargeCips.Add(ion.Charge, new List<ISpectralIon>() { (ISpectralIon)ion });
                    }
                    else
                    {
                        chargeCips[ion.Charge].Add((ISpectralIon)ion);
                    }
                }

                // Negative charge
                if (ion.PreviousCharge != null)
                {
                    // Only previous charges inside the configured charge range are added.
                    if (ion.PreviousCharge.Value >= minCharge)
                    {
                        if (ion.PreviousCharge.Value <= maxCharge)
                        {
                            int negCharge = -ion.PreviousCharge.Value;
                            if (!chargeCips.ContainsKey(negCharge))
                            {
                                chargeCips.Add(negCharge, new List<ISpectralIon>() { (ISpectralIon)ion });
                            }
                            else
                            {
                                chargeCips[negCharge].Add((ISpectralIon)ion);
                            }
                        }
                    }
                }
            }

            // Charge groups run in parallel; different groups can write to the same bins of the
            // shared buffer.
            TaskUtility.RunParallelOrSerialForEach(chargeCips, _po, chargeCips =>
            {
                var charge = chargeCips.Key;
                var cips = chargeCips.Value;
                // A negative key means the ion is listed by its previous charge: it is converted
                // with that charge's magnitude and its density is subtracted.
                double sign = 1.0;
                if (charge < 0)
                {
                    charge = -charge;
                    sign = -1.0;
                }
                // Key 0 can appear only when MinCharge is 0 or less; it adds nothing.
                if (charge != 0)
                {
                    for (int i = 0; i < cips.Count; i++)
                    {
                        var kernel = KernelFactory.CreateKernel(cips[i].Mz, charge);
                        var cip = ProteomicsUtility.ConvertMzToMass(cips[i].Mz, charge);
                        // Example: MinMass 1000, rate 0.02, mass 1000.05 gives index 2. Indexes
                        // past the end are clamped to the last bin below, and negative indexes
                        // skip the downward walk.
                        var index = (int)((cip - minMass) / sampleRate);
                        var rightIndex = System.Math.Min(index, _masses.Length - 1);
                        // Walks down from the index, evaluating density at the mass minus whole
                        // steps rather than at grid masses. It stops at bin 0 or at the first
                        // density below Cutoff, so it covers the kernel only while density stays
                        // at or above Cutoff in that direction.
                        while (rightIndex >= 0)
                        {
                            var pointWithErrorAdded = cip - (index - rightIndex) * sampleRate;
                            var val = kernel.Density(pointWithErrorAdded, 1.0);
                            if (val < cutoff)
                            {
                                break;
                            }
                            // Cutoff is tested on the unsigned density, and the sign is applied
                            // only when adding.
                            Utility.AtomicDoubleAdd(ref _intensities[rightIndex--], val * sign);
                        }
                        // Walks upward from the bin after the index. For a mass below MinMass it
                        // starts at bin 0, with the offset still measured from the unclamped
                        // index.
                        var leftIndex = System.Math.Max(index + 1, 0);
                        while (leftIndex < _masses.Length)
                        {
                            var pointWithErrorAdded = cip + (leftIndex - index) * sampleRate;
                            var val = kernel.Density(pointWithErrorAdded, 1.0);
                            if (val < cutoff)
                            {
                                break;
                            }
                            Utility.AtomicDoubleAdd(ref _intensities[leftIndex++], val * sign);
                        }
                    }
                }
            });
            // Noise is estimated on the accumulated buffer, including contributions from earlier
            // calls.
            ISampledNoise sampledNoise = null;
            if (_noiseCalculator != null)
            {
                sampledNoise = _noiseCalculator.CalculateNoise(_masses, _intensities);
            }
            return new ProfileSpectrum(_masses, _intensities, sampledNoise);
        }

        public class Parameters : ParametersBase
        {
            public static string SampleRate = "SampleRate";
            public static string Cutoff = "Cutoff";

            public override void EnsureDefaultValues()
            {
                // Defaults are a 0.02 grid step and a 0.01 density cutoff.
                this.SetParameter(SampleRate, (object)0.02);
                this.SetParameter(Cutoff, (object)0.01);
            }
        }
    }
}
