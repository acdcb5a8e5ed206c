/*
 * Plain settable holder for one pattern peak's mass, intensity, noise, baseline and resolution.
 */
namespace ThermoFisher.CommonCore.Element
{
	public class PatternInput : IPatternInput
	{
		public double Baseline { get; set; }
		public double Noise { get; set; }
		public double Intensity { get; set; }
		public double Mass { get; set; }
		public int Resolution { get; set; }
	}
}
