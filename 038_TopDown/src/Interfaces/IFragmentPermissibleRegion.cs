using Quadruple;

namespace TopDown.Interfaces
{
    /// <summary>
    /// The region around a theoretical fragment mass where a match is allowed: its height (score),
    /// width (twice the tolerance) and area.
    /// </summary>
    public interface IFragmentPermissibleRegion
    {
        Quad Area { get; }

        Quad Height { get; }

        Quad Width { get; }
    }
}
