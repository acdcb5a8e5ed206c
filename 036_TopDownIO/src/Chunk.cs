/*
 * Describes a span by a 64-bit start position and a 32-bit length.
 */
namespace TopDown.IO;
public record Chunk(long Start, int Length);
