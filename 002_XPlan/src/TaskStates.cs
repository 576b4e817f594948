/*
 * Entity for a task state with a name, an Order number, RGB colour bytes and a type byte, plus the
 * tasks that use it. The collection starts empty.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace XPlan
{
    public class TaskStates
    {
        public TaskStates()
        {
            Tasks = new HashSet<Tasks>();
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public int Order { get; set; }
        public byte ColorR { get; set; }
        public byte ColorG { get; set; }
        public byte ColorB { get; set; }
        public byte Type { get; set; }

        public virtual ICollection<Tasks> Tasks { get; set; }
    }
}
