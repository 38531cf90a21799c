/*
 * Builds the exception raised when a tape cannot be ejected because the device is still using it.
 * The Create factory picks one of two resource messages, depending on whether an operation name
 * was given. It then attaches stack-frame and device data through base-class setters and returns
 * the exception for the caller to throw.
 */
using LtfsMgmtLib.Base;
using LtfsMgmtRes.Properties;
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace LtfsMgmtLib.Exceptions
{
    /// <summary>
    /// デバイスで使用中のためメディアを排出できませんでした。
    /// </summary>
    public class CMediumInUseException : CMgmtException
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CMediumInUseException()
            : base()
        {
        }

        /// <summary>
        /// メッセージを指定してコンストラクタを初期化します。
        /// </summary>
        /// <param name="strMsg">
        /// エラーの詳細を説明するメッセージ。
        /// </param>
        public CMediumInUseException(string strMsg)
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
        protected CMediumInUseException(SerializationInfo info, StreamingContext context)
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
        public CMediumInUseException(string strMsg, Exception roInner)
            : base(strMsg, roInner)
        {
        }

        /// <summary>
        /// [WMI] インスタンスを取得します。
        /// </summary>
        /// <param name="roDevInf">デバイス情報。</param>
        /// <param name="strOperation">動作名。</param>
        /// <param name="nSkipStackFrame">無視するスタック フレーム。</param>
        /// <returns>インスタンス。</returns>
        public static CMediumInUseException Create(
            CLtfsDeviceInfo roDevInf, string strOperation, int nSkipStackFrame = 1)
        {
            StackFrame roStackFrame = new StackFrame(nSkipStackFrame, true);
            string     strMsg;
            // A null or empty operation name falls back to the generic message. For example,
            // strOperation "" yields LTFS60229E, while a non-empty name yields LTFS60230E filled
            // with that name and the drive letter.
            if ((null != strOperation) && (0 < strOperation.Length))
            {
                // Only this branch reads roDevInf.DriveLetter, so roDevInf must be non-null
                // whenever an operation name is supplied.
                strMsg = string.Format(MessageResources.LTFS60230E,
                                       strOperation,
                                       roDevInf.DriveLetter);
            }
            else
            {
                strMsg = MessageResources.LTFS60229E;
            }
            CMediumInUseException roExc =
                new CMediumInUseException(strMsg);
            // Stack and device data are attached in both branches before returning, and roDevInf
            // is passed on here even when the generic message was chosen.
            roExc.SetDataByStackFrame(nSkipStackFrame + 1);
            roExc.SetDataByDeviceInfo(roDevInf);
            return roExc;
        }
    }
}
