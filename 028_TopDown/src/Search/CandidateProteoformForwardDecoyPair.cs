namespace TopDown.Search
{
    /// <summary>
    /// A candidate and its decoy from a decoy factory, made the first time it is asked for.
    /// </summary>
    public class CandidateProteoformForwardDecoyPair : ICandidateProteoformForwardDecoyPair
    {
        private readonly IDecoyCandidateProteoformFactory _decoyFactory;
        private readonly ICoreInformationProvider _coreInformationProvider;
        private ICandidateProteoform _decoy;

        public CandidateProteoformForwardDecoyPair(ICandidateProteoform forward, IDecoyCandidateProteoformFactory decoyFactory, ICoreInformationProvider coreInformationProvider)
        {
            Forward = forward;
            _decoyFactory = decoyFactory;
            _coreInformationProvider = coreInformationProvider;
        }

        public ICandidateProteoform Forward { get; }

        public ICandidateProteoform Decoy => _decoy ??= _decoyFactory.GenerateDecoy(Forward, _coreInformationProvider);
    }
}
