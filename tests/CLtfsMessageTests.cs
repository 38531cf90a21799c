/*
 * Tests the message catalogue. A known number formats to its text with the arguments filled in. An
 * unknown number gives an empty string. Every LTFS… text in MessageResources starts with its own
 * property name followed by a space.
 */
using System.Linq;
using System.Reflection;
using LtfsMgmtRes;
using LtfsMgmtRes.Properties;
using Xunit;

namespace LtfsTests
{
    public class CLtfsMessageTests
    {
        [Fact]
        public void FormatMessage_KnownNumber_GivesItsTextWithTheArguments()
        {
            string strMsg = CLtfsMessage.FormatMessage(60033, "-o devname=0.0.1.0 G", 5);

            Assert.StartsWith("LTFS60033E ", strMsg);
            Assert.Contains("-o devname=0.0.1.0 G", strMsg);
            Assert.Contains("5", strMsg);
        }

        [Fact]
        public void FormatMessage_UnknownNumber_GivesEmptyText()
        {
            Assert.Equal("", CLtfsMessage.FormatMessage(60999, "x"));
        }

        [Fact]
        public void EveryMessageText_BeginsWithItsOwnCode()
        {
            // Reflection picks out every public static string property whose name starts with
            // LTFS.
            var aroProps = typeof(MessageResources).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(string) && p.Name.StartsWith("LTFS"))
                .ToList();

            // This guards against a loop over nothing that would pass without checking a single
            // text.
            Assert.NotEmpty(aroProps);
            foreach (PropertyInfo roProp in aroProps)
            {
                string strText = (string)roProp.GetValue(null);
                Assert.True(strText != null && strText.StartsWith(roProp.Name + " "), roProp.Name + ": " + strText);
            }
        }
    }
}
