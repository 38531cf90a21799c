using LtfsMgmtLib.Requests;

namespace LtfsMgmtLib.Server.Processors
{
	internal static class CMgmtProcessorFactory
	{
		static System.Collections.Generic.Dictionary<string, DCreateProcessor>
		sm_roDictCreate =
		new System.Collections.Generic.Dictionary<string, DCreateProcessor>()
		{
			{typeof(CCancelRollbackRequest).Name,  new DCreateProcessor(CCancelRollbackProcessor.Create)},
			{typeof(CCheckRequest).Name,           new DCreateProcessor(CCheckProcessor.Create)},
			{typeof(CFormatRequest).Name,          new DCreateProcessor(CFormatProcessor.Create)},
			{typeof(CUnformatRequest).Name,        new DCreateProcessor(CUnformatProcessor.Create)},
			{typeof(CGetDeviceInfoRequest).Name,   new DCreateProcessor(CGetDeviceInfoProcessor.Create)},
			{typeof(CLoadRequest).Name,            new DCreateProcessor(CLoadProcessor.Create)},
			{typeof(CPrepareRollbackRequest).Name, new DCreateProcessor(CPrepareRollbackProcessor.Create)},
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
