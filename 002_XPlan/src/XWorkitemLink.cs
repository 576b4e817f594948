/*
 * Entity for a directed link from a Parent work item to a Child work item in the WorkItemLinks
 * table, with its link type stored as an int in a column named Type. Static helpers return the
 * hierarchy links above or below a given work item.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace XPlan
{
    [Table("WorkItemLinks")]
    public class XWorkItemLink : DbEntity
    {
        [Required,Column("Type")]
        public int TypeColumn { get; set; }

        [NotMapped]
        public WorkItemLinkType Type
        {
            get => (WorkItemLinkType)TypeColumn;
            set => TypeColumn = (int)value;
        }
        [ForeignKey("Parent"), Required]
        public int ParentId { get; set; }
        public virtual XWorkItem Parent { get; set; }
        [ForeignKey("Child"), Required]
        public int ChildId { get; set; }
        public virtual XWorkItem Child { get; set; }

        /// <summary>
        /// Only Hierarchy links in which the item is the child are returned. The results are the
        /// links themselves, so their Parent property gives the parent items.
        /// </summary>
        public static IEnumerable<XWorkItemLink> GetParentItems(int workItemId)
        {
            return (from t in Db.WorkItemLinks where t.ChildId == workItemId && t.TypeColumn == (int) WorkItemLinkType.Hierarchy select t);
        }

        public static IEnumerable<XWorkItemLink> GetChildItems(int workItemId)
        {
            return (from t in Db.WorkItemLinks where t.ParentId == workItemId && t.TypeColumn == (int)WorkItemLinkType.Hierarchy select t);
        }
    }
}
