/*
 * Named constants a filter value can take in place of a literal.
 */
namespace XPlan.Filters
{
    public enum FilterConstValue
    {
        Null, Now, Today, Tomorrow, AfterTomorrow, Yesterday,
        Past, Future, Recurrent,
        EndDate, DueDate,
    }
}
