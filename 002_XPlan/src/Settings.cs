/*
 * Entity row that holds one named string value under an integer id.
 */
#nullable disable

namespace XPlan
{
    public class Settings
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
