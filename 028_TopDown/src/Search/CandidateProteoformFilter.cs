/*
 * Wraps another candidate provider. GetCandidates filters the inner candidates by their
 * modifications, and target validity is passed through unchanged. With an empty allowed list, only
 * candidates with no residue or terminal modification get through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TopDown.Biochemistry;
using TopDown.Messaging;

namespace TopDown.Search
{
    /// <summary>
    /// Passes on the candidates of another provider whose modifications (residue and terminal)
    /// are all in the allowed list; unmodified candidates always pass.
    /// </summary>
    public class CandidateProteoformFilter : ICandidateProteoformProvider
    {
        private readonly ICandidateProteoformProvider _provider;
        private readonly ICollection<IModificationIdentifier> _allowedModifications;

        public CandidateProteoformFilter(ICandidateProteoformProvider provider, ICollection<IModificationIdentifier> allowedModifications)
        {
            _provider = provider;
            _allowedModifications = allowedModifications;
        }

        public IEnumerable<ICandidateProteoform> GetCandidates(IEnumerable<ITarget> targets = null, IMessenger messenger = null, CancellationToken cancellationToken = default, IProgress<double> progress = null)
        {
            // Where is deferred, so each candidate is checked only as the caller enumerates.
            return _provider.GetCandidates(targets, messenger, cancellationToken, progress).Where(IsAllowed);
        }

        public bool IsCandidateValidForTarget(ICandidateProteoform candidateProteoform, ITarget target)
        {
            return _provider.IsCandidateValidForTarget(candidateProteoform, target);
        }

        private bool IsAllowed(ICandidateProteoform candidate)
        {
            var proteoform = candidate.Proteoform;
            // The residue modifications are cast so the terminal ones can be appended. Absent
            // terminal modifications are null and get dropped.
            var modifications = (proteoform.Modifications ?? Enumerable.Empty<IModificationIdentifier>()).Cast<IModificationIdentifier>()
                .Append(proteoform.NTerminalModification)
                .Append(proteoform.CTerminalModification)
                .Where(m => m != null);
            // A modification passes only if both its set id and its id match an allowed entry. All
            // is true on an empty sequence, so unmodified candidates always pass.
            return modifications.All(m => _allowedModifications.Any(a => a.ModificationSetId == m.ModificationSetId && a.ModificationId == m.ModificationId));
        }
    }
}
