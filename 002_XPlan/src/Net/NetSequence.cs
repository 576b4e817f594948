/*
 * Wire item for a sequence, published under the collection name "Sequences" through a static
 * property that hides NetItem.CollectionName.
 */
namespace XPlan.Net
{
    public class NetSequence : NetItem
    {
        public static new string CollectionName
        {
            get { return "Sequences"; }
        }
        public NetSequence() : base()
        {

        }
        public int Id { get; set; }

        public string Prefix { get; set; }

        public byte digits { get; set; }


    }
}
