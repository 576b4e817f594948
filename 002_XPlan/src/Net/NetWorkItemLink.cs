/*
 * Wire item for a link between two work items, given by a type number and the parent and child
 * ids, listed under the collection name "WorkItemLinks".
 */
using System;

namespace XPlan.Net
{
    public class NetWorkItemLink : NetItem
    {
        public static new string CollectionName
        {
            get { return "WorkItemLinks"; }
        }
        public NetWorkItemLink() : base()
        {

        }
        public int Id { get; set; }
        public int Type { get; set; }
        public int ParentId { get; set; }        
        public int ChildId { get; set; }

    }
}
