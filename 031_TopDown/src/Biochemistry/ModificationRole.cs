namespace TopDown.Biochemistry
{
    /// <summary>
    /// A role a modification can play (e.g. fixed, variable); modifications are paired with roles
    /// </summary>
    public class ModificationRole : IModificationGroup
    {
        public virtual int Id { get; set; }

        public virtual string Name { get; set; }

        public virtual string Description { get; set; }

        /// <summary>
        /// Whether the role is one the program defines (not one a user added)
        /// </summary>
        public virtual bool IsSystemRole { get; set; }
    }
}
