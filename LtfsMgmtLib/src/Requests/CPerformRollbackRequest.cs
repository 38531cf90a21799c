/*
 * Rollback request carrying a generation number and a flag for erasing recent generations, both
 * serialized.
 */
using System;
using System.Runtime.Serialization;

namespace LtfsMgmtLib.Requests
{
    [DataContract]
    public class CPerformRollbackRequest : CMgmtRequest
    {
        [DataMember]
        public Int32 Generation { get; set; }

        [DataMember]
        public Boolean EraseRecentGenerations { get; set; }

    }
}
