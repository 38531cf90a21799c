/*
 * Extends the process-unique ID with the machine and user names of the running account, captured
 * once in the default constructor and serialized through the private fields. The comparer
 * delegates to the inherited Equals and GetHashCode, so two IDs match on their process and
 * sequence numbers alone, whatever their names.
 */
using System;
using System.Collections.Generic;

using System.Runtime.Serialization;

namespace LtfsMgmtLib.Requester
{
    [DataContract]
    public class CRequesterID : LtfsMgmtLib.Base.CProcUniqID
    {
        ///------------------==========### FIELDS ###==========------------------
        [DataMember]
        private string m_strMachineName;
        [DataMember]
        private string m_strUserName;

        ///------------------==========### PROPERTIES ###==========------------------
        public string MachineName
        {
            get
            {
                return m_strMachineName;
            }
        }

        public string UserName
        {
            get
            {
                return m_strUserName;
            }
        }

        ///------------------==========### CONSTRUCTORS & DESTRUCTOR ###==========------------------
        public CRequesterID()
            : base()
        {
            m_strMachineName = System.Environment.MachineName;
            m_strUserName = System.Environment.UserName;

            // A null name becomes an empty string, so MachineName, UserName and the copy
            // constructor get a non-null value.
            if (m_strMachineName == null)
            {
                m_strMachineName = "";
            }

            if (m_strUserName == null)
            {
                m_strUserName = "";
            }
        }

        public CRequesterID(CRequesterID roSrc) : base(roSrc)
        {
            // The base copy constructor has already taken the source's process and sequence IDs,
            // so only the names are left to copy.
            m_strMachineName = String.Copy(roSrc.m_strMachineName);
            m_strUserName = String.Copy(roSrc.m_strUserName);
        }
    }

    ///------------------==========### Class for IEqualityComparer ###==========------------------
    class CRequesterIDEqualityComparer :
        IEqualityComparer<CRequesterID>
    {
        public bool Equals(CRequesterID ro1, CRequesterID ro2)
        {
            return ro1.Equals(ro2);
        }

        public int GetHashCode(CRequesterID ro)
        {
            return ro.GetHashCode();
        }
    }
}
