/*
 * Wire item for a work item state with its name, an ordering value and a byte-sized type id,
 * listed under the collection name "WorkItemStates".
 */
namespace XPlan.Net
{
    public class NetWorkItemState : NetItem
    {
        public static new string CollectionName
        {
            get { return "WorkItemStates"; }
        }
        public NetWorkItemState() : base()
        {

        }
        public int Id { get; set; }
         
        public string Name { get; set; }

        public int Order { get; set; }

        public byte TypeId { get; set; }
        
    }
}
