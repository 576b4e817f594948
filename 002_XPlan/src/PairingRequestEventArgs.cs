/*
 * Event data for an incoming pairing request, carrying the client id, the device name and the pin
 * as read-only properties over protected fields.
 */
using System;

namespace XPlan
{
	public class PairingRequestEventArgs : EventArgs
	{
		public PairingRequestEventArgs(long clientId, string deviceName, string pin)
		{
			this.clientId = clientId;
			this.deviceName = deviceName;
			this.pin = pin;
		}

		public long ClientId
		{
			get
			{
				return clientId;
			}
		}

		public string DeviceName
		{
			get
			{
				return deviceName;
			}
		}

		public string Pin
		{
			get
			{
				return pin;
			}
		}

		protected long clientId;
		protected string deviceName;
		protected string pin;
    }
}
