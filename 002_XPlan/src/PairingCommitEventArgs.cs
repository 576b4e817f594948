/*
 * Event data that reports the outcome of a pairing commit: which client id it concerns and whether
 * it succeeded.
 */
using System;

namespace XPlan
{
	public class PairingCommitEventArgs : EventArgs
	{
		public PairingCommitEventArgs(long clientId, bool success)
		{
			this.clientId = clientId;
			this.success = success;
		}

		public long ClientId
		{
			get
			{
				return clientId;
			}
		}

		public bool Success 
		{
			get
			{
				return success;
			}
		}

		public long clientId;
		public bool success;
	}
}
