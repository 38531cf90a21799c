/*
 * Supplies a CLogger subclass whose only override names a fixed registry location: the Log key
 * under the LtfsMgr service, value LogGui. Both constructors pass straight to the base class, and
 * one also takes an initial message level.
 */
namespace LtfsMgmtLib.Base
{
    ///********************************************************************
    /// <summary>
    /// ＬＴＦＳマネージャ用のロガー<br/>
    /// RecvProcessor、サーバーはこれ見て初期設定するので、各プロセス内に、ロガーはたかだかひとつ。<br/>
    /// レジストリキーはプロセス毎に違い設定が混じって汚くなるけしかたない<br/>
    /// </summary>
    ///********************************************************************
    public class CMgmtRequestFormLogger : CLogger
    {
        //=========================================
        /// <summary>
        /// コンストラクタ
        /// </summary>
        //=========================================
        public CMgmtRequestFormLogger()
            : base()
        {
        }

        //=========================================
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="eLogLevel">初期ロギングレベル（さっさと取得に行きたくない人向け）</param>
        //=========================================
        public CMgmtRequestFormLogger(EMessageLevel eLogLevel)
            : base(eLogLevel)
        { 
        }        
        #region オーバーライド

        /// <summary>
        /// Returns the key path and value name through out parameters, and the return value reports
        /// success.
        /// </summary>
        public override bool GetComponentUniqueRegistryName(out string strKeyName, out string strValueName)
        {
            // Nothing changes this flag, so the method always returns true.
            bool flgRet = true;
            // The path starts with the full hive name and has escaped backslashes.
            strKeyName = "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\services\\LtfsMgr\\Log";
			strValueName = "LogGui";
            return flgRet;
        }
        #endregion
    }
}
