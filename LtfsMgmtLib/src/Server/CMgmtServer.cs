/*
 * Hosts the management service over WCF and turns each incoming request into a processor run. The
 * static Open builds one shared ServiceHost and initializes the shared management state, which
 * every session's processors receive, and Close tears both down. Each client session gets its own
 * instance with its own requester ID, and calls within a session may run concurrently. PostRequest
 * queues the work on the thread pool and answers through the client's callback channel, while
 * ProcessRequest runs the work on the calling thread and reports failure by throwing.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.ServiceModel;
using LtfsMgmtLib.Base;
using LtfsMgmtLib.Exceptions;
using LtfsMgmtLib.Properties;
using LtfsMgmtLib.Requester;
using LtfsMgmtLib.Requests;
using LtfsMgmtLib.Requests.LE;
using LtfsMgmtLib.Server.Processors;
using LtfsMgmtLib.Server.Processors.LE;

using LtfsMgmtRes.Properties;

namespace LtfsMgmtLib.Server
{
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.PerSession,
        ConcurrencyMode = ConcurrencyMode.Multiple
    )]
    public class CMgmtServer : IBase, ILogging, IMgmtServer
    {
        //------------------=============### FIELDS ###=============------------------

        private ILogger m_roLogger = new CMgmtServerLogger();
        /// <summary>
        /// Shared by every session: Open sets it and Close clears it.
        /// </summary>
        protected static ServiceHost sm_roServiceHost=null;
        /// <summary>
        /// Created once per process with the mode from CMisc.IsLeMode, and passed to every
        /// processor inside CMgmtProcessorState.
        /// </summary>
        protected static CMgmtState sm_roMgmtState = new CMgmtState(CMisc.IsLeMode());

        /// <summary>
        /// Built once per session instance, so every synchronous request from one session carries
        /// the same requester ID.
        /// </summary>
        protected CRequesterID m_roRequesterID = new CRequesterID();

        //------------------=============### CONST & STATIC ###=============------------------

        protected static Dictionary<string,object> sm_roDefRegValMap = new Dictionary<string, object>(){
            {InternalResources.REGVAL_ServerCloseTimeout, new TimeSpan( 0, 0,  1, 0, 0)},
            {InternalResources.REGVAL_ServerOpenTimeout, new TimeSpan( 0, 0,  1, 0, 0)},
            {InternalResources.REGVAL_ServerReceiveTimeout, new TimeSpan(20, 0,  0, 0, 0)},
        };

        //------------------=============### PROPERTIES ###=============------------------

        public ILogger Logger
        {
            set
            {
                m_roLogger = value;
            }

            get
            {
                return m_roLogger;
            }
        }

        public static string ServerBaseUri
        {
            get
            {
                if (IsMono)
                {
                    Dictionary<string, object> roRegValMap = CMisc.GetRegistryValues(sm_roDefTcpPortMap, InternalResources.REGKEY_LTFS_Management);
                    return string.Format("net.tcp://localhost:{0}/MgmtServer", roRegValMap[sm_strRegValNetTcpPort]);
                }
                return "net.pipe://WinLTFS/MgmtServer";
            }
        }

        /// <summary>
        /// Mono's WCF has no duplex transport over named pipes; there the service and its
        /// requesters talk over TCP on this machine instead.
        /// </summary>
        internal static bool IsMono
        {
            get { return !ReferenceEquals(Type.GetType("Mono.Runtime"), null); }
        }

        private const string sm_strRegValNetTcpPort = "NetTcpPort";
        private static Dictionary<string, object> sm_roDefTcpPortMap = new Dictionary<string, object>() {
            {sm_strRegValNetTcpPort, 48734},
        };

        /// <summary>
        /// The binding of the service and of its requesters.
        /// </summary>
        public static System.ServiceModel.Channels.Binding CreateBinding()
        {
            if (IsMono)
            {
                return new NetTcpBinding(SecurityMode.None);
            }
            return new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
        }

        public static string ServerEndpoint
        {
            get
            {
                return "MgmtServer";
            }
        }

        public static string ServerUri
        {
            get
            {
                return CMgmtServer.ServerBaseUri + "/" + CMgmtServer.ServerEndpoint;
            }
        }
        //------------------=============### CONSTRUCTOR ###=============------------------

        private CMgmtServer()
        {
        }

        //------------------=============### METHODS ###=============------------------
        //-----------------------------------------
        // ILogging
        //-----------------------------------------
        public virtual void HandleException(Exception roExc, int nSkipStackFrame = 0)
        {
            // One extra frame is skipped so the logged location is this method's caller, not this
            // wrapper.
            CBase.HandleException(Logger, roExc, nSkipStackFrame + 1);
        }

        public static void HandleExceptionStatic(Exception roExc, int nSkipStackFrame = 0)
        {
            CBase.HandleException(new CMgmtServerLogger(), roExc, nSkipStackFrame + 1);
        }

        //-----------------------------------------
        // For Main Function
        //-----------------------------------------
        public static void Open()
        {
            // The shared state is initialized before the host opens, so no request can reach a
            // processor while the state is uninitialized.
            sm_roMgmtState.Initialize();
            Type roType = typeof(CMgmtServer);
            sm_roServiceHost =new ServiceHost(roType, new Uri(CMgmtServer.ServerBaseUri));
            System.ServiceModel.Channels.Binding binding = CreateBinding();
            // Timeouts are read from the registry, with defaults of one minute for opening and
            // closing and twenty days for receiving. The receive timeout limits how long an idle
            // session channel stays open.
            Dictionary<string, object> roRegValMap = CMisc.GetRegistryValues(sm_roDefRegValMap, InternalResources.REGKEY_LTFS_Management);
            binding.OpenTimeout = (TimeSpan)roRegValMap[InternalResources.REGVAL_ServerOpenTimeout];
            binding.CloseTimeout = (TimeSpan)roRegValMap[InternalResources.REGVAL_ServerCloseTimeout];
            binding.ReceiveTimeout = (TimeSpan)roRegValMap[InternalResources.REGVAL_ServerReceiveTimeout];
            // The endpoint address is relative, so it resolves under the base URI given to the
            // host.
            sm_roServiceHost.AddServiceEndpoint(typeof(IMgmtServer), binding, CMgmtServer.ServerEndpoint);
            CBase.DefaultLogger.LogMessage(MessageResources.LTFS60005I, string.Format(
                "Added service endpoint. Timeout={0},{1},{2}",
                roRegValMap[InternalResources.REGVAL_ServerOpenTimeout].ToString(),
                roRegValMap[InternalResources.REGVAL_ServerCloseTimeout].ToString(),
                roRegValMap[InternalResources.REGVAL_ServerReceiveTimeout].ToString())
            );
            sm_roServiceHost.Open();
        }

        public static void Close(bool isShuttingdown=false)
        {
            // Disposal and termination sit in separate try blocks, so a failure while disposing
            // the host still lets the shared state terminate. Errors in either step are only
            // logged.
            try
            {
                if (sm_roServiceHost!=null)
                {
                    ((IDisposable)sm_roServiceHost).Dispose();
                    // Clearing the field makes a second Close skip the disposal.
                    sm_roServiceHost = null;
                }
            }
            catch (Exception roExc)
            {
                CMgmtServer.HandleExceptionStatic(roExc);
            }

            try
            {
                sm_roMgmtState.Terminate(isShuttingdown);
            }
            catch (Exception roExc)
            {
                CMgmtServer.HandleExceptionStatic(roExc);
            }
        }

        //-----------------------------------------
        // For IPC
        //-----------------------------------------
        internal CMgmtProcessor GetMgmtProcessor(CMgmtRequest roRequest)
        {
            Logger.Trace_EnterFunction("req={0}", roRequest.ToString());

            int nWorkerThreads, nCompletionPortThreads;
            // The maximum counts are overwritten at once, so only the worker threads available
            // right now decide the check below. Fewer than two free threads rejects the request.
            ThreadPool.GetMaxThreads(out nWorkerThreads, out nCompletionPortThreads);
            ThreadPool.GetAvailableThreads(out nWorkerThreads, out nCompletionPortThreads);
            if (nWorkerThreads < 2)
            {
                throw new CMgmtException(string.Format(MessageResources.LTFS60085E, "ThreadPool"));
            }

            // Requests of the CLeMgmtRequest type, including its subclasses, go to the LE factory
            // and all others go to the general one. A null result is turned into an exception.
            CMgmtProcessor roProcessor = 
                  typeof(CLeMgmtRequest).IsInstanceOfType(roRequest) ? CLeMgmtProcessorFactory.Create(roRequest)
                : CMgmtProcessorFactory.Create(roRequest);

            if (object.ReferenceEquals(roProcessor, null))
            {
                throw new CMgmtException(string.Format(
                    MessageResources.LTFS60202E, roRequest.ToString()
                ));
            }

            Logger.Trace_ExitFunction();
            return roProcessor;
        }
        
        public void PostRequest(CMgmtRequest roRequest)
        {
            Logger.Trace_EnterFunction("req={0}", roRequest.ToString());

            // The request is logged when its level is at or below the logger's level.
            if(roRequest.LogLevel <= Logger.LogLevel)
            {
                Logger.LogMessage(MessageResources.LTFS60211I, roRequest.ToString());
            }

            try
            {
                // The callback is set on the request before the processor is looked up, so the
                // catch block below can still report a lookup failure back to the client.
                IMgmtRequester roCallback = OperationContext.Current.GetCallbackChannel<IMgmtRequester>();
                roRequest.RequesterCallBack = roCallback;
                CMgmtProcessor roProcessor = GetMgmtProcessor(roRequest);
                WaitCallback roAsyncCallback = new WaitCallback(roProcessor.ProcessRequest);
                CMgmtProcessorState roPrcState = new CMgmtProcessorState(roRequest, sm_roMgmtState);
                // The call returns as soon as the work item is queued, before the request is
                // processed.
                ThreadPool.QueueUserWorkItem(roAsyncCallback,roPrcState);
            } 
            catch (Exception roExc)
            {
                HandleException(roExc);
                // The fault travels back inside the request itself through PostResult, not as a
                // thrown exception.
                roRequest.LastFault = new CMgmtFault(roExc);
                if (!object.ReferenceEquals(roRequest.RequesterCallBack, null))
                {
                    roRequest.RequesterCallBack.PostResult(roRequest);
                }
            }

            Logger.Trace_ExitFunction();
        }

        public void ProcessRequest(CMgmtRequest roRequest)
        {
            Logger.Trace_EnterFunction("req={0}", roRequest.ToString());

            try
            {
                // Synchronous requests carry this session's requester ID and no callback channel,
                // and the processor runs on the calling thread.
                roRequest.RequesterID = m_roRequesterID;
                roRequest.RequesterCallBack = null;
                CMgmtProcessor roProcessor = GetMgmtProcessor(roRequest);

                CMgmtProcessorState roPrcState = new CMgmtProcessorState(roRequest, sm_roMgmtState);
                roProcessor.ProcessRequest(roPrcState);
            }
            catch (Exception roExc)
            {
                HandleException(roExc);
                // After logging, the exception is thrown on to the caller.
                throw roExc;
            }

            Logger.Trace_ExitFunction();
        }

        public void KeepAlive(CRequesterID roRequester, Int32 nToken)
        {
            Logger.Trace_EnterFunction("req={0},token={1}", roRequester.ToString(), nToken);
            Logger.LogMessage(MessageResources.LTFS60020D, string.Format("Received KeepAlive({0},{1})", 
                roRequester.ToString(), nToken)
            );
            try
            {
                IMgmtRequester callback = OperationContext.Current.GetCallbackChannel<IMgmtRequester>();
                // The token is echoed back unchanged through the callback, and a failed reply is
                // only logged.
                callback.ReplyKeepAlive(nToken);
            }
            catch (Exception roExc)
            {
                HandleException(roExc);
            }
            Logger.Trace_ExitFunction();
        }
    }
}
