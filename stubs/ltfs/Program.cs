/*
 * Stand-in for the LTFS programs and tools, one program installed under one file name per role:
 *   LtfsSeStandIn.exe      SE LTFS program: -o devname=<h.b.t.l> <letter>; serves the drive's pipe
 *   LtfsLeStandIn.exe      LE LTFS program: -h/-a help, -o device_list, or a mount of a library
 *                          device: -o changer_devname=<h.b.t.l> ... <letter>
 *   LtfsFormatStandIn.exe  format tool: format, or unformat with --wipe
 *   LtfsCheckStandIn.exe   check tool: check, rollback point list, rollback
 *   LtfsLogStandIn.exe     log service, LtfsNoticeStandIn.exe  notice receiver (see CPanelHosts)
 * They work on the stand-in state folder shared with the drive library stand-in (see CState).
 */
using System;
using System.IO;
using System.Reflection;

namespace LtfsStandIn
{
    public static class CProgram
    {
        public static int Main(string[] astrArgs)
        {
            // Started by a registry path, the location may end in a Windows separator and file name.
            string strLocation = Assembly.GetEntryAssembly().Location;
            switch (Path.GetFileNameWithoutExtension(strLocation.Substring(strLocation.LastIndexOfAny(new[] { '/', '\\' }) + 1)))
            {
            case "LtfsSeStandIn":
                return CLtfsProgram.RunSe(astrArgs);
            case "LtfsLeStandIn":
                return CLtfsProgram.RunLe(astrArgs);
            case "LtfsFormatStandIn":
                return CLtfsTools.RunFormat(astrArgs);
            case "LtfsCheckStandIn":
                return CLtfsTools.RunCheck(astrArgs);
            case "LtfsLogStandIn":
                return CPanelHosts.RunLog(astrArgs);
            case "LtfsNoticeStandIn":
                return CPanelHosts.RunNotice(astrArgs);
            default:
                Console.Error.WriteLine("Run this program under one of its role names.");
                return 8;
            }
        }
    }
}
