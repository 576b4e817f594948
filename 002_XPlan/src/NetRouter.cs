/*
 * Runs a background UDP server that answers client messages. Init stores the handler and starts a
 * dispatcher thread, and Terminate cancels that thread and waits for it. The thread handles each
 * datagram addressed to this instance. It decodes the datagram with keys for the sender, passes
 * message JSON to the handler or builds NACK JSON when decoding fails, and sends the encoded reply
 * to the sender's endpoint. Errors other than cancellation are swallowed.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Net.Sockets;

using XPlan.Cryptography;
using XPlan.Properties;
using XPlan.Net;
using System.Text.Json;

namespace XPlan
{
    public class NetRouter
    {

        #region Private Fields

        private const bool cryptographyEnabled = true;

        /// <summary>
        /// Replaced on every Init because a cancelled token source cannot be reset. Terminate
        /// cancels the current one.
        /// </summary>
        private CancellationTokenSource cancelSource = new CancellationTokenSource();

        private Thread dispatcherThread;

        private INetServer intercomServer;

        #endregion


        #region Public Methods

        /// <summary>
        /// Must run before Terminate, which waits on the thread created here.
        /// </summary>
        public void Init(INetServer intercomServer)
        {
            this.intercomServer = intercomServer;

            cancelSource = new CancellationTokenSource();
            dispatcherThread = new Thread(new ThreadStart(DispatcherThread));
            dispatcherThread.Start();
        }

        public void Terminate()
        {
            cancelSource.Cancel();
            // Polls every 10 ms until the dispatcher has closed its socket and returned.
            while (dispatcherThread.IsAlive)
                Thread.Sleep(10);
        }

        private void DispatcherThread()
        {
            // A single reply header is reused for all replies, and only RecipientId changes per
            // message.
            Xpenv1Header txHeader = new Xpenv1Header();
            txHeader.SenderRole = (byte)Xpenv1Roles.Server;
            txHeader.SenderId = StoreSettings.InstanceIdCache;
            txHeader.RecipientRole = (byte)Xpenv1Roles.Client;
            txHeader.RecipientId = 0;

            Xpenv1Header rxHeader = new Xpenv1Header();

            // The server port comes from the mobile sync channel setting. The same socket both
            // receives and sends.
            UdpClient udpClient = new UdpClient(NetCommon.GetServerPort(LocalSettings.MobileSyncChannel));
            while (true)
            {
                try
                {
                    IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, NetCommon.GetClientPort(LocalSettings.MobileSyncChannel));

                    Task<UdpReceiveResult> receiveTask = udpClient.ReceiveAsync();
                    // Cancelling the token makes Wait throw OperationCanceledException. The outer
                    // catch handles it by closing the socket and leaving the thread.
                    receiveTask.Wait(cancelSource.Token);

                    if (receiveTask.IsCanceled)
                        break;


                    remoteEndPoint = receiveTask.Result.RemoteEndPoint;
                    rxHeader.Decode(receiveTask.Result.Buffer);

                    //check that this messages is to me at server (not broadcast or addressed to others)
                    if (rxHeader.IsToServer(StoreSettings.InstanceIdCache))
                    {
                        // Drops messages addressed to a specific other instance. RecipientId 0 is
                        // accepted.
                        if (rxHeader.RecipientId != 0 && rxHeader.RecipientId != StoreSettings.InstanceIdCache)
                            continue;


                        // The key provider is built from the sender's id, so client keys are
                        // looked up per sender.
                        Xpenv1Codec codec1 = new Xpenv1Codec(new CustomKeyProvider(rxHeader.SenderId));
                        CryptoHelper cryptoHelper = new CryptoHelper(new CustomKeyProvider(rxHeader.SenderId));

                        string result = "";
                        byte[] clear = receiveTask.Result.Buffer;
                        string message = "";

                        // decode message
                        try
                        {
                            message = codec1.DecodeMessage(clear);

                            // Decoded text without a MessageType property is dropped without any
                            // reply.
                            if (!message.Contains("\"MessageType\":"))
                                continue;
                        }
                        catch (CryptoException ex)
                        {
                            NackCodes nackCode;
                            // A missing key yields PairingMissing, and any other crypto error
                            // yields InvalidFormat.
                            if (ex.ErrorCode == CryptoErrors.KeyMissing)
                                nackCode = NackCodes.PairingMissing;
                            else
                                nackCode = NackCodes.InvalidFormat;
                                                                              
                            result = JsonSerializer.Serialize(new NackNetMessage(StoreSettings.InstanceIdCache, rxHeader.SenderId, 0,  nackCode));
                        }
                        catch (NackException ex)
                        {
                            result = JsonSerializer.Serialize(new NackNetMessage(StoreSettings.InstanceIdCache, rxHeader.SenderId, 0, ex.Code));
                        }
                        catch (Exception)
                        {
                            result = JsonSerializer.Serialize(new NackNetMessage(StoreSettings.InstanceIdCache, rxHeader.SenderId, 0,  NackCodes.GenericError));
                        }

                        // if no pre-computed results... try to process the message
                        if (string.IsNullOrEmpty(result)) 
                        {
                            result = intercomServer.HandleMessage(rxHeader.SenderId, message);
                        }

                        #region ... send Ack to client

                        if (!string.IsNullOrEmpty(result))
                        {
                            txHeader.RecipientId = rxHeader.SenderId;
                            // Uses the same codec instance, and so the same key provider, that
                            // decoded the request.
                            byte[] serialBuffer = codec1.Encode(txHeader, result, XpenvDataType.Xpcom1);

                            udpClient.Send(serialBuffer, serialBuffer.Length, remoteEndPoint);

                        }

                        #endregion

                    }

                }
                catch (System.OperationCanceledException)
                {
                    udpClient.Close();
                    return;
                }
                catch (Exception)
                {
                } 
            }
            udpClient.Close();
        }

        #endregion
    }

}
