/*
 * Holds one link between a work item and a tag by their integer ids, under the collection name
 * "WorkItemTags".
 */
using System.Xml.Serialization;

namespace XPlan.Net
{
    public class NetWorkItemTag : NetItem
    {
        public static string CollectionName => "WorkItemTags";

        public NetWorkItemTag() { }

        public int Id { get; set; }

        public int WorkItemId { get; set; }

        public int TagId { get; set; }

    }
}
