namespace XPlan
{
    /// <summary>
    /// Parameters for creating a new work item
    /// </summary>
    public class NewWorkItemParams
    {
        /// <summary>
        /// The id of the type for the new row (only if set)
        /// </summary>
        public int TypeId;
        
        /// <summary>
        /// The id of the state for the new row (only if set)
        /// </summary>
        public int StateId;

        /// <summary>
        /// The id of the tag for the new row (only if set)
        /// </summary>
        public int TagId;

        /// <summary>
        /// The id of the parent for the new row (only if set)
        /// </summary>
        public int ParentId;
    }
}
