using System.Collections.Generic;
using System.Linq;

namespace LtfsApi10
{
	/// <summary>
	/// The outcome of the API's last call: the method, its status, its result lines and time.
	/// </summary>
	public class CLtfsOperationResult : ILtfsOperationResult
	{
		private object[] m_aoResults = new object[0];
		private string m_strOperation = "";
		private string m_strStatus = "";
		private string m_strTimeStamp = "";

		public object[] Results { get { return m_aoResults; } }
		public string Operation { get { return m_strOperation; } }
		public string Status { get { return m_strStatus; } }
		public string TimeStamp { get { return m_strTimeStamp; } }

		/// <summary>
		/// Results arrive as null, a List of strings or a string array.
		/// </summary>
		internal void Set(CLtfsObject.EMethodCode eMethod, string strStatus, IEnumerable<string> roResults, string strTimeStamp) {
			m_strOperation = eMethod.ToString();
			m_strStatus = strStatus ?? "";
			m_aoResults = (roResults ?? new string[0]).Cast<object>().ToArray();
			m_strTimeStamp = strTimeStamp ?? "";
		}
	}
}
