namespace TopDown.IO.Mzml
{
    /// <summary>
    /// A userParam: a free name-value pair.
    /// </summary>
    public class MzmlUserParameter : MzmlParameter
    {
        public MzmlUserParameter(string name, string value)
            : base(name, value)
        {
        }

        public override void Write(MzmlWriter writer)
        {
            writer.WriteUserParam(Name, Value);
        }
    }
}
