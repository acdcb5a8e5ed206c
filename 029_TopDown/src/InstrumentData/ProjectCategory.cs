using System.Collections.Generic;

namespace TopDown.InstrumentData
{
    /// <summary>
    /// A way of grouping the data files of a project (e.g. "Condition"), with its values
    /// </summary>
    public class ProjectCategory
    {
        public ProjectCategory()
        {
            CategoryValues = new List<ProjectCategoryValue>();
            Active = true;
        }

        public virtual int Id { get; set; }

        public virtual string Name { get; set; }

        public virtual string Description { get; set; }

        public virtual int Level { get; set; }

        public virtual bool Active { get; set; }

        public virtual IList<ProjectCategoryValue> CategoryValues { get; set; }

        /// <summary>
        /// Adds a new value of this category (no id until it is saved)
        /// </summary>
        public virtual ProjectCategoryValue CreateAndAddValue(string name, bool active)
        {
            var value = new ProjectCategoryValue { Name = name, Active = active, Category = this };
            CategoryValues.Add(value);
            return value;
        }

        /// <summary>
        /// A copy of the category and of its values, the copied values pointing at the copy
        /// </summary>
        public virtual ProjectCategory Clone()
        {
            var clone = new ProjectCategory { Id = Id, Name = Name, Description = Description, Level = Level, Active = Active };
            foreach (var value in CategoryValues)
            {
                clone.CategoryValues.Add(new ProjectCategoryValue { Id = value.Id, Name = value.Name, Active = value.Active, Category = clone });
            }

            return clone;
        }
    }
}
