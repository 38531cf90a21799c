/*
 * Exposes a management library rollback point to API callers, reading generation and date-time
 * from it.
 */
using LtfsMgmtLib.Base;

namespace LtfsApi10
{
	public class CLtfsRollbackPoint : ILtfsRollbackPoint
	{
		private CRollbackPoint m_roRollbackPoint;

		public CLtfsRollbackPoint(CRollbackPoint roRollbackPoint) {
			m_roRollbackPoint = roRollbackPoint;
		}

		public int Generation { get { return m_roRollbackPoint.Generation; } }
		public string DateTime { get { return m_roRollbackPoint.DateTime; } }
	}
}
