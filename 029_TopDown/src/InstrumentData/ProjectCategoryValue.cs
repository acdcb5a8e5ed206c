namespace TopDown.InstrumentData
{
    /// <summary>
    /// One value of a project category (e.g. "Treated"), given to data files
    /// </summary>
    public class ProjectCategoryValue
    {
        public virtual int Id { get; set; }

        public virtual string Name { get; set; }

        public virtual bool Active { get; set; }

        public virtual ProjectCategory Category { get; set; }

        /// <summary>
        /// A value that carries only its identifier (for references by id)
        /// </summary>
        public static ProjectCategoryValue CreateDummyProjectCategoryValue(int id)
        {
            return new ProjectCategoryValue { Id = id };
        }
    }
}
