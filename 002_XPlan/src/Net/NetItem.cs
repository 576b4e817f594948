namespace XPlan.Net
{
    /// <summary>
    /// These classes getters are not yet used. They are intendent to be used to access same properties 
    /// which are currently static, but not defined in this class. Currently each inheriting 
    /// class defines CollectionName as a static property.
    /// </summary>
    public class NetItem
    {          
        /// <summary>
        /// Has no setter and is never assigned, so it stays null. Subclasses hide it with their own
        /// static property, which must be read through the subclass type.
        /// </summary>
        public static string CollectionName { get; }

        public NetItem()
        {
        }
    }
   
}
