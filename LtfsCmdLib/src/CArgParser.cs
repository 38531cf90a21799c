using System.Collections.Generic;
using System.Linq;

namespace LtfsCmdLib
{
    /// <summary>
    /// Handles one option (its name without the dash) or, under the name "", the positional
    /// arguments; returns false when they are not valid.
    /// </summary>
    public delegate bool DArgHandler(string strOpt, IEnumerable<string> astrVal);

    /// <summary>
    /// Splits the command line into options and positional arguments and hands each to its handler.
    /// An option takes the words after it up to the next option; the last word of the line is
    /// always positional, since every command ends with its drive letter or address.
    /// </summary>
    public class CArgParser
    {
        private Dictionary<string, DArgHandler> m_roHandlers = new Dictionary<string, DArgHandler>();

        /// <summary>The command line as given.</summary>
        public IEnumerable<string> RawArgs { get; set; } = new string[0];

        /// <summary>Handles the options that have no handler of their own.</summary>
        public DArgHandler DefaultArgHandler { get; set; }

        public void SetArgHandler(string strOpt, DArgHandler dlgHandler)
        {
            m_roHandlers[strOpt] = dlgHandler;
        }

        /// <summary>
        /// Calls the handler of each option, then the positional handler with all positional
        /// words; dlgUnknown takes what has no handler. True when every handler accepted.
        /// </summary>
        public bool Parse(DArgHandler dlgUnknown)
        {
            string[] astrArgs = RawArgs.ToArray();
            List<string> roPositional = new List<string>();
            bool flgValid = true;

            for (int i = 0; i < astrArgs.Length; i++)
            {
                if (astrArgs[i].StartsWith("-") && (1 < astrArgs[i].Length))
                {
                    string strOpt = astrArgs[i].Substring(1);
                    List<string> roValues = new List<string>();
                    while ((i + 2 < astrArgs.Length) && !astrArgs[i + 1].StartsWith("-"))
                    {
                        roValues.Add(astrArgs[++i]);
                    }
                    flgValid &= GetHandler(strOpt, dlgUnknown)(strOpt, roValues);
                }
                else
                {
                    roPositional.Add(astrArgs[i]);
                }
            }
            if (0 < roPositional.Count)
            {
                flgValid &= GetHandler("", dlgUnknown)("", roPositional);
            }
            return flgValid;
        }

        private DArgHandler GetHandler(string strOpt, DArgHandler dlgUnknown)
        {
            DArgHandler dlgHandler;
            if (m_roHandlers.TryGetValue(strOpt, out dlgHandler))
            {
                return dlgHandler;
            }
            return DefaultArgHandler ?? dlgUnknown;
        }
    }
}
