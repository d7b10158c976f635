/*
 * Checks that CuLogSupport matches file extensions exactly and that MoveFiles skips a file whose
 * target already exists, leaving both copies unchanged.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Galtetia.Atc.Logs.Tests
{
    public class CuLogSupportTests
    {
        [Fact]
        public void GetFilesAndMoveFilesTakeTheExactExtensionAndLeaveAFileWhoseTargetExists()
        {
            string from = Directory.CreateTempSubdirectory().FullName;
            string to = Directory.CreateTempSubdirectory().FullName;
            foreach (string name in new[] { "a.csv", "b.csvx", "c.csv" })
                File.WriteAllText(Path.Combine(from, name), name);
            File.WriteAllText(Path.Combine(to, "c.csv"), "older");
            var support = new CuLogSupport(Path.Combine(from, "a.csv"), "a.csv", ".csv");

            // ".csv" does not match b.csvx.
            Assert.Equal(new[] { "a.csv", "c.csv" }, support.GetFiles(from, ".csv").Select(f => f.Name).Order());

            support.MoveFiles(from, to, new[] { ".csv" });
            // c.csv stays in the source because the target folder already had one.
            Assert.Equal(new[] { "b.csvx", "c.csv" }, Directory.GetFiles(from).Select(Path.GetFileName).Order());
            Assert.Equal("a.csv", File.ReadAllText(Path.Combine(to, "a.csv")));
            Assert.Equal("older", File.ReadAllText(Path.Combine(to, "c.csv")));
        }
    }
}
