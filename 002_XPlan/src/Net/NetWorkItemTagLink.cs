/*
 * Wire item that pairs a work item id with a tag id, listed under the collection name
 * "WorkItemTagLinks".
 */
namespace XPlan.Net
{
    public class NetWorkItemTagLink : NetItem
    {
        public static new string CollectionName
        {
            get { return "WorkItemTagLinks"; }
        }

        public NetWorkItemTagLink() : base()
        {
        }
        public int Id { get; set; }
        public int WorkItemId { get; set; }
        public int TagId { get; set; }
    }
}
