/*
 * Runs CuLogManager against the fixture server. StartConnect lists logs from the SD card when it
 * has any, else from RAM. Start keeps only the log from the since day, writes its decoded CSV to
 * csv_files_e, archives the .dat and leaves no .gz behind. Continue then loads each log once, and
 * includes extended event codes only when asked.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Galtetia.Atc.Logs.Tests
{
    [Collection("controller")]
    public class CuLogManagerTests
    {
        // 2026-12-18 10:00:00 UTC: phase 2 begins green, a TOD time plan change (extended), detector 5 on.
        private const string Events = "1797588000 1 2\n1797588000.5 10001 3\n1797588001 82 5\n";
        private readonly ControllerFixture _controller;

        public CuLogManagerTests(ControllerFixture controller)
        {
            _controller = controller;
            _controller.Reset();
        }

        [Fact]
        public void StartConnectListsTheLogsFromTheSdCardElseFromRam()
        {
            _controller.PutLog(ControllerFixture.RamCuLogs, "2026_12_17_09.dat.gz", Events);
            var logs = new CuLogManager(ControllerFixture.Ip).StartConnect();
            // The timestamp comes from the year_month_day_hour file name.
            Assert.Equal("2026_12_17_09.dat.gz", Assert.Single(logs).NameOfLog);
            Assert.Equal(new DateTime(2026, 12, 17, 9, 0, 0), logs[0].Timestamp);
            Assert.EndsWith("/atc/ramdata/cuLogging/", logs[0].RemoteFilePath);

            // Once the SD card has a log, the RAM log is no longer listed.
            _controller.PutLog(ControllerFixture.SdCuLogs, "2026_12_18_10.dat.gz", Events);
            logs = new CuLogManager(ControllerFixture.Ip).StartConnect();
            Assert.Equal("2026_12_18_10.dat.gz", Assert.Single(logs).NameOfLog);
            Assert.Equal(new DateTime(2026, 12, 18, 10, 0, 0), logs[0].Timestamp);
            Assert.EndsWith("/mnt/sd_card/cuLogging/", logs[0].RemoteFilePath);
        }

        [Fact]
        public void StartDecodesTheLogsSinceTheDateArchivesTheDatAndDeletesTheGz()
        {
            _controller.PutLog(ControllerFixture.SdCuLogs, "2026_12_17_09.dat.gz", Events);
            _controller.PutLog(ControllerFixture.SdCuLogs, "2026_12_18_10.dat.gz", Events);
            var manager = new CuLogManager(ControllerFixture.Ip);

            manager.Start(new DateTime(2026, 12, 18), archive: true, delete: true);

            // The log from the day before since is neither decoded nor archived.
            Assert.Equal(new[] { "2026_12_18_10.csv" }, Names(Path.Combine(manager.DownloadPath, "csv_files_e")));
            Assert.Equal(new[] { "2026_12_18_10.dat" }, Names(manager.ArchivePath));
            // No .gz or .dat file remains beside these two folders.
            Assert.Equal(new[] { "Archive", "csv_files_e" },
                Directory.GetFileSystemEntries(manager.DownloadPath).Select(Path.GetFileName).Order());
        }

        /// <summary>
        /// Code 10001 in Events is extended, so TimePlanChangeTOD appears only when
        /// IncludeExtendedEventCodes is true.
        /// </summary>
        [Theory]
        [InlineData(false, new[] { EventId.PhaseBeginGreen, EventId.DetectorOn })]
        [InlineData(true, new[] { EventId.PhaseBeginGreen, EventId.TimePlanChangeTOD, EventId.DetectorOn })]
        public void ContinueAfterStartReadsEachLogOnce(bool extended, EventId[] expected)
        {
            _controller.PutLog(ControllerFixture.SdCuLogs, "2026_12_17_09.dat.gz", Events);
            _controller.PutLog(ControllerFixture.SdCuLogs, "2026_12_18_10.dat.gz", Events);
            var manager = new CuLogManager(ControllerFixture.Ip) { IncludeExtendedEventCodes = extended };
            var since = new DateTime(2026, 12, 18);

            manager.Start(since, archive: true, delete: true);
            manager.Continue(since);

            // Single shows that Continue did not add a second copy of the log Start already
            // loaded, nor the earlier-day log.
            var records = Assert.Single(manager.LogCUList).Records;
            Assert.Equal(expected, records.Select(r => r.EventId));
            // TimePlanChangeTOD is filed under ActivePhase, so the extended row adds no category.
            Assert.Equal(new[] { EventCategory.ActivePhase, EventCategory.Detector },
                records.Select(r => r.EventGroup).Distinct());
            // Epoch 1797588001 is one second after the first record and prints with a tenths digit
            // of 0.
            Assert.Equal("2026-12-18 10:00:01.0", records.Last().TimestampString);
            Assert.Equal(5, records.Last().EventValue);
        }

        private static string[] Names(string folder) =>
            Directory.GetFiles(folder).Select(Path.GetFileName).ToArray();
    }
}
