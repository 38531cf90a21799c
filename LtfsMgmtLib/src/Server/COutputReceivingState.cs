/*
 * Describes how one output stream of a System.Diagnostics.Process, either stdout or stderr, is
 * received: a handler, pattern lists for filtering and termination, and a wait handle that is
 * signalled whenever receiving is not active. A caller creates a state with a factory method and
 * calls PrepareOutputReceive before starting the process, so that redirection is set in StartInfo.
 * BeginOutputReceive is called after Start to begin asynchronous line reading, and Cancel or
 * Suspend stops it, while Resume reattaches the handler if the process still runs.
 * WaitForOutputTermination lets a thread block until every receiving state has stopped or a
 * timeout passes.
 */
namespace LtfsMgmtLib.Server
{
    public class COutputReceivingState
    {
        /// <summary>
        /// STDOUT is 1 and STDERR is 2; every switch in this class acts on these two values only.
        /// </summary>
        public enum EOutputType
        {
            STDOUT = 1,
            STDERR,
        }
        /// <summary>
        /// True from Begin or Resume until Cancel or Suspend; GetWaitHandles uses it to choose
        /// which states a wait covers.
        /// </summary>
        protected bool m_isReceiving;
        protected EOutputType m_eOutputType;
        /// <summary>
        /// Signalled while not receiving and unsignalled while receiving. It is AutoReset, so a
        /// wait that succeeds on it also clears the signal.
        /// </summary>
        protected System.Threading.EventWaitHandle m_roTerminationWaitHandle;
        /// <summary>
        /// Protected: instances come from the two factory methods and start with no handler, no
        /// patterns, receiving off and the handle signalled.
        /// </summary>
        protected COutputReceivingState(EOutputType eOutputType)
        {
            this.m_eOutputType = eOutputType;
            this.m_isReceiving = false;
            this.m_roTerminationWaitHandle = new System.Threading.EventWaitHandle(true, System.Threading.EventResetMode.AutoReset);
            this.FilterIn = null;
            this.FilterOut = null;
            this.Terminator = null;
            this.OutputReceivedEventHandler = null;
        }
        public EOutputType OutputType { get { return this.m_eOutputType; } }
        public string[] FilterIn { get; set; }
        public string[] FilterOut { get; set; }
        public string[] Terminator { get; set; }
        public System.Diagnostics.DataReceivedEventHandler OutputReceivedEventHandler { get; set; }
        /// <summary>
        /// Must run before Process.Start, because StartInfo redirection takes effect only at start.
        /// Without a handler, the stream is left unredirected and nothing is subscribed.
        /// </summary>
        public void PrepareOutputReceive(System.Diagnostics.Process roProcess)
        {
            if (!object.ReferenceEquals(roProcess, null))
            {
                switch (OutputType)
                {
                    case EOutputType.STDOUT:
                        if (IsReceiverRequired(this))
                        {
                            roProcess.StartInfo.RedirectStandardOutput = true;
                            roProcess.OutputDataReceived += OutputReceivedEventHandler;
                        }
                        else
                        {
                            roProcess.StartInfo.RedirectStandardOutput = false;
                        }
                        break;
                    case EOutputType.STDERR:
                        if (IsReceiverRequired(this))
                        {
                            roProcess.StartInfo.RedirectStandardError = true;
                            roProcess.ErrorDataReceived += OutputReceivedEventHandler;
                        }
                        else
                        {
                            roProcess.StartInfo.RedirectStandardError = false;
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Needs a started process whose stream was redirected by PrepareOutputReceive, or
        /// BeginOutputReadLine and BeginErrorReadLine throw. The handle is reset so that a waiter
        /// sees receiving in progress.
        /// </summary>
        public void BeginOutputReceive(System.Diagnostics.Process roProcess)
        {
            this.m_roTerminationWaitHandle.Reset();
            this.m_isReceiving = true;
            if (!object.ReferenceEquals(roProcess, null))
            {
                switch (OutputType)
                {
                    case EOutputType.STDOUT:
                        roProcess.BeginOutputReadLine();
                        break;
                    case EOutputType.STDERR:
                        roProcess.BeginErrorReadLine();
                        break;
                }
            }
        }
        /// <summary>
        /// Stops asynchronous reading on the process and signals the handle, releasing threads in
        /// WaitForOutputTermination; the handler stays subscribed.
        /// </summary>
        public void CancelOutputReceive(System.Diagnostics.Process roProcess)
        {
            this.m_isReceiving = false;
            this.m_roTerminationWaitHandle.Set();
            if (!object.ReferenceEquals(roProcess, null))
            {
                switch (OutputType)
                {
                    case EOutputType.STDOUT:
                        roProcess.CancelOutputRead();
                        break;
                    case EOutputType.STDERR:
                        roProcess.CancelErrorRead();
                        break;
                }
            }
        }
        /// <summary>
        /// Unlike Cancel, reading keeps running on the process and only the handler is
        /// unsubscribed, so lines arriving meanwhile reach no handler; ResumeOutputReceive
        /// subscribes it again.
        /// </summary>
        public void SuspendOutputReceive(System.Diagnostics.Process roProcess)
        {
            this.m_isReceiving = false;
            this.m_roTerminationWaitHandle.Set();
            if (!object.ReferenceEquals(roProcess, null))
            {
                switch (OutputType)
                {
                    case EOutputType.STDOUT:
                        roProcess.OutputDataReceived -= OutputReceivedEventHandler;
                        break;
                    case EOutputType.STDERR:
                        roProcess.ErrorDataReceived -= OutputReceivedEventHandler;
                        break;
                }
            }
        }
        public void ResumeOutputReceive(System.Diagnostics.Process roProcess)
        {
            bool isRunning = false;
            try
            {
                // Any exception from HasExited, including on a null process, counts as not
                // running; the state is then marked stopped and the handle signalled instead of
                // the handler being subscribed.
                isRunning = !roProcess.HasExited;
            }
            catch (System.Exception)
            {
                isRunning = false;
            }
            if (isRunning)
            {
                this.m_roTerminationWaitHandle.Reset();
                this.m_isReceiving = true;
                    switch (OutputType)
                    {
                        case EOutputType.STDOUT:
                            roProcess.OutputDataReceived += OutputReceivedEventHandler;
                            break;
                        case EOutputType.STDERR:
                            roProcess.ErrorDataReceived += OutputReceivedEventHandler;
                            break;
                    }
            }
            else
            {
                this.m_isReceiving = false;
                this.m_roTerminationWaitHandle.Set();
            }
        }

        // input の中にfilterIn に含まれるメッセージが有るか
        public bool IsFilterInMatch(string strInput, out string strMatchedPattern)
        {
            strMatchedPattern = null;

            bool blRc;
            // A null or empty FilterIn lets every line through; otherwise the line must match one
            // of its patterns, and the matching pattern is returned in strMatchedPattern.
            if (object.ReferenceEquals(FilterIn, null))
            {
                blRc = true;
            }
            else if (FilterIn.Length < 1)
            {
                blRc = true;
            }
            else
            {
                blRc = LtfsMgmtLib.Base.CMisc.IsMatchOneOf(strInput, FilterIn, out strMatchedPattern);
            }

            return blRc;
        }

        // input の中にfilterOut に含まれるメッセージが有るか
        public bool IsFilterOutMatch(string strInput, out string strMatchedPattern)
        {
            strMatchedPattern = null;

            bool blRc;
            // The opposite default: with no FilterOut patterns, no line is filtered out.
            if (object.ReferenceEquals(this.FilterOut, null))
            {
                blRc = false;
            }
            else if (FilterOut.Length < 1)
            {
                blRc = false;
            }
            else
            {
                blRc = LtfsMgmtLib.Base.CMisc.IsMatchOneOf(strInput, FilterOut, out strMatchedPattern);
            }
            return blRc;
        }

        // outputReceivingState.terminator と比較する。
        public bool IsTerminatorMatch(string strInput, out string strMatchedPattern)
        {
            // Unlike the two filters, Terminator is passed to IsMatchOneOf without a null or empty
            // check.
            return LtfsMgmtLib.Base.CMisc.IsMatchOneOf(strInput, Terminator, out strMatchedPattern);
        }

        //--------------------------------------------------------------
        // STDOUT のデフォルト設定状態を返す。
        public static COutputReceivingState CreateStdoutReceivingState()
        {
            COutputReceivingState obj = new COutputReceivingState(EOutputType.STDOUT);
            return obj;
        }

        // STDERR のデフォルト設定状態を返す。
        public static COutputReceivingState CreateStderrReceivingState()
        {
            COutputReceivingState obj = new COutputReceivingState(EOutputType.STDERR);
            return obj;
        }

        /// <summary>
        /// True only when the state exists and has a handler; the static Begin and Cancel wrappers
        /// skip states without one, while Prepare and Resume run for any non-null state.
        /// </summary>
        public static bool IsReceiverRequired(COutputReceivingState roState)
        {
            bool blRc;

            if (object.ReferenceEquals(roState, null))
            {
                blRc = false;
            }
            else if (object.ReferenceEquals(roState.OutputReceivedEventHandler, null))
            {
                blRc = false;
            }
            else
            {
                blRc = true;
            }
            return blRc;
        }

        public static bool IsReceiving(COutputReceivingState roState)
        {
            bool blRc;
            if (object.ReferenceEquals(roState, null))
            {
                blRc = false;
            }
            else
            {
                blRc = roState.m_isReceiving;
            }
            return blRc;
        }

        // state 指定に従って、process の初期状態を設定する。
        // 初期設定処理にまつわる実装の手直しはここにまとめる。
        // この中で、リダイレクトしているかどうかを示すスイッチを設定する。
        public static void PrepareOutputReceive(COutputReceivingState roState, System.Diagnostics.Process roProcess)
        {
            if (!object.ReferenceEquals(roState, null))
            {
                roState.PrepareOutputReceive(roProcess);
            }
        }

        // state 指定に従って、process の出力受信を開始する。
        public static void BeginOutputReceive(COutputReceivingState roState, System.Diagnostics.Process roProcess)
        {
            if (IsReceiverRequired(roState))
            {
                roState.BeginOutputReceive(roProcess);
            }
        }

        // state 指定に従って、process の出力受信を停止する。
        public static void CancelOutputReceive(COutputReceivingState roState, System.Diagnostics.Process roProcess)
        {
            if (IsReceiverRequired(roState))
            {
                roState.CancelOutputReceive(roProcess);
            }
        }

        // state 指定に従って、process の出力受信を再開する。
        public static void ResumeOutputReceive(COutputReceivingState roState, System.Diagnostics.Process roProcess)
        {
            if (!object.ReferenceEquals(roState, null))
            {
                roState.ResumeOutputReceive(roProcess);
            }
        }
        /// <summary>
        /// Only states that are currently receiving contribute a handle; null entries and stopped
        /// states are skipped.
        /// </summary>
        protected static System.Collections.Generic.List<System.Threading.WaitHandle> GetWaitHandles(COutputReceivingState[] aroState)
        {
            System.Collections.Generic.List<System.Threading.WaitHandle> waitHandleList = new System.Collections.Generic.List<System.Threading.WaitHandle>();
            foreach (COutputReceivingState stateCurr in aroState)
            {
                if ((!object.ReferenceEquals(stateCurr, null)) && (stateCurr.m_isReceiving))
                {
                    waitHandleList.Add(stateCurr.m_roTerminationWaitHandle);
                }
            }
            return waitHandleList;
        }

        // COutputReceivingState のインスタンス群がすべてシグナル状態になるか
        // タイムアウトするまでスレッドを待機する。
        public static bool WaitForOutputTermination(COutputReceivingState[] aroState, int nTimeoutMSec)
        {
            // Returns true at once when no state is receiving; otherwise WaitAll returns false if
            // the timeout passes first. Example: with stdout cancelled and stderr still receiving,
            // only the stderr handle is waited on.
            bool blRc = true;

            System.Collections.Generic.List<System.Threading.WaitHandle> waitHandleList = GetWaitHandles(aroState);
            if (0 < waitHandleList.Count)
            {
                blRc = System.Threading.WaitHandle.WaitAll(waitHandleList.ToArray(), nTimeoutMSec);
            }
            return blRc;
        }

        // COutputReceivingState のインスタンス群がすべてシグナル状態になるか
        // タイムアウトするまでスレッドを待機する。
        public static bool WaitForOutputTermination(COutputReceivingState[] aroState, System.TimeSpan voTimeout)
        {
            // Same as the millisecond overload, with the timeout given as a TimeSpan.
            bool blRc = true;

            System.Collections.Generic.List<System.Threading.WaitHandle> waitHandleList = GetWaitHandles(aroState);
            if (0 < waitHandleList.Count)
            {
                blRc = System.Threading.WaitHandle.WaitAll(waitHandleList.ToArray(), voTimeout);
            }
            return blRc;
        }

    }
}
