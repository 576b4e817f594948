/*
 * Plain holder for a view's Id, Name and Filter.
 */
namespace XPlan
{
    public class Views
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Filter { get; set; }

        public Views()
        {
        }
    }
}
