/*
 * Negative-acknowledgement codes, from 0x00 to 0x05, for failed network and pairing steps.
 */
namespace XPlan.Net
{
    public enum NackCodes
    {
        GenericError = 0x00,
        NoPairingState = 0x01,
        IncorrectPin = 0x02,
        InvalidFormat = 0x03,
        InvalidCollection = 0x04,
        PairingMissing = 0x05
    }
}
