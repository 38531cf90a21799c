/*
 * Pairs a posted management request with its result; other code can only read them, while setting
 * them needs this assembly or a derived class.
 */
namespace LtfsMgmtLib.Requests
{
	public class CMgmtRequestState
	{
		protected CMgmtRequest m_roPostedRequest;
		protected CMgmtRequest m_roRequestResult;

		public CMgmtRequest PostedRequest { get { return m_roPostedRequest; } internal set { m_roPostedRequest = value; } }
		public CMgmtRequest RequestResult { get { return m_roRequestResult; } internal set { m_roRequestResult = value; } }
	} 
}
