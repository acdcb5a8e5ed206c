/*
 * Names the complementary fragment ion pairs a/x, b/y and c/z.
 */
namespace TopDown
{
    public enum IonPair
    {
        AX,
        BY,
        CZ
    }
}
