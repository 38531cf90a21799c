/*
 * Format request with options, an argument string and a result list, all serialized.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LtfsMgmtLib.Requests
{
    [DataContract]
    public class CFormatRequest : CMgmtRequest
    {
        public CFormatOptions FormatOptions{
            get{
                return m_roFormatOptions;
            }
            set{
                m_roFormatOptions = value;
            }
        }

        [DataMember]
        public List<string> ResultList { get; set; }

        [DataMember]
        public string FormatArg { get; set; }

        /// <summary>
        /// Initialized here so FormatOptions is non-null on a newly constructed request; ResultList
        /// has no initializer.
        /// </summary>
        [DataMember]
        private CFormatOptions m_roFormatOptions = new CFormatOptions();
    }
}
