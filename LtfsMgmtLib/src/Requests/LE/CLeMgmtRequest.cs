using System.Runtime.Serialization;

namespace LtfsMgmtLib.Requests.LE
{
	/// <summary>
	/// Base of the LE requests; CMgmtServer hands them to CLeMgmtProcessorFactory.
	/// </summary>
	[DataContract]
	public class CLeMgmtRequest : CMgmtRequest
	{
	}
}
