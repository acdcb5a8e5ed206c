/*
 * A serializable, settable record of a modification category: its numeric id, display name, colour
 * string and optional description.
 */
using System;

namespace TopDown.Biochemistry
{
    [Serializable]
    public class ModificationType : IModificationType
    {
        /// <summary>
        /// Id shared by user-defined (custom mass and custom formula) modifications.
        /// </summary>
        public const int Custom = 0;

        /// <summary>
        /// The parameterless constructor leaves Id at 0, which equals Custom, and every string
        /// null.
        /// </summary>
        public ModificationType()
        {
        }

        public ModificationType(int id, string name, string color, string description = null)
        {
            Id = id;
            Name = name;
            Color = color;
            Description = description;
        }

        public int Id { get; set; }

        public string Name { get; set; }

        public string Color { get; set; }

        public string Description { get; set; }
    }
}
