using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace XPlan.Net
{
    /// <summary>
    /// Base class for net messages.
    /// </summary>
    public class NetMessageBase
    {
        /// <summary>
        /// Shared by all messages. Thread ids are random non-negative ints from Next(), not a
        /// counter, so two requests can get the same id.
        /// </summary>
        private static Random r = new Random();
        /// <summary>
        /// Id of the message sender.
        /// </summary>
        public long SenderId { get; set; }
        /// <summary>
        /// Id of the message recipient. If not specified, the message will be delivered 
        /// to any instance available, although for server messages 0 is an invalid Id. 
        /// Client Ids can currently be 0 as there is a single client comuunity.
        /// </summary>
        public long RecipientId { get; set; }
        /// <summary>
        /// Type of the message. Could be one of Message-es implemented in this file, or custom.
        /// The source of the custom messages is to be defined.
        /// </summary>
        public string MessageType { get; set; }
        /// <summary>
        /// Each message is sent in a context of a thread.
        /// A thread starts by the request and continues with its replies.
        /// The first request of a thread transmits a thread id, as otherwise it would not be 
        /// possible to verify which request a reply refers to. 
        /// </summary>
        public int ThreadId { get; set; }


        /// <summary>
        /// Ids and ThreadId stay 0 until set, and MessageType is empty; the derived constructors
        /// set the type.
        /// </summary>
        public NetMessageBase()
        {
            SenderId = 0;
            RecipientId = 0;
            MessageType = "";
            ThreadId = 0;
        }

        /// <summary>
        /// This can be used for force a message update after message hashes have changed, however currently they havn't been.
        /// </summary>
        public string GetPacketHeader()
        {
            // Same text as the plain-JSON tag that Xpenv1Codec writes and checks with its own
            // copy.
            return "xpcom-1:";
        }

        /// <summary>
        /// Leaves ThreadId at 0; a request must still call SetNewThreadId.
        /// </summary>
        public NetMessageBase(string messageType)
        {
            MessageType = messageType;
        }

        /// <summary>
        /// Sets Id of the message sender. This remains the same from the beginning of the thread till the end of the thread, as well as the recipient field.
        /// </summary>
        /// <param name="senderId">Id of the sender</param>
        /// <param name="recipientId">Id of the recipients</param>
        public void SetCorrespondents(long senderId, long recipientId)
        {
            SenderId = senderId;
            RecipientId = recipientId;
        }

        /// <summary>
        /// Sets thread id. This should be done in a constructor for request message classes,
        /// so that the reply message classes would have the ThreadId set in a parameterized constructor from the request message.
        /// </summary>
        public void SetNewThreadId()
        {
            // Only request constructors call this; reply constructors copy the request's ThreadId
            // instead.
            ThreadId = r.Next();
        }

        /// <summary>
        /// Base method to be overriden by child classes to check if the message is reply to a specific message type.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        protected virtual bool IsReplyToType(NetMessageBase message)
        {
            return false;
        }

        /// <summary>
        /// Checkes if this message is a valid reply to the specified message. 
        /// Checks that ThreadIds and correspondents match, and that this message type is a valid reply type to the specified message.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public bool IsReplyTo(NetMessageBase message)
        {
            // Each request type returns false here, so only reply types and Nack can pass.
            if (!IsReplyToType(message))
                return false;
            if (ThreadId != message.ThreadId)
                return false;
            // The reply must be addressed to the request's sender, even when that sender is 0.
            if (message.SenderId != RecipientId)
                return false;
            // A request with RecipientId 0 or below could reach any instance, so the replier's own
            // id is checked only when the request named one.
            if (message.RecipientId > 0 && SenderId != message.RecipientId)
                return false;
            return true;
        }
    }

    /// <summary>
    /// Negative acknowledgment message. Could be sent as a reply to any request message.
    /// </summary>
    public class NackNetMessage : NetMessageBase
    {
        /// <summary>
        /// Type names travel as text in the JSON, so renaming one breaks exchanges with peers that
        /// use the old name.
        /// </summary>
        public const string MessageTypeName = "Nack";
        /// <summary>
        /// Kept as the enum member name so the JSON carries text; GetNackCode maps it back.
        /// </summary>
        public string Code { get; set; }

        public NackNetMessage()
        {
            MessageType = MessageTypeName;
        }

        public NackCodes GetNackCode()
        {
            try
            {
                // A null Code or an unknown name yields GenericError instead of throwing. A
                // numeric string still parses even when no member has that value.
                return (NackCodes)Enum.Parse(typeof(NackCodes), Code);
            }
            catch
            {
                return NackCodes.GenericError;
            }
        }

        /// <summary>
        /// For callers that already know both ids and the thread.
        /// </summary>
        public NackNetMessage(long senderId, long recipientId, int threadId, NackCodes code)
        {
            MessageType = MessageTypeName;            
            SenderId = senderId;
            RecipientId = recipientId;
            ThreadId = threadId;
            Code = code.ToString();
        }

        /// <summary>
        /// SenderId stays 0 here. If the request named a recipient, set it with SetCorrespondents,
        /// or IsReplyTo on the requester's side fails.
        /// </summary>
        public NackNetMessage(NetMessageBase receivedMessage, NackCodes code)
        {
            MessageType = MessageTypeName;
            RecipientId = receivedMessage.SenderId;
            ThreadId = receivedMessage.ThreadId;
            Code = code.ToString();
        }

        protected override bool IsReplyToType(NetMessageBase message)
        {
            // A Nack answers any message whose type does not end in "Reply", which covers every
            // request type in this file.
            return !message.MessageType.EndsWith("Reply");
        }

    }
    
    /// <summary>
    /// Initial message for connecting to a server instance.
    /// </summary>
    public class HelloNetMessage : NetMessageBase
    {
        /// <summary>
        /// Xpenv1Codec matches this exact type text to choose the Xpc1b form, as it does for all
        /// pairing messages.
        /// </summary>
        public const string MessageTypeName = "Hello";
        public HelloNetMessage()
        {
            MessageType = MessageTypeName;
            // Each Hello opens a new thread, so its reply can be matched by ThreadId.
            SetNewThreadId();
        }
        protected override bool IsReplyToType(NetMessageBase message)
        {
            return false;
        }
    }
    /// <summary>
    /// A reply to a HelloNetMessage. Provides information about the server identity.
    /// </summary>
    public class HelloReplyNetMessage : NetMessageBase
    {
        public const string MessageTypeName = "HelloReply";
        public HelloReplyNetMessage()
        {
            MessageType = MessageTypeName;
        }
        /// <summary>
        /// Copies the thread and addresses the Hello's sender, so IsReplyTo holds on the receiving
        /// side.
        /// </summary>
        public HelloReplyNetMessage(long senderId, NetMessageBase receivedMessage)
        {
            MessageType = MessageTypeName;
            SenderId = senderId;
            RecipientId = receivedMessage.SenderId;
            ThreadId = receivedMessage.ThreadId;
        }
        protected override bool IsReplyToType(NetMessageBase message)
        {
            return message.MessageType == HelloNetMessage.MessageTypeName;
        }
    }
    /// <summary>
    /// A message sent to a server instance to start a pairing process. A pairing is an additional layer 
    /// of identity verification for the client. When it's done once per a specific client, this client is 
    /// allowed to browse and change items within the community. The actual changes to the community 
    /// (web sites in our case) are not reflected and depend on the instance admin. For simplicity, the client is always authorized.
    /// The pairing process involves processing PairingRequest and PairingCommit in a sequential dialog, where PairingCommit 
    /// completes the protocol.
    /// </summary>
    public class PairingRequestNetMessage : NetMessageBase
    {
        public const string MessageTypeName = "PairingRequest";
        public string DeviceName { get; set; }
        /// <summary>
        /// Parameterless constructors set no ThreadId; JSON deserialization fills it from the
        /// message.
        /// </summary>
        public PairingRequestNetMessage()
        {
            MessageType = MessageTypeName;
        }
        public PairingRequestNetMessage(string deviceName)
        {
            MessageType = MessageTypeName;
            // A new thread per request; the reply must carry this id back.
            SetNewThreadId();
            DeviceName = deviceName;
        }
        protected override bool IsReplyToType(NetMessageBase message)
        {
            return false;
        }
    }
    /// <summary>
    /// A reply to a PairingRequestNetMessage.
    /// </summary>
    public class PairingRequestReplyNetMessage : NetMessageBase
    {
        public const string MessageTypeName = "PairingRequestReply";

        public PairingRequestReplyNetMessage()
        {
            MessageType = MessageTypeName;
        }

        public PairingRequestReplyNetMessage(long senderId, NetMessageBase receivedMessage)
        {
            MessageType = MessageTypeName;
            SenderId = senderId;
            RecipientId = receivedMessage.SenderId;
            ThreadId = receivedMessage.ThreadId;
        }

        protected override bool IsReplyToType(NetMessageBase message)
        {
            return message.MessageType == PairingRequestNetMessage.MessageTypeName;
        }
    }
    /// <summary>
    /// A message sent to a server instance to pair with. The server generates a one-time pairing 
    /// pin and waits for the pairing commit with the exact pin matching. Pairing is performed
    /// through the local network, which adds enough security. 
    /// Pins are currently stored server-wide, and are not client-specific, 
    /// which can somewhat ease the process of pairing multiple devices. In the future they could 
    /// become per-client and may require less strict checks. Someone on the network
    /// could try to brute-force the pin, in order to steal someone's identity for a very short time.
    /// </summary>
    public class PairingCommitNetMessage : NetMessageBase
    {
        public const string MessageTypeName = "PairingCommit";
        /// <summary>
        /// A pin from server's PairingRequestReplyNetMessage.
        /// </summary>
        public string PairingPin { get; set; }
        /// <summary>
        /// An ANSI string, which is essentially a key for the server to decrypt any further messages.
        /// This key is generated by the client, and is sent unencrypted.
        /// </summary>
        public string ClientKey { get; set; }
        public PairingCommitNetMessage()
        {
            MessageType = MessageTypeName;
        }
        public PairingCommitNetMessage(string pairingPin, string clientKey)
        {
            MessageType = MessageTypeName;
            // A commit is a separate thread from the PairingRequest it follows, so the two are
            // linked only by the pin.
            SetNewThreadId();
            PairingPin = pairingPin;
            ClientKey = clientKey;
        }
        protected override bool IsReplyToType(NetMessageBase message)
        {
            return false;
        }
    }
    /// <summary>
    /// A reply to a PairingCommitNetMessage.
    /// </summary>
    public class PairingCommitReplyNetMessage : NetMessageBase
    {
        public const string MessageTypeName = "PairingCommitReply";
        /// <summary>
        /// An ANSI string, which is essentially a key for the client to decrypt any further messages.
        /// This key is generated by the server, and is sent unencrypted.
        /// </summary>
        public string ServerKey { get; set; }
        public PairingCommitReplyNetMessage()
        {
            MessageType = MessageTypeName;
        }
        /// <summary>
        /// The reply echoes the commit's thread, so the client can match the key to its own commit.
        /// </summary>
        public PairingCommitReplyNetMessage(long senderId, NetMessageBase receivedMessage, string serverKey)
        {
            MessageType = MessageTypeName;
            SenderId = senderId;
            RecipientId = receivedMessage.SenderId;
            ThreadId = receivedMessage.ThreadId;
            ServerKey = serverKey;
        }
        protected override bool IsReplyToType(NetMessageBase message)
        {
            return message.MessageType == PairingCommitNetMessage.MessageTypeName;
        }
    }
    /// <summary>
    /// A message sent to the server to request all items within the collection.
    /// </summary>
    public class GetCollectionNetMessage : NetMessageBase
    {
        public const string MessageTypeName = "GetCollection";
        public string CollectionName { get; set; }
        public GetCollectionNetMessage()
        {
            MessageType = MessageTypeName;
        }
        public GetCollectionNetMessage(string collectionName)
        {
            MessageType = MessageTypeName;
            SetNewThreadId();
            CollectionName = collectionName;
        }
        protected override bool IsReplyToType(NetMessageBase message)
        {
            return false;
        }
    }
    /// <summary>
    /// A message sent to the server to get requested collection count.
    /// </summary>
    public class GetCollectionCountNetMessage : NetMessageBase
    {
        public const string MessageTypeName = "GetCollectionCount";
        public string CollectionName { get; set; }
        public GetCollectionCountNetMessage()
        {
            MessageType = MessageTypeName;
        }
        public GetCollectionCountNetMessage(string collectionName)
        {
            MessageType = MessageTypeName;
            SetNewThreadId();
            CollectionName = collectionName;
        }
        protected override bool IsReplyToType(NetMessageBase message)
        {
            return false;
        }
    }
    /// <summary>
    /// A reply to a GetCollectionNetMessage. Contains requested collection as a list.
    /// </summary>
    /// <typeparam name="T">A type of the collection items. Currently only NetItems types are supported.</typeparam>
    public class GetCollectionReplyNetMessage<T> : NetMessageBase where T: NetItem
    {
        /// <summary>
        /// The same type name is used for every T, so only CollectionName tells collections apart
        /// on the wire.
        /// </summary>
        public const string MessageTypeName = "GetCollectionReply";
        public string CollectionName { get; set; }
        /// <summary>
        /// Left null by both constructors; the sender fills it before sending.
        /// </summary>
        public IList<T> Items { get; set; }

        public GetCollectionReplyNetMessage()
        {
            MessageType = MessageTypeName;
        }

        public GetCollectionReplyNetMessage(long senderId, GetCollectionNetMessage receivedMessage)
        {
            MessageType = MessageTypeName;
            SenderId = senderId;
            ThreadId = receivedMessage.ThreadId;
            RecipientId = receivedMessage.SenderId;
            CollectionName = receivedMessage.CollectionName;
        }
        protected override bool IsReplyToType(NetMessageBase message)
        {
            // Besides the request type, collection names must match. The comparison is ordinal and
            // case-sensitive, so "tags" does not answer "Tags".
            if (!(message is GetCollectionNetMessage))
                return false;
            GetCollectionNetMessage msg = message as GetCollectionNetMessage;
            if (CollectionName != msg.CollectionName)
                return false;
            return true;
        }

    }
    /// <summary>
    /// A reply to a GetCollectionCountNetMessage. Contains requested collection count.
    /// </summary>
    public class GetCollectionCountReplyNetMessage : NetMessageBase
    {
        public const string MessageTypeName = "GetCollectionCountReply";
        public string CollectionName { get; set; }
        /// <summary>
        /// Left 0 by the constructor until the sender sets it, so an unfilled reply reads as an
        /// empty collection.
        /// </summary>
        public int Count { get; set; }

        public GetCollectionCountReplyNetMessage()
        {
            MessageType = MessageTypeName;
        }

        public GetCollectionCountReplyNetMessage(long senderId, GetCollectionCountNetMessage receivedMessage)
        {
            MessageType = MessageTypeName;
            SenderId = senderId;
            ThreadId = receivedMessage.ThreadId;
            RecipientId = receivedMessage.SenderId;
            CollectionName = receivedMessage.CollectionName;
        }
        protected override bool IsReplyToType(NetMessageBase message)
        {
            // Same rule as for collection replies: the request type and an exactly equal
            // collection name.
            if (!(message is GetCollectionCountNetMessage))
                return false;
            GetCollectionCountNetMessage msg = message as GetCollectionCountNetMessage;
            if (CollectionName != msg.CollectionName)
                return false;
            return true;
        }

    }
    /// <summary>
    /// A message sent to the server to request a few items from the specified index till the specified max count.
    /// </summary>
    public class GetNextItemsNetMessage : NetMessageBase
    {
        public const string MessageTypeName = "GetNextItems";
        public string CollectionName { get; set; }
        /// <summary>
        /// Item index to start feedback from.
        /// </summary>
        public int FromId { get; set; }
        /// <summary>
        /// Max count of items to return.
        /// </summary>
        public int MaxCount { get; set; }

        public GetNextItemsNetMessage()
        {
            MessageType = MessageTypeName;
        }
        /// <summary>
        /// Every page request starts a new thread, so a follow-up page is not matched against an
        /// earlier reply.
        /// </summary>
        public GetNextItemsNetMessage(string collectionName, int fromId, int maxCount)
        {
            MessageType = MessageTypeName;
            SetNewThreadId();
            CollectionName = collectionName;
            FromId = fromId;
            MaxCount = maxCount;
        }
        protected override bool IsReplyToType(NetMessageBase message)
        {
            return false;
        }
    }
    /// <summary>
    /// A reply to a GetNextItemsNetMessage. Contains the requested collection items.
    /// All items are returned, and the IsLast field is set when the last item of the collection is returned.
    /// If IsLast is not set, a GetNextItemsNetMessage with a start index of last returned item should be send
    /// in a new separate thread in order to get the next items.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class GetNextItemsReplyNetMessage<T> : NetMessageBase where T : NetItem
    {
        /// <summary>
        /// The wire name is "GetNextItemReply", singular, unlike the class name; peers compare this
        /// exact string.
        /// </summary>
        public const string MessageTypeName = "GetNextItemReply";
        public string CollectionName { get; set; }
        public IList<T> Items { get; set; }
        /// <summary>
        /// Defaults to false, so a reply sent without setting it tells the requester to ask for
        /// more.
        /// </summary>
        public bool IsLast { get; set; }        

        public GetNextItemsReplyNetMessage()
        {
            MessageType = MessageTypeName;
        }

        /// <summary>
        /// Items and IsLast are left for the sender to fill.
        /// </summary>
        public GetNextItemsReplyNetMessage(long senderId, GetNextItemsNetMessage receivedMessage)
        {
            MessageType = MessageTypeName;
            SenderId = senderId;
            ThreadId = receivedMessage.ThreadId;
            RecipientId = receivedMessage.SenderId;
            CollectionName = receivedMessage.CollectionName;
        }
        protected override bool IsReplyToType(NetMessageBase message)
        {
            if (!(message is GetNextItemsNetMessage))
                return false;
            GetNextItemsNetMessage msg = message as GetNextItemsNetMessage;
            // A page for another collection on the same thread is not accepted as a reply.
            if (CollectionName != msg.CollectionName)
                return false;
            return true;
        }

    }    
}
