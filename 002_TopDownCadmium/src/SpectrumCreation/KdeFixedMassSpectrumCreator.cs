/*
 * Builds a profile spectrum by summing one normal density per ion with positive charge over an
 * evenly spaced mass grid. Create reads the sample rate, standard deviation and cutoff from the
 * nested Parameters. It spans the grid from the lowest to the highest ion mass, then lets ions add
 * their densities in parallel into one shared intensity array.
 */
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using MathNet.Numerics.Distributions;
using TopDown.Cadmium.ChargeAssignment;
using TopDown.MassSpectrometry;
using TopDown.Tools;

namespace TopDown.Cadmium.SpectrumCreation;

public class KdeFixedMassSpectrumCreator
{
    private Parameters _parameters;

    public KdeFixedMassSpectrumCreator(Parameters parameters)
    {
        _parameters = parameters;
    }

    public IProfileSpectrum Create(ISpectralIon[] singleIons)
    {
        double sampleRate = _parameters.GetParameter<double>(Parameters.SampleRate);
        double stdDev = _parameters.GetParameter<double>(Parameters.StandardDeviation);
        double cutoff = _parameters.GetParameter<double>(Parameters.Cutoff);

        double minMass = singleIons.Min(m => ChargeAssignmentUtility.GetMass(m));
        double maxMass = singleIons.Max(m => ChargeAssignmentUtility.GetMass(m));
        // Grid point count: masses 1000 and 1001 at a rate of 0.5 give (1/0.5)+1 = 3 points, at
        // 1000, 1000.5 and 1001. An empty ion array already fails at Min, since LINQ throws on an
        // empty sequence.
        int n = (int)((maxMass - minMass) / sampleRate) + 1;
        double[] mzs = new double[n];
        Parallel.For(0, n, (i) =>
        {
            double mz = minMass + i * sampleRate;
            mzs[i] = mz;
        });

        double[] intensities = new double[n];
        Parallel.For(0, singleIons.Length, (i) =>
        {
            // Ions with zero or negative charge still widen the grid above but add no density.
            if (singleIons[i].Charge > 0)
            {
                Normal dist = new Normal(ChargeAssignmentUtility.GetMass(singleIons[i]), stdDev);
                // Nearest grid point at or below the ion mass; it stays within 0..n-1 because
                // every mass lies between minMass and maxMass.
                int offset = (int)((ChargeAssignmentUtility.GetMass(singleIons[i]) - minMass) / sampleRate);

                //looking one way
                int index = offset;
                // Walks down until the density drops below cutoff. Densities are not weighted by
                // ion intensity. The add is atomic because ions on other threads may reach the
                // same grid point.
                while (index >= 0)
                {
                    double pdf = dist.Density(mzs[index]);
                    if (pdf < cutoff)
                        break;
                    Utility.AtomicDoubleAdd(ref intensities[index--], pdf);
                }

                //and then the other
                index = offset + 1;
                // Starts one above offset so the point at offset is not counted twice.
                while (index < mzs.Length)
                {
                    double pdf = dist.Density(mzs[index]);
                    if (pdf < cutoff)
                        break;
                    Utility.AtomicDoubleAdd(ref intensities[index++], pdf);
                }
            }
        });
        return new ProfileSpectrum(mzs, intensities);
    }

    public class Parameters : ParametersBase
    {
        public static string SampleRate = "SampleRate";
        public static string StandardDeviation = "StandardDeviation";
        public static string Cutoff = "Cutoff";
        public override void EnsureDefaultValues()
        {
            this.SetParameter(SampleRate, 0.02);
            this.SetParameter(StandardDeviation, 0.1);
            this.SetParameter(Cutoff, 0.01);
        }
    }
}
