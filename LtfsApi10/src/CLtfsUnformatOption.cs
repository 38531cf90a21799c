/*
 * Carries the API's unformat choices, long erase and eject, and copies both into new management
 * request options.
 */
using LtfsMgmtLib.Requests;

namespace LtfsApi10
{
	public class CLtfsUnformatOption : ILtfsUnformatOption
	{
		public bool LongErase { set; get; }
		public bool EjectAfterFormat { set; get; }

		internal static CUnformatOptions ToInternalOption(ILtfsUnformatOption roOpt) {
			CUnformatOptions roUnformatOpt = new CUnformatOptions();
			roUnformatOpt.LongErase = roOpt.LongErase;
			roUnformatOpt.EjectAfterFormat = roOpt.EjectAfterFormat;
			return roUnformatOpt;
		}
	}
}
