/*
 * Wire item for a tag with its id, name and highlight flag, listed under the collection name
 * "Tags".
 */
namespace XPlan.Net
{
    public class NetTag : NetItem
    {
        public static new string CollectionName
        {
            get { return "Tags"; }
        }
        public NetTag() : base()
        {
        }
        public int Id { get; set; }
        public string Name { get; set; }
        public bool Highlight { get; set; }
    }
}
