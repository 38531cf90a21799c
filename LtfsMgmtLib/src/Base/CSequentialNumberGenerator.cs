/*
 * Issues sequential Int32 numbers from a configurable start under a lock, so concurrent callers
 * get distinct values; both counters are data members, so a deserialized generator resumes from
 * its saved next value.
 */
using System;
using System.Runtime.Serialization;

namespace LtfsMgmtLib.Base
{
    [DataContract]
    public class CSequentialNumberGenerator
    {
        [DataMember]
        protected Int32 m_nNextNumber;

        [DataMember]
        protected Int32 m_nInitialNumber;

        public CSequentialNumberGenerator(Int32 nInitialNumber = 1)
        {
            m_nInitialNumber = nInitialNumber;
            m_nNextNumber = m_nInitialNumber;
        }

        public Int32 GetNextNumber()
        {
            Int32 nSerialNumber;

            lock (this)
            {
                nSerialNumber = m_nNextNumber; // 戻り値を作成
                    
                // Wraps to the initial number instead of overflowing, so the call after one that
                // returns Int32.MaxValue returns the start again.
                if(Int32.MaxValue <= m_nNextNumber)
                {
                    m_nNextNumber = m_nInitialNumber;
                }
                else
                {
                    ++m_nNextNumber;
                }
            }
            return nSerialNumber;
        }
    }
}
