/*
 * Join entity pairing one task with one tag by their ids.
 */
#nullable disable

namespace XPlan
{
    public class TaskTags
    {
        public int TaskId { get; set; }
        public int TagId { get; set; }
        public int Id { get; set; }

        public virtual Tags Tags { get; set; }
        public virtual Tasks Task { get; set; }
    }
}
