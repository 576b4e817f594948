/*
 * Lists how filter conditions are joined: And or Or.
 */
namespace XPlan.Filters
{
    public enum FilterConnector
    {
        And,
        Or
    }
}
