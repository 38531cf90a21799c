/*
 * Unformat request with unformat options, an argument string and a result list, all serialized.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LtfsMgmtLib.Requests
{
    [DataContract]
    public class CUnformatRequest : CMgmtRequest
    {
        public CUnformatOptions UnformatOptions
        {
            get
            {
                return m_roUnformatOptions;
            }
            set
            {
                m_roUnformatOptions = value;
            }
        }

        [DataMember]
        public List<string> ResultList { get; set; }

        [DataMember]
        public string FormatArg { get; set; }

        /// <summary>
        /// Starts with a fresh options object, so UnformatOptions is non-null on a new request;
        /// ResultList starts null.
        /// </summary>
        [DataMember]
        private CUnformatOptions m_roUnformatOptions = new CUnformatOptions();
    }
}
