/*
 * Maps numeric LTFS message IDs to message texts from MessageResources and fills them with caller
 * arguments. The map is built once, when the class is first initialized, so later changes cannot
 * alter the stored texts. TestPrint dumps every entry to the console.
 */
using System;
using System.Collections.Generic;
using LtfsMgmtRes.Properties;

namespace LtfsMgmtRes
{
    public static class CLtfsMessage
    {
        /// <summary>
        /// Each key must be unique, because the collection initializer calls Add, and a duplicate
        /// ID would throw during type initialization and make the class unusable.
        /// </summary>
        static Dictionary<int, string> sm_roDictIdToMsg = new Dictionary<int, string>() 
        {
            { 60000, MessageResources.LTFS60000I  },
            { 60001, MessageResources.LTFS60001E  },
            { 60002, MessageResources.LTFS60002E  },
            { 60003, MessageResources.LTFS60003E  },
            { 60004, MessageResources.LTFS60004I  },
            { 60005, MessageResources.LTFS60005I  },
            { 60006, MessageResources.LTFS60006I  },
            { 60010, MessageResources.LTFS60010I  },
            { 60011, MessageResources.LTFS60011I  },
            { 60013, MessageResources.LTFS60013I  },
            { 60017, MessageResources.LTFS60017I  },
            { 60018, MessageResources.LTFS60018I  },
            { 60019, MessageResources.LTFS60019I  },
            { 60020, MessageResources.LTFS60020D  },
            { 60021, MessageResources.LTFS60021E  },
            { 60022, MessageResources.LTFS60022I  },
            { 60023, MessageResources.LTFS60023T  },
            { 60024, MessageResources.LTFS60024T  },
            { 60025, MessageResources.LTFS60025T  },
            { 60026, MessageResources.LTFS60026I  },
            { 60029, MessageResources.LTFS60029E  },
            { 60030, MessageResources.LTFS60030E  },
            { 60031, MessageResources.LTFS60031E  },
            { 60032, MessageResources.LTFS60032E  },
            { 60033, MessageResources.LTFS60033E  },
            { 60034, MessageResources.LTFS60034T  },
            { 60035, MessageResources.LTFS60035T  },
            { 60036, MessageResources.LTFS60036E  },
            { 60040, MessageResources.LTFS60040E  },
            { 60041, MessageResources.LTFS60041E  },
            { 60044, MessageResources.LTFS60044I  },
            { 60045, MessageResources.LTFS60045I  },
            { 60046, MessageResources.LTFS60046I  },
            { 60048, MessageResources.LTFS60048E  },
            { 60049, MessageResources.LTFS60049E  },
            { 60060, MessageResources.LTFS60060E  },
            { 60061, MessageResources.LTFS60061E  },
            { 60062, MessageResources.LTFS60062E  },
            { 60063, MessageResources.LTFS60063E  },
            { 60064, MessageResources.LTFS60064E  },
            { 60065, MessageResources.LTFS60065E  },
            { 60066, MessageResources.LTFS60066E  },
            { 60067, MessageResources.LTFS60067E  },
            { 60068, MessageResources.LTFS60068E  },
            { 60070, MessageResources.LTFS60070E  },
            { 60071, MessageResources.LTFS60071E  },
            { 60080, MessageResources.LTFS60080E  },
            { 60081, MessageResources.LTFS60081E  },
            { 60082, MessageResources.LTFS60082E  },
            { 60083, MessageResources.LTFS60083E  },
            { 60084, MessageResources.LTFS60084E  },
        };

        public static string FormatMessage(int id, params object[] aroArgs)
        {
            string msg;
            // An ID that is not in the map returns an empty string instead of throwing, so callers
            // cannot tell an unknown ID from an empty message.
            if (!sm_roDictIdToMsg.TryGetValue(id, out msg))
            {
                return "";
            }

            // If the text contains a placeholder such as {1} but only one argument is passed,
            // String.Format throws FormatException. Literal braces in a message must be doubled.
            return String.Format(msg, aroArgs);
        }

        public static void TestPrint()
        {
            // Dictionary enumeration order is not guaranteed, so the listing may not follow ID
            // order.
            foreach (KeyValuePair<int, string> pair in sm_roDictIdToMsg)
            {
                // {0,5:D} right-aligns the ID in five characters, so 60000 prints as "60000: "
                // followed by the text.
                Console.WriteLine(String.Format("{0,5:D}: {1}", pair.Key, pair.Value));
            }
        }
    }
}
