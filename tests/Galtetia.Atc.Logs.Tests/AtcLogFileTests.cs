/*
 * Exercises the log-file classes against the fixture's server. Each theory row puts a gzipped log
 * in the SD-card or RAM folder, then checks that CheckRemoteAccess finds it and that GetLogFile
 * downloads and parses it, drops malformed records and deletes the remote copy. The other tests
 * show that a failed delete still leaves the download successful, that the FTP password is taken
 * when the object is built, and how LogRecordsSince filters and chunks records with no server at
 * all.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Galtetia.Atc.Logs.Tests
{
    /// <summary>
    /// Shares the one fixture server with the other controller tests, and xUnit runs a collection's
    /// tests one at a time, so the environment variables changed below are not seen by a parallel
    /// test.
    /// </summary>
    [Collection("controller")]
    public class AtcLogFileTests
    {
        private readonly ControllerFixture _controller;

        public AtcLogFileTests(ControllerFixture controller)
        {
            _controller = controller;
            // xUnit builds a new instance for each test, so every test starts with empty
            // controller and download folders.
            _controller.Reset();
        }

        /// <summary>
        /// Each row holds a log object, the number of space-separated fields a well-formed record
        /// has, and whether its folder is on the SD card.
        /// </summary>
        public static TheoryData<AtcLogFileBase, int, bool> Logs => new()
        {
            { new SplitLogFile(), 3, true },
            { new TspInputLogFile(), 14, false },
            { new TspRemoteCallLogFile(), 33, true },
        };

        [Theory]
        [MemberData(nameof(Logs))]
        public void GetLogFileDownloadsReadsAndDeletesTheLog(AtcLogFileBase log, int fields, bool onSdCard)
        {
            // All three kinds are placed in the split-log folders; only the SD-or-RAM choice
            // differs.
            string folder = onSdCard ? ControllerFixture.SdSplitLogs : ControllerFixture.RamSplitLogs;
            // Builds one record line made of the epoch followed by 1 to count-1, e.g.
            // Record(1797588000, 3) gives "1797588000 1 2".
            string Record(long epoch, int count) => string.Join(' ', Enumerable.Range(0, count).Select(i => i == 0 ? epoch : i));
            // The third line has one field too few, so only two records are expected; the first
            // two are out of time order and 60 s apart.
            string remote = _controller.PutLog(folder, log.NameOfLog + ".gz",
                $"{Record(1797588060, fields)}\n{Record(1797588000, fields)}\n{Record(1797588120, fields - 1)}\n");
            log.IpAddress = ControllerFixture.Ip;
            log.LocalLogFolder = _controller.Data;
            log.DeleteAfterDownload = true;

            Assert.Equal(FtpAccessResponse.Ok, log.CheckRemoteAccess());
            Assert.Equal(onSdCard, log.DataOnSdCard);
            Assert.Equal(FtpAccessResponse.Ok, log.GetLogFile());

            Assert.Equal(2, log.LogRecords.Length);
            // The oldest record comes from the second line and the newest from the first, so both
            // are picked by time, not by position.
            Assert.Equal(new DateTime(2026, 12, 18, 10, 0, 0), log.OldestRecordDateTime);
            Assert.Equal(new DateTime(2026, 12, 18, 10, 1, 0), log.NewestRecordDateTime);
            Assert.False(File.Exists(remote));

            // The remote file is gone, so a second download reports FileNotFound and leaves
            // LogRecords empty rather than holding the previous records.
            Assert.Equal(FtpAccessResponse.FileNotFound, log.GetLogFile());
            Assert.Empty(log.LogRecords);
        }

        [Fact]
        public void GetLogFileKeepsTheLogWhenTheRootPasswordSettingIsWrong()
        {
            string remote = _controller.PutLog(ControllerFixture.SdSplitLogs, "perSplit.gz", "1797588000 1 2\n");
            var log = new SplitLogFile { IpAddress = ControllerFixture.Ip, LocalLogFolder = _controller.Data, DataOnSdCard = true, DeleteAfterDownload = true };
            // A wrong root password must not fail the download; only the delete is skipped, so the
            // remote file stays.
            Environment.SetEnvironmentVariable("ATCROOTPASSWORD", "changed");
            try
            {
                Assert.Equal(FtpAccessResponse.Ok, log.GetLogFile());
                Assert.True(File.Exists(remote));
            }
            finally
            {
                // Restored in finally because the fixture and the process environment are shared
                // by later tests.
                Environment.SetEnvironmentVariable("ATCROOTPASSWORD", ControllerFixture.RootPassword);
            }
        }

        [Fact]
        public void CheckRemoteAccessFindsTheSdCardElseRamAndRefusesAWrongPassword()
        {
            var log = new SplitLogFile { IpAddress = ControllerFixture.Ip };
            // Only the RAM folder exists here, so access falls back to RAM.
            Directory.CreateDirectory(Path.Combine(_controller.Controller, ControllerFixture.RamSplitLogs));
            Assert.Equal(FtpAccessResponse.Ok, log.CheckRemoteAccess());
            Assert.False(log.DataOnSdCard);

            // With both folders present, the SD card is preferred.
            Directory.CreateDirectory(Path.Combine(_controller.Controller, ControllerFixture.SdSplitLogs));
            Assert.Equal(FtpAccessResponse.Ok, log.CheckRemoteAccess());
            Assert.True(log.DataOnSdCard);

            Assert.Equal(FtpAccessResponse.AuthenticationFailure, log.CheckRemoteAccess("atc", "wrong"));

            // The changed FTP password is restored before CheckRemoteAccess is called, yet the
            // call still fails, so the password is read when the object is constructed.
            Environment.SetEnvironmentVariable("ATCFTPPASSWORD", "changed");
            var changed = new SplitLogFile { IpAddress = ControllerFixture.Ip };
            Environment.SetEnvironmentVariable("ATCFTPPASSWORD", ControllerFixture.FtpPassword);
            Assert.Equal(FtpAccessResponse.AuthenticationFailure, changed.CheckRemoteAccess());
        }
    }

    public class LogRecordsSinceTests
    {
        [Fact]
        public void LogRecordsSinceKeepsLaterRecordsAndChunksThem()
        {
            // Six records with epochs 100 to 105.
            var log = new SplitLogFile { LogRecords = Enumerable.Range(0, 6).Select(i => $"{100 + i} 1 2").ToArray() };

            // Keeps only records strictly later than 100, so the record at 100 is dropped.
            Assert.Equal(new[] { "101 1 2", "102 1 2", "103 1 2", "104 1 2", "105 1 2" }, log.LogRecordsSince(100));
            // The five kept records in chunks of at most 2 give sizes 2, 2 and 1.
            Assert.Equal(new[] { 2, 2, 1 }, log.LogRecordsSince(100, 2).Select(chunk => chunk.Length));
            Assert.Equal("105 1 2", log.LogRecordsSince(100, 2)[2][0]);
        }
    }
}
