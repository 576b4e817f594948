/*
 * Describes a network server that handles pairing requests and sender messages, and decides which
 * messages may be broadcast.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using XPlan.Net;

namespace XPlan
{
  public interface INetServer
  {
    bool HasPairingRequests { get; }

    PairingRequest[] PairingRequests { get; }

    string HandleMessage(Int64 senderId, string message);

    bool AllowsBroadcast(NetMessageBase message);

    void SkipPairingRequest(Int64 clientId);
  }
}
