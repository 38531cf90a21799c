/*
 * Serializable LE request carrying option arguments and a help exit code. The exit code stays -1
 * until a value is set.
 */
using System.Runtime.Serialization;

namespace LtfsMgmtLib.Requests.LE
{
	[DataContract]
	public class CLeMountHelpRequest : CLeMgmtRequest
	{
		[DataMember] protected string[] m_astrOptArgs;
		[DataMember] protected int m_nExitCode = -1;
		public CLeMountHelpRequest(){}

		public int HelpExitCode { get { return m_nExitCode; } set { m_nExitCode = value; } }
		public string[] OptArgs
		{
			get
			{
				return m_astrOptArgs;
			}
			set
			{
				m_astrOptArgs = value;
			}
		}
	}
}
