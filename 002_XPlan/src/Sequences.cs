/*
 * Entity holding an id, a prefix, a digit count, and the task types and tasks linked to it. Both
 * collections start empty.
 */
using System.Collections.Generic;

#nullable disable

namespace XPlan
{
    public class Sequences
    {
        public Sequences()
        {
            TaskTypes = new HashSet<TaskTypes>();
            Tasks = new HashSet<Tasks>();
        }

        public int Id { get; set; }
        public string Prefix { get; set; }
        public byte Digits { get; set; }

        public virtual ICollection<TaskTypes> TaskTypes { get; set; }
        public virtual ICollection<Tasks> Tasks { get; set; }
    }
}
