/*
 * Network peer roles: Server is 0x01 and Client is 0x02.
 */
namespace XPlan.Net
{
    public enum Xpenv1Roles
    {
        Server = 0x01,
        Client = 0x02
    };
}
