namespace TopDown
{
	/// <summary>
	/// A monoisotopic and an average mass held together.
	/// </summary>
	public class MassPair : IDualMass
	{
		public MassPair(double monoisotopicMass, double averageMass)
		{
			MonoisotopicMass = monoisotopicMass;
			AverageMass = averageMass;
		}

		public double MonoisotopicMass { get; }

		public double AverageMass { get; }

		public double GetMass(MassType massType)
		{
			return massType == MassType.Monoisotopic ? MonoisotopicMass : AverageMass;
		}
	}
}
