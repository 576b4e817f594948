/*
 * Answers JSON request strings from network clients and returns a JSON reply string, or an empty
 * string when a message is dropped. HandleMessage first reads only the common envelope to check
 * sender and recipient, then hands the raw text to one handler per message type, and each handler
 * deserializes it again into its own message class. Pairing spans two calls: a PairingRequest
 * stores a pending entry with a fresh PIN in pairingRequests and raises an event carrying that
 * PIN, and a later PairingCommit with the matching PIN stores the client's key and returns the
 * server key. The data handlers answer only clients whose key is already stored in StoreSettings,
 * and read counts, whole collections or Id-ordered pages from Main.Db. Pairing events are started
 * with BeginInvoke, so replies do not wait for subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using XPlan.Cryptography;
using XPlan.Net;

namespace XPlan
{
    /// <summary>
    /// Keeps pending pairing state in memory in pairingRequests; everything else it reads or writes
    /// lives in StoreSettings and Main.Db, so pending requests exist only for the lifetime of this
    /// instance.
    /// </summary>
    public class NetServer : INetServer
    {
        /// <summary>
        /// Handler signature for PairingCommit; the arguments carry the client id and whether the
        /// commit succeeded.
        /// </summary>
        public delegate void PairingCommitEventHandler(object sender, PairingCommitEventArgs e);
        /// <summary>
        /// Handler signature for PairingRequest; the arguments carry the client id, its device name
        /// and the PIN generated for it.
        /// </summary>
        public delegate void PairingRequestEventHandler(object sender, PairingRequestEventArgs e);

        /// <summary>
        /// Raised after a pending request has been stored; it is the only place this class hands
        /// out the new PIN, because the reply sent back to the client is built without it.
        /// </summary>
        public event PairingRequestEventHandler PairingRequest;
        /// <summary>
        /// Raised for every commit outcome: true after a matching PIN, false for a wrong PIN and
        /// false when no request was pending.
        /// </summary>
        public event PairingCommitEventHandler PairingCommit;

        /// <summary>
        /// Returns the serialized reply, or an empty string when the message fails the sender or
        /// recipient check or has an unknown type. Malformed JSON is not caught here, so the
        /// deserializer's exception reaches the caller.
        /// </summary>
        public string HandleMessage(long senderId, string message)
        {
            // Only the envelope fields are read at this point; each handler parses the same text
            // again into its specific message type.
            NetMessageBase baseMessage = JsonSerializer.Deserialize<NetMessageBase>(message);
            // The id the message claims for itself must equal the id the caller passes in,
            // otherwise the message is ignored.
            if (senderId != baseMessage.SenderId)
            {
                return "";
            }
            // Recipient 0 is accepted only for types that allow broadcast. Example: RecipientId 0
            // with "Hello" gives false || false, so the id check is skipped; RecipientId 0 with
            // "GetCollection" gives false || true, so 0 must then equal this instance's id.
            if (baseMessage.RecipientId != 0 || !AllowsBroadcast(baseMessage))
            {
                if (baseMessage.RecipientId != StoreSettings.InstanceIdCache)
                {
                    return "";
                }
            }
            // Type names are compared exactly and case-sensitively; anything not matched below
            // falls through to the empty reply.
            if (baseMessage.MessageType == "Hello")
            {
                return HandleHello(message);
            }
            if (baseMessage.MessageType == "PairingRequest")
            {
                return HandlePairingRequest(message);
            }
            if (baseMessage.MessageType == "PairingCommit")
            {
                return HandlePairingCommit(message);
            }
            if (baseMessage.MessageType == "GetCollection")
            {
                return HandleGetCollection(message);
            }
            if (baseMessage.MessageType == "GetCollectionCount")
            {
                return HandleGetCollectionCount(message);
            }
            if (baseMessage.MessageType == "GetNextItems")
            {
                return HandleGetNextItems(message);
            }
            return "";
        }

        /// <summary>
        /// Retrieves the pending pairing requests.
        /// </summary>
        public PairingRequest[] PairingRequests => System.Linq.Enumerable.ToArray(pairingRequests.Values);

        /// <summary>
        /// Remove a pairing request from the list.
        /// </summary>
        /// <param name="clientId"></param>
        public void SkipPairingRequest(long clientId)
        {
            // Dictionary.Remove returns false for an absent key, so skipping an unknown client id
            // does nothing.
            pairingRequests.Remove(clientId);
        }

        /// <summary>
        /// Check if there are pending pairing requests.
        /// </summary>
        public bool HasPairingRequests => pairingRequests.Count > 0;

        #region Protected Members
        /// <summary>
        /// Keyed by the client's sender id, so each client has at most one pending request; a
        /// repeated request replaces the entry and with it the PIN.
        /// </summary>
        protected IDictionary<long, PairingRequest> pairingRequests = new Dictionary<long, PairingRequest>();

        /// <summary>
        /// Check if specified message type allows broadcast
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public bool AllowsBroadcast(NetMessageBase message)
        {
            // Only these two types may be addressed to recipient 0; HandleMessage uses this to let
            // Hello and PairingRequest through without the recipient id matching.
            return message.MessageType == "Hello" || message.MessageType == "PairingRequest";
        }
        
        /// <summary>
        /// Set server key.
        /// </summary>
        protected void SetServerKey()
        {
            // A key is generated only when none is stored or the stored one is shorter than 16
            // characters, so an existing key is kept and handed to every client that pairs later.
            if (string.IsNullOrEmpty(StoreSettings.ServerKey) || StoreSettings.ServerKey.Length < 16)
            {
                // Uses 32 random bytes as hex and saves immediately, so the following read of
                // StoreSettings.ServerKey in HandlePairingCommit returns the stored value.
                StoreSettings.ServerKey = Common.Common.ToHex(Cryptography.Random.GetRandomByteArray(32));
                StoreSettings.SaveChanges();
            }
        }

        /// <summary>
        /// Generates a new 6-digit pairing PIN.
        /// </summary>
        protected string GetNewPairingPin()
        {
            // Four random bytes give an unsigned 32-bit value to derive the PIN from.
            byte[] bytes = Cryptography.Random.GetRandomByteArray(4);
            uint value = BitConverter.ToUInt32(bytes, 0);
            // value % 900000 lies in 0..899999, so adding 100000 always gives six digits,
            // 100000..999999. Example: value 1234567 gives 334567, and the PIN is "434567".
            return (100000 + value % 900000).ToString();
        }

        /// <summary>
        /// Handle a hello message.
        /// </summary>
        /// <param name="message"></param>
        protected string HandleHello(string message)
        {
            // The full hello message is parsed so the reply can be built from it together with
            // this instance's id.
            HelloNetMessage helloMessage = JsonSerializer.Deserialize<HelloNetMessage>(message);
            HelloReplyNetMessage replyMessage = new HelloReplyNetMessage(StoreSettings.InstanceIdCache, helloMessage);
            return JsonSerializer.Serialize(replyMessage);
        }

        /// <summary>
        /// Handle a pairing request message.
        /// </summary>
        /// <param name="message"></param>
        protected string HandlePairingRequest(string message)
        {
            PairingRequestNetMessage command = JsonSerializer.Deserialize<PairingRequestNetMessage>(message);
            // The reply is built from the request before the PIN exists and carries no PIN; the
            // PIN reaches only the PairingRequest event handlers.
            PairingRequestReplyNetMessage replyMessage = new PairingRequestReplyNetMessage(StoreSettings.InstanceIdCache, command);

            string pin = GetNewPairingPin();

            // The device name is kept in the pending entry because the commit handler later stores
            // this name, not one sent with the commit.
            PairingRequest request = new PairingRequest(command.SenderId, command.DeviceName, pin);

            // A second request from the same client overwrites the earlier entry, so only the
            // newest PIN is accepted.
            if (pairingRequests.ContainsKey(command.SenderId)) 
            {
                pairingRequests[command.SenderId] = request;
            }
            else
            {
                pairingRequests.Add(command.SenderId, request);
            }
            // BeginInvoke starts the handlers asynchronously, so the reply is returned without
            // waiting for them; with no subscribers the event is null and is skipped.
            if (PairingRequest != null)
            {
                PairingRequest.BeginInvoke(this,
                    new PairingRequestEventArgs(command.SenderId, command.DeviceName, pin),
                    null, null);
            }

            return JsonSerializer.Serialize(replyMessage);
        }

        /// <summary>
        /// Handle a pairing commit message.
        /// </summary>
        /// <param name="message"></param>
        protected string HandlePairingCommit(string message)
        {
            PairingCommitNetMessage command = JsonSerializer.Deserialize<PairingCommitNetMessage>(message);
            
            // Three outcomes: a pending request with a matching PIN pairs the client, a wrong PIN
            // fails and ends the attempt, and no pending request fails without changing state.
            if (pairingRequests.ContainsKey(command.SenderId))
            {
                // The PIN is compared as an exact string against the one stored for this sender.
                if (command.PairingPin == pairingRequests[command.SenderId].Pin)
                {
                    // Must run before the reply is built, because the reply carries
                    // StoreSettings.ServerKey and would otherwise carry a missing or short key.
                    SetServerKey();

                    PairingCommitReplyNetMessage replyMessage = new PairingCommitReplyNetMessage(
                        StoreSettings.InstanceIdCache, command, StoreSettings.ServerKey);

                    // Device name and client key are stored under the client id and saved
                    // together; IsClientKeyPresentCache in the data handlers then recognises this
                    // client as paired.
                    StoreSettings.SetClientDeviceName(command.SenderId, pairingRequests[command.SenderId].DeviceName);
                    StoreSettings.SetClientKey(command.SenderId, command.ClientKey);
                    StoreSettings.SaveChanges();

                    // The pending request is consumed, so the same PIN cannot be used for a second
                    // commit.
                    pairingRequests.Remove(command.SenderId);

                    if (PairingCommit != null)
                    {
                        PairingCommit.BeginInvoke(this,
                            new PairingCommitEventArgs(command.SenderId, true),
                            null, null);
                    }

                    return JsonSerializer.Serialize(replyMessage);
                }
                else
                {
                    // A wrong PIN also discards the pending request, so each PIN gets one attempt;
                    // the client must send a new PairingRequest and receives a new PIN.
                    NackNetMessage nackMessage1 = new NackNetMessage(command, NackCodes.IncorrectPin);
                    pairingRequests.Remove(command.SenderId);
                    if (PairingCommit != null)
                    {
                        PairingCommit.BeginInvoke(this,
                            new PairingCommitEventArgs(command.SenderId, false),
                            null, null);
                    }

                    return JsonSerializer.Serialize(nackMessage1);
                }
            }
            
            // No pending request for this sender: nothing is removed, a NoPairingState nack is
            // returned and the event still reports failure.
            NackNetMessage nackMessage2 = new NackNetMessage(command, NackCodes.NoPairingState);
            if (PairingCommit != null)
            {
                PairingCommit.BeginInvoke(this,
                    new PairingCommitEventArgs(command.SenderId, false),
                    null, null);
            }

            return JsonSerializer.Serialize(nackMessage2);
        }

        /// <summary>
        /// Handle a getcollectioncount command.
        /// </summary>
        /// <param name="message"></param>
        protected string HandleGetCollectionCount(string message)
        {
            GetCollectionCountNetMessage command = JsonSerializer.Deserialize<GetCollectionCountNetMessage>(message);

            // Counts are served only to clients with a stored key; others get a PairingMissing
            // nack before the collection name is looked at.
            if (!StoreSettings.IsClientKeyPresentCache(command.SenderId))
            {
                NackNetMessage nackMessage = new NackNetMessage(command, NackCodes.PairingMissing);
                return JsonSerializer.Serialize(nackMessage);
            }

            // One branch per collection name; each branch returns, so only one can run, and the
            // eight names accepted here are matched as exact strings.
            if (command.CollectionName == "WorkItems")
            {
                GetCollectionCountReplyNetMessage replyMessage =
                    new GetCollectionCountReplyNetMessage(StoreSettings.InstanceIdCache, command);
                // The count covers the whole table; nothing is filtered by client or range.
                replyMessage.Count = Main.Db.WorkItems.Count();
                return JsonSerializer.Serialize(replyMessage);
            }
            if (command.CollectionName == "WorkItemStates")
            {
                GetCollectionCountReplyNetMessage replyMessage =
                    new GetCollectionCountReplyNetMessage(StoreSettings.InstanceIdCache, command);
                replyMessage.Count = Main.Db.WorkItemStates.Count();
                return JsonSerializer.Serialize(replyMessage);
            }
            if (command.CollectionName == "WorkItemLinks")
            {
                GetCollectionCountReplyNetMessage replyMessage =
                    new GetCollectionCountReplyNetMessage(StoreSettings.InstanceIdCache, command);
                replyMessage.Count = Main.Db.WorkItemLinks.Count();
                return JsonSerializer.Serialize(replyMessage);
            }
            if (command.CollectionName == "WorkItemTypes")
            {
                GetCollectionCountReplyNetMessage replyMessage =
                    new GetCollectionCountReplyNetMessage(StoreSettings.InstanceIdCache, command);
                replyMessage.Count = Main.Db.WorkItemTypes.Count();
                return JsonSerializer.Serialize(replyMessage);
            }
            if (command.CollectionName == "Views")
            {
                GetCollectionCountReplyNetMessage replyMessage =
                    new GetCollectionCountReplyNetMessage(StoreSettings.InstanceIdCache, command);
                replyMessage.Count = Main.Db.Views.Count();
                return JsonSerializer.Serialize(replyMessage);
            }
            if (command.CollectionName == "Tags")
            {
                GetCollectionCountReplyNetMessage replyMessage =
                    new GetCollectionCountReplyNetMessage(StoreSettings.InstanceIdCache, command);
                replyMessage.Count = Main.Db.Tags.Count();
                return JsonSerializer.Serialize(replyMessage);
            }
            if (command.CollectionName == "Sequences")
            {
                GetCollectionCountReplyNetMessage replyMessage =
                    new GetCollectionCountReplyNetMessage(StoreSettings.InstanceIdCache, command);
                replyMessage.Count = Main.Db.Sequences.Count();
                return JsonSerializer.Serialize(replyMessage);
            }
            if (command.CollectionName == "WorkItemTagLinks")
            {
                GetCollectionCountReplyNetMessage replyMessage =
                    new GetCollectionCountReplyNetMessage(StoreSettings.InstanceIdCache, command);
                replyMessage.Count = Main.Db.WorkItemTagLinks.Count();
                return JsonSerializer.Serialize(replyMessage);
            }
            else
            {
                // Reached only for a name none of the branches above matched, since each of them
                // returns.
                NackNetMessage nackMessage = new NackNetMessage(command, NackCodes.InvalidCollection);
                return JsonSerializer.Serialize(nackMessage);
            }
        }

        /// <summary>
        /// Handle a GetCollection command
        /// </summary>
        /// <param name="message"></param>
        protected string HandleGetCollection(string message)
        {
            GetCollectionNetMessage command = JsonSerializer.Deserialize<GetCollectionNetMessage>(message);

            // Same paired-client check as the other data handlers.
            if (!StoreSettings.IsClientKeyPresentCache(command.SenderId))
            {
                NackNetMessage nackMessage = new NackNetMessage(command, NackCodes.PairingMissing);
                return JsonSerializer.Serialize(nackMessage);
            }

            // Returns the whole table in one reply with no paging; only WorkItems, WorkItemStates,
            // Sequences and Tags are served this way.
            if (command.CollectionName == "WorkItems")
            {
                GetCollectionReplyNetMessage<NetWorkItem> replyMessage =
                    new GetCollectionReplyNetMessage<NetWorkItem>(StoreSettings.InstanceIdCache, command);
                replyMessage.Items = new List<NetWorkItem>();
                foreach (XWorkItem item in Main.Db.WorkItems)
                {
                    // Work items are converted by ToNetItem, while the other collections below
                    // copy their fields one by one.
                    NetWorkItem netItem = item.ToNetItem();
                    replyMessage.Items.Add(netItem);
                }
                return JsonSerializer.Serialize(replyMessage);
            }
            if (command.CollectionName == "WorkItemStates")
            {
                GetCollectionReplyNetMessage<NetWorkItemState> replyMessage =
                    new GetCollectionReplyNetMessage<NetWorkItemState>(StoreSettings.InstanceIdCache, command);
                replyMessage.Items = new List<NetWorkItemState>();
                foreach (XWorkItemState item in Main.Db.WorkItemStates)
                {
                    // Only Id, Name and Order are copied into each state here.
                    NetWorkItemState netItem = new NetWorkItemState();
                    netItem.Id = item.Id;
                    netItem.Name = item.Name;
                    netItem.Order = item.Order;
                    replyMessage.Items.Add(netItem);
                }
                return JsonSerializer.Serialize(replyMessage);
            }
            if (command.CollectionName == "Sequences")
            {
                GetCollectionReplyNetMessage<NetSequence> replyMessage =
                    new GetCollectionReplyNetMessage<NetSequence> (StoreSettings.InstanceIdCache, command);
                replyMessage.Items = new List<NetSequence>();
                foreach (XSequence row in Main.Db.Sequences)
                {
                    NetSequence netItem = new NetSequence();
                    netItem.Id = row.Id;
                    netItem.Prefix = row.Prefix;
                    // Digits is copied into the net object's lowercase digits member.
                    netItem.digits = row.Digits;
                    replyMessage.Items.Add(netItem);
                }
                return JsonSerializer.Serialize(replyMessage);
            }
            if (command.CollectionName == "Tags")
            {
                GetCollectionReplyNetMessage<NetTag> replyMessage =
                    new GetCollectionReplyNetMessage<NetTag>(StoreSettings.InstanceIdCache, command);
                replyMessage.Items = new List<NetTag>();
                foreach (XTag item in Main.Db.Tags)
                {
                    NetTag netItem = new NetTag();
                    netItem.Id = item.Id;
                    netItem.Name = item.Name;
                    // Highlight is copied along with Id and Name for each tag.
                    netItem.Highlight = item.Highlight;
                    replyMessage.Items.Add(netItem);
                }
                return JsonSerializer.Serialize(replyMessage);
            }
            else
            {
                // Any other name, including those accepted by HandleGetCollectionCount, gets an
                // InvalidCollection nack.
                NackNetMessage nackMessage = new NackNetMessage(command, NackCodes.InvalidCollection);
                return JsonSerializer.Serialize(nackMessage);
            }
        }

        /// <summary>
        /// Handle a GetNextItems command
        /// </summary>
        /// <param name="message"></param>
        protected string HandleGetNextItems(string message)
        {
            GetNextItemsNetMessage command = JsonSerializer.Deserialize<GetNextItemsNetMessage>(message);

            // Paged reads also require a stored client key.
            if (!StoreSettings.IsClientKeyPresentCache(command.SenderId))
            {
                NackNetMessage nackMessage = new NackNetMessage(command, NackCodes.PairingMissing);
                return JsonSerializer.Serialize(nackMessage);
            }

            // Names are matched against each net type's CollectionName constant rather than
            // literals, so client and server must share those constants.
            if (command.CollectionName == NetWorkItem.CollectionName)
            {
                GetNextItemsReplyNetMessage<NetWorkItem> replyMessage =
                    new GetNextItemsReplyNetMessage<NetWorkItem>(StoreSettings.InstanceIdCache, command);
                replyMessage.Items = new List<NetWorkItem>();

                // FromId is an inclusive lower bound and rows come in ascending Id order, so the
                // next page must start above the last Id returned, or that row is sent twice.
                System.Linq.IOrderedQueryable<XWorkItem> query =
                    Main.Db.WorkItems.Where(ts => ts.Id >= command.FromId).OrderBy(ts => ts.Id);

                int count = 0;
                // IsLast starts true and is cleared only if a row beyond MaxCount exists; an empty
                // result is therefore the last page.
                replyMessage.IsLast = true;
                foreach (XWorkItem item in query)
                {
                    // Example with MaxCount 2 and three matching rows: two are added, the third
                    // iteration sees count 2 >= 2, clears IsLast and stops. MaxCount 0 stops at
                    // the first row, returning no items and IsLast false if any row matches.
                    if (count >= command.MaxCount)
                    {
                        replyMessage.IsLast = false;
                        break;
                    }
                    NetWorkItem netItem = item.ToNetItem();
                    replyMessage.Items.Add(netItem);
                    count++;
                }

                // This branch relies only on the loop's flag; the branches below also recompute it
                // from a count.
                return JsonSerializer.Serialize(replyMessage);
            }
            if (command.CollectionName == NetWorkItemState.CollectionName)
            {
                GetNextItemsReplyNetMessage<NetWorkItemState> replyMessage =
                    new GetNextItemsReplyNetMessage<NetWorkItemState>(StoreSettings.InstanceIdCache, command);
                replyMessage.Items = new List<NetWorkItemState>();

                System.Linq.IOrderedQueryable<XWorkItemState> query =
                    Main.Db.WorkItemStates.Where(ts => ts.Id >= command.FromId).OrderBy(ts => ts.Id);

                int count = 0;
                replyMessage.IsLast = true;
                foreach (XWorkItemState state in query)
                {
                    if (count >= command.MaxCount)
                    {
                        replyMessage.IsLast = false;
                        break;
                    }
                    NetWorkItemState netItem = new NetWorkItemState();
                    netItem.Id = state.Id;
                    netItem.Name = state.Name;
                    netItem.Order = state.Order;
                    // TypeId is included in each state sent in paged replies.
                    netItem.TypeId = state.TypeId;
                    replyMessage.Items.Add(netItem);
                    count++;
                }

                // Recomputes IsLast by running the query again as a count; with three matching
                // rows and MaxCount 2, 3 <= 2 gives false, matching the loop's flag.
                replyMessage.IsLast = query.Count() <= command.MaxCount;
                return JsonSerializer.Serialize(replyMessage);
            }
            if (command.CollectionName == NetWorkItemLink.CollectionName)
            {
                GetNextItemsReplyNetMessage<NetWorkItemLink> replyMessage =
                    new GetNextItemsReplyNetMessage<NetWorkItemLink>(StoreSettings.InstanceIdCache, command);
                replyMessage.Items = new List<NetWorkItemLink>();

                System.Linq.IOrderedQueryable<XWorkItemLink> query =
                    Main.Db.WorkItemLinks.Where(ts => ts.Id >= command.FromId).OrderBy(ts => ts.Id);

                int count = 0;
                replyMessage.IsLast = true;
                foreach (XWorkItemLink link in query)
                {
                    if (count >= command.MaxCount)
                    {
                        replyMessage.IsLast = false;
                        break;
                    }
                    NetWorkItemLink netLink = new NetWorkItemLink();
                    netLink.Id = link.Id;
                    // The link's TypeColumn is sent as Type, together with its parent and child
                    // ids.
                    netLink.Type = link.TypeColumn;
                    netLink.ParentId = link.ParentId;
                    netLink.ChildId = link.ChildId;
                    replyMessage.Items.Add(netLink);
                    count++;
                }

                // Same recount as the states branch; a row added between the loop and the count
                // can change the answer.
                replyMessage.IsLast = query.Count() <= command.MaxCount;
                return JsonSerializer.Serialize(replyMessage);
            }
            if (command.CollectionName == NetWorkItemType.CollectionName)
            {
                GetNextItemsReplyNetMessage<NetWorkItemType> replyMessage =
                    new GetNextItemsReplyNetMessage<NetWorkItemType>(StoreSettings.InstanceIdCache, command);
                replyMessage.Items = new List<NetWorkItemType>();

                System.Linq.IOrderedQueryable<XWorkItemType> query =
                    Main.Db.WorkItemTypes.Where(ts => ts.Id >= command.FromId).OrderBy(ts => ts.Id);

                int count = 0;
                replyMessage.IsLast = true;
                foreach (XWorkItemType itemType in query)
                {
                    if (count >= command.MaxCount)
                    {
                        replyMessage.IsLast = false;
                        break;
                    }
                    NetWorkItemType netItemType = new NetWorkItemType();
                    netItemType.Id = itemType.Id;
                    netItemType.Name = itemType.Name;
                    // Level is copied along with Id and Name for each type.
                    netItemType.Level = itemType.Level;
                    replyMessage.Items.Add(netItemType);
                    count++;
                }

                // IsLast is true only when all matching types fit in MaxCount.
                replyMessage.IsLast = query.Count() <= command.MaxCount;
                return JsonSerializer.Serialize(replyMessage);
            }
            if (command.CollectionName == NetView.CollectionName)
            {
                GetNextItemsReplyNetMessage<NetView> replyMessage =
                    new GetNextItemsReplyNetMessage<NetView>(StoreSettings.InstanceIdCache, command);
                replyMessage.Items = new List<NetView>();

                System.Linq.IOrderedQueryable<XView> query =
                    Main.Db.Views.Where(ts => ts.Id >= command.FromId).OrderBy(ts => ts.Id);

                int count = 0;
                replyMessage.IsLast = true;
                foreach (XView view in query)
                {
                    if (count >= command.MaxCount)
                    {
                        replyMessage.IsLast = false;
                        break;
                    }
                    NetView netView = new NetView();
                    netView.Id = view.Id;
                    netView.Name = view.Name;
                    // Both the view's Filter and QuickFilter are sent unchanged.
                    netView.Filter = view.Filter;
                    netView.QuickFilter = view.QuickFilter;
                    replyMessage.Items.Add(netView);
                    count++;
                }

                // IsLast again comes from a fresh count of rows with Id >= FromId.
                replyMessage.IsLast = query.Count() <= command.MaxCount;
                return JsonSerializer.Serialize(replyMessage);
            }
            if (command.CollectionName == NetTag.CollectionName)
            {
                GetNextItemsReplyNetMessage<NetTag> replyMessage =
                    new GetNextItemsReplyNetMessage<NetTag>(StoreSettings.InstanceIdCache, command);
                replyMessage.Items = new List<NetTag>();

                System.Linq.IOrderedQueryable<XTag> query =
                    Main.Db.Tags.Where(ts => ts.Id >= command.FromId).OrderBy(ts => ts.Id);

                int count = 0;
                replyMessage.IsLast = true;
                foreach (XTag tag in query)
                {
                    if (count >= command.MaxCount)
                    {
                        replyMessage.IsLast = false;
                        break;
                    }
                    NetTag netTag = new NetTag();
                    netTag.Id = tag.Id;
                    netTag.Name = tag.Name;
                    // Highlight is sent with each tag as in HandleGetCollection.
                    netTag.Highlight = tag.Highlight;
                    replyMessage.Items.Add(netTag);
                    count++;
                }

                // Same recount rule as the branches above.
                replyMessage.IsLast = query.Count() <= command.MaxCount;
                return JsonSerializer.Serialize(replyMessage);
            }
            if (command.CollectionName == NetSequence.CollectionName)
            {
                GetNextItemsReplyNetMessage<NetSequence> replyMessage =
                    new GetNextItemsReplyNetMessage<NetSequence>(StoreSettings.InstanceIdCache, command);
                replyMessage.Items = new List<NetSequence>();

                System.Linq.IOrderedQueryable<XSequence> query =
                    Main.Db.Sequences.Where(ts => ts.Id >= command.FromId).OrderBy(ts => ts.Id);

                int count = 0;
                replyMessage.IsLast = true;
                foreach (XSequence row in query)
                {
                    if (count >= command.MaxCount)
                    {
                        replyMessage.IsLast = false;
                        break;
                    }
                    NetSequence netSequence = new NetSequence();
                    netSequence.Id = row.Id;
                    netSequence.Prefix = row.Prefix;
                    // Digits is copied into the lowercase digits member as in HandleGetCollection.
                    netSequence.digits = row.Digits;
                    replyMessage.Items.Add(netSequence);
                    count++;
                }

                // IsLast is true only when every sequence from FromId on fits in MaxCount.
                replyMessage.IsLast = query.Count() <= command.MaxCount;
                return JsonSerializer.Serialize(replyMessage);
            }
            if (command.CollectionName == NetWorkItemTagLink.CollectionName)
            {
                GetNextItemsReplyNetMessage<NetWorkItemTagLink> replyMessage =
                    new GetNextItemsReplyNetMessage<NetWorkItemTagLink>(StoreSettings.InstanceIdCache, command);
                replyMessage.Items = new List<NetWorkItemTagLink>();

                System.Linq.IOrderedQueryable<XWorkItemTagLink> query =
                    Main.Db.WorkItemTagLinks.Where(ts => ts.Id >= command.FromId).OrderBy(ts => ts.Id);

                int count = 0;
                replyMessage.IsLast = true;
                foreach (XWorkItemTagLink row in query)
                {
                    if (count >= command.MaxCount)
                    {
                        replyMessage.IsLast = false;
                        break;
                    }
                    NetWorkItemTagLink netSequence = new NetWorkItemTagLink();
                    netSequence.Id = row.Id;
                    // Each tag link carries only its own id and the ids of the work item and tag
                    // it joins.
                    netSequence.WorkItemId = row.WorkItemId;
                    netSequence.TagId = row.TagId;
                    replyMessage.Items.Add(netSequence);
                    count++;
                }

                // Same recount rule as the other paged branches.
                replyMessage.IsLast = query.Count() <= command.MaxCount;
                return JsonSerializer.Serialize(replyMessage);
            }
            else
            {
                // Reached when the name matches no collection constant above; the client gets an
                // InvalidCollection nack.
                NackNetMessage nackMessage = new NackNetMessage(command, NackCodes.InvalidCollection);
                return JsonSerializer.Serialize(nackMessage);
            }
        }

        #endregion
    }
}
