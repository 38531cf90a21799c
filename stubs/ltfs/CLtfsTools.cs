/*
 * Stand-in for the LTFS format and check tools. They take the arguments the management service
 * builds, change the cartridge loaded in the named drive, print coded lines (the service keeps
 * 15013 of the format tool; 11223 and 16023-16026 of the check tool, and the rollback points
 * between a line of 75 dashes and a "close:" line) and exit 0 or 1 on success, 4 when the medium
 * cannot be corrected and 8 on any other failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace LtfsStandIn
{
    public static class CLtfsTools
    {
        private const int SUCCESS = 0, CORRECTED = 1, UNCORRECTED = 4, OPERATIONAL_ERROR = 8;

        /// <summary>--name=value and --flag arguments; quotes the service puts around a value are dropped.</summary>
        private static Dictionary<string, string> ParseArgs(string[] astrArgs)
        {
            var roArgs = new Dictionary<string, string>();
            // Only --name=value and --flag arguments are read and every other word is skipped,
            // whereas the real format tool also takes short options such as -d.
            foreach (string strArg in astrArgs.Where(s => s.StartsWith("--")))
            {
                int nEq = strArg.IndexOf('=');
                roArgs[nEq < 0 ? strArg.Substring(2) : strArg.Substring(2, nEq - 2)] = nEq < 0 ? "" : strArg.Substring(nEq + 1).Trim('"');
            }
            return roArgs;
        }

        /// <summary>
        /// The cartridge in the drive named by --device or by the dotted address among the
        /// arguments, or null after printing why there is none.
        /// </summary>
        private static CState LoadedCartridge(Dictionary<string, string> roArgs, string[] astrArgs)
        {
            string strDevice;
            if (!roArgs.TryGetValue("device", out strDevice))
            {
                strDevice = astrArgs.FirstOrDefault(s => Regex.IsMatch(s, @"^\d+\.\d+\.\d+\.\d+$"));
            }
            CState roDrive = CState.Read(CState.DRIVES, strDevice);
            CState roCartridge = CState.Read(CState.CARTRIDGES, roDrive["cartridge"]);
            if (!roDrive.Exists || !roCartridge.Exists)
            {
                Console.WriteLine("LTFS12016E No medium is loaded in the drive {0}", strDevice);
                return null;
            }
            return roCartridge;
        }

        public static int RunFormat(string[] astrArgs)
        {
            var roArgs = ParseArgs(astrArgs);
            CState roCartridge = LoadedCartridge(roArgs, astrArgs);
            if (roCartridge == null)
            {
                return OPERATIONAL_ERROR;
            }
            if (roCartridge["write_protected"] == "1")
            {
                Console.WriteLine("LTFS15009E The medium {0} is write protected", roCartridge.Name);
                return OPERATIONAL_ERROR;
            }

            if (roArgs.ContainsKey("wipe"))
            {
                Console.WriteLine("LTFS15000I Unformatting the medium {0}", roCartridge.Name);
                foreach (string strKey in new[] { "volume_name", "volume_serial", "uuid", "format_time", "rules" })
                {
                    roCartridge.Remove(strKey);
                }
                roCartridge.Generations = new SortedDictionary<int, string>();
                roCartridge["formatted"] = "0";
                roCartridge["consistent"] = "1";
                roCartridge.Write();
                // --long-wipe only changes this message and the record is cleared at once, whereas
                // the real tool's long wipe erases the whole medium.
                Console.WriteLine("LTFS15013I The medium {0} was unformatted{1}", roCartridge.Name, roArgs.ContainsKey("long-wipe") ? " with a long wipe" : "");
                return SUCCESS;
            }

            string strSerial;
            if (!roArgs.TryGetValue("tape-serial", out strSerial))
            {
                strSerial = roCartridge.Name.Substring(0, Math.Min(6, roCartridge.Name.Length));
            }
            if (!Regex.IsMatch(strSerial, "^[A-Z0-9]{6}$"))
            {
                Console.WriteLine("LTFS15028E Invalid tape serial number {0}", strSerial);
                return OPERATIONAL_ERROR;
            }
            Console.WriteLine("LTFS15000I Formatting the medium {0}", roCartridge.Name);
            string strNow = CState.Now();
            roCartridge["formatted"] = "1";
            roCartridge["consistent"] = "1";
            roCartridge["volume_serial"] = strSerial;
            roCartridge["volume_name"] = roArgs.ContainsKey("volume-name") ? roArgs["volume-name"] : "";
            roCartridge["rules"] = roArgs.ContainsKey("rules") ? roArgs["rules"] : "";
            roCartridge["uuid"] = Guid.NewGuid().ToString();
            roCartridge["format_time"] = strNow.Substring(0, 19);
            roCartridge.Generations = new SortedDictionary<int, string> { { 1, strNow } };
            // Formatting only rewrites the cartridge's stored fields and starts one rollback
            // point; no medium is partitioned or written, as the real format tool does.
            roCartridge.Write();
            Console.WriteLine("LTFS15013I Volume UUID is: {0}", roCartridge["uuid"]);
            Console.WriteLine("LTFS15013I Volume serial number is: {0}", strSerial);
            Console.WriteLine("LTFS15013I Volume name is: {0}", roCartridge["volume_name"]);
            return SUCCESS;
        }

        public static int RunCheck(string[] astrArgs)
        {
            var roArgs = ParseArgs(astrArgs);
            CState roCartridge = LoadedCartridge(roArgs, astrArgs);
            if (roCartridge == null)
            {
                return OPERATIONAL_ERROR;
            }
            if (roCartridge["formatted"] != "1")
            {
                Console.WriteLine("LTFS16021E The medium {0} is not an LTFS volume", roCartridge.Name);
                return OPERATIONAL_ERROR;
            }
            SortedDictionary<int, string> roGenerations = roCartridge.Generations;

            if (roArgs.ContainsKey("list-rollback-points"))
            {
                Console.WriteLine("LTFS16044I Listing the rollback points of {0}", roCartridge.Name);
                Console.WriteLine(new string('-', 75));
                foreach (var kv in roGenerations)
                {
                    Console.WriteLine("Rollback point {0} ({1} UTC)", kv.Key, kv.Value);
                }
                Console.WriteLine("close: {0} rollback points", roGenerations.Count);
                return SUCCESS;
            }

            if (roArgs.ContainsKey("rollback"))
            {
                int nGeneration;
                if (!int.TryParse(roArgs.ContainsKey("generation") ? roArgs["generation"] : "", out nGeneration)
                    || !roGenerations.ContainsKey(nGeneration))
                {
                    Console.WriteLine("LTFS16049E No rollback point {0} on {1}", roArgs.ContainsKey("generation") ? roArgs["generation"] : "", roCartridge.Name);
                    return OPERATIONAL_ERROR;
                }
                if (roArgs.ContainsKey("erase-history"))
                {
                    roCartridge.Generations = new SortedDictionary<int, string>(roGenerations.Where(kv => kv.Key <= nGeneration).ToDictionary(kv => kv.Key, kv => kv.Value));
                }
                else
                {
                    roGenerations[roGenerations.Keys.Max() + 1] = CState.Now();
                    roCartridge.Generations = roGenerations;
                }
                roCartridge["consistent"] = "1";
                roCartridge.Write();
                Console.WriteLine("LTFS16045I Rolled {0} back to generation {1}", roCartridge.Name, nGeneration);
                return SUCCESS;
            }

            if (roCartridge["damaged"] == "1")
            {
                Console.WriteLine("LTFS16022E The volume {0} cannot be recovered", roCartridge.Name);
                return UNCORRECTED;
            }
            int nResult = SUCCESS;
            if (roCartridge["consistent"] != "1")
            {
                // Recovery only sets the consistent flag back, whereas the real check tool reads
                // the indexes on the medium to rebuild them.
                roCartridge["consistent"] = "1";
                roCartridge.Write();
                Console.WriteLine("LTFS11223I The index of {0} was recovered", roCartridge.Name);
                nResult = CORRECTED;
            }
            Console.WriteLine("LTFS16023I Volume name    : {0}", roCartridge["volume_name"]);
            Console.WriteLine("LTFS16024I Tape serial    : {0}", roCartridge["volume_serial"]);
            Console.WriteLine("LTFS16025I Volume UUID    : {0}", roCartridge["uuid"]);
            Console.WriteLine("LTFS16026I Format time    : {0}", roCartridge["format_time"]);
            return nResult;
        }
    }
}
