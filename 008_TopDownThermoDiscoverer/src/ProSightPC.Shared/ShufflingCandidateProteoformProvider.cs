using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TopDown;
using TopDown.Messaging;
using TopDown.Search;

namespace ProSightPC.Shared.Retriever
{
    /// <summary>
    /// Decoys for a decoy search: the candidates of another provider, each with its residues
    /// shuffled (the core's shuffle decoy factory); a decoy is valid for a target when its
    /// candidate is.
    /// </summary>
    public class ShufflingCandidateProteoformProvider : ICandidateProteoformProvider
    {
        private readonly ICandidateProteoformProvider _candidateProvider;
        private readonly ICoreInformationProvider _informationProvider;
        private readonly IDecoyCandidateProteoformFactory _decoyFactory = new ShuffleCandidateProteoformFactory();

        public ShufflingCandidateProteoformProvider(ICandidateProteoformProvider candidateProvider, ICoreInformationProvider informationProvider)
        {
            _candidateProvider = candidateProvider;
            _informationProvider = informationProvider;
        }

        public IEnumerable<ICandidateProteoform> GetCandidates(IEnumerable<ITarget> targets = null, IMessenger messenger = null, CancellationToken cancellationToken = default, IProgress<double> progress = null)
        {
            return _candidateProvider.GetCandidates(targets, messenger, cancellationToken, progress)
                .Select(candidate => _decoyFactory.GenerateDecoy(candidate, _informationProvider));
        }

        public bool IsCandidateValidForTarget(ICandidateProteoform candidateProteoform, ITarget target)
        {
            return _candidateProvider.IsCandidateValidForTarget(candidateProteoform, target);
        }
    }
}
