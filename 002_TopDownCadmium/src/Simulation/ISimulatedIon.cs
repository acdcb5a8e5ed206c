/*
 * A simulated ion signal defined by m/z, frequency, phase, intensity and a scaling function,
 * sampled by time or by index.
 */
namespace TopDown.Cadmium.Simulation;

public interface ISimulatedIon
{
    double Mz { get; }
    double Frequency { get; }
    double PhaseShift { get; }
    double Intensity { get; }
    Func<double, double> ScalingFunction { get; }

    double GetSignal(double time);
    double GetSignal(int index);
}
