/*
 * Maps an incoming request to a new processor by the simple name of the request's type, returning
 * null for any type not registered in the table.
 */
using LtfsMgmtLib.Requests.LE;
using LtfsMgmtLib.Requests;

namespace LtfsMgmtLib.Server.Processors.LE
{
	internal static class CLeMgmtProcessorFactory
	{
		/// <summary>
		/// Keys are simple type names, so lookup matches only the request's runtime class exactly,
		/// not a base class.
		/// </summary>
		static System.Collections.Generic.Dictionary<string, DCreateProcessor>
		sm_roDictCreate =
		new System.Collections.Generic.Dictionary<string, DCreateProcessor>()
		{
			{typeof(CLeConfigureRequest).Name,     new DCreateProcessor(CLeConfigureProcessor.Create)},
			{typeof(CLeGetDeviceListRequest).Name, new DCreateProcessor(CLeGetDeviceListProcessor.Create)},
			{typeof(CLeMountHelpRequest).Name,     new DCreateProcessor(CLeMountHelpProcessor.Create)},
		};
		public static CMgmtProcessor Create(CMgmtRequest roRequest)
		{
			CMgmtProcessor    roProcessor = null;

			DCreateProcessor roCreate = null;
			if (sm_roDictCreate.TryGetValue(roRequest.GetType().Name, out roCreate))
				roProcessor = roCreate();

			return roProcessor;
		}
	}
}
