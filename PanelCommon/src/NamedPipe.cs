/*
 * Wraps one Win32 named pipe handle, used either as a single-instance message-mode server that
 * blocks until a peer connects, or as a client that opens an existing pipe and switches it to
 * message reads. A NamedPipe is built with the pipe name. CreateServer or OpenClient then stores
 * the handle in hPipe, which SendMessage and Close use, so one of those two must succeed before
 * sending. Every failure is logged through LogReport with a numeric code, the pipe name and
 * readable text, and the method returns false instead of throwing.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using PanelCommon.Properties;

namespace PanelCommon
{
    public class NamedPipe {
        /*Win32API マジックナンバー*/
        private const uint PIPE_ACCESS_DUPLEX = 0x00000003;     //パイプが双方向=>送信と受信ができることを意味する
        /// <summary>
        /// Each write reaches the peer as one whole message rather than as a byte stream; paired
        /// with PIPE_READMODE_MESSAGE, reads keep those message boundaries.
        /// </summary>
        private const uint PIPE_TYPE_MESSAGE = 0x00000004;      //メッセージタイプパイプ
        private const uint PIPE_READMODE_MESSAGE = 0x00000002;  //メッセージモード読込み
        private const uint PIPE_WAIT = 0x00000000;              //ブロックモード
        /// <summary>
        /// CreateNamedPipe and CreateFile return this all-bits-set handle on failure, and the code
        /// compares it against the handle's 32-bit value.
        /// </summary>
        private const int INVALID_HANDLE_VALUE = -1;            //パイプ生成失敗時値
        /// <summary>
        /// Win32 error 231 means every instance of the pipe is in use; OpenClient waits and retries
        /// only on this code.
        /// </summary>
        public const int ERROR_PIPE_BUSY = 0x000000E7;          //パイプが通信中により作成待ち
        /// <summary>
        /// Win32 error 535: a client opened the pipe between CreateNamedPipe and ConnectNamedPipe,
        /// so the pipe is connected although ConnectNamedPipe returns false.
        /// </summary>
        private const int ERROR_PIPE_CONNECTED = 0x00000217;

        /*パイプの生成指定(server)*/
        [DllImport("kernel32", EntryPoint="CreateNamedPipe", SetLastError = true)]
        private static extern IntPtr CreateNamedPipe(
            string lpName,  // パイプ名
            uint dwOpenMode,    // アクセスモード
            uint dwPipeMode,        // パイプのタイプ
            uint nMaxInstances,     // 作成するパイプの最大数
            uint nOutBufferSize,    // アウトバウンドバッファのバイト数
            uint nInBufferSize,     // インバウンドバッファのバイト数
            uint nDefaultTimeOut,   // タイムアウト値 
            IntPtr lpSecurityAttributes // セキュリティ記述子
        );
    
        /*クライアントからのパイプ接続待ち(server)*/
        [DllImport("kernel32", EntryPoint="ConnectNamedPipe", SetLastError = true)]
        private static extern bool ConnectNamedPipe(
            IntPtr hNamedPipe,  // パイプのサーバー側ハンドル
            IntPtr lpOverlapped // 重複構造体
        );

        /*Clientからの接続待機確認(client)*/
        [DllImport("kernel32.dll", EntryPoint = "WaitNamedPipe", SetLastError = true)]
        public static extern bool WaitNamedPipe(
            string lpNamedPipeName, // 事前確認するパイプの名前
            uint nTimeOut           // 確認するタイムアウトの時間
        );

        /*名前付きパイプの状態設定*/
        [DllImport("kernel32.dll", EntryPoint = "SetNamedPipeHandleState", SetLastError = true)]
        public static extern bool SetNamedPipeHandleState(
            IntPtr hNamedPipe,         // 名前付きパイプのハンドル
            ref uint lpMode,           // 名前付きパイプのパイプ情報
            IntPtr lpMaxCollectionCount, // 収集できる最大バイト数
            IntPtr lpCollectDataTimeout  // 情報収集最大待機時間
        );

        /*ファイルからの読込み(Server/Client)*/
        [DllImport("kernel32.dll", EntryPoint = "ReadFile", SetLastError = true)]
        public static extern unsafe bool ReadFile(
            IntPtr hFile,                   // 読込みファイルのハンドル
            void* lpBuffer,                 // 読込みバッファ
            uint nNumberOfBytesToRead,      // 読込むデータのバイト数
            uint* lpNumberOfBytesRead,      // 読込まれたデータのバイト数
            int lpOverlapped               // オーバーラップ構造体
        );

        /* オブジェクトのクローズ */
        [DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
        public static extern bool CloseHandle(
            IntPtr hObject              // クローズするオブジェクトのハンドル
        );

        /// <summary>
        /// OpenClient uses this to open the client end of an already created pipe by name; the
        /// enums below supply its flag arguments.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CreateFile", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr CreateFile(
            string lpFileName,
            DesiredAccess dwDesiredAccess,
            SharedMode dwShareMode,
            int lpSecurityAttributes,
            CreationDeisposition dwCreationDisposition,
            FlagsAndAttributes dwFlagsAndAttributes,
            IntPtr hTemplateFile);

        /*パイプバッファのフラッシュ*/
        [DllImport("kernel32.dll", EntryPoint = "FlushFileBuffers", SetLastError = true)]
        public static extern bool FlushFileBuffers(
            IntPtr hNamePipe            // 書込み済みのパイプハンドル
        );

        /*パイプにデータ書込み*/
        [DllImport("kernel32.dll", EntryPoint = "WriteFile", SetLastError = true)]
        public static extern bool WriteFile(
            IntPtr hFile,           // 書込み先のハンドル
            byte[] lpBuffer,        // 書込み用バッファ
            uint nNumberOfBytesToWrite,             // 書込みデータバイト数
            out uint lpNumberOfBytesWritten,        // 書込まれたデータバイト数
            [In] ref System.Threading.NativeOverlapped lpOverlapped // オーバーラップ構造体
        );

        /* win32エラーコードから文字列取得 */
        [DllImport("kernel32.dll", EntryPoint = "FormatMessage")]
        private static extern uint FormatMessage(
            uint dwFlags,                // change Action options  
            IntPtr lpSource,             // soruce type   
            uint dwMessageId,            // error message ID   
            uint dwlanguageId,           // language ID   
            System.Text.StringBuilder lpBuffer,  // error message text buffer   
            int nSize,                   // min size of buffer  
            IntPtr Arguments             // string insert data    
        );
        /// <summary>
        /// Makes FormatMessage look the code up in the system message table; language 0 lets the
        /// system choose the language.
        /// </summary>
        private const uint FORMAT_MESSAGE_FROM_SYSTEM = 4096;

        [DllImport("advapi32.dll", EntryPoint = "ImpersonateAnonymousToken")]
        private static extern bool ImpersonateAnonymousToken(IntPtr ThreadHandle);

        [DllImport("kernel32.dll", EntryPoint = "GetCurrentThread")]
        private static extern IntPtr GetCurrentThread();

        #region defines

        /// <summary>
        /// Values mirror the Win32 flags and are ORed together when passed to CreateFile.
        /// </summary>
        public enum DesiredAccess : uint
        {
            GENERIC_READ = 0x80000000,
            GENERIC_WRITE = 0x40000000,
            GENERIC_EXECUTE = 0x02000000,
        }

        public enum SharedMode : uint
        {
            FILE_SHARED_READ = 0x00000001,
            FILE_SHARED_WRITE = 0x00000002,
            FILE_SHARED_DELETE = 0x00000004,
        }

        public enum CreationDeisposition : uint
        {
            CREATE_NEW = 1,
            CREATE_ALWAYS = 2,
            OPEN_EXISTING = 3,
            OPEN_ALWAYS = 4,
            TRUNCATE_EXISTING = 5,
        }

        public enum FlagsAndAttributes : uint
        {
            FILE_ATTRIBUTE_ARCHIVE = 0x20,
            FILE_ATTRIBUTE_NORMAL = 0x80,
        }

        #endregion

        /* メンバ変数 */
        private String name;    //パイプ名
        /// <summary>
        /// Zero until CreateServer or OpenClient stores a handle; Close acts only when it is
        /// nonzero.
        /// </summary>
        private IntPtr hPipe;   //パイプへのハンドル

        /* win32エラーコードから文字列取得 */
        public static string FormatMessage(int errCode)
        {
            // The capacity is passed as nSize, so the API never writes more than 255 characters
            // into this buffer.
            System.Text.StringBuilder msgText = new System.Text.StringBuilder(255);
            // The return value is ignored, so for a code with no system text the buffer stays
            // empty and the result is only the bracketed code.
            FormatMessage(FORMAT_MESSAGE_FROM_SYSTEM, IntPtr.Zero, (uint)errCode, 0, msgText, msgText.Capacity, IntPtr.Zero);

            System.Text.StringBuilder str = new System.Text.StringBuilder();
            // For example, code 231 yields "[231] " followed by the system's text for a busy pipe.
            str.AppendFormat("[{0}] {1}", errCode, msgText.ToString());

            return str.ToString();
        }

        /// <summary>
        /// Only records the name; no handle exists until CreateServer or OpenClient runs.
        /// </summary>
        public NamedPipe(String _name)/*コンストラクタ*/
        {
            this.name = _name;
            this.hPipe = IntPtr.Zero;
        }

        /*サーバーとしてのパイプを作成*/
        public Boolean CreateServer(){
            // Duplex, message type with message reads, blocking mode, and at most one instance, so
            // a second server with the same name fails here while the first exists. Zero buffer
            // sizes and timeout leave those to system defaults, and the default security
            // descriptor is used.
            IntPtr hNewPipe = CreateNamedPipe(name,
                PIPE_ACCESS_DUPLEX,
                PIPE_TYPE_MESSAGE | PIPE_READMODE_MESSAGE | PIPE_WAIT,
                1,
                0,
                0,
                0,
                IntPtr.Zero);

            // On failure hPipe keeps its previous value, and the last Win32 error is turned into
            // text for the log.
            if(hNewPipe.ToInt32() == INVALID_HANDLE_VALUE){
                LogReport.Send(60110, name, FormatMessage(Marshal.GetLastWin32Error()));
                return false;
            }
            // Stored before the connect wait, so Close can still release the handle if connecting
            // fails.
            this.hPipe = hNewPipe;
    
            // Blocks the calling thread until a client opens the pipe, because the handle uses
            // PIPE_WAIT and no overlapped structure is passed.
            if (!ConnectNamedPipe(hPipe, IntPtr.Zero) && Marshal.GetLastWin32Error() != ERROR_PIPE_CONNECTED)
            {
                LogReport.Send(60111, name, FormatMessage(Marshal.GetLastWin32Error()));
                return false;
            }
            return true;

        }

        /*クライアントとしてパイプを作成*/
        public Boolean OpenClient(){

            // Any exception raised inside, for example from the native calls, is logged under
            // 60112 with its message and becomes a false return.
            try
            {

                /*パイプオープンチェック*/
                while (true)
                {
                    // Read/write access with OPEN_EXISTING: this only attaches to a pipe a server
                    // has already created and never creates one.
                    this.hPipe = CreateFile(name,
                        DesiredAccess.GENERIC_READ | DesiredAccess.GENERIC_WRITE,
                        SharedMode.FILE_SHARED_READ | SharedMode.FILE_SHARED_WRITE,
                        0,
                        CreationDeisposition.OPEN_EXISTING,
                        FlagsAndAttributes.FILE_ATTRIBUTE_NORMAL, IntPtr.Zero);

                    // Ｐｉｐｅが生成できなければ終了
                    if (this.hPipe.ToInt32() == INVALID_HANDLE_VALUE)
                    {
                        // Any error other than a busy pipe, such as no server having created the
                        // pipe yet, ends the attempt at once.
                        int err = Marshal.GetLastWin32Error();
                        if( err != ERROR_PIPE_BUSY ){
                            LogReport.Send(60112, name, FormatMessage(err));
                            return false;
                        }
                    }
                    else
                    {
                        // A valid handle leaves the loop, so the wait below is reached only on
                        // ERROR_PIPE_BUSY.
                        break;
                    }
                    // Waits up to 10000 ms for an instance to free up, then loops back to
                    // CreateFile; a timeout or error gives up with the busy message. The loop
                    // repeats for as long as each wait succeeds but the open still finds the pipe
                    // busy.
                    if (!WaitNamedPipe(name, 10000))
                    {
                        LogReport.Send(60112, name, Resources.NamedPipe_OpenClient_1);
                        return false;
                    }
                }

                //パイプの接続モードを メッセージ読み込みモード に設定
                uint pipeMode = PIPE_READMODE_MESSAGE;
                // A client handle starts in byte-read mode, so this switches reads to message mode
                // to match the server's message pipe.
                if (!SetNamedPipeHandleState(hPipe, ref pipeMode, IntPtr.Zero, IntPtr.Zero))
                {
                    LogReport.Send(60113, name, FormatMessage(Marshal.GetLastWin32Error()));
                    return false;
                }

            }catch(Exception e){
                LogReport.Send(60112, name, e.Message);
                return false;
            }

            return true;

        }

        /*サーバーがパイプを作成するまで最大 nTimeout 秒待ってクライアントとして接続*/
        public Boolean OpenClient(int nTimeout)
        {
            // WaitNamedPipe fails at once while no server has created the pipe yet, so the check
            // is repeated until the server appears or the time is up.
            DateTime dtLimit = DateTime.Now.AddSeconds(nTimeout);
            while (!IsAvailable(name))
            {
                if (dtLimit <= DateTime.Now)
                {
                    LogReport.Send(60112, name, FormatMessage(Marshal.GetLastWin32Error()));
                    return false;
                }
                Thread.Sleep(100);
            }
            return OpenClient();
        }

        /*パイプが接続を受け付けるか確認*/
        public static Boolean IsAvailable(String _name)
        {
            return WaitNamedPipe(_name, 1);
        }

        //メッセージ送信
        public Boolean SendMessage(byte[] buffer,int WriteSize)
        {

            /*メッセージを送信*/
            uint cbWritten;
            try
            {
                // A zeroed structure only fills the ref parameter; neither end opens the handle
                // with overlapped flags, so the write completes synchronously.
                NativeOverlapped ovl = new NativeOverlapped();
                // Writes the first WriteSize bytes of buffer, so WriteSize must be between 0 and
                // buffer.Length.
                if ( ! WriteFile(hPipe, buffer, (uint)WriteSize, out cbWritten, ref ovl))
                {
                    LogReport.Send(60116, name, FormatMessage(Marshal.GetLastWin32Error()));
                    return false;
                }
                // On a pipe this waits until the peer has read all written data, so SendMessage
                // returns only after the message is consumed or the pipe breaks.
                FlushFileBuffers(hPipe);

            }
            catch (Exception e)
            {
                LogReport.Send(60116, name, e.Message);
                return false;
            }

            return true;
        }

        //メッセージ受信
        public unsafe Boolean ReceiveMessage(ref byte[] buffer, int ReadSize)
        {

            /*メッセージを受信*/
            uint cbRead;
            try
            {
                fixed (byte* pBuffer = buffer)
                {
                    if ( ! ReadFile(hPipe, pBuffer, (uint)ReadSize, &cbRead, 0))
                    {
                        LogReport.Send(60114, name, FormatMessage(Marshal.GetLastWin32Error()));
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                LogReport.Send(60114, name, e.Message);
                return false;
            }

            return true;
        }

        //クローズ
        public void Close()
        {
            // Skips the call when neither CreateServer nor OpenClient ever stored a handle.
            if (this.hPipe != IntPtr.Zero)
            {
                CloseHandle(this.hPipe);
            }
        }

        delegate void AppendTextBoxDelegate(string text);
    }
}
