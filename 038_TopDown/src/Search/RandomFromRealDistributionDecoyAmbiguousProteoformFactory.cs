/*
 * Makes decoy proteoforms as random sequences of the same length as a real candidate. Letters are
 * drawn from residue frequencies measured once over every sequence the real provider yields.
 * Create must be used, because it runs Initialize before the factory is returned. Each decoy
 * copies the original's modifications onto position 0 of the random sequence. It computes its
 * formula and mass from that chemical proteoform, and keeps the original's modifications and
 * entry.
 */
using System.Text;
using TopDown.Biochemistry;
using TopDown.Proteomics;
using TopDown.Tools;
using TopDownProteomics.Chemistry;

namespace TopDown.Search;

public class RandomFromRealDistributionDecoyAmbiguousProteoformFactory : IDecoyAmbiguousProteoformFactory
{
    private IAmbiguousProteoformProvider _realProvider;
    private IDictionary<char, double> _probabilities;

    private RandomFromRealDistributionDecoyAmbiguousProteoformFactory(IAmbiguousProteoformProvider realProvider)
    {
        _realProvider = realProvider;
        // Maps each residue letter to its count, and then to its fraction of all letters once
        // Initialize finishes.
        _probabilities = new Dictionary<char, double>(20);
    }

    public static RandomFromRealDistributionDecoyAmbiguousProteoformFactory Create(IAmbiguousProteoformProvider realProvider)
    {
        var factory = new RandomFromRealDistributionDecoyAmbiguousProteoformFactory(realProvider);
        factory.Initialize();
        return factory;
    }

    /// <summary>
    /// Example: sequences "MA" and "AK" give a total of 4, so A is 0.5, M is 0.25 and K is 0.25. If
    /// no letters are seen, the map stays empty.
    /// </summary>
    private void Initialize()
    {
        //compute individual letter probabilities
        double count = 0;
        foreach (var actualProteoform in _realProvider.GetProteoforms())
        {
            var sequence = actualProteoform.Sequence;
            for (int i = 0; i < sequence.Length; i++)
            {
                var c = sequence[i];
                if (_probabilities.ContainsKey(c))
                {
                    _probabilities[c] += 1;
                }
                else
                {
                    _probabilities.Add(c, 1);
                }

                count++;
            }
        }

        foreach (var keyValuePair in _probabilities)
        {
            _probabilities[keyValuePair.Key] = keyValuePair.Value / count;
        }
    }

    /// <summary>
    /// Serializes PickRandom calls, since CreateDecoy is called from the parallel search loops.
    /// </summary>
    private object _padlock = new object();

    public IAmbiguousProteoform CreateDecoy(IAmbiguousProteoform ambiguousProteoform, ICoreInformationProvider coreInformationProvider)
    {
        var length = ambiguousProteoform.Sequence.Length;
        StringBuilder sequence = new StringBuilder(length);
        for (int i = 0; i < length; i++)
        {
            lock (_padlock)
            {
                sequence.Append(_probabilities.PickRandom());
            }
        }

        var chemicalProteoform = new ChemicalProteoform(sequence.ToString());
        if (ambiguousProteoform.Modifications != null)
        {
            foreach (IModification variableModification in ambiguousProteoform.Modifications)
            {
                // Every modification goes on position 0, so only its presence and mass carry over,
                // not where it sits. Each identifier must also be an IModification for this cast
                // to succeed.
                chemicalProteoform.AddModification(0,variableModification);
            }
        }

        return new DecoyAmbiguousProteoform(ambiguousProteoform, chemicalProteoform, coreInformationProvider);
    }
    
    private class DecoyAmbiguousProteoform :IAmbiguousProteoform, IDualMass
    {
        private IAmbiguousProteoform _original;
        private IChemicalProteoform _chemicalProteoform;
        private ICoreInformationProvider _coreInformationProvider;
        private IDualMass _mass;

        public DecoyAmbiguousProteoform(IAmbiguousProteoform original, IChemicalProteoform chemicalProteoform, ICoreInformationProvider coreInformationProvider)
        {
            _original = original;
            _chemicalProteoform = chemicalProteoform;
            _coreInformationProvider = coreInformationProvider;
            // Formula and mass are computed once here, so later calls just return the stored
            // values.
            ChemicalFormula = ProteomicsUtilityExtended.GetChemicalFormula(chemicalProteoform, coreInformationProvider);
            _mass = ProteomicsUtilityExtended.GetProteoformMass(chemicalProteoform, coreInformationProvider);
        }


        public ChemicalFormula ChemicalFormula { get; private set; }

        public string Sequence => _chemicalProteoform.Sequence;

        public IReadOnlyCollection<IModificationIdentifier> Modifications => _original.Modifications;

        public bool BaseProteoform => false;
        public IProteinEntrySummary Entry => _original.Entry;

        public double GetMass(MassType massType)
        {
            return _mass.GetMass(massType);
        }
    }
}
