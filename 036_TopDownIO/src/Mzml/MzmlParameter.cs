namespace TopDown.IO.Mzml
{
    /// <summary>
    /// A parameter of an mzML element: a controlled-vocabulary term (cvParam) or a free
    /// name-value pair (userParam). Each kind writes its own element.
    /// </summary>
    public abstract class MzmlParameter
    {
        protected MzmlParameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; }

        public abstract void Write(MzmlWriter writer);
    }
}
