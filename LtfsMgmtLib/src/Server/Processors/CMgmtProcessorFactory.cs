/*
 * Finds the creator for a request by the simple name of the request's runtime type and calls it to
 * build a new processor.
 */
using LtfsMgmtLib.Requests;

namespace LtfsMgmtLib.Server.Processors
{
	internal static class CMgmtProcessorFactory
	{
		/// <summary>
		/// Keys are Type.Name without the namespace, so each request type is matched by its name
		/// alone.
		/// </summary>
		static System.Collections.Generic.Dictionary<string, DCreateProcessor>
		sm_roDictCreate =
		new System.Collections.Generic.Dictionary<string, DCreateProcessor>()
		{
			{typeof(CCancelRollbackRequest).Name,  new DCreateProcessor(CCancelRollbackProcessor.Create)},
			{typeof(CCheckRequest).Name,           new DCreateProcessor(CCheckProcessor.Create)},
			{typeof(CConfigureRequest).Name,       new DCreateProcessor(CConfigureProcessor.Create)},
			{typeof(CEjectRequest).Name,           new DCreateProcessor(CEjectProcessor.Create)},
			{typeof(CFormatRequest).Name,          new DCreateProcessor(CFormatProcessor.Create)},
			{typeof(CUnformatRequest).Name,        new DCreateProcessor(CUnformatProcessor.Create)},
			{typeof(CGetDeviceInfoRequest).Name,   new DCreateProcessor(CGetDeviceInfoProcessor.Create)},
			{typeof(CGetDeviceListRequest).Name,   new DCreateProcessor(CGetDeviceListProcessor.Create)},
			{typeof(CLoadRequest).Name,            new DCreateProcessor(CLoadProcessor.Create)},
			{typeof(CPrepareRollbackRequest).Name, new DCreateProcessor(CPrepareRollbackProcessor.Create)},
			{typeof(CPerformRollbackRequest).Name, new DCreateProcessor(CPerformRollbackProcessor.Create)},
		};
		public static CMgmtProcessor Create(CMgmtRequest roRequest)
		{
			CMgmtProcessor    roProcessor = null;

			DCreateProcessor roCreate = null;
			// A type not in the table, including a subclass of a listed request type, yields null;
			// example: a CEjectRequest finds CEjectProcessor.Create and gets a new
			// CEjectProcessor.
			if (sm_roDictCreate.TryGetValue(roRequest.GetType().Name, out roCreate))
				roProcessor = roCreate();

			return roProcessor;
		}
	}
}
