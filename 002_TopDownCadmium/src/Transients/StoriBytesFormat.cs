/*
 * Lists the two layouts that a byte payload can take.
 */
namespace TopDown.Cadmium.Transients;

public enum StoriBytesFormat
{
    FlatBuffer,
    EmbeddedRaw
}
