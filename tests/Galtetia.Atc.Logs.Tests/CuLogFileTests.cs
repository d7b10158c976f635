/*
 * Tests CuLogFile downloading and reading. GetLogFile must refuse a name that points outside the
 * listed folder or is not on the controller, and must write nothing locally. ReadLogFile must
 * parse a decoded CSV, reject a non-numeric event code and return false for a missing file.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace Galtetia.Atc.Logs.Tests
{
    [Collection("controller")]
    public class CuLogFileTests
    {
        private readonly ControllerFixture _controller;

        public CuLogFileTests(ControllerFixture controller)
        {
            _controller = controller;
            _controller.Reset();
        }

        [Theory]
        [InlineData("../x.dat.gz")]
        [InlineData("2026_12_18_11.dat.gz")]
        public void GetLogFileReturnsFileNotFoundAndWritesNothing(string name)
        {
            // Gives StartConnect one log to list, so element 0 exists.
            _controller.PutLog(ControllerFixture.SdCuLogs, "x.dat.gz", "1797588000 1 2\n");
            // Puts a real file where "../x.dat.gz" would resolve from the log folder, so the first
            // case shows that such a name is refused, not just missing.
            _controller.PutLog("mnt/sd_card", "x.dat.gz", "1797588000 1 2\n");
            var manager = new CuLogManager(ControllerFixture.Ip);
            var file = manager.StartConnect()[0];
            file.NameOfLog = name;

            Assert.Equal(FtpAccessResponse.FileNotFound, file.GetLogFile());
            Assert.Empty(Directory.GetFiles(_controller.Data, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public async Task ReadLogFileReadsTheDecodedEventsAndFailsOnABadLineOrNoFile()
        {
            var support = new CuLogSupport(ControllerFixture.Ip);
            support.CreateFolder(support.DownloadPath);
            // The .5 fraction survives decoding as a tenth of a second in the CSV timestamp.
            File.WriteAllText(Path.Combine(support.DownloadPath, "a.dat"), "1797588000 1 2\n1797588060.5 82 5\n");
            support.DecodeFiles();
            var file = new CuLogFile { DecodeFileName = support.DecodePath + "a.csv" };

            Assert.True(file.ReadLogFile());
            Assert.True(file.ReadLogFile()); // a second view of the same log reads it afresh
            Assert.Equal(new[] { "2026-12-18 10:00:00.0,1,2", "2026-12-18 10:01:00.5,82,5" }, file.DataRecords);
            // Code 1 maps to PhaseBeginGreen and code 82 to DetectorOn.
            Assert.Equal(new[] { EventId.PhaseBeginGreen, EventId.DetectorOn }, file.Records.ConvertAll(r => r.EventId));

            // A non-numeric event code must make a fresh reader fail.
            File.WriteAllText(file.DecodeFileName, File.ReadAllText(file.DecodeFileName).Replace(",82,5", ",gap,5"));
            Assert.False(new CuLogFile { DecodeFileName = file.DecodeFileName }.ReadLogFile());

            var noFile = new CuLogFile { DecodeFileName = support.DecodePath + "b.csv" };
            // WaitAsync bounds the call at 30 seconds, so a hang on a missing file fails the test
            // instead of stalling it.
            Assert.False(await Task.Run(noFile.ReadLogFile).WaitAsync(TimeSpan.FromSeconds(30)));
        }
    }
}
