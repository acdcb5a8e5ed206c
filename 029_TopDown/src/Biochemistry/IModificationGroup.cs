namespace TopDown.Biochemistry
{
    /// <summary>
    /// A named group of modifications; system roles are the groups the program itself defines.
    /// </summary>
    public interface IModificationGroup
    {
        int Id { get; }

        string Name { get; }

        bool IsSystemRole { get; }
    }
}
