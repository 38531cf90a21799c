using System.Runtime.Serialization;

namespace LtfsMgmtLib.Base
{
    /// <summary>
    /// One index generation of a medium that it can be rolled back to.
    /// </summary>
    [DataContract]
    public class CRollbackPoint
    {
        public CRollbackPoint(int generation, string dateTime)
        {
            Generation = generation;
            DateTime = dateTime;
        }

        [DataMember]
        public int Generation { get; set; }
        [DataMember]
        public string DateTime { get; set; }
    }
}
