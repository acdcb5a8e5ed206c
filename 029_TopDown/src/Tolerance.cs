using System;

namespace TopDown
{
	/// <summary>
	/// Matching window of a fixed width in Da, or of a width in ppm of the mass it is applied to.
	/// </summary>
	public class Tolerance : ITolerance
	{
		private Tolerance(double value, MassUnit unit)
		{
			Value = value;
			Unit = unit;
		}

		/// <summary>
		/// Without a unit the value is read as ppm.
		/// </summary>
		public static Tolerance Create(double value, MassUnit unit = MassUnit.ppm)
		{
			return new Tolerance(value, unit);
		}

		public double Value { get; }

		public MassUnit Unit { get; }

		/// <summary>
		/// 10 ppm at mass 1000 gives 0.01; 0.5 Da gives 0.5 at any mass.
		/// </summary>
		public double GetTolerance(double mass)
		{
			return Unit == MassUnit.ppm ? Math.Abs(mass) * Value / 1e6 : Value;
		}

		/// <summary>
		/// The window is centred on referenceMass and both of its ends count as inside.
		/// </summary>
		public int IsWithinTolerance(double mass, double referenceMass)
		{
			var tolerance = GetTolerance(referenceMass);

			if (mass < referenceMass - tolerance)
			{
				return -1;
			}

			if (mass > referenceMass + tolerance)
			{
				return 1;
			}

			return 0;
		}

		public Range MassRangeFromObservedMass(double observedMass)
		{
			var tolerance = GetTolerance(observedMass);

			return new Range(observedMass - tolerance, observedMass + tolerance);
		}

		public Range MassRangeFromTheoreticalRange(Range theoreticalRange)
		{
			return new Range(theoreticalRange.Min - GetTolerance(theoreticalRange.Min), theoreticalRange.Max + GetTolerance(theoreticalRange.Max));
		}

		/// <summary>
		/// Value and unit without a space, e.g. "10ppm" or "0.5Da", the form parameter sets store.
		/// </summary>
		public override string ToString()
		{
			return Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + Unit;
		}
	}
}
