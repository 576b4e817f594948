/*
 * Wire item for a view holding its name, filter and quick filter, listed under the collection name
 * "Views".
 */
namespace XPlan.Net
{
    public class NetView : NetItem
    {
        public static new string CollectionName
        {
            get { return "Views"; }
        }
        public NetView() : base()
        {

        }
        public int Id { get; set; }
        public string Name { get; set; }
        public string Filter { get; set; }
        public string QuickFilter { get; set; }        

    }
}
