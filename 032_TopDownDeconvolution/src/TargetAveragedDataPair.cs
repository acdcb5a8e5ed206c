/*
 * Links a target with its averaged data. RemoveAllData sets both references to null, after which
 * the pair holds neither.
 */
namespace TopDown.Deconvolution
{
    public class TargetAveragedDataPair
    {
        public TargetAveragedDataPair(Target target, AveragedData averagedData)
        {
            Target = target;
            AveragedData = averagedData;
        }
        public Target Target { get; set; }
        public AveragedData AveragedData { get; set; }

        internal void RemoveAllData()
        {
            AveragedData = null;
            Target = null;
        }
    }
}
