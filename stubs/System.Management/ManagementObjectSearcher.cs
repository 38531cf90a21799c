/*
 * Stand-in for System.Management (WMI), which Mono does not implement. It answers the one query
 * the code makes, SELECT * FROM Win32_Process WHERE Name='...', from /proc: Name is the program's
 * file name (for a program run by mono, the .exe it runs), ProcessId, and CommandLine as the
 * program path followed by its arguments.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ObjectQuery
    {
        public string QueryString { get; set; }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> m_roDictProperty;

        internal ManagementObject(Dictionary<string, object> roDictProperty)
        {
            m_roDictProperty = roDictProperty;
        }

        public object GetPropertyValue(string strPropertyName)
        {
            // Only Name, ProcessId and CommandLine are held, so asking for any other Win32_Process
            // property throws KeyNotFoundException here, where WMI returns its value.
            return m_roDictProperty[strPropertyName];
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> m_roList;

        internal ManagementObjectCollection(List<ManagementObject> roList)
        {
            m_roList = roList;
        }

        public IEnumerator GetEnumerator()
        {
            return m_roList.GetEnumerator();
        }
    }

    public class ManagementObjectSearcher
    {
        private static readonly Regex sm_roProcessQuery = new Regex(
            @"^\s*SELECT\s+\*\s+FROM\s+Win32_Process(\s+WHERE\s+Name\s*=\s*'(?<name>(\\.|[^'\\])*)')?\s*$",
            RegexOptions.IgnoreCase);

        public ManagementObjectSearcher()
        {
            Query = new ObjectQuery();
        }

        public ObjectQuery Query { get; private set; }

        public ManagementObjectCollection Get()
        {
            // Only the Win32_Process query, with or without a WHERE Name filter, is answered here;
            // any other WQL string throws ArgumentException, where WMI would run it.
            Match roMatch = sm_roProcessQuery.Match(Query.QueryString ?? "");
            if (!roMatch.Success)
            {
                throw new ArgumentException("Query not supported by this stand-in: " + Query.QueryString);
            }
            string strName = roMatch.Groups["name"].Success ? Regex.Unescape(roMatch.Groups["name"].Value) : null;

            var roList = new List<ManagementObject>();
            foreach (string strDir in Directory.GetDirectories("/proc"))
            {
                int nPID;
                string[] astrArgs;
                if (!int.TryParse(Path.GetFileName(strDir), out nPID))
                {
                    continue;
                }
                try
                {
                    astrArgs = File.ReadAllText(Path.Combine(strDir, "cmdline")).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                }
                catch (IOException)
                {
                    continue;       // the process ended meanwhile
                }
                catch (UnauthorizedAccessException)
                {
                    continue;
                }
                if (astrArgs.Length == 0)
                {
                    continue;
                }

                // A program run by mono is the first .exe on its command line.
                int nProgram = Array.FindIndex(astrArgs, s => s.EndsWith(".exe", StringComparison.OrdinalIgnoreCase));
                if (nProgram < 0 || !Path.GetFileName(astrArgs[0]).StartsWith("mono"))
                {
                    nProgram = 0;
                }
                string strProcName = astrArgs[nProgram].Substring(astrArgs[nProgram].LastIndexOfAny(new[] { '/', '\\' }) + 1);
                if (strName != null && !strProcName.Equals(strName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                string strCmdLine = string.Join(" ", astrArgs.Skip(nProgram).Select(s => s.Contains(" ") ? "\"" + s + "\"" : s));
                roList.Add(new ManagementObject(new Dictionary<string, object>
                {
                    { "Name", strProcName },
                    { "ProcessId", (uint)nPID },
                    { "CommandLine", strCmdLine },
                }));
            }
            return new ManagementObjectCollection(roList);
        }
    }
}
