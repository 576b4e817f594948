/*
 * Holds a client id, device name and PIN together as public fields that the constructor sets once.
 */
namespace XPlan
{
    public class PairingRequest
    {
        public long ClientId;
        public string DeviceName;
        public string Pin;
        
        public PairingRequest(long clientId, string deviceName, string pin)
        {
            this.ClientId = clientId;
            this.DeviceName = deviceName;
            this.Pin = pin;
        }
    }
}
