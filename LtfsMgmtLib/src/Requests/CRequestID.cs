/*
 * Defines a serializable request identifier and a comparer that passes equality and hashing to the
 * identifier itself.
 */
using System.Runtime.Serialization;
using LtfsMgmtLib.Base;

namespace LtfsMgmtLib.Requests
{
	[DataContractAttribute] public class CRequestID : CProcUniqID{}

	internal class CRequestIDEqualityComparer : System.Collections.Generic.IEqualityComparer<CRequestID>
	{
		/// <summary>
		/// A null first argument throws.
		/// </summary>
		public bool Equals(CRequestID ro1, CRequestID ro2){return (ro1.Equals(ro2));}
		public int  GetHashCode(CRequestID ro){return (ro.GetHashCode());}
	}
}
