/*
 * A read-only name; sequence display items hold modifications as this.
 */
namespace TopDown
{
    public interface IHasName
    {
        string Name { get; }
    }
}
