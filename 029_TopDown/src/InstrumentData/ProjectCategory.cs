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
    }
}
