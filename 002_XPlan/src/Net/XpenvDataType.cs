/*
 * Numbers the network data types from 0x00 to 0x02.
 */
#pragma warning disable CSE0009

namespace XPlan.Net
{
    public enum XpenvDataType
    {
        Xpcom1 = 0x00,
        Xpcom1c_Xpc1b = 0x01,
        Xpcom1c_Xpc2b = 0x02
    }
}
