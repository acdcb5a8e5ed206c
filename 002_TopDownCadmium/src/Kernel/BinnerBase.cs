/*
 * Accumulates kernel densities into a fixed array of bins between a minimum and maximum mass, with
 * subclasses supplying the mapping between index and mass. BinSampleDist walks outward from the
 * kernel center's bin in both directions and adds density × intensity to each bin. A walk stops
 * when the density drops below the kernel's cutoff at cutOffSigma standard deviations or at the
 * array edge. Additions are atomic, so several threads may bin into one instance. GetIntensities
 * exposes the accumulating array itself.
 */
using TopDown.Tools;

namespace TopDown.Cadmium.Kernel;

public abstract class BinnerBase: IBinner
{
    private int _binCount;
    protected double _minMass;
    private double _maxMass;
    private double _cutOffSigma;
    private double[] _binndedArray;

    public BinnerBase(int binCount, double minMass, double maxMass, double cutOffSigma)
    {
        _binCount = binCount;
        _minMass = minMass;
        _maxMass = maxMass;
        _cutOffSigma = cutOffSigma;
        _binndedArray = new double[_binCount];
    }

    public void BinSampleDist(IKernel dist, double center, double intensity = 1)
    {
        // E.g. a cutOffSigma of 3 stops the walk where the density falls below its value at three
        // standard deviations from the center.
        var cutoff = dist.GetCutoff(_cutOffSigma);
        var centerIndex = GetIndexFromMass(center);

        // Start at the target center and walk downwards in the array
        int i = centerIndex;
        // A center index beyond the last bin adds nothing, and an index of -1 still reaches bin 0
        // through the upward walk.
        while(i >= 0 && i < _binndedArray.Length)
        {
            var currentMass = GetMassFromIndex(i);
            // Density is taken at unit intensity and scaled by the caller's intensity when added.
            var currentIntensity = dist.Density(currentMass, 1);
            if(currentIntensity < cutoff)
            {
                break;
            }
            
            // Post-decrement moves the walk one bin lower after the add.
            Utility.AtomicDoubleAdd(ref _binndedArray[i--], currentIntensity * intensity);
        }

        // Then start just at the next index in the array and walk upwards
        i = centerIndex + 1;
        while(i >= 0 && i < _binndedArray.Length)
        {
            var currentMass = GetMassFromIndex(i);
            var currentIntensity = dist.Density(currentMass, 1);
            if(currentIntensity < cutoff)
            {
                break;
            }

            Utility.AtomicDoubleAdd(ref _binndedArray[i++], currentIntensity * intensity);
        }
    }

    public double[] GetMasses()
    {
        var output = new double[_binCount];
        for(int i = 0; i < _binCount; i++)
        {
            output[i] = GetMassFromIndex(i);
        }
        return output;
    }

    protected abstract int GetIndexFromMass(double mass);
    protected abstract double GetMassFromIndex(int index);

    public double[] GetIntensities()
    {
        // Callers receive the live array, not a copy, so later binning changes what they hold.
        return _binndedArray;
    }
}
