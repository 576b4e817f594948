/*
 * Names cipher packet formats; Default shares value 2 with Xpc_1.
 */
using XPlan.Cryptography;

namespace XPlan.Cryptography
{
    public enum CipherPacketTypes
    {
        Default = 2,

        Xpc_1b = 1,

        Xpc_1 = 2,

        Xpc_2b = 3
    }
}
