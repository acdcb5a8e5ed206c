/*
 * Holds an immutable modification group with an id, a name and a system-role flag, built either
 * from explicit values, which the JSON serializer uses, or by copying another group.
 */
using System.Text.Json.Serialization;

namespace TopDown.Biochemistry
{
    [System.Serializable]
    public class ModificationGroup : IModificationGroup
    {
        [JsonConstructor]
        public ModificationGroup(int id, string name, bool isSystemRole)
        {
            Id = id;
            Name = name;
            IsSystemRole = isSystemRole;
        }

        public ModificationGroup(IModificationGroup group)
        {
            Id = group.Id;
            Name = group.Name;
            IsSystemRole = group.IsSystemRole;
        }

        public int Id { get; }

        public string Name { get; }

        public bool IsSystemRole { get; }
    }
}
