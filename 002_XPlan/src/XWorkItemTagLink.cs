/*
 * Join entity that links one tag to one work item in the WorkItemTagLinks table, holding both
 * required foreign keys and their navigation properties.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace XPlan
{
    [Table("WorkItemTagLinks")]
    public class XWorkItemTagLink : DbEntity
    {
        [ForeignKey("Tag"),Required]
        public int TagId { get; set; }
        public virtual XTag Tag { get; set; }

        [ForeignKey("WorkItem"), Required]
        public int WorkItemId { get; set; }
        public virtual XWorkItem WorkItem { get; set; }
    }
}
