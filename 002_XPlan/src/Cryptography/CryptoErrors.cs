/*
 * Enumerates the kinds of failure a cryptography operation can report.
 */
namespace XPlan.Cryptography
{
    public enum CryptoErrors
    {
        KeyMissing,
        UnknownPacketType,
        InvalidFormat,
        InvalidSignature
    }

}
