/*
 * Loads the satellite resource assembly and checks the makes list, the four code tables and the
 * help pages stored in it.
 */
using System.IO;
using System.Reflection;
using Xunit;

namespace VALNEBEX.Tests
{
    public class ResourcesTests
    {
        private static string read(string name)
        {
            // DictHelper and HelpWindow load the assembly by name and its files by these names.
            Stream stream = Assembly.Load("VALNEBEX.resources").GetManifestResourceStream("VALNEBEX.resources." + name);
            // The name goes into the failure message, so a missing resource is reported by name.
            Assert.True(stream != null, name);
            using (StreamReader reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        [Fact]
        public void ResourceAssembly_HoldsTheMakesTablesAndHelpPages()
        {
            Assert.Contains("Inny", read("Data.mark.txt").Split('\n'));
            foreach (string table in new string[] { "dtc_en-US", "dtc_pl-PL", "dtc_Volkswagen_en-US", "dtc_Volkswagen_pl-PL" })
            {
                // Records are split on & and their fields on $; the first piece is skipped, and
                // each later record needs at least eight fields.
                string[] records = read("Data." + table + ".csv").Split('&');
                Assert.True(records.Length > 1, table);
                for (int i = 1; i < records.Length; i++)
                    Assert.True(records[i].Split('$').Length >= 8, table + ": " + records[i]);
            }
            foreach (string page in new string[] { "about", "howUse", "functions", "workHist", "connLoc" })
                Assert.StartsWith("{\\rtf1", read("Help." + page + ".rtf"));
        }
    }
}
