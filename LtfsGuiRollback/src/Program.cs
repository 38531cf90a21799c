/*
 * Entry point, as the format dialog's: runs the dialog for the drive letter given on the command line.
 */
using LtfsMgmtLib.Base;
using System;
using System.Windows.Forms;

namespace LtfsGuiRollback
{
	static class Program
	{
		[STAThread]
		static void Main(string[] astrArgs)
		{
			string strDriveLetter = CMisc.GetDriveLetterArg( astrArgs );

			if ( strDriveLetter.Length != 1 )
			{
				return;
			}

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run( new CRollbackForm( strDriveLetter ) );
		}
	}
}
