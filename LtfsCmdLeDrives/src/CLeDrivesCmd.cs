/*
 * Lists drives as a table: a header row, a separator line, then one row per drive with its letter,
 * address and serial. ExecuteCmd reads the base class's Drives array. When that array is null, it
 * prints nothing and returns an error status. Help text and argument setup come from overrides of
 * the base command.
 */
using System;
using System.Collections.Generic;
using LtfsApi10;
using LtfsCmdLib;
using LtfsMgmtRes.Properties;

namespace LtfsCmdLeDrives
{
    public class CLeDrivesCmd : CLtfsLeCmd
    {
        // Methods to supply expected command properties.
        public override bool IsDriveLetterRequired { get { return false; } }

        // Methods to supply and expected command behaviors.
        public override IEnumerable<string> HelpText
        {
            get
            {
                return new[]
                {
                    GetHelpLine(StringResources.cmdLeDrives_Help_Summary),
                    GetHelpLine(StringResources.cmdLeDrives_Help_Syntax, CmdName),
                    GetHelpLine(StringResources.cmdLeDrives_Help_Description)
                };
            }
        }
        public override void SetupArgParser ()
        {
            // Only the empty argument key gets a handler here.
            ArgParser.SetArgHandler("", HandleArg_NoArg);
        }
        protected override int ExecuteCmd ( )
        {
            int status = 0;
            Array drives = Drives;
            if (ReferenceEquals(drives, null))
            {
                int lastError = LastError;
                // A negative LastError becomes 1, so a failure always gives a nonzero status; for
                // example, -5 gives 1, while 0 stays 0.
                status = (0 <= lastError) ? lastError : 1;
            }
            else
            {
                string sFormat = StringResources.cmdDrives_Line_Format;
                // The header and rows share one format string, so the columns line up.
                string s = String.Format(sFormat,
                                         StringResources.cmdDrives_Header_Assigned,
                                         StringResources.cmdDrives_Header_Address,
                                         StringResources.cmdDrives_Header_Serial,
                                         String.Empty);
                Console.WriteLine(s);
                Console.WriteLine(StringResources.cmdLeDrives_Header_Separator);
                foreach (object obj in drives)
                {
                    // Elements that are not CLtfsDrive are skipped without output.
                    var drive = obj as CLtfsDrive;
                    if (!ReferenceEquals(drive, null))
                    {
                        s = String.Format(sFormat, drive.DriveLetter, drive.DriveAddress, drive.DriveSerial, String.Empty);
                        Console.WriteLine(s);
                    }
                }
            }
            return status;
        }
    }
}
