/*
 * Holds a fixed modification's id, name, target residue and two masses, all set once in the
 * constructor; GetMass picks which of the two masses to report.
 */
using TopDown.Interfaces;

namespace TopDown.Biochemistry
{
    public class FixedModification : IDualMass
    {
        public FixedModification(string id, string name, IResidue target, double monoisotopicMass, double averageMass)
        {
            Id = id;
            Name = name;
            Target = target;
            MonoisotopicMass = monoisotopicMass;
            AverageMass = averageMass;
        }

        public string Id { get; private set; }
        public string Name { get; private set; }
        public IResidue Target { get; private set; }
        public double MonoisotopicMass { get; private set; }
        public double AverageMass { get; private set; }

        public double GetMass(MassType massType)
        {
            // Any MassType other than Monoisotopic yields the average mass, not only Average.
            if (massType != MassType.Monoisotopic)
                return AverageMass;
            return MonoisotopicMass;
        }
    }
}
