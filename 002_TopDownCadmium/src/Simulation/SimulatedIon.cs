/*
 * Models one ion as a sine of fixed frequency whose amplitude is Intensity times a time-dependent
 * scaling. GetSignal(int) converts a sample index to a time by multiplying by SampleRate, which
 * serves as the time step. The SimulatedIonParameters here only wraps an ISimulatedIon for
 * TransientSimulator.
 */
using System;

namespace TopDown.Cadmium.Simulation
{
    public class SimulatedIon : ISimulatedIon
    {
        public double GetSignal(double time)
        {
            return Intensity*ScalingFunction.Invoke(time)*
                   Math.Sin((2*Math.PI * Frequency * time) - (PhaseShift));
        }

        public double GetSignal(int index)
        {
            return GetSignal(index*SampleRate);
        }

        public double Mz { get; set; }
        public double Frequency { get; set; }
        public double PhaseShift { get; set; }
        public double Intensity { get; set; }
        public Func<double, double> ScalingFunction { get; set; }
        public double SampleRate { get; set; }
    }

    public class SimulatedIonParameters
    {
        public ISimulatedIon SimulatedIon { get; set; }
    }
}
