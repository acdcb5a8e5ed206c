namespace TopDown.Cadmium.Transients;

/// <summary>
/// The shape class given to an ion's signal plot; Unknown means it has not been classified yet.
/// </summary>
public enum StoriPlotShape
{
    Unknown,              // Not yet processed
    NoDecay,              // A single line at the top, fully intact.
    PartialDecay,         // Shape that has two horizontal lines, with one half the y-intercept of the other.
    CompleteDecay,        // At least three separate lines.
    DecayProduct,         // Shape that is the result of another charge state's decay.
    ZeroSignal,           // There are no peaks at all.
    Complex,              // Shape is complex, package doesn't know how to handle it (yet).
    Other,                // Shape is not one of above.
}
