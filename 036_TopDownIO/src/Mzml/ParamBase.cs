/*
 * Derived types inherit a store of Param objects keyed by integer accession; Param itself is an
 * immutable accession, name and value triple.
 */
using System.Collections.Generic;

namespace TopDown.IO.Mzml
{
    public abstract class ParamBase
    {
        private readonly Dictionary<int, Param> _parameters = new Dictionary<int, Param>();

        public void AddParameter(int accession, Param parameter)
        {
            // Dictionary.Add throws ArgumentException if the accession is already present, so each
            // accession can be added once.
            _parameters.Add(accession, parameter);
        }

        public Param GetParameter(int accession)
        {
            // The indexer throws KeyNotFoundException for an absent accession; check
            // ContainsParameter first when presence is unsure.
            return _parameters[accession];
        }

        public bool ContainsParameter(int accession)
        {
            return _parameters.ContainsKey(accession);
        }
    }

    public class Param
    {
        public Param(int accession, string name, string value)
        {
            Value = value;
            Name = name;
            Accession = accession;
        }

        public int Accession { get; private set; }
        public string Name { get; private set; }
        public string Value { get; private set; }
    }
}
