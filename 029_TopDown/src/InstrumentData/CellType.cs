namespace TopDown.InstrumentData
{
    /// <summary>
    /// The kind of sample a data file holds (e.g. "Proteinaceous")
    /// </summary>
    public class CellType
    {
        public CellType()
        {
        }

        public CellType(string name)
        {
            Name = name;
        }

        public virtual int Id { get; set; }

        public virtual string Name { get; set; }

        public virtual string Description { get; set; }
    }
}
