/*
 * Adapts candidate proteoforms to the ambiguous-proteoform interface by wrapping each one, lazily
 * and in provider order, in a private AmbiguousProteoform. The wrapper builds its modification
 * list once, at construction, from the proteoform's modifications plus any terminal ones. Formula,
 * sequence, entry and mass are forwarded to the candidate on each read.
 */
using System.Collections.Generic;
using System.Linq;
using TopDown.Biochemistry;
using TopDown.Messaging;
using TopDown.Proteomics;
using TopDown.Tools;
using TopDownProteomics.Chemistry;

namespace TopDown.Search
{
    public class CandidateToAmbiguousProteoformConverter : IAmbiguousProteoformProvider
    {
        private ICandidateProteoformProvider _candidateProteoformProvider;
        private ICoreInformationProvider _coreInformationProvider;

        public CandidateToAmbiguousProteoformConverter(ICandidateProteoformProvider candidateProteoformProvider, ICoreInformationProvider coreInformationProvider)
        {
            _candidateProteoformProvider = candidateProteoformProvider;
            _coreInformationProvider = coreInformationProvider;
        }

        public IEnumerable<IAmbiguousProteoform> GetProteoforms()
        {
            foreach (var candidate in _candidateProteoformProvider.GetCandidates())
            {
                yield return Convert(candidate);
            }
        }

        private IAmbiguousProteoform Convert(ICandidateProteoform candidateProteoform)
        {
            return new AmbiguousProteoform(candidateProteoform, _coreInformationProvider);
        }

        private class AmbiguousProteoform : IAmbiguousProteoform
        {
            private ICandidateProteoform _candidateProteoform;
            private ICoreInformationProvider _coreInformationProvider;
            private IReadOnlyCollection<IModificationIdentifier> _modifications;
            public AmbiguousProteoform(ICandidateProteoform candidateProteoform, ICoreInformationProvider coreInformationProvider)
            {
                _candidateProteoform = candidateProteoform;
                _coreInformationProvider = coreInformationProvider;
                // The null-conditional leaves the list null when the proteoform's Modifications
                // collection is null. Cast throws if any element is not an
                // IModificationIdentifier.
                var modifications = candidateProteoform.Proteoform.Modifications?.Cast<IModificationIdentifier>().ToList();
                // Terminal modifications are appended after the body ones, N before C. A list is
                // created only when one of them exists, so it stays null when there is nothing to
                // hold.
                if(candidateProteoform.Proteoform.NTerminalModification != null)
                {
                    if (modifications == null) modifications = new List<IModificationIdentifier> { candidateProteoform.Proteoform.NTerminalModification };
                    else modifications.Add(candidateProteoform.Proteoform.NTerminalModification);
                }
                if (candidateProteoform.Proteoform.CTerminalModification != null)
                {
                    if (modifications == null) modifications = new List<IModificationIdentifier> { candidateProteoform.Proteoform.CTerminalModification };
                    else modifications.Add(candidateProteoform.Proteoform.CTerminalModification);
                }
                _modifications = modifications;
            }

            /// <summary>
            /// Recomputed from the proteoform on each access rather than stored.
            /// </summary>
            public ChemicalFormula ChemicalFormula => _candidateProteoform.Proteoform.GetChemicalFormula(_coreInformationProvider);

            public string Sequence => _candidateProteoform.Proteoform.Sequence;

            public IReadOnlyCollection<IModificationIdentifier> Modifications => _modifications;

            /// <summary>
            /// Negates IsNotNullAndAny over a list that is null when no body or terminal
            /// modifications exist.
            /// </summary>
            public bool BaseProteoform => !Modifications.IsNotNullAndAny();

            public IProteinEntrySummary Entry => _candidateProteoform.Proteoform.BiologicalProteoform.Isoform.ProteinEntry;

            /// <summary>
            /// Requires the candidate object itself to implement IDualMass; otherwise the cast
            /// throws InvalidCastException.
            /// </summary>
            public double GetMass(MassType massType)
                => ((IDualMass)_candidateProteoform).GetMass(massType);
        }
    }
}
