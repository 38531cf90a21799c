/*
 * Carries one request through an asynchronous server exchange as an IAsyncResult, holding the
 * request inside a CMgmtRequestState together with two auto-reset events. The constructor stores
 * the request, the callback, an optional value and a flag that decides whether the signalling side
 * must also wait for processing. A waiting thread blocks on AsyncWaitHandle, which is the receive
 * event. The other side calls SetReceivedAndWaitToProcess, which either just signals that event or
 * signals it and then blocks until SetProcessed signals the process event. CompletedSynchronously
 * is fixed at false, and IsCompleted changes only through its internal setter.
 */
using System;
using System.Threading;

namespace LtfsMgmtLib.Requests
{
    ///********************************************************************
    /// <summary>
    /// WCFが行う非同期操作を表す定義。 <br/>
    /// 開始メソッドが IAsyncResult を戻す。<br/>
    /// 開始メソッドは引数の CMgmtRequest を CMgmtRequestState に詰め IAsyncResult に格納する。<br/>
    /// サーバーはこのCMgmtRequestStateを完了処理の引数で受け、サーバー側コールバックにて終了メソッドを呼ぶ。<br/>
    /// 終了メソッドは IAsyncResult の AsyncState から CMgmtRequestState を取得し その request を処理する。<br/>
    /// 端末は SetWaitHandle された後 IAsyncResult の AsyncWaitHandle で待っているメソッドを終了する。<br/>
    /// </summary>
    ///********************************************************************
    public class CMgmtAsyncResult : IAsyncResult
    {
        #region メンバ変数
        //=========================================
        /// <summary>
        /// 非同期結果完了フラグ
        /// </summary>
        //=========================================
        protected bool m_isCompleted;
        
        //=========================================
        /// <summary>
        /// 処理終了待ち有りのフラグ
        /// </summary>
        //=========================================
        protected bool m_flgWaitToProcess;

        //=========================================
        /// <summary>
        /// 完了処理のコールバック
        /// </summary>
        //=========================================
        protected AsyncCallback m_dlgCallBack;

        //=========================================
        /// <summary>
        /// リクエストなしの操作で参照したい値があったら使う
        /// </summary>
        //=========================================
        protected object m_roOptionalState;
        
        //=========================================
        /// <summary>
        /// 受取完了を待つハンドル
        /// </summary>
        //=========================================
        protected EventWaitHandle m_roWaitToReceive = new EventWaitHandle(false, EventResetMode.AutoReset);
        
        //=========================================
        /// <summary>
        /// 処理終了を待つハンドル
        /// </summary>
        //=========================================
        protected EventWaitHandle m_roWaitToProcess = new EventWaitHandle(false, EventResetMode.AutoReset);

        //=========================================
        /// <summary>
        /// 共有状態
        /// </summary>
        //=========================================
        protected CMgmtRequestState m_roRequestState = new CMgmtRequestState();
        #endregion

        //=========================================
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="roReq">リクエストパラメータ。AsyncStateからサーバーコールバックで取得して使うためCMgmtRequestStateに格納</param>
        /// <param name="dlgCallBack">完了処理のコールバック</param>
        /// <param name="roOptionalState">リクエストなしの操作で参照したい値</param>
        /// <param name="flgWaitToProcess">処理終了待ち有りのフラグ</param>
        //=========================================
        public CMgmtAsyncResult(CMgmtRequest roReq, AsyncCallback dlgCallBack, object roOptionalState = null, bool flgWaitToProcess = false)
        {
            // The request goes into the shared state object rather than into its own field, so
            // code that holds only the IAsyncResult can reach it through AsyncState or
            // RequestState.
            m_roRequestState.PostedRequest = roReq;
            m_dlgCallBack   = dlgCallBack;
            m_roOptionalState = roOptionalState;
            // When true, SetReceivedAndWaitToProcess blocks its caller until SetProcessed is
            // called; when false, it only signals the receive event.
            m_flgWaitToProcess = flgWaitToProcess;
        }

        #region プロパティ

        #region プロパティ(IAsyncResult)

        //=========================================
        /// <summary>
        /// CMgmtRequestState（リクエストとか）
        /// </summary>
        //=========================================
        public Object AsyncState
        {
            get 
            {
                // Returns the request state object, not the optional value passed to the
                // constructor; that value is exposed separately through OptionalState.
                return m_roRequestState;
            }
        }

        //=========================================
        /// <summary>
        /// CMgmtAsyncResult の終了を待機しよう
        /// ★★サーバーコールバックから呼んでは絶対ダメ！
        /// </summary>
        //=========================================
        public System.Threading.WaitHandle AsyncWaitHandle
        {
            get 
            {
                // The receive event is auto-reset, so each Set releases one waiter and the event
                // drops back to unsignaled; a second wait on this handle blocks until another
                // signal arrives.
                return m_roWaitToReceive;
            }
        }

        //=========================================
        /// <summary>
        /// サーバーコールバック終了時にtrue。ポーリングの場合は操作中に定期的に見る。
        /// </summary>
        //=========================================
        public bool IsCompleted
        {
            get 
            {
                return m_isCompleted;
            }
            internal set 
            {
                // Nothing in this class sets the flag, so it stays false until code with internal
                // access sets it.
                m_isCompleted = value;
            }
        }

        //=========================================
        /// <summary>
        /// つねに false で返す
        /// </summary>
        //=========================================
        public bool CompletedSynchronously
        {
            get 
            {
                // Fixed at false whatever the timing, so a caller following the IAsyncResult
                // pattern cannot skip the wait or callback on this basis.
                return false;
            }
        }
        #endregion

        #region プロパティ(サーバー)

        //=========================================
        /// <summary>
        /// サーバーコールバック（処理＋送信）
        /// </summary>
        //=========================================
        public System.AsyncCallback CallBack
        {
            get 
            {
                // Returns the callback exactly as given to the constructor; this class never
                // invokes it.
                return m_dlgCallBack;
            }
        }
        
        //=========================================
        /// <summary>
        /// サーバーコールバック用リクエスト一式
        /// </summary>
        //=========================================
        public CMgmtRequestState RequestState
        {
            get 
            {
                return m_roRequestState;
            }
        }
        
        //=========================================
        /// <summary>
        /// リクエストなしの操作で参照したい値
        /// </summary>
        //=========================================
        public Object OptionalState
        {
            get 
            {
                return m_roOptionalState;
            }
        }
        #endregion
        #endregion

        #region Public 操作メソッド
        //=========================================
        /// <summary>
        /// 送信結果取得待ちイベントスレッドに、取得できたよ教えてあげる。
        /// </summary>
        /// <returns>true ハンドル取得成功</returns>
        //=========================================
        internal bool SetWaitHandle()
        {
            // On an auto-reset event, a second Set before any waiter wakes does not queue a second
            // release.
            return this.m_roWaitToReceive.Set();
        }

        /// <summary>
        /// 送信結果取得待ちイベントスレッドに、取得できたよ教えてあげる。そのあと、処理できたよ教えて来るまで待つ。
        /// </summary>
        /// <returns>true 処理待ち正常終了</returns>
        public bool SetReceivedAndWaitToProcess()
        {
            bool flgRet = false;

            if (this.m_flgWaitToProcess)
            {
                // Clearing the process event first discards any earlier SetProcessed that is still
                // pending; otherwise SignalAndWait could return at once without waiting for the
                // current processing.
                this.ResetProcessed();

                // SignalAndWait signals the receive event and starts waiting on the process event
                // in one operation, so the woken thread cannot call SetProcessed before this
                // thread is waiting; it waits without a timeout, and true means the process event
                // was signaled.
                flgRet = WaitHandle.SignalAndWait(this.m_roWaitToReceive, this.m_roWaitToProcess);
            }
            else
            {
                // Without the wait flag this does the same as SetWaitHandle and returns
                // immediately.
                flgRet = SetWaitHandle();
            }

            return flgRet;
        }

        //=========================================
        /// <summary>
        /// 処理が終わったことを、待ってるスレッドに教えてあげる。
        /// </summary>
        /// <returns>true 終了を正常に合図できた</returns>
        //=========================================
        public bool SetProcessed()
        {
            // Releases the thread blocked in SetReceivedAndWaitToProcess; if no thread is waiting,
            // the event stays signaled until one waits or ResetProcessed clears it.
            return this.m_roWaitToProcess.Set();
        }

        //=========================================
        /// <summary>
        /// WaitToProcess の状態を初期化する
        /// </summary>
        /// <returns>true 初期化正常</returns>
        //=========================================
        public bool ResetProcessed()
        {
            // Called by SetReceivedAndWaitToProcess before it waits, so a stale signal cannot end
            // that wait early.
            return this.m_roWaitToProcess.Reset();
        }
        #endregion
    }
}
