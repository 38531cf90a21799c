/*
 * Carries an exception from the management service back to the requester inside a request. It
 * keeps the message, whose leading LTFS code becomes the client's exit code, and the exception's
 * Data values as text; ConvertToException rebuilds an exception with both on the client side.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LtfsMgmtLib.Exceptions
{
    [DataContract]
    public class CMgmtFault
    {
        [DataMember]
        private string m_strMessage;
        [DataMember]
        private Dictionary<string, string> m_roDictData = new Dictionary<string, string>();

        public CMgmtFault(Exception roExc)
        {
            m_strMessage = roExc.Message;
            foreach (DictionaryEntry roEntry in roExc.Data)
            {
                m_roDictData[roEntry.Key.ToString()] = Convert.ToString(roEntry.Value);
            }
        }

        /// <summary>
        /// Exception with the message and Data of the exception this fault was made from.
        /// </summary>
        public CMgmtException ConvertToException()
        {
            CMgmtException roExc = new CMgmtException(m_strMessage);
            roExc.InnerFault = this;
            foreach (KeyValuePair<string, string> roPair in m_roDictData)
            {
                roExc.Data[roPair.Key] = roPair.Value;
            }
            return roExc;
        }
    }
}
