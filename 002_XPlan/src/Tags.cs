/*
 * Entity for a tag with a name and two flags, linked to tasks through TaskTags rows. Its
 * collection starts empty.
 */
using System.Collections.Generic;

#nullable disable

namespace XPlan
{
    public class Tags
    {
        public Tags()
        {
            TaskTags = new HashSet<TaskTags>();
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public bool Highlight { get; set; }
        public bool System { get; set; }

        public virtual ICollection<TaskTags> TaskTags { get; set; }
    }
}
