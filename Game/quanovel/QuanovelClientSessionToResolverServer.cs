/*
 * Opens one encrypted link to the resolver, asks it for the proxy's TCP or UDP address, and passes
 * the parsed reply to the shared client object. Initialize must set that client first, because the
 * error and read callbacks call into it. Connect opens the handle and registers callbacks. When
 * the link is up, the protocol's connect callback starts an ECDH key exchange, and that exchange's
 * callback stores the handle and sends the address request. The read callback parses the reply and
 * hands it to the client, while the disconnect and error callbacks close the connect handle
 * through Disconnect.
 */
using System;
using PelnoTia;
using App.Session;
using Messages;

namespace quanovel
{
    /// <summary>
    /// Static session to the resolver, used only to learn the proxy's address before connecting to
    /// it.
    /// </summary>
    internal class QuanovelClientSessionToResolverServer
    {
        #region Private Variables

        /// <summary>
        /// Set only by Initialize; the error and read callbacks call methods on it without a null
        /// check, so Initialize must run before Connect.
        /// </summary>
        private static MrsClientBase            s_Client = null;
        /// <summary>
        /// Handle returned by mrs_connect; the callbacks are registered on it, and Disconnect
        /// closes and zeroes it, so a second Disconnect call does nothing.
        /// </summary>
        private static IntPtr                   s_pConnectModule  = IntPtr.Zero;
        /// <summary>
        /// Set by whichever key exchange callback runs, and used as the target of the single
        /// address request written there.
        /// </summary>
        private static IntPtr                   s_pResolverModule = IntPtr.Zero;

        /// <summary>
        /// Reply objects are reused: every type 5 record is read into the same TCP instance and
        /// every type 7 record into the same UDP one, so the handler gets that one object back each
        /// time.
        /// </summary>
        private static SequencedMessage s_ResolverResolveTcpAddressResponse = new SequencedMessage();
        private static KeyedMessage     s_ResolverResolveUdpAddressResponse = new KeyedMessage();


        #endregion Private Variables

        #region Public Methods

        // -------------------------------------------
        // Methods for communicate to quanovel_resolver_server
        // -------------------------------------------

        public static void Initialize(MrsClientBase client)
        {
            s_Client = client;
        }


        /// <summary>
        /// Returns false for any type other than TCP or UDP, without opening a connection.
        /// </summary>
        public static bool Connect(Mrs.MrsConnectionType type, string host, UInt16 port)
        {
            if(type == Mrs.MrsConnectionType.TCP) {
                // The TCP path takes its wait time from the shared network settings.
                s_pConnectModule = Mrs.mrs_connect(type, host, port, NormerelNetworkSettings.NormerelServerSettings.ServerConnectWaitTime);

                // A zero handle means the connect could not be started; the method returns false
                // before any callback is registered, so no callback can fire for this attempt.
                if(s_pConnectModule == IntPtr.Zero) {
                    // Host and port are logged only for self-hosted servers.
                    if(NormerelNetworkSettings.NormerelServerSettings.HostType == ServerConnection.SelfServer) {
                        // Only this branch logs host and port; other host types log just the last
                        // error.
                        QuanovelLogger.MRSEXT_LOG_ERR("TCP connection failed to quanovel_resolver_server. host={0} port={1} last error={2}", host, port, Mrs.mrs_get_last_error());
                    }
                    else {
                        QuanovelLogger.MRSEXT_LOG_ERR("TCP connection failed to quanovel_resolver_server. last error={0}", Mrs.mrs_get_last_error());
                    }
                    return false;
                }
            }
            else if(type == Mrs.MrsConnectionType.UDP) {
                // The UDP connect uses a fixed wait of 5000, not the settings value the TCP path
                // uses.
                s_pConnectModule = Mrs.mrs_connect(type, host, port, 5000);

                if(s_pConnectModule == IntPtr.Zero) {
                    if(NormerelNetworkSettings.NormerelServerSettings.HostType == ServerConnection.SelfServer) {
                        QuanovelLogger.MRSEXT_LOG_ERR("UDP connection failed to quanovel_resolver_server. host={0} port={1} last error={2}", host, port, Mrs.mrs_get_last_error());
                    }
                    else {
                        QuanovelLogger.MRSEXT_LOG_ERR("UDP connection failed to quanovel_resolver_server. last error={0}", Mrs.mrs_get_last_error());
                    }
                    return false;
                }
            }
            else {
                QuanovelLogger.MRSEXT_LOG_ERR("Invalid connect protocol to quanovel_resolver_server. type={0}", type.ToString());
                return false;
            }

            // TCP and UDP need separate connect callbacks so that each one asks for the matching
            // address type.
            if(type == Mrs.MrsConnectionType.TCP) {
                Mrs.mrs_set_connect_callback(s_pConnectModule, OnConnectTcpCallback);
            }
            else if(type == Mrs.MrsConnectionType.UDP) {
                Mrs.mrs_set_connect_callback(s_pConnectModule, OnConnectUdpCallback);
            }

            // The disconnect, error and read callbacks are shared by both protocols; only the
            // connect callback differs.
            Mrs.mrs_set_disconnect_callback(s_pConnectModule, OnDisconnectCallback);
            Mrs.mrs_set_error_callback(s_pConnectModule, OnErrorCallback);
            Mrs.mrs_set_read_record_callback(s_pConnectModule, OnReadRecordCallback);

            if(type == Mrs.MrsConnectionType.TCP) {
                QuanovelLogger.MRSEXT_LOG_DEBUG("TCP connect start to quanovel_resolver_server.");
            }
            else if(type == Mrs.MrsConnectionType.UDP) {
                QuanovelLogger.MRSEXT_LOG_DEBUG("UDP connect start to quanovel_resolver_server.");
            }

            // True means the connect was started, not that it finished; success or failure arrives
            // later through the registered callbacks.
            return true;
        }


        /// <summary>
        /// Leaves s_pResolverModule set; only the connect handle is reset.
        /// </summary>
        public static void Disconnect()
        {
            if (IntPtr.Zero != s_pConnectModule) {
                Mrs.mrs_close(s_pConnectModule);
                s_pConnectModule = IntPtr.Zero;
            }
        }


        public static void Update()
        {

        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// The attribute lets the native library call this static method when the code is compiled
        /// ahead of time.
        /// </summary>
        [AOT.MonoPInvokeCallback(typeof(Mrs.MrsConnectCallback))]
        private static void OnConnectTcpCallback(IntPtr pQuanovelResolver, IntPtr connection_data)
        {
            QuanovelLogger.MRSEXT_LOG_DEBUG("TCP connect succeeded to quanovel_resolver_server.");

            // The resolver link also uses an ECDH key exchange before any request is sent.
            Mrs.mrs_set_cipher(pQuanovelResolver, Mrs.mrs_cipher_create(Mrs.MrsCipherType.ECDH));
            // The address request is not sent here; it waits for the key exchange callback, so it
            // always goes out encrypted.
            Mrs.mrs_key_exchange(pQuanovelResolver, OnKeyExchangeTcpResolverServer);

        }

        [AOT.MonoPInvokeCallback(typeof(Mrs.MrsConnectCallback))]
        private static void OnConnectUdpCallback(IntPtr pQuanovelResolver, IntPtr connection_data)
        {
            QuanovelLogger.MRSEXT_LOG_DEBUG("UDP connect succeeded to quanovel_resolver_server.");

            Mrs.mrs_set_cipher(pQuanovelResolver, Mrs.mrs_cipher_create(Mrs.MrsCipherType.ECDH));
            Mrs.mrs_key_exchange(pQuanovelResolver, OnKeyExchangeUdpResolverServer);
        }

        [AOT.MonoPInvokeCallback(typeof(Mrs.MrsKeyExchangeCallback))]
        private static void OnKeyExchangeTcpResolverServer(IntPtr pQuanovelResolver, IntPtr connection_data)
        {
            QuanovelLogger.MRSEXT_LOG_DEBUG("Key exchange succeeded to quanovel_resolver_server.");
            // The handle is stored before the write below, which sends to the stored field rather
            // than the parameter.
            s_pResolverModule = pQuanovelResolver;

            QuanovelLogger.MRSEXT_LOG_DEBUG("Request quanovel_proxy server's TCP address info from quanovel_resolver_server.");

            // Encrypted empty request of type 4; the TCP address arrives as type 5.
            Mrs.mrs_write_record(s_pResolverModule, 0x01, 4, null, 0);

        }

        [AOT.MonoPInvokeCallback(typeof(Mrs.MrsKeyExchangeCallback))]
        private static void OnKeyExchangeUdpResolverServer(IntPtr pQuanovelResolver, IntPtr connection_data)
        {
            QuanovelLogger.MRSEXT_LOG_DEBUG("Key exchange succeeded to quanovel_resolver_server.");
            // Same order as the TCP path: store the handle, then send the request to it.
            s_pResolverModule = pQuanovelResolver;

            QuanovelLogger.MRSEXT_LOG_DEBUG("Request quanovel_proxy server's UDP address info from quanovel_resolver_server.");

            // Encrypted empty request of type 6; the UDP address arrives as type 7.
            Mrs.mrs_write_record(s_pResolverModule, 0x01, 6, null, 0);

        }

        [AOT.MonoPInvokeCallback(typeof(Mrs.MrsDisconnectCallback))]
        private static void OnDisconnectCallback(IntPtr pQuanovelResolver, IntPtr connection_data)
        {
            // Disconnect only closes the connect handle, so the client state is left as it is.
            QuanovelLogger.MRSEXT_LOG_DEBUG("Disconected from quanovel_resolver_server.");
            // No state change or error report here, unlike the proxy session; a normal close after
            // the lookup is expected.
            Disconnect();
        }

        [AOT.MonoPInvokeCallback(typeof(Mrs.MrsErrorCallback))]
        private static void OnErrorCallback(IntPtr pQuanovelResolver, IntPtr connection_data, Mrs.MrsConnectionError status)
        {
            // The status is logged both as its value and as the text from
            // mrs_get_connection_error_string.
            QuanovelLogger.MRSEXT_LOG_ERR("Error from quanovel_resolver_server. status={0}({1})", status, Mrs.ToString(Mrs.mrs_get_connection_error_string(status)));
            // The handle is closed before the error is reported to the client core.
            Disconnect();

            // A full resolver goes to OnMaxConnectionsReached instead of OnConnectionFailed; for
            // example, PEER_CONNECTION_HARD_LIMIT_OVER never reaches the switch below.
            if(status == Mrs.MrsConnectionError.PEER_CONNECTION_HARD_LIMIT_OVER) {

                // サーバーの混雑によるエラーの場合
                s_Client.OnMaxConnectionsReached();

            } else {
                // Default cause for every other status; the switch changes it only for
                // KEEPALIVE_TIMEOUT, which becomes TimeoutDisconnect.
                DisconnectCause tmpCause = DisconnectCause.ExceptionOnConnect;
                switch (status) {

                    // ネットワーク断絶タイムアウトエラー
                    case Mrs.MrsConnectionError.KEEPALIVE_TIMEOUT:
                    tmpCause = DisconnectCause.TimeoutDisconnect;
                    break;
                }

                s_Client.OnConnectionFailed(tmpCause);
            }

        }

        [AOT.MonoPInvokeCallback(typeof(Mrs.MrsReadRecordCallback))]
        private static void OnReadRecordCallback(IntPtr pQuanovelResolver, IntPtr connection_data,
            UInt32 seqnum, UInt16 options, UInt16 payload_type, IntPtr payload, UInt32 payload_len)
        {
            // The native payload is copied into a buffer created with 1024 before parsing; the
            // using block disposes it when the handler returns, including on the early returns.
            using (Protocol2.Buffer buffer = new Protocol2.Buffer(1024)) {

                // A failed copy returns at once, with no log and no call to the client.
                if(!buffer.Write(Mrs.ToBytes(payload, payload_len), payload_len)) {
                    return;
                }

                // A second variable holds the buffer so it can be passed by ref to Read, since the
                // using variable itself cannot be passed by ref.
                Protocol2.Buffer readBuffer = buffer;

                #region Resolver server receive callbacks.


                // Only the two address replies are expected; anything else is logged and ignored.
                switch (payload_type) {
                    case 5:
                    QuanovelLogger.MRSEXT_LOG_DEBUG("Received from quanovel_resolver_server (proxy server's TCP address info).");

                    // A TCP reply that fails to parse is dropped without a log, so the client core
                    // never gets the address.
                    if(!s_ResolverResolveTcpAddressResponse.Read(ref readBuffer)) {
                        return;
                    }
                    // The handler receives the shared reply object by ref, so its fields hold only
                    // the latest TCP reply.
                    s_Client.HandleProxyTcpConnect(ref s_ResolverResolveTcpAddressResponse);
                    break;

                    case 7:
                    QuanovelLogger.MRSEXT_LOG_DEBUG("Received from quanovel_resolver_server (proxy server's UDP address info).");

                    // As with TCP, an unparsable UDP reply is dropped without a log.
                    if(!s_ResolverResolveUdpAddressResponse.Read(ref readBuffer)) {
                        return;
                    }
                    s_Client.HandleProxyUdpConnect(ref s_ResolverResolveUdpAddressResponse);
                    break;

                    default:
                        // An unexpected type is logged as an error, but the connection is not
                        // closed.
                        QuanovelLogger.MRSEXT_LOG_ERR("Invalid receive from quanovel_resolver_server. payload_type={0}.", payload_type);
                    break;
                };

                #endregion // Resolver server receive callbacks.
            }
        }

        #endregion Private Methods
    };
} // namespace quanovel
