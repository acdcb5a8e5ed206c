/*
 * Pairs an array of doubles with its MzmlDataArrayType tag; both are set only by the constructor.
 */
namespace TopDown.IO.Mzml
{
    public class MzmlDataArray
    {
        public MzmlDataArray(double[] data, MzmlDataArrayType dataArrayType)
        {
            Data = data;
            DataArrayType = dataArrayType;
        }

        public MzmlDataArrayType DataArrayType { get; private set; }
        public double[] Data { get; private set; }
    }
}
