using System.IO;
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
            _controller.PutLog(ControllerFixture.SdCuLogs, "x.dat.gz", "1797588000 1 2\n");
            _controller.PutLog("mnt/sd_card", "x.dat.gz", "1797588000 1 2\n");
            var manager = new CuLogManager(ControllerFixture.Ip);
            var file = manager.StartConnect()[0];
            file.NameOfLog = name;

            Assert.Equal(FtpAccessResponse.FileNotFound, file.GetLogFile());
            Assert.Empty(Directory.GetFiles(_controller.Data, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void ReadLogFileReadsTheDecodedEventsAndFailsOnALineItCannotRead()
        {
            var support = new CuLogSupport(ControllerFixture.Ip);
            support.CreateFolder(support.DownloadPath);
            File.WriteAllText(Path.Combine(support.DownloadPath, "a.dat"), "1797588000 1 2\n1797588060.5 82 5\n");
            support.DecodeFiles();
            var file = new CuLogFile { DecodeFileName = support.DecodePath + "a.csv" };

            Assert.True(file.ReadLogFile());
            Assert.Equal(new[] { "2026-12-18 10:00:00.0,1,2", "2026-12-18 10:01:00.5,82,5" }, file.DataRecords);
            Assert.Equal(new[] { EventId.PhaseBeginGreen, EventId.DetectorOn }, file.Records.ConvertAll(r => r.EventId));

            File.AppendAllText(file.DecodeFileName, "2026-12-18 10:02:00.0,gap,1\n");
            Assert.False(new CuLogFile { DecodeFileName = file.DecodeFileName }.ReadLogFile());
        }
    }
}
