/*
 * Wire item for a work item type with a name and a byte level, listed under the collection name
 * "WorkItemTypes".
 */
namespace XPlan.Net
{
    public class NetWorkItemType : NetItem
    {
        public static new string CollectionName
        {
            get { return "WorkItemTypes"; }
        }
        public NetWorkItemType() : base()
        {

        }
        public int Id { get; set; }

        public string Name { get; set; }

        public byte Level { get; set; }
    }
}
