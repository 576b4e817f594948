/*
 * Entity for a task. It carries a number within a sequence, type and state ids, optional planning
 * values, its own and parent dates, child effort totals, and record timestamps. It navigates to
 * its state, type, sequence, tags and links. TaskParents and TaskChilds both hold TaskLinks rows,
 * and the constructor starts all three collections empty.
 */
using System;
using System.Collections.Generic;

#nullable disable

namespace XPlan
{
    public class Tasks
    {
        public Tasks()
        {
            TaskTags = new HashSet<TaskTags>();
            TaskParents = new HashSet<TaskLinks>();
            TaskChilds = new HashSet<TaskLinks>();
        }

        public int Id { get; set; }
        public int SequenceId { get; set; }
        public int Number { get; set; }
        public int TypeId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Nullable, so an unset value is null rather than 0.
        /// </summary>
        public float? Urgency { get; set; }
        public float? Importance { get; set; }
        public float? EffortMin { get; set; }
        public float? EffortMax { get; set; }
        public int StateId { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime? ParentsStartDate { get; set; }
        public DateTime? ParentsEndDate { get; set; }
        public DateTime? ParentsDueDate { get; set; }
        public float? ChildrenEffortMin { get; set; }
        public float? ChildrenEffortMax { get; set; }
        public float? Need { get; set; }
        public DateTime RecordCreationDate { get; set; }
        public DateTime RecordEditDate { get; set; }
        public string ExternalCode { get; set; }

        public virtual TaskStates TaskStates { get; set; }
        public virtual TaskTypes TaskTypes { get; set; }
        public virtual Sequences Sequences { get; set; }
        public virtual ICollection<TaskTags> TaskTags { get; set; }
        /// <summary>
        /// Both collections use the same TaskLinks type and are told apart only by which navigation
        /// they are mapped to.
        /// </summary>
        public virtual ICollection<TaskLinks> TaskParents { get; set; }
        public virtual ICollection<TaskLinks> TaskChilds { get; set; }
    }
}
