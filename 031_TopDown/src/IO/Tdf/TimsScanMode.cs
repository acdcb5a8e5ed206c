namespace TopDown.IO.Tdf;

/// <summary>
/// Identifier of scan mode.
/// </summary>
public enum TimsScanMode
{
    MSMS = 1,
    PASEF = 8,
    DIA_PASEF = 9,
}
