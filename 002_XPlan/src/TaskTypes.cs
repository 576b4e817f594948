/*
 * Entity for a task type with a name, RGB colour, level and border thickness. It refers to one
 * sequence through SequenceId and lists its tasks. The tasks collection starts empty.
 */
using System.Collections.Generic;

#nullable disable

namespace XPlan
{
    public class TaskTypes
    {
        public TaskTypes()
        {
            Tasks = new HashSet<Tasks>();
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public int SequenceId { get; set; }
        public byte ColorR { get; set; }
        public byte ColorG { get; set; }
        public byte ColorB { get; set; }
        public byte Level { get; set; }
        public float BorderThickness { get; set; }

        public virtual Sequences Sequences { get; set; }
        public virtual ICollection<Tasks> Tasks { get; set; }
    }
}
