/*
 * Join entity connecting two Tasks rows as parent and child by id, with an integer Type.
 */
using System;

#nullable disable

namespace XPlan
{
    public class TaskLinks
    {
        public int Type { get; set; }
        public int ParentId { get; set; }
        public int ChildId { get; set; }
        public int Id { get; set; }

        public virtual Tasks Child { get; set; }
        public virtual Tasks Parent { get; set; }
    }
}
