/*
 * Carries the argument and outcome of a Check run as a data contract: the argument string, the
 * output lines, the resulting media status and the run's date string, all serialized as data
 * members.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LtfsMgmtLib.Base;

namespace LtfsMgmtLib.Requests
{
    /// <summary>Check を実行するリクエスト情報です。</summary>
    [DataContract]
    public class CCheckRequest : CMgmtRequest
    {
#region        Plot
        /// <summary>
        /// Output lines of the check, one entry per line, kept in the order they were added.
        /// </summary>
        [DataMember]
        public List<String> ResultList { get; set; }
        /// <summary>Check 実行呼び出し時に指定するパラメータ情報です。</summary>
        [DataMember]
        public String CheckArg { get; set; }
        /// <summary>メディアの状態です。</summary>
        [DataMember]
        public ECheckStatus CheckStatus { get; set; }
        /// <summary>Check 実行日時です。</summary>
        [DataMember]
        public String CheckTimeStamp { get; set; }
#endregion        Plot
    }
}
