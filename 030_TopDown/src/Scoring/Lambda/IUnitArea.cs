using Quadruple;

namespace TopDown.Scoring.Lambda
{
    /// <summary>
    /// The fragment unit area of a proteoform, in Da and in ppm.
    /// </summary>
    public interface IUnitArea
    {
        Quad UnitDaArea { get; }

        Quad UnitPpmArea { get; }

        Quad GetUnitArea(MassUnit massUnit);
    }
}
