/*
 * Identifies an object by the current process ID paired with a number taken from a generator
 * shared by all instances, both read when the instance is built. The pair is serialized as a data
 * contract, compared by value in Equals, and printed as two eight-digit hex fields.
 */
using System;
using System.Diagnostics;

using System.Runtime.Serialization;

namespace LtfsMgmtLib.Base
{
    [DataContract]
    public class CProcUniqID
    {
        ///------------------==========### CONST & STATIC ###==========------------------
        static CSequentialNumberGenerator sm_roIDGen = new CSequentialNumberGenerator(1);

        ///------------------==========### FIELDS ###==========------------------
        private Int32 m_idProcess = Process.GetCurrentProcess().Id;
        /// <summary>
        /// Field initializers run before any constructor body, so even the copy constructor draws a
        /// fresh number here before it overwrites it with the source's number.
        /// </summary>
        private Int32 m_idSequential = sm_roIDGen.GetNextNumber();

        ///------------------==========### PROPERTIES ###==========------------------
        [DataMember]
        public Int32 ProcessID
        {
            get
            {
                return m_idProcess;
            }
            internal set
            {
                m_idProcess = value;
            }
        }

        [DataMember]
        public Int32 SequentialID
        {
            get
            {
                return m_idSequential;
            }
            internal set
            {
                m_idSequential = value;
            }
        }

        ///------------------==========### CONSTRUCTORS & DESTRUCTOR ###==========------------------
        public CProcUniqID()
        {
        }

        public CProcUniqID(CProcUniqID roSrc)
        {
            ProcessID = roSrc.ProcessID;
            SequentialID = roSrc.SequentialID;
        }

        ///------------------==========### METHODS ###==========------------------
        public override bool Equals(object ro)
        {
            if (object.ReferenceEquals(ro, null))
            {
                return object.ReferenceEquals(this, null);
            }

            CProcUniqID roThis = this;
            CProcUniqID roThat = ro as CProcUniqID;

            if (object.ReferenceEquals(roThat, null))
            {
                return false;
            }

            return roThis.m_idProcess == roThat.m_idProcess &&
                roThis.m_idSequential == roThat.m_idSequential;
        }

        public override int GetHashCode()
        {
            // The hash is the sum of both IDs, so (5, 3) and (3, 5) share the hash of 8 while
            // Equals still tells them apart.
            return (m_idProcess + m_idSequential).GetHashCode();
        }

        public override string ToString()
        {
            // For process 4660 and sequence 1 this gives "00001234_00000001".
            return string.Format("{0:x8}_{1:x8}", m_idProcess, m_idSequential);
        }
    }
}
