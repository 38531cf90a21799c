/*
 * Stand-in state, shared with the drive library stand-in (stubs/drive/drivestub.c): files of
 * key=value lines in $LTFS_STANDIN_DIR (default /tmp/ltfs-standin):
 *   drives/<h.b.t.l>      serial, vendor, model, firmware, device_name, append_only, cartridge
 *   cartridges/<barcode>  formatted, write_protected, damaged, consistent, volume_name,
 *                         volume_serial, uuid, format_time, generation.<n>=<time>
 *   changer/<h.b.t.l>     serial, vendor, model, firmware, device_name (library devices, LE)
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LtfsStandIn
{
    public class CState : Dictionary<string, string>
    {
        public const string DRIVES = "drives";
        public const string CARTRIDGES = "cartridges";
        public const string CHANGER = "changer";

        private readonly string m_strPath;

        private CState(string strPath)
        {
            m_strPath = strPath;
        }

        public static string Dir
        {
            get { return Environment.GetEnvironmentVariable("LTFS_STANDIN_DIR") ?? "/tmp/ltfs-standin"; }
        }

        public string Name
        {
            get { return Path.GetFileName(m_strPath); }
        }

        public bool Exists
        {
            get { return File.Exists(m_strPath); }
        }

        /// <summary>
        /// Through a CState reference, a missing key gives "" here, unlike Dictionary&lt;string,
        /// string&gt;, which throws KeyNotFoundException; a Dictionary reference still reaches the
        /// throwing base indexer.
        /// </summary>
        public new string this[string strKey]
        {
            get { string strValue; return TryGetValue(strKey, out strValue) ? strValue : ""; }
            set { base[strKey] = value; }
        }

        /// <summary>A state file; empty when it does not exist.</summary>
        public static CState Read(string strKind, string strName)
        {
            var roState = new CState(Path.Combine(Dir, strKind, strName ?? ""));
            if (!string.IsNullOrEmpty(strName) && roState.Exists)
            {
                foreach (string strLine in File.ReadAllLines(roState.m_strPath))
                {
                    int nEq = strLine.IndexOf('=');
                    if (0 < nEq)
                    {
                        roState[strLine.Substring(0, nEq)] = strLine.Substring(nEq + 1);
                    }
                }
            }
            return roState;
        }

        public static IEnumerable<string> Names(string strKind)
        {
            string strDir = Path.Combine(Dir, strKind);
            return Directory.Exists(strDir)
                ? Directory.GetFiles(strDir).Select(Path.GetFileName).Where(s => !s.EndsWith(".tmp")).OrderBy(s => s)
                : Enumerable.Empty<string>();
        }

        /// <summary>Writes the file through a temporary file, so readers see it whole.</summary>
        public void Write()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(m_strPath));
            File.WriteAllLines(m_strPath + ".tmp", this.Select(kv => kv.Key + "=" + kv.Value));
            if (File.Exists(m_strPath))
            {
                File.Replace(m_strPath + ".tmp", m_strPath, null);
            }
            else
            {
                File.Move(m_strPath + ".tmp", m_strPath);
            }
        }

        /// <summary>The index generations of a cartridge, oldest first.</summary>
        public SortedDictionary<int, string> Generations
        {
            get
            {
                var roGenerations = new SortedDictionary<int, string>();
                foreach (var kv in this.Where(kv => kv.Key.StartsWith("generation.")))
                {
                    roGenerations[int.Parse(kv.Key.Substring("generation.".Length))] = kv.Value;
                }
                return roGenerations;
            }
            set
            {
                foreach (string strKey in Keys.Where(s => s.StartsWith("generation.")).ToList())
                {
                    Remove(strKey);
                }
                foreach (var kv in value)
                {
                    this["generation." + kv.Key] = kv.Value;
                }
            }
        }

        public static string Now()
        {
            return DateTime.UtcNow.ToString("yyyy/MM/dd HH:mm:ss.fffffff00");
        }
    }
}
