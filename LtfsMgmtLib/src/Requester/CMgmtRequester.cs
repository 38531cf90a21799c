/*
 * Client end of a duplex WCF session with the LTFS management server. Open builds the channel,
 * with timeouts from the registry map, and passes this object as the callback instance.
 * PostRequest records a CMgmtAsyncResult under each request ID before sending. The server's
 * PostProgress and PostResult callbacks then look that entry up, store the returned request and
 * run the caller's callback, on the UI thread when its target is a control that needs it.
 * KeepAlive and ReplyKeepAlive move a pair of counters that IsKeepAliveTokenSync compares, and
 * Open must run before PostRequest or KeepAlive, which use the proxy directly.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

using LtfsMgmtLib.Base;
using LtfsMgmtLib.Properties;
using LtfsMgmtLib.Requests;

namespace LtfsMgmtLib.Requester {
    /// <summary>
    /// With Single concurrency WCF delivers callbacks to this instance one at a time, so a
    /// PostProgress or PostResult that blocks in SetReceivedAndWaitToProcess or in Control.Invoke
    /// also holds back ReplyKeepAlive and later callbacks.
    /// </summary>
    [System.ServiceModel.CallbackBehavior(ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Single)]
    public class CMgmtRequester : LtfsMgmtLib.Base.CBase, IMgmtRequester {
        //////////////////////////////////////////////////
        // construction
        //////////////////////////////////////////////////
        public CMgmtRequester() {
        }

        //////////////////////////////////////////////////
        // data members
        //////////////////////////////////////////////////
        LtfsMgmtLib.Server.IMgmtServer m_roMgmtServerProxy;

        /// <summary>
        /// Last token KeepAlive assigned; it is stored before the send, so it advances even when
        /// the send fails, and ResetKeepAliveToken sets it back to 0.
        /// </summary>
        protected int m_nKeepAliveTokenSent;              // Holds keepalive token which is sent next
        /// <summary>
        /// Token the server last echoed through ReplyKeepAlive; IsKeepAliveTokenSync compares it
        /// with the sent token.
        /// </summary>
        protected int m_nKeepAliveTokenReceived;          // Holds keepalive token which is received last

        protected string m_strRequesterUriPrefix      = "net.pipe://WinLTFS/MgmtRequester/";
        protected string m_strRequesterEndpoint       = "MgmtRequester";
        /// <summary>
        /// One ID per requester instance, stamped on every request in PostRequest and passed with
        /// every KeepAlive.
        /// </summary>
        protected LtfsMgmtLib.Requester.CRequesterID m_roRequesterID                     = new CRequesterID();
        
        //////////////////////////////////////////////////
        // properties
        //////////////////////////////////////////////////
        public CRequesterID RequesterID {
            get {
                return m_roRequesterID;
            }
        }

        //////////////////////////////////////////////////
        // class methods
        //////////////////////////////////////////////////
        public static Object GetParameter(string strValName) {
            // Reads only the built-in default map, not the registry; an unknown name
            // (KeyNotFoundException) or a null name (ArgumentNullException) is caught and yields
            // null.
            Object oVal = null;

            try {
                oVal = sm_roDefRegValMap[strValName];
            }
            catch ( Exception ) {
                oVal = null;
            }
            return oVal;
        }

        //////////////////////////////////////////////////
        // methods
        //////////////////////////////////////////////////
        protected void OnResult( IAsyncResult roAR ) {
            // Default callback that PostRequest puts in place when the caller passes none; it only
            // reads the state's type name between traces.
            Logger.Trace_EnterFunction();

            Object roState = roAR.AsyncState;

            String strType = roState.GetType().Name;

            Logger.Trace_ExitFunction();
        }


        /// <summary>
        /// Initializes open session to the LTFS Mgmt Server
        /// </summary>
        public void Open() {
            Logger.Trace_EnterFunction();

            // Both tokens start at 0 for the new session, so the first KeepAlive sends 1 and sync
            // holds again only after the server replies with 1.
            ResetKeepAliveToken();

            // Entries pending from an earlier session are dropped; callbacks that later arrive for
            // those request IDs find nothing and do nothing.
            m_roDictRequested.Clear();

            System.ServiceModel.Channels.Binding            roBinding;

            roBinding                 = LtfsMgmtLib.Server.CMgmtServer.CreateBinding();

            
            // The timeouts come from the map CMisc.GetRegistryValues builds from the management
            // registry key and sm_roDefRegValMap; the TimeSpan casts below require each of these
            // entries to hold a TimeSpan.
            Dictionary<string, object> roRegValMap = CMisc.GetRegistryValues(sm_roDefRegValMap, InternalResources.REGKEY_LTFS_Management );
            // Defaults from sm_roDefRegValMap are open 1 minute, close 5 seconds, receive 20 days
            // and operation 1 minute; TimeSpan's four arguments are days, hours, minutes and
            // seconds.
            roBinding.OpenTimeout     = (TimeSpan)roRegValMap[InternalResources.REGVAL_RequesterOpenTimeout   ];
            roBinding.CloseTimeout    = (TimeSpan)roRegValMap[InternalResources.REGVAL_RequesterCloseTimeout  ];
            roBinding.ReceiveTimeout  = (TimeSpan)roRegValMap[InternalResources.REGVAL_RequesterReceiveTimeout];

            System.ServiceModel.DuplexChannelFactory< LtfsMgmtLib.Server.IMgmtServer> roDuplexChannelFactory;
            // Passing this as the callback instance is what lets the server call PostProgress,
            // PostResult and ReplyKeepAlive on this object.
            roDuplexChannelFactory = new System.ServiceModel.DuplexChannelFactory<LtfsMgmtLib.Server.IMgmtServer>( 
                this, roBinding, new System.ServiceModel.EndpointAddress( LtfsMgmtLib.Server.CMgmtServer.ServerUri ) );

            try {
                // Elsewhere than Mono, CreateChannel does not open the channel; it opens on the
                // first call through the proxy, so a stopped service shows up there, in
                // PostRequest or KeepAlive.
                m_roMgmtServerProxy     = roDuplexChannelFactory.CreateChannel();

                // Mono's TCP listener now and then drops a connection it has accepted, and the
                // channel then waits for the service's answer for ever. There the channel is
                // opened here within the open timeout, and made anew, with its factory, when it does not open.
                for ( int nTry = 1; LtfsMgmtLib.Server.CMgmtServer.IsMono; nTry++ ) {
                    // The loop condition is only IsMono, so on other platforms this body never
                    // runs, and on Mono the loop ends only by break or throw.
                    System.ServiceModel.IClientChannel roOpening = (System.ServiceModel.IClientChannel)m_roMgmtServerProxy;
                    // Open runs on a pool thread so that waiting for it can be cut off at
                    // OpenTimeout; the Task is waited on through its IAsyncResult handle.
                    System.Threading.Tasks.Task roOpen = System.Threading.Tasks.Task.Run( () => roOpening.Open() );
                    if ( ((IAsyncResult)roOpen).AsyncWaitHandle.WaitOne( roBinding.OpenTimeout ) ) {
                        // GetResult rethrows a failed open as its own exception, not wrapped in
                        // AggregateException, so an EndpointNotFoundException or SocketException
                        // still reaches the filter below.
                        roOpen.GetAwaiter().GetResult();
                        break;
                    }
                    roOpening.Abort();      // this also ends the factory's inner channel factory
                    // At most three tries; with the default one-minute open timeout that is about
                    // three minutes. The exception thrown here is caught just below and turned
                    // into a CMgmtException.
                    if ( nTry == 3 ) {
                        throw new EndpointNotFoundException( LtfsMgmtRes.Properties.MessageResources.LTFS60234E );
                    }
                    // A fresh factory is built because aborting the channel ended the old one.
                    roDuplexChannelFactory = new System.ServiceModel.DuplexChannelFactory<LtfsMgmtLib.Server.IMgmtServer>(
                        this, roBinding, new System.ServiceModel.EndpointAddress( LtfsMgmtLib.Server.CMgmtServer.ServerUri ) );
                    m_roMgmtServerProxy = roDuplexChannelFactory.CreateChannel();
                }
            }
            catch ( Exception e ) when ( e is EndpointNotFoundException || e is System.Net.Sockets.SocketException ) {
                // On Mono the channel connects here, so a service that is not running shows up now.
                HandleException( e, 0 );
                // Only the two filtered exception types are turned into this CMgmtException, with
                // the original passed along; any other failure from CreateChannel or Open
                // propagates unchanged.
                throw Exceptions.CMgmtException.Create( LtfsMgmtRes.Properties.MessageResources.LTFS60234E, e );
            }

            System.ServiceModel.IClientChannel            roChannel;
            roChannel = m_roMgmtServerProxy as System.ServiceModel.IClientChannel;
            // The operation timeout caps how long each call through the proxy waits for the
            // server; it is set on the channel, not on the binding.
            roChannel.OperationTimeout = (TimeSpan)roRegValMap[InternalResources.REGVAL_RequesterOperationTimeout];

            CBase.DefaultLogger.Trace_Debug( String.Format( "Created client channel. Timeout={0},{1},{2},{3}",
                roRegValMap[InternalResources.REGVAL_RequesterOpenTimeout   ].ToString(),
                roRegValMap[InternalResources.REGVAL_RequesterCloseTimeout  ].ToString(),
                roRegValMap[InternalResources.REGVAL_RequesterReceiveTimeout].ToString(),
                roRegValMap[InternalResources.REGVAL_RequesterOperationTimeout].ToString()
            ) );

            Logger.Trace_ExitFunction();
        }

        public void Close() {
            Logger.Trace_EnterFunction();

            // Calling Close before Open, or twice, does nothing, since the proxy is null then.
            if( !object.ReferenceEquals( m_roMgmtServerProxy, null ) ) {
                try {
                    System.ServiceModel.IClientChannel            roChannel;
                    roChannel = m_roMgmtServerProxy as System.ServiceModel.IClientChannel;

                    // Mono's TCP transport never completes the closing handshake of a duplex
                    // session, so there the channel is cut instead.
                    if ( LtfsMgmtLib.Server.CMgmtServer.IsMono ) {
                        roChannel.Abort();
                    }
                    else {
                        // Dispose closes the channel gracefully, which can throw when the channel
                        // is faulted; such errors go to HandleException and are not rethrown.
                        roChannel.Dispose();
                    }
                }
                catch ( Exception e ) {
                    HandleException( e, 0 );
                }

                // The reference is cleared even when closing failed, so a later Open starts with a
                // new channel.
                m_roMgmtServerProxy = null;
            }

            Logger.Trace_ExitFunction();
        }

        public void PostProgress( CMgmtRequest roRequest ) {
            Logger.Trace_EnterFunction("req={0}", roRequest.ToString() );

            ILogger              roLogger   = Logger;

            // Logged when the request's level is at or below the logger's, e.g. a level 2 request
            // is written by a level 3 logger.
            if ( roRequest.LogLevel <= roLogger.LogLevel ) {
                roLogger.LogMessage( LtfsMgmtRes.Properties.MessageResources.LTFS60209I,
                    roRequest.ToString() );
            }

            int              nThreadID = System.Threading.Thread.CurrentThread.ManagedThreadId;

            CMgmtAsyncResult     roMgmtAsyncResult   = null;
            if ( !object.ReferenceEquals( roRequest, null ) ) {
                bool flgFound;
                // The lock guards the map against PostRequest on the caller's thread. The entry is
                // left in place because several progress notices can arrive for one request.
                lock ( m_roDictRequested ) {
                    flgFound = m_roDictRequested.TryGetValue( roRequest.RequestID, out roMgmtAsyncResult );
                }
                if( !flgFound ) {
                    // An unknown request ID leaves the result null, so no callback runs and no
                    // wait happens below.
                    roMgmtAsyncResult = null;
                }
                else {
                    // The server's copy of the request is stored as the result before the callback
                    // runs, so the callback reads the progress it carries.
                    roMgmtAsyncResult.RequestState.RequestResult = roRequest;
                    AsyncCallback dlgCallBack  = roMgmtAsyncResult.CallBack;

                    if ( !object.ReferenceEquals( dlgCallBack, null ) ) {
                        // Static methods and non-control targets run here on the callback thread,
                        // while a control that needs invoking gets the call marshalled to its UI
                        // thread, and this blocks until the UI runs it. A target whose type is
                        // exactly Control is not a subclass and also runs directly.
                        Object roTarget = dlgCallBack.Target;
                        if( object.ReferenceEquals( roTarget, null ) ) {
                            // The case of the delegate is a static method
                            dlgCallBack( roMgmtAsyncResult );
                        }
                        else if ( !roTarget.GetType().IsSubclassOf( typeof(System.Windows.Forms.Control) ) ) {
                            // The target is not a controll
                            dlgCallBack( roMgmtAsyncResult );
                        }
                        else if( ((System.Windows.Forms.Control)roTarget).InvokeRequired) {
                            System.Windows.Forms.Control    roCtrl;
                            roCtrl = (System.Windows.Forms.Control)roTarget;
                            roCtrl.Invoke( dlgCallBack, roMgmtAsyncResult );
                        }
                        else {
                            dlgCallBack( roMgmtAsyncResult );
                        }
                    }
                }
            }

            // Wait to process until the requestor sets ready flag to true if asked
            if( !object.ReferenceEquals( roMgmtAsyncResult, null ) ) {
                Logger.Trace_Debug( "Calling SetReceivedAndWaitToProcess()" );
                // PostRequest passed its flgWaitToProcess into this async result; the returned
                // flag is only traced.
                bool    rc = roMgmtAsyncResult.SetReceivedAndWaitToProcess();
                roLogger.Trace_Debug( "Returned from SetReceivedAndWaitToProcess() rc={0}", rc );
            }

            Logger.Trace_ExitFunction();
        }

        public void PostResult( CMgmtRequest roRequest ) {
            Logger.Trace_EnterFunction("req={0}", roRequest.ToString() );

            ILogger              roLogger   = Logger;

            if ( roRequest.LogLevel <= roLogger.LogLevel ) {
                roLogger.LogMessage( LtfsMgmtRes.Properties.MessageResources.LTFS60210I,
                    roRequest.ToString() );
            }

            int              nThreadID = System.Threading.Thread.CurrentThread.ManagedThreadId;

            CMgmtAsyncResult     roMgmtAsyncResult   = null;
            if ( !object.ReferenceEquals( roRequest, null ) ) {
                bool flgFound;
                lock ( m_roDictRequested ) {
                    flgFound = m_roDictRequested.TryGetValue( roRequest.RequestID, out roMgmtAsyncResult );
                    // Removing under the same lock makes this result final: a progress notice or
                    // second result for this ID that arrives later finds no entry and is ignored.
                    m_roDictRequested.Remove( roRequest.RequestID );
                }
                if( !flgFound ) {
                    roMgmtAsyncResult = null;

                    // Strange situation. Just ignore the request.
                }
                else {
                    // Same dispatch as in PostProgress; because of the removal above, this is the
                    // last callback for the request.
                    roMgmtAsyncResult.RequestState.RequestResult = roRequest;
                    AsyncCallback dlgCallBack  = roMgmtAsyncResult.CallBack;

                    if ( !object.ReferenceEquals( dlgCallBack, null ) ) {
                        Object roTarget = dlgCallBack.Target;
                        if( object.ReferenceEquals( roTarget, null ) ) {
                            // The case of the delegate is a static method
                            dlgCallBack( roMgmtAsyncResult );
                        }
                        else if ( !roTarget.GetType().IsSubclassOf( typeof(System.Windows.Forms.Control) ) ) {
                            // The target is not a controll
                            dlgCallBack( roMgmtAsyncResult );
                        }
                        else if( ((System.Windows.Forms.Control)roTarget).InvokeRequired) {
                            System.Windows.Forms.Control    roCtrl;
                            roCtrl = (System.Windows.Forms.Control)roTarget;
                            roCtrl.Invoke( dlgCallBack, roMgmtAsyncResult );
                        }
                        else {
                            dlgCallBack( roMgmtAsyncResult );
                        }
                    }
                }
            }

            // Wait to process until the requestor sets ready flag to true if asked
            if( !object.ReferenceEquals( roMgmtAsyncResult, null ) ) {
                Logger.Trace_Debug( "Calling SetReceivedAndWaitToProcess()" );
                // The entry is already gone, so a wait here blocks no lookups for other requests,
                // only further callbacks to this instance.
                bool    rc = roMgmtAsyncResult.SetReceivedAndWaitToProcess();
                roLogger.Trace_Debug( "Returned from SetReceivedAndWaitToProcess() rc={0}", rc );
            }

            Logger.Trace_ExitFunction();
        }

        /// <summary>
        /// Send a request to the server
        /// </summary>
        public IAsyncResult PostRequest( 
            CMgmtRequest roRequest, AsyncCallback dlgCallBack, Object roOptionalState = null,
            bool flgWaitToProcess = false
        ) {
            Logger.Trace_EnterFunction("req={0}",roRequest.ToString());

            CMgmtAsyncResult        roMgmtAsyncResult = null;

            try {
                // Every request from this instance carries the same requester ID.
                roRequest.RequesterID = RequesterID;

                ILogger              roLogger       = Logger;
                if ( roRequest.LogLevel <= roLogger.LogLevel ) {
                    roLogger.LogMessage( LtfsMgmtRes.Properties.MessageResources.LTFS60208I,
                        roRequest.ToString() );
                }

                // A null callback becomes OnResult, so each entry registered here has a callback.
                dlgCallBack         = object.ReferenceEquals( dlgCallBack, null ) ? OnResult : dlgCallBack;
                roMgmtAsyncResult   = new CMgmtAsyncResult( roRequest, dlgCallBack, roOptionalState, flgWaitToProcess );

                lock ( m_roDictRequested ) {
                    // Added before the send so a fast PostProgress or PostResult finds it. A
                    // RequestID already present, by CRequestIDEqualityComparer, makes Add throw
                    // ArgumentException, which the general catch logs and rethrows.
                    m_roDictRequested.Add( roRequest.RequestID, roMgmtAsyncResult );
                }

                Logger.Trace_Debug( "calling ServerProxy.PostRequest" );
                // Without a prior Open the proxy is null and this throws, and the general catch
                // rethrows it.
                m_roMgmtServerProxy.PostRequest( roRequest );
                Logger.Trace_Debug( "returned from ServerProxy.PostRequest" );
            }
            catch ( EndpointNotFoundException e ) {
                // An unreachable server is reported with the same LTFS60234E CMgmtException that
                // Open uses.
                HandleException( e, 0 );

                LtfsMgmtLib.Exceptions.CMgmtException   roMgmtException;
                roMgmtException = Exceptions.CMgmtException.Create( LtfsMgmtRes.Properties.MessageResources.LTFS60234E,
                    e );
                throw roMgmtException;
            }
            catch ( Exception e ) {
                HandleException( e, 0 );
                throw;
            }

            Logger.Trace_ExitFunction();
            return roMgmtAsyncResult;
        }

        /// <summary>
        /// Send a KeepAlive with a keepalive token to the server
        /// </summary>
        public void KeepAlive() {
            Logger.Trace_EnterFunction();

            int     nToken = m_nKeepAliveTokenSent;

            try {
                // checked makes the step past int.MaxValue throw instead of wrapping to a negative
                // number, so after 2147483647 the next token is 1 and tokens never return to 0,
                // the reset value.
                nToken = checked( nToken + 1 );
            }
            catch ( System.OverflowException ) {
                // Token number is rotated if it gets over the limit.
                nToken = 1;
            }

            try {
                // Recorded before the call, so a failed send still leaves sent ahead of received,
                // and IsKeepAliveTokenSync reports false until a matching reply arrives.
                m_nKeepAliveTokenSent = nToken;
                m_roMgmtServerProxy.KeepAlive( RequesterID, nToken );

                Logger.LogMessage( LtfsMgmtRes.Properties.MessageResources.LTFS60020D, 
                    String.Format( "Sent KeepAlive({0},{1})", RequesterID.ToString(), nToken ) );
            }
            catch ( Exception e ) {
                // Send failures are only logged; the caller finds out through
                // IsKeepAliveTokenSync.
                HandleException( e, 0 );
            }

            Logger.Trace_ExitFunction();
        }

        /// <summary>
        /// Receive a keepalive token from the other end
        /// </summary>
        /// <param name="nToken"></param>
        public void ReplyKeepAlive( int nToken ) {
            Logger.Trace_EnterFunction("token={0}", nToken );

            Logger.LogMessage( LtfsMgmtRes.Properties.MessageResources.LTFS60020D,
                String.Format( "Receied ReplyKeepAlive({0})", nToken ) );
            
            // Any token is accepted, a stale one included; only its equality with the sent token
            // matters in IsKeepAliveTokenSync.
            m_nKeepAliveTokenReceived = nToken;

            Logger.Trace_ExitFunction();
        }

        /// <summary>
        /// Reset keepalive tokens
        /// </summary>
        public void ResetKeepAliveToken() {
            Logger.Trace_EnterFunction();
            m_nKeepAliveTokenSent     = 0;
            m_nKeepAliveTokenReceived = 0;
            Logger.Trace_ExitFunction();
        }

        /// <summary>
        /// Check if keepalive tokens are sync or not.
        /// When not sync, it throws an exception.
        /// It can also be set flgThrowIfNotSync to false to make it not throw an exception when tokens are not sync.
        /// </summary>
        /// <param name="flgThrowIfNotSync"></param>
        /// <returns></returns>
        public bool IsKeepAliveTokenSync( bool flgThrowIfNotSync = true ) {
            Logger.Trace_EnterFunction();

            // Example: sent 5 and received 4 means the reply to the last KeepAlive has not
            // arrived, so this is false and, by default, LTFS60227E is thrown.
            bool    flgSync = ( m_nKeepAliveTokenSent == m_nKeepAliveTokenReceived );

            Logger.Trace_Debug( "sent={0},received={1}", m_nKeepAliveTokenSent, m_nKeepAliveTokenReceived );

            if ( !flgSync ) {
                if ( flgThrowIfNotSync ) {
                    throw new LtfsMgmtLib.Exceptions.CMgmtException( LtfsMgmtRes.Properties.MessageResources.LTFS60227E );
                }
            }

            Logger.Trace_ExitFunction( "sync={0}", flgSync );
            return flgSync;
        }

        //////////////////////////////////////////////////
        // data members(class)
        //////////////////////////////////////////////////
        protected static Dictionary<string, object> sm_roDefRegValMap = new Dictionary<string, object>() {
            { InternalResources.REGVAL_RequesterCloseTimeout     , new TimeSpan(0,0,0, 5) },
            { InternalResources.REGVAL_RequesterKeepAliveInterval, new TimeSpan(0,0,1, 0) },
            { InternalResources.REGVAL_RequesterOpenTimeout      , new TimeSpan(0,0,1, 0) },
            { InternalResources.REGVAL_RequesterReceiveTimeout   , new TimeSpan(20,0,0,0) },
            { InternalResources.REGVAL_RequesterOperationTimeout  , new TimeSpan(0,0,1, 0) }
        };

        /// <summary>
        /// Pending requests by ID, locked on the dictionary itself: PostRequest adds, PostProgress
        /// reads, and PostResult reads and removes.
        /// </summary>
        protected System.Collections.Generic.Dictionary<LtfsMgmtLib.Requests.CRequestID, CMgmtAsyncResult>    m_roDictRequested = new System.Collections.Generic.Dictionary<Requests.CRequestID, CMgmtAsyncResult>( new Requests.CRequestIDEqualityComparer() );

        protected delegate void DMgmtEventHandler(object roSender, EventArgs roEventArgs);
    }

}
