/*
 * Runs the mount tool to get its help text and streams selected lines of its output back as
 * progress messages. CLeMgmtProcessor holds the shared receiving logic: the stdout and stderr
 * handlers both feed one locked buffer. That buffer is posted as a STATUS_MESSAGE when it reaches
 * m_nOutputBufferSize lines, when a terminator line is seen, or when the stream ends.
 * CLeMountHelpProcessor reads its settings from the registry in its constructor and builds a
 * quoted argument list in MainProcess. It then starts the process with the configured receivers,
 * waits up to the help timeout, and stores the exit code on the request.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using LtfsMgmtLib.Requests;
using LtfsMgmtLib.Base;
using LtfsMgmtLib.Requester;
using LtfsMgmtLib.Exceptions;
using LtfsMgmtRes.Properties;
using LtfsMgmtLib.Properties;

namespace LtfsMgmtLib.Server.Processors.LE
{
    abstract class CLeMgmtProcessor : CMgmtProcessor
    {
        protected TimeSpan m_voOutputReceiverTimeout = new TimeSpan(0, 0, 0, 0, -1);

        /// <summary>
        /// Shared by stdout and stderr, so lines from both streams interleave in arrival order;
        /// every access is inside m_roOutputBufferLock because the two handlers run on separate
        /// threads.
        /// </summary>
        protected List<string> m_roOutputBuffer = new List<string>();

        protected object m_roOutputBufferLock = new object();

        protected COutputReceivingState m_roStdoutState;

        protected COutputReceivingState m_roStderrState;

        /// <summary>
        /// Number of lines to collect before posting; zero or less turns off size-based posting, so
        /// the buffer is posted only at a terminator or at end of stream.
        /// </summary>
        protected int m_nOutputBufferSize;

        protected CLeMgmtProcessor()
        {
        }

		protected virtual void OnStdoutReceived(object roSender, DataReceivedEventArgs roStdout) {
			Logger.Trace_EnterFunction("data={0}", object.ReferenceEquals(roStdout, null) ? "null" : roStdout.Data);
			OnOutputReceived(roSender, roStdout, m_roStdoutState);
			Logger.Trace_ExitFunction();
		}

		protected virtual void OnStderrReceived(object roSender, DataReceivedEventArgs roStderr) {
			Logger.Trace_EnterFunction("data={0}", object.ReferenceEquals(roStderr, null) ? "null" : roStderr.Data);
			OnOutputReceived(roSender, roStderr, m_roStderrState);
			Logger.Trace_ExitFunction();
		}

		/// <summary>
		/// A null Data means the stream has closed: any lines still buffered are posted and the
		/// state is cancelled. Otherwise, while the state is receiving, a line is kept only if it
		/// matches filter-in and does not match filter-out.
		/// </summary>
		protected virtual void OnOutputReceived(object roSender, DataReceivedEventArgs roOutput, COutputReceivingState roState) {
			Logger.Trace_EnterFunction("data={0}", object.ReferenceEquals(roOutput, null) ? "null" : roOutput.Data);

			Process roProc = roSender as Process;

			if(object.ReferenceEquals(roOutput.Data, null)) {
				// terminated
				if(COutputReceivingState.IsReceiving(roState)) {
					lock(m_roOutputBufferLock) {
						if(0 < m_roOutputBuffer.Count) {
							PostProgress(CMgmtRequest.EProgress.STATUS_MESSAGE, m_roOutputBuffer.ToArray());
							m_roOutputBuffer.Clear();
						}
					}
				}
				roState.CancelOutputReceive(roProc);
			}
			else {
				if(COutputReceivingState.IsReceiving(roState)) {
					Boolean fIsFilterInMatched, fIsFilterOutMatched, fIsTerminatorMatched;
					string strFilterInMatched, strFilterOutMatched, strTerminatorMatched;
					// determine whether matched
					fIsFilterInMatched = roState.IsFilterInMatch(roOutput.Data, out strFilterInMatched);
					fIsFilterOutMatched = roState.IsFilterOutMatch(roOutput.Data, out strFilterOutMatched);
					fIsTerminatorMatched = roState.IsTerminatorMatch(roOutput.Data, out strTerminatorMatched);
					if(!object.ReferenceEquals(strFilterInMatched, null)) {
						Logger.Trace_Debug("{0}: filterin matched with '{1}'", roState.OutputType.ToString(), strFilterInMatched);
					}
					if(!object.ReferenceEquals(strFilterOutMatched, null)) {
						Logger.Trace_Debug("{0}: filterout matched with '{1}'", roState.OutputType.ToString(), strFilterOutMatched);
					}
					if(!object.ReferenceEquals(strTerminatorMatched, null)) {
						Logger.Trace_Debug("{0}: terminator matched with '{1}'", roState.OutputType.ToString(), strTerminatorMatched);
					}
					// handle buffering
					lock(m_roOutputBufferLock) {
						if(fIsFilterInMatched && !fIsFilterOutMatched) {
							// a line of the error stream is marked, so the client prints it as an error
							m_roOutputBuffer.Add((roState.OutputType == COutputReceivingState.EOutputType.STDERR) ? CMgmtRequest.MakeErrorStatusMessage(roOutput.Data) : roOutput.Data);
						}
						// With the constructor's default size of 1, every kept line is posted on
						// its own; with a size of 3, lines go out in groups of three.
						if((0 < m_nOutputBufferSize) && (m_nOutputBufferSize <= m_roOutputBuffer.Count)) {
							PostProgress(CMgmtRequest.EProgress.STATUS_MESSAGE, m_roOutputBuffer.ToArray());
							m_roOutputBuffer.Clear();
						}
						// A terminator line is itself kept if the filters allow it, is posted with
						// the rest of the buffer, and then suspends receiving for this stream.
						if(fIsTerminatorMatched) {
							if(0 < m_roOutputBuffer.Count) {
								PostProgress(CMgmtRequest.EProgress.STATUS_MESSAGE, m_roOutputBuffer.ToArray());
								m_roOutputBuffer.Clear();
							}
							roState.SuspendOutputReceive(roProc);
						}
					}
				}
			}
			Logger.Trace_ExitFunction();
		}

    } // class CLeMgmtProcessor


    /// <seealso cref="CMgmtProcessor"/>
    class CLeMountHelpProcessor : CLeMgmtProcessor
    {
        # region member
        
        string m_strLtfsExe = "ltfs.exe";

        string m_strHelpOpt = "-h";

        string m_strAdvHelpOpt = "-a";

        string m_strWorkingDir = "";

        TimeSpan m_voLtfsExeHelpTimeout = new TimeSpan(0, 0, 0, 30);
        
        # endregion

        /// <summary>
        /// Get the configured instance of the processor for the request.
        /// </summary>
        public LtfsMgmtLib.Requests.LE.CLeMountHelpRequest Request {
	        get { return (LtfsMgmtLib.Requests.LE.CLeMountHelpRequest)base.Request; }
        }

		/// <summary>
		/// Each dictionary entry pairs a registry value name with an initial value, and the casts
		/// below rely on each returned value having the same type as its entry. Receivers are
		/// created only for streams whose receive flag is nonzero, so a disabled stream's state
		/// stays null and is passed as null to the static COutputReceivingState helpers in
		/// MainProcess.
		/// </summary>
		public CLeMountHelpProcessor() {
			// prepare values from registry
	        Dictionary<string, object> voInitVals = new Dictionary<string, object>() {
		        { InternalResources.REGVAL_LtfsLeExeReceiveStdout, 1 },
		        { InternalResources.REGVAL_LtfsLeExeReceiveStderr, 1 },
		        { InternalResources.REGVAL_LtfsLeExeStdoutFilterIn, new string[] { } },
		        { InternalResources.REGVAL_LtfsLeExeStderrFilterIn, new string[] { } },
		        { InternalResources.REGVAL_LtfsLeExeStdoutFilterOut, new string[] { } },
		        { InternalResources.REGVAL_LtfsLeExeStderrFilterOut, new string[] { } },
		        { InternalResources.REGVAL_LtfsLeExeStdoutTerminator, new string[] { } },
		        { InternalResources.REGVAL_LtfsLeExeStderrTerminator, new string[] { } },
		        { InternalResources.REGVAL_LtfsLeExeOutputBufferSize, 1 },
		        { InternalResources.REGVAL_LtfsLeExeOutputReceiverTimeout, new TimeSpan(0,0,0,0,-1) },
		        { InternalResources.REGVAL_LtfsLeExe, m_strLtfsExe },
		        { InternalResources.REGVAL_LtfsLeExeHelpOpt, m_strHelpOpt },
		        { InternalResources.REGVAL_LtfsLeExeAdvancedHelpOpt, m_strAdvHelpOpt },
		        { InternalResources.REGVAL_LtfsLeExeHelpTimeout, new TimeSpan(0, 0, 1, 0) },
		        { InternalResources.REGVAL_LtfsLeExeWorkingDirectory, m_strWorkingDir },
	        };
	        var roRegVals = CMisc.GetRegistryValues(voInitVals, InternalResources.REGKEY_LTFS_Main);
			
			if(0!=(int)roRegVals[InternalResources.REGVAL_LtfsLeExeReceiveStdout])
			{
				m_roStdoutState = LtfsMgmtLib.Server.COutputReceivingState.CreateStdoutReceivingState();
		        m_roStdoutState.FilterIn = (string[])roRegVals[InternalResources.REGVAL_LtfsLeExeStdoutFilterIn];
		        m_roStdoutState.FilterOut = (string[])roRegVals[InternalResources.REGVAL_LtfsLeExeStdoutFilterOut];
		        m_roStdoutState.Terminator = (string[])roRegVals[InternalResources.REGVAL_LtfsLeExeStdoutTerminator];
		        m_roStdoutState.OutputReceivedEventHandler = new DataReceivedEventHandler(OnStdoutReceived);
			}
			if(0!=(int)roRegVals[InternalResources.REGVAL_LtfsLeExeReceiveStderr])
			{
		        m_roStderrState = LtfsMgmtLib.Server.COutputReceivingState.CreateStderrReceivingState();
		        m_roStderrState.FilterIn = (string[])roRegVals[InternalResources.REGVAL_LtfsLeExeStderrFilterIn];
		        m_roStderrState.FilterOut = (string[])roRegVals[InternalResources.REGVAL_LtfsLeExeStderrFilterOut];
		        m_roStderrState.Terminator = (string[])roRegVals[InternalResources.REGVAL_LtfsLeExeStderrTerminator];
		        m_roStderrState.OutputReceivedEventHandler = new DataReceivedEventHandler(OnStderrReceived);
			}
	        m_nOutputBufferSize = (int)roRegVals[InternalResources.REGVAL_LtfsLeExeOutputBufferSize];
			m_voOutputReceiverTimeout = (TimeSpan)roRegVals[InternalResources.REGVAL_LtfsLeExeOutputReceiverTimeout];
			m_strLtfsExe = (string)roRegVals[InternalResources.REGVAL_LtfsLeExe];
			m_strHelpOpt = (string)roRegVals[InternalResources.REGVAL_LtfsLeExeHelpOpt];
			m_strAdvHelpOpt = (string)roRegVals[InternalResources.REGVAL_LtfsLeExeAdvancedHelpOpt];
	        // Overwrites the 30 second field initializer; the dictionary entry supplies one
	        // minute.
	        m_voLtfsExeHelpTimeout = (TimeSpan)roRegVals[InternalResources.REGVAL_LtfsLeExeHelpTimeout];
			m_strWorkingDir = (string)roRegVals[InternalResources.REGVAL_LtfsLeExeWorkingDirectory];
		}

        public static CMgmtProcessor Create() {
	        return new CLeMountHelpProcessor();
        }

        /// <summary>
        /// Takes no lock and always succeeds, naming the current requester as owner, so help
        /// requests never wait on one another; ReleaseLock and PreProcess have nothing to undo or
        /// prepare.
        /// </summary>
        protected override Boolean TryLock(out CRequesterID roOwner) {
			Boolean fIsSucceeded = true;
			roOwner = m_roProcessorState.Request.RequesterID;
			return fIsSucceeded;
		}

		protected override void ReleaseLock() {
		}

        protected override void PreProcess() {
		}

        protected override void MainProcess() {
            Logger.Trace_EnterFunction();
			Exception roException = null;
			Process roProcess = new Process();

			// prepare process
			roProcess.StartInfo.Arguments = "";
			// Entries are null for streams whose receiving is disabled.
			COutputReceivingState[] aroOutputReceivingStates = new COutputReceivingState[] { m_roStdoutState, m_roStderrState };

			// execute
			try {
				// prepare command argument
                StringBuilder roArgs = new StringBuilder();
                // With no options the tool gets only the quoted help option, e.g. "-h".
                if (object.ReferenceEquals(Request.OptArgs, null)) {
                    roArgs.AppendFormat("\"{0}\"", m_strHelpOpt);
                }
                else {
                    int nOpt = 0;
                    bool fHasHelpOpt = false;
                    StringBuilder roAttachedArgs = new StringBuilder();
                    string strPrevArg = null;
                    // Empty options are dropped and the rest are quoted and joined with spaces.
                    // The help option goes first unless the non-empty options already include the
                    // help or advanced help option, or -o directly followed by device_list. For
                    // -o, sync_type=time the arguments become "-h" "-o" "sync_type=time"; for -o,
                    // device_list they stay "-o" "device_list".
                    foreach (string strOpt in Request.OptArgs) {
                        if (!string.IsNullOrEmpty(strOpt)) {
                            // Help option/Advanced help option specified
                            if (strOpt.Equals(m_strHelpOpt) ||
                                strOpt.Equals(m_strAdvHelpOpt))
                            {
                                fHasHelpOpt = true;
                            }
                            if (!string.IsNullOrEmpty(strPrevArg) &&
                                strPrevArg.Equals("-o") &&
                                strOpt.Equals("device_list"))
                            {
                                // "device_list" specified for "-o" option
                                fHasHelpOpt = true;
                            }
                            if (0 < nOpt++) {
                                roAttachedArgs.AppendFormat(" ");
                            }
                            roAttachedArgs.Append(QuoteArgument(strOpt));
                            strPrevArg = strOpt;
                        }
                    }
                    // Help option/Advanced help option isn't specified
                    if (!fHasHelpOpt) {
                        roArgs.AppendFormat("\"{0}\"", m_strHelpOpt);
                        // Separates the help option from the first attached option; when there are
                        // no non-empty options nothing follows, so no space is added.
                        if (0 < nOpt) {
                            roArgs.Append(" ");
                        }
                    }
                    roArgs.Append(roAttachedArgs.ToString());
                }
				string strArgs = roArgs.ToString();
				// setup subprocess
				roProcess.StartInfo.FileName = m_strLtfsExe;
				roProcess.StartInfo.Arguments = strArgs;
				roProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				roProcess.StartInfo.WorkingDirectory = m_strWorkingDir;
				roProcess.StartInfo.UseShellExecute = false;
				// Redirection and the handler are set only for streams that need a receiver; shell
				// execution is off above because redirection requires it.
				if(COutputReceivingState.IsReceiverRequired(m_roStdoutState)) {
					roProcess.StartInfo.RedirectStandardOutput = true;
					roProcess.OutputDataReceived += m_roStdoutState.OutputReceivedEventHandler;
				}
				if(COutputReceivingState.IsReceiverRequired(m_roStderrState)) {
					roProcess.StartInfo.RedirectStandardError = true;
					roProcess.ErrorDataReceived += m_roStderrState.OutputReceivedEventHandler;
				}
				// execute subprocess
				Logger.LogMessage(MessageResources.LTFS60020D, "Kick LTFSLE  " + m_strLtfsExe + " " + strArgs);
				Boolean fSucceeded = roProcess.Start();
				if(!fSucceeded) {
					var strFormat = MessageResources.LTFS60033E;
					var strMsg = string.Format(strFormat, strArgs, fSucceeded);
					Logger.LogMessage(strMsg);
					var roCause = CMgmtException.Create(strMsg, 1);
					throw roCause;
				}
				// Receiving begins after Start because asynchronous reads need a running process.
				COutputReceivingState.BeginOutputReceive(m_roStdoutState, roProcess);
				COutputReceivingState.BeginOutputReceive(m_roStderrState, roProcess);
				// One minute gives 60000; a span of -1 ms gives -1, which WaitForExit treats as no
				// limit. The same value later bounds the wait for output termination.
				Int32 nTimeout = Convert.ToInt32(m_voLtfsExeHelpTimeout.TotalMilliseconds);
				// If the tool has not exited when the wait ends, reading ExitCode throws
				// InvalidOperationException, and the catch below reports it as a CMgmtException.
				roProcess.WaitForExit(nTimeout);
				// obtain result code
				Request.HelpExitCode = roProcess.ExitCode;
				// wait output termination
				COutputReceivingState.WaitForOutputTermination(aroOutputReceivingStates, nTimeout);
			}
			catch(Exception roCause) {
				// Every failure, including the start failure thrown above, is logged with the
				// argument text and rethrown as a CMgmtException that wraps the cause; the throw
				// is held until after the catch.
				string strMsg = string.Format(MessageResources.LTFS60033E, roProcess.StartInfo.Arguments, roCause.Message);
				Logger.LogMessage(strMsg);
				roException = CMgmtException.Create(strMsg, roCause, 1);
				try {
					roProcess.Kill();		// a tool that did not end in time does not outlive the request
				}
				catch(Exception) {
					// not started, or ended already
				}
			}
			if (!object.ReferenceEquals(roException, null)) {
				throw roException;
			}
			Logger.Trace_ExitFunction();
		} // method

		/// <summary>
		/// Quotes one argument by the Windows command-line parsing rules. Backslashes are literal
		/// unless they come before a quote, so a run before an embedded quote is doubled plus one
		/// to escape that quote, and a run at the end is doubled so it does not escape the closing
		/// quote. a\"b becomes "a\\\"b" and C:\dir\ becomes "C:\dir\\".
		/// </summary>
		private static string QuoteArgument(string strArg) {
			StringBuilder roQuoted = new StringBuilder();
			int nBackslashes = 0;
			roQuoted.Append('"');
			foreach (char c in strArg) {
				if (c == '\\') {
					nBackslashes++;
				}
				else if (c == '"') {
					roQuoted.Append('\\', nBackslashes * 2 + 1);
					roQuoted.Append('"');
					nBackslashes = 0;
				}
				else {
					roQuoted.Append('\\', nBackslashes);
					roQuoted.Append(c);
					nBackslashes = 0;
				}
			}
			roQuoted.Append('\\', nBackslashes * 2);
			roQuoted.Append('"');
			return roQuoted.ToString();
		}

    } // class
}
