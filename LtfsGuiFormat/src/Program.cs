/*
 * Entry point that takes a drive letter from the command-line arguments through
 * CMisc.GetDriveLetterArg. It runs the format dialog for that drive on a single-threaded apartment
 * thread with visual styles enabled.
 */
using LtfsMgmtLib.Base;
using System;
using System.Windows.Forms;

namespace LtfsGuiFormat
{
	#region Program

	/// <summary>
	/// 'Format' GUI class.
	/// </summary>
	static class Program
	{
		#region Main
		/*++
		[Summary]

		Performs operations to initialize this class.

		[Arguments]

		none

		[Return Value]

		none

		--*/
		#endregion

		[STAThread]
		static void Main(string[] astrArgs)
		{
			// Analyze arguments

			string strDriveLetter = CMisc.GetDriveLetterArg( astrArgs );

			// Anything other than exactly one character, such as an empty result or "EF", ends the
			// program without showing any window.
			if ( strDriveLetter.Length != 1 )
			{
				return;
			}

			// Activate GUI

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run( new CFormatForm( strDriveLetter ) );

			return;
		}
	}
	#endregion
}
