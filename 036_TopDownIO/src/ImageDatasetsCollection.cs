/*
 * Groups a list of per-mass intensity grids with their shared grid dimensions, X and Y pixel
 * sizes, and source file name and location. Every value is fixed at construction and exposed
 * through getter-only properties.
 */
using System.Collections.Generic;

namespace TopDown.IO;
public class ImageDatasetsCollection(IList<SingleImageData> imageDatas, int xDimensionLength, int yDimensionLength, double xPixelSize, double yPixelSize, string sourceFileName, string sourceFileLocation)
{
    public IList<SingleImageData> ImageDatas { get; } = imageDatas;
    public int XDimensionLength { get; } = xDimensionLength;
    public int YDimensionLength { get; } = yDimensionLength;
    public double XPixelSize { get; } = xPixelSize;
    public double YPixelSize { get; } = yPixelSize;
    public string SourceFileName { get; } = sourceFileName;
    public string SourceFileLocation { get; } = sourceFileLocation;
}
