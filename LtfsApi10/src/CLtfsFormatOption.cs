/*
 * Holds the format choices API callers set and converts them into the management library's format
 * request options, splitting the size filter into its number and unit and turning null text fields
 * into empty strings.
 */
using System.Text.RegularExpressions;
using LtfsMgmtLib.Requests;

namespace LtfsApi10
{
	/// <summary>
	/// Format options of the API. SizeFilter holds the number and its unit together, e.g. "100MB".
	/// </summary>
	public class CLtfsFormatOption : ILtfsFormatOption
	{
		public string TapeSerialNumber { set; get; } = "";
		public string TapeVolumeName { set; get; } = "";
		public string SizeFilter { set; get; } = "";
		public string NameFilter { set; get; } = "";
		public bool EjectAfterFormat { set; get; }
		public bool PreventPolicyUpdate { set; get; }
		public bool DisableCompression { set; get; }

		internal static CFormatOptions ToInternalOption(ILtfsFormatOption roOpt) {
			CFormatOptions roFormatOpt = new CFormatOptions();
			roFormatOpt.TapeSerialNumber = roOpt.TapeSerialNumber ?? "";
			roFormatOpt.TapeVolumeName = roOpt.TapeVolumeName ?? "";
			// The number part takes leading digits and the unit the non-digit rest, trimmed of
			// spaces: " 100 MB " gives "100" and "MB". A text with digits after the unit, such as
			// "1.5GB", does not match, so the whole text goes through and the unit is empty.
			Match roSize = Regex.Match(roOpt.SizeFilter ?? "", @"^\s*(?<num>\d*)\s*(?<unit>\D*?)\s*$");
			roFormatOpt.SizeFilter = roSize.Success ? roSize.Groups["num"].Value : roOpt.SizeFilter;
			roFormatOpt.SizeFilterUnit = roSize.Success ? roSize.Groups["unit"].Value : "";
			roFormatOpt.NameFilter = roOpt.NameFilter ?? "";
			roFormatOpt.EjectAfterFormat = roOpt.EjectAfterFormat;
			roFormatOpt.PreventPolicyUpdate = roOpt.PreventPolicyUpdate;
			roFormatOpt.DisableCompression = roOpt.DisableCompression;
			return roFormatOpt;
		}
	}
}
