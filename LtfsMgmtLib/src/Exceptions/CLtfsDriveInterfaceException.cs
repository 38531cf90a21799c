/*
 * Builds exceptions for failed calls to the storage device's management interface (the [WMI] tag
 * in the summaries). Besides the usual exception constructors, three static Create factories build
 * the message from the MessageResources.LTFS60201E format. Its first slot gets the calling
 * method's name, read from the call stack, and its second gets a result code or an inner
 * exception's message. Each factory then attaches stack-frame data, plus either device information
 * or a SCSI address, through base-class setters. It returns the exception without throwing it, so
 * the caller decides where to throw.
 */
using LtfsMgmtLib.Base;
using LtfsMgmtRes.Properties;
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace LtfsMgmtLib.Exceptions
{
    /// <summary>
    /// [WMI] ストレージデバイスに共通するインタフェースでエラーが発生しました。
    /// </summary>
    public class CLtfsDriveInterfaceException : CMgmtException
    {
        /// <summary>
        /// Codes the callers pass in the frame-skip slot of Create; UNKNOWN_ERROR keeps the
        /// default, so the message names the calling method.
        /// </summary>
        public static class CodeId
        {
            public const int UNKNOWN_ERROR = 1;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CLtfsDriveInterfaceException()
            : base()
        {
        }

        /// <summary>
        /// メッセージを指定してコンストラクタを初期化します。
        /// </summary>
        /// <param name="strMsg">
        /// エラーの詳細を説明するメッセージ。
        /// </param>
        public CLtfsDriveInterfaceException(string strMsg)
            : base(strMsg)
        {
        }

        /// <summary>
        /// シリアル化したオブジェクトデータを保持するために必要な情報と、
        /// コンテキスト情報を使用して、クラスの新しいインスタンスを初期化するコンストラクタを定義します。
        /// </summary>
        /// <param name="info">
        /// スローされている例外に関するシリアル化済みのオブジェクト データを保持している
        /// System.Runtime.Serialization.SerializationInfo。
        /// </param>
        /// <param name="context">
        /// 転送元または転送先に関するコンテキスト情報を含む System.Runtime.Serialization.StreamingContext。
        /// </param>
        protected CLtfsDriveInterfaceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// メッセージと、この例外の原因となった内部例外への参照を指定して
        /// クラスの新しいインスタンスを初期化するコンストラクタを定義します。
        /// </summary>
        /// <param name="strMsg">
        /// エラーの詳細を説明するメッセージ。
        /// </param>
        /// <param name="roInner">
        /// 現在の例外の原因となる例外。
        /// innerException パラメータが null 参照 ([Visual Basic では] Nothing) でない場合、現在の例外は、
        /// 内部例外を処理する catch ブロック内で raise されます。
        /// </param>
        public CLtfsDriveInterfaceException(string strMsg, Exception roInner)
            : base(strMsg, roInner)
        {
        }

        /// <summary>
        /// [WMI] インスタンスを取得します。
        /// </summary>
        /// <param name="roDevInf">デバイス情報。</param>
        /// <param name="roReturnCode">終了コード。</param>
        /// <returns>インスタンス。</returns>
        public static CLtfsDriveInterfaceException Create(
            CLtfsDeviceInfo roDevInf, object roReturnCode, int nSkipStackFrame = 1)
        {
            // StackFrame indexes count from this Create method as frame 0, so the default of 1
            // picks its direct caller, and a helper that calls Create for another method passes 2
            // to name that method. An index past the stack depth makes GetMethod return null, and
            // the Name lookup below then throws.
            StackFrame roStackFrame = new StackFrame(nSkipStackFrame, true);
            // The message gets the caller's method name and the result code's string form;
            // roReturnCode must not be null, because ToString is called on it directly.
            CLtfsDriveInterfaceException roExc = new CLtfsDriveInterfaceException(
                string.Format(MessageResources.LTFS60201E,
                              roStackFrame.GetMethod().Name,
                              roReturnCode.ToString()));
            // Both setters run before returning, so the caller receives the exception with its
            // stack and device data already attached.
            roExc.SetDataByStackFrame(nSkipStackFrame + 1);
            roExc.SetDataByDeviceInfo(roDevInf);
            return roExc;
        }

        /// <summary>
        /// [WMI] インスタンスを取得します。
        /// </summary>
        /// <param name="roDevInf">デバイス情報。</param>
        /// <param name="roInnerExc">内部例外。</param>
        /// <returns>インスタンス。</returns>
        public static CLtfsDriveInterfaceException Create(
            CLtfsDeviceInfo roDevInf, Exception roInnerExc, int nSkipStackFrame = 1)
        {
            StackFrame roStackFrame = new StackFrame(nSkipStackFrame, true);
            // Works like the return-code overload, except that the second format slot takes the
            // inner exception's message and the inner exception is kept as the cause; roInnerExc
            // must not be null.
            CLtfsDriveInterfaceException roExc = new CLtfsDriveInterfaceException(
                string.Format(MessageResources.LTFS60201E,
                              roStackFrame.GetMethod().Name,
                              roInnerExc.Message),
                roInnerExc);
            roExc.SetDataByStackFrame(nSkipStackFrame + 1);
            roExc.SetDataByDeviceInfo(roDevInf);
            return roExc;
        }

        /// <summary>
        /// [WMI] インスタンスを取得します。
        /// </summary>
        /// <param name="strScsiAddress">SCSI アドレス。</param>
        /// <param name="roInnerExc">内部例外。</param>
        /// <returns>インスタンス。</returns>
        public static CLtfsDriveInterfaceException Create(
            string strScsiAddress, Exception roInnerExc, int nSkipStackFrame = 1)
        {
            // Used when the device is identified only by a SCSI address rather than a device-info
            // object; the message is built exactly as in the inner-exception overload above.
            StackFrame roStackFrame = new StackFrame(nSkipStackFrame, true);
            CLtfsDriveInterfaceException roExc = new CLtfsDriveInterfaceException(
                string.Format(MessageResources.LTFS60201E,
                              roStackFrame.GetMethod().Name,
                              roInnerExc.Message),
                roInnerExc);
            roExc.SetDataByStackFrame(nSkipStackFrame + 1);
            // Here the address, not device information, is the identifying data attached to the
            // exception.
            roExc.SetDataByScsiAddress(strScsiAddress);
            return roExc;
        }
    }
}
