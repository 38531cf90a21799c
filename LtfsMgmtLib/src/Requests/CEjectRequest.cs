using System.Runtime.Serialization;
//
// This class defines the contents of an <Eject> message.
//
namespace LtfsMgmtLib.Requests
{
    [DataContract]
    public class CEjectRequest : CMgmtRequest
    {
        public CEjectRequest()
        {}
    }

}
