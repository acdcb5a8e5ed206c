/*
 * Contracts for scoring a hit in its search context and for filtering hits.
 */
namespace libPUF
{
    public interface IScore
    {
        string Name { get;}
        double score(IHit h, HitList hl, Search s, InstrumentData id);
    }

    public interface IFilter
    {
        string Name { get; }
        bool isSatisfied(IHit h);
    }
}
