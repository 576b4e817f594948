/*
 * Release note change kinds, and whether to read all data or headers only.
 */
namespace XPlan
{
    public enum ReleaseChangeType
    {
        New = 0, Mod, Fix
    }
    public enum ReleaseDataFilter
    {
        All, Header
    }
}
