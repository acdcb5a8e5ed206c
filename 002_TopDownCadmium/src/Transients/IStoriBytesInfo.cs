/*
 * A named byte payload in a given format, with its raw additional data.
 */
namespace TopDown.Cadmium.Transients;

public interface IStoriBytesInfo
{
    string FileName { get; }
    StoriBytesFormat Format { get; }
    byte[] GetBytes();
    IStoriRawAdditionalData GetRawAdditionalData();
}
