/*
 * Turns ions into profile spectra by letting IKernelFactory kernels spread each ion over an
 * IBinner and then reading back masses and intensities. Mass mode groups ions by charge and
 * kernels each ion from its Mz and charge. Mz mode kernels each ion from its Mz alone. The
 * overloads without bounds derive the binner range from kernels of the extreme ions at the
 * CutoffSigma parameter, then call the bounded overloads. The result carries noise only when an
 * INoiseCalculator was supplied. CreateChargeSeparated is a static path that samples its own grid
 * per charge without a binner.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MathNet.Numerics.Distributions;
using TopDown.Cadmium.ChargeAssignment;
using TopDown.Cadmium.Kernel;
using TopDown.MassSpectrometry;
using TopDown.Tools;
using TopDown.SpectralProcessing;
using Utility = TopDown.Tools.Utility;

namespace TopDown.Cadmium.SpectrumCreation;

public class KdeMassSpectrumCreator
{
    private ParallelOptions _po;
    private Parameters _parameters;
    private INoiseCalculator _noiseCalculator;
    private double _cutOffSigma;
    private IBinnerFactory _binnerFactory;

    public KdeMassSpectrumCreator
    (   Parameters parameters,
        IKernelFactory kernelFactory,
        IBinnerFactory binnerFactory,
        ParallelOptions po,
        INoiseCalculator noiseCalculator = null
    )
    {
        _parameters = parameters;
        KernelFactory = kernelFactory;
        _po = po;
        _noiseCalculator = noiseCalculator;
        _binnerFactory = binnerFactory;
        // Read once here, so changing CutoffSigma in parameters after construction has no effect
        // on this instance.
        _cutOffSigma = _parameters.GetParameter<double>(Parameters.CutoffSigma);
    }

    public IKernelFactory KernelFactory { get; }

    public IProfileSpectrum Create(ISpectralIon[] singleIons)
    {
        return Create<ISpectralIon>((ReadOnlyMemory<ISpectralIon>)singleIons);
    }

    public IProfileSpectrum Create<T>(ReadOnlyMemory<T> singleIons) where T : ISpectralIon
    {
        // Only this overload checks for emptiness; the bounded overloads and CreateMz do not.
        if (singleIons.IsEmpty)
            throw new SpectrumCreationException("No ions in array");

        T first = singleIons.Span.FirstWithMin(m => ChargeAssignmentUtility.GetMass(m));
        T last = singleIons.Span.FirstWithMax(m => ChargeAssignmentUtility.GetMass(m));

        // Range edges come from kernels of the lowest- and highest-mass ions rather than from
        // their raw masses.
        IKernel firstKernel = KernelFactory.CreateKernel(first.Mz, first.Charge);
        IKernel lastKernel = KernelFactory.CreateKernel(last.Mz, last.Charge);

        double min = firstKernel.GetLowerBound(_cutOffSigma);
        double max = lastKernel.GetUpperBound(_cutOffSigma);

        return Create(singleIons, min, max);
    }

    public IProfileSpectrum Create(ISpectralIon[] singleIons, double minMass, double maxMass, bool applyIntensity = true)
    {
        return Create<ISpectralIon>(singleIons, minMass, maxMass, applyIntensity);
    }

    public IProfileSpectrum Create<T>(ReadOnlyMemory<T> singleIons, double minMass, double maxMass, bool applyIntensity = true)
        where T : ISpectralIon
    {
        // One binner is shared by all charge groups running in parallel, so its BinSampleDist must
        // tolerate concurrent calls.
        IBinner binner = _binnerFactory.Create(minMass, maxMass, _cutOffSigma);

        var ionsByCharge = GroupIonsByCharge(singleIons.Span);
        // Parallelism is per charge group; ions within a group are binned one after another.
        Parallel.ForEach(ionsByCharge, _po, (chargeCips) =>
        {
            var list = chargeCips.Value;
            int charge = chargeCips.Key;
            // Charge 0 ions are skipped, because the kernel is built from Mz together with charge.
            if (charge == 0)
                return;
            for (int i = 0; i < list.Count; i++)
            {
                IKernel kernel = KernelFactory.CreateKernel(list[i].Mz, charge);
                // With applyIntensity false, every ion weighs 1.0, so the spectrum reflects ion
                // counts instead of summed MassIntensity.
                binner.BinSampleDist(kernel, ChargeAssignmentUtility.GetMass(list[i]), applyIntensity ? list[i].MassIntensity : 1.0);
            }
        });

        double[] masses = binner.GetMasses();
        double[] intensities = binner.GetIntensities();
        ISampledNoise sampledNoise = null;

        if(_noiseCalculator is not null)
            sampledNoise = _noiseCalculator.CalculateNoise(masses, intensities);

        return new ProfileSpectrum(masses, intensities, sampledNoise); 
    }

    /// <summary>
    /// Each list keeps the ions of one charge in their input order; duplicates are kept.
    /// </summary>
    private static Dictionary<int, List<T>> GroupIonsByCharge<T>(ReadOnlySpan<T> singleIons)
        where T : ISpectralIon
    {
        Dictionary<int, List<T>> ionsByCharge = new Dictionary<int, List<T>>();
        for (int i = 0; i < singleIons.Length; i++)
        {
            if (!ionsByCharge.ContainsKey(singleIons[i].Charge))
                ionsByCharge[singleIons[i].Charge] = new List<T>();
            ionsByCharge[singleIons[i].Charge].Add(singleIons[i]);
        }

        return ionsByCharge;
    }

    public IProfileSpectrum CreateMz(IHasMz[] singleIons)
    {
        return CreateMz<IHasMz>((ReadOnlyMemory<IHasMz>)singleIons);
    }

    public IProfileSpectrum CreateMz<T>(ReadOnlyMemory<T> singleIons)
        where T : IHasMz
    {
        // Bounds are by Mz, so charge plays no part in this path.
        T first = singleIons.Span.FirstWithMin(m => m.Mz);
        T last = singleIons.Span.FirstWithMax(m => m.Mz);

        IKernel firstKernel = KernelFactory.CreateKernelMz(first.Mz);
        IKernel lastKernel = KernelFactory.CreateKernelMz(last.Mz);

        double min = firstKernel.GetLowerBound(_cutOffSigma);
        double max = lastKernel.GetUpperBound(_cutOffSigma);

        return CreateMz(singleIons, min, max);
    }

    public IProfileSpectrum CreateMz(IHasMz[] singleIons, double min, double max, bool applyIntensity = true)
    {
        return CreateMz<IHasMz>((ReadOnlyMemory<IHasMz>)singleIons, min, max, applyIntensity);
    }

    public IProfileSpectrum CreateMz<T>(ReadOnlyMemory<T> singleIons, double min, double max, bool applyIntensity = true)
        where T : IHasMz
    {
        IBinner binner = _binnerFactory.Create(min, max, _cutOffSigma);

        // Parallel per ion. The span is taken inside the lambda because a ReadOnlySpan cannot be
        // captured, while the ReadOnlyMemory can.
        Parallel.For(0, singleIons.Length, _po, (i) =>
        {
            ReadOnlySpan<T> ions = singleIons.Span;
            IKernel kernel = KernelFactory.CreateKernelMz(ions[i].Mz);
            // Only ions that implement IMzMassIntensity can carry a weight. Other ions weigh 1.0
            // whatever applyIntensity says.
            if (ions[i] is IMzMassIntensity cip)
            {
                binner.BinSampleDist(kernel, cip.Mz, applyIntensity ? cip.MzIntensity : 1.0);
            }
            else
            {
                binner.BinSampleDist(kernel, ions[i].Mz, 1.0);
            }
        });

        double[] masses = binner.GetMasses();
        double[] intensities = binner.GetIntensities();
        ISampledNoise sampledNoise = null;

        if (_noiseCalculator is not null)
            sampledNoise = _noiseCalculator.CalculateNoise(masses, intensities);

        return new ProfileSpectrum(masses, intensities, sampledNoise);
    }

    public class Parameters : ParametersBase
    {
        public static string CutoffSigma = "CutoffSigma";

        public override void EnsureDefaultValues()
        {
            // CutoffSigma default; the constructor reads it as a double.
            this.SetParameter(CutoffSigma, 3);
        }
    }

    public static Dictionary<int, IProfileSpectrum> CreateChargeSeparated(ISpectralIon[] singleIons, double sampleRate, double cutoff, IKernelFactory kernelFactory, ParallelOptions po)
    {
        var outDict = new Dictionary<int, IProfileSpectrum>();
        // Each distinct charge is handled in parallel and gets its own grid, spanning that
        // charge's lowest to highest mass at sampleRate. For example, masses 500 and 501 at 0.25
        // give 5 points.
        Parallel.ForEach(singleIons.GroupBy(ch => ch.Charge).ToArray(), po, (chargeCips) =>
        {
            double minMass = chargeCips.Min(m => m.GetMass());
            double maxMass = chargeCips.Max(m => m.GetMass());
            int n = (int)((maxMass - minMass) / sampleRate) + 1;
            double[] mzs = new double[n];
            for (int i = 0; i < n; i++)
            {
                double mz = minMass + i * sampleRate;
                mzs[i] = mz;
            }

            ISpectralIon[] ions = chargeCips.ToArray();
            int charge = ions[0].Charge;
            double[] intensities = new double[n];
            // A charge 0 group still gets a spectrum, with all intensities left at zero.
            if(charge != 0)
            {
                double sr = sampleRate;
                for (int i = 0; i < ions.Length; i++)
                {
                    // The kernel is built with charge 1 from the ion's Mz. Density is passed
                    // MzIntensity, so the samples are weighted by intensity.
                    var kernel = kernelFactory.CreateKernel(ions[i].Mz, 1);
                    int offset = (int)((ions[i].GetMass() - minMass) / sampleRate);
                    
                    //looking one way
                    int index = offset;
                    while (index >= 0)
                    {
                        // The position evaluated is the ion's Mz moved by whole sample steps away
                        // from offset, not the value stored in mzs[index]. The walk stops at the
                        // first density below cutoff.
                        double massAtIndex = ions[i].Mz - (offset - index) * sr;
                        double pdf = kernel.Density(massAtIndex, ions[i].MzIntensity);
                        if (pdf < cutoff)
                            break;
                        Utility.AtomicDoubleAdd(ref intensities[index--], pdf);
                    }

                    //and then the other
                    index = offset + 1;
                    while (index < mzs.Length)
                    {
                        double massAtIndex = ions[i].Mz + (index - offset) * sr;
                        double pdf = kernel.Density(massAtIndex, ions[i].MzIntensity);
                        if (pdf < cutoff)
                            break;
                        Utility.AtomicDoubleAdd(ref intensities[index++], pdf);
                    }
                }
            }

            ISampledNoise noise = null;

            // Dictionary is not thread-safe, so adds from parallel groups are serialized. Each
            // charge is added once because GroupBy keys are distinct.
            lock (outDict)
            {
                outDict.Add(charge, new ProfileSpectrum(mzs, intensities, noise));
            }
        });


        return outDict;
    }
}
