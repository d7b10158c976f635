/*
 * Specializes the base log download for CU logs, whose file names carry the log's time and whose
 * decoded form is a CSV. Setting NameOfLog parses a timestamp from the name, and this timestamp is
 * what the manager filters on. GetLogFile here only downloads into DestinationFilePath and unpacks
 * the file. It checks the path first and does not read the file or update the record times. A
 * separate ReadLogFile call later parses the file at DecodeFileName into Records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using log4net;

namespace Galtetia.Atc.Logs
{
    public class CuLogFile : AtcLogFileBase
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(CuLogFile));

        #region Properties
        public DateTime Timestamp { get; set; } 
        /// <summary>
        /// These per-file credentials are used by GetLogFile here in place of the base class's
        /// default account.
        /// </summary>
        public string FtpUser { get; set; }
        public string FtpPwd { get; set; }

        /// <summary>
        /// Joined to NameOfLog by plain string concatenation, so it must end with a separator.
        /// RemoteFilePath likewise must end with "/".
        /// </summary>
        public string DestinationFilePath { get; set; }
        public string RemoteFilePath { get; set; }
        public string[] DataRecords { get; set; }
        /// <summary>
        /// Path to the decoded CSV, which ReadLogFile reads. It is not the file that Decompress
        /// produces.
        /// </summary>
        public string DecodeFileName { get; set; }
        public List<CuLogRecord> Records { get; set; }

        #endregion

        #region Constructor
        public CuLogFile()
        {
            Records = new List<CuLogRecord>();
        }
        #endregion

        /// <summary>
        /// Builds the full SD and RAM file URIs. Only the base GetLogFile reads them, and the
        /// override here uses RemoteFilePath instead.
        /// </summary>
        public void SetFtpDirectory()
        {
            RemoteFileWithSd = @"ftp://" + this.IpAddress + @"/%2F/mnt/sd_card/cuLogging/" + this.NameOfLog;
            RemoteFileWithoutSd = @"ftp://" + this.IpAddress + @"/%2F/atc/ramdata/cuLogging/" + this.NameOfLog;
        }

        /// <summary>
        /// Returns 0 for any text that is not an int, so a bad name part leads to an invalid date
        /// rather than a parse exception.
        /// </summary>
        public int ToNumber(string numString)
        {
            int number;
            if (int.TryParse(numString, out number))
            {
                return number;
            }
            else
            {
                return 0;
            }
        }

        public override FtpAccessResponse GetLogFile()
        {
            // Rejects a log name that would put the local file outside DestinationFilePath, such
            // as one containing "../".
            if (!IsInsideFolder(DestinationFilePath, DestinationFilePath + this.NameOfLog))
            {
                return FtpAccessResponse.FileNotFound;
            }
            if (DownloadFile(FtpUser, FtpPwd, RemoteFilePath + this.NameOfLog, DestinationFilePath + this.NameOfLog))
            {
                FileInfo fileToDecompress = new FileInfo(DestinationFilePath + this.NameOfLog);
                Decompress(fileToDecompress);
                return FtpAccessResponse.Ok;
            }
            else
            {
                return FtpAccessResponse.FileNotFound;
            }
        }

        /// <summary>
        /// Compares full paths, ignoring case. If either path cannot be resolved, the exception is
        /// caught and false is returned.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            try
            {
                string baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
                // The trailing separator makes "C:/logs" fail to match "C:/logs2/x", which would
                // otherwise pass the prefix test.
                if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()) && !baseFull.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                {
                    baseFull += Path.DirectorySeparatorChar;
                }
                string full = Path.GetFullPath(path);
                return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override void Decompress(FileInfo fileToDecompress)
        {
            using (FileStream originalFileStream = fileToDecompress.OpenRead())
            {
                string currentFileName = fileToDecompress.FullName;
                // Strips only the last extension, so "a.dat.gz" becomes "a.dat".
                string newFileName = currentFileName.Remove(currentFileName.Length - fileToDecompress.Extension.Length);

                if (currentFileName.EndsWith(".gz"))
                {
                    using (FileStream decompressedFileStream = File.Create(newFileName))
                    {
                        using (GZipStream decompressionStream = new GZipStream(originalFileStream, CompressionMode.Decompress))
                        {
                            decompressionStream.CopyTo(decompressedFileStream);
                            Console.WriteLine("Decompressed: {0}", fileToDecompress.Name);
                        }

                        DecompressedFileName = newFileName;
                    }
                }
                else
                {
                    // A file without .gz is used as it is.
                    DecompressedFileName = currentFileName;
                }
            }
        }

        public override string NameOfLog
        {
            get
            {
                return base.NameOfLog;
            }
            set
            {
                base.NameOfLog = value;
                // Takes the first four '_' parts after removing ".dat.gz" as year, month, day and
                // hour. Minutes and seconds are always zero.
                string[] fileTimestamp = NameOfLog.Replace(".dat.gz", "").Split('_');
                try
                {
                     Timestamp = new DateTime(ToNumber(fileTimestamp[0]), ToNumber(fileTimestamp[1]), ToNumber(fileTimestamp[2]), ToNumber(fileTimestamp[3]), 0, 0);
                }
                catch (Exception)
                {
                    // Too few parts (IndexOutOfRange) or a zero or out-of-range value
                    // (ArgumentOutOfRange) falls back to the current time, so such files pass any
                    // earlier cutoff.
                    Timestamp = DateTime.Now;
                }
            }
        }

        public override bool ReadLogFile()
        {
            try
            {
                int waits = 0;
                // Sleeps at most three times for 3 seconds each, for 9 seconds in all, while the
                // decoded file is missing. If it never appears, ReadLines throws and false is
                // returned.
                while (!File.Exists(DecodeFileName) && waits++ < 3)
                {
                    Thread.Sleep(3000);
                }

                LogRecords = File.ReadLines(DecodeFileName).ToArray();
                // Skips the first 8 lines and the final line. A file with fewer than 9 lines gives
                // a negative size, which throws and is caught.
                DataRecords = new string[LogRecords.Length - 9];

                Array.Copy(LogRecords, 8, DataRecords, 0, DataRecords.Length);

                Records = new List<CuLogRecord>();
                foreach (string logRecord in DataRecords)
                {
                    // Skips lines that start with a comma. An empty line throws here, which ends
                    // the whole read with false.
                    if (logRecord[0] != ',')
                    {
                        var fields = logRecord.Split(',');
                        DateTime recordTime;
                        CuLogRecord record = new CuLogRecord();
                        if (DateTime.TryParse(fields[0], out recordTime))
                        {
                            record.Timestamp = recordTime;
                        }
                        record.TimestampString = fields[0];
                        // The second CSV field must be an int, otherwise the read stops with
                        // Records only partly filled. An unparsable timestamp or value does not
                        // stop it: the timestamp keeps its raw text and the value becomes 0.
                        record.EventId = (EventId)int.Parse(fields[1]);
                        if (long.TryParse(fields[2], out long value))
                        {
                            record.EventValue = value;
                        }
                        else
                        {
                            record.EventValue = 0;
                        }
                        // Gives each record a 1-based position among the records kept.
                        record.Index = Records.Count + 1;
                        Records.Add(record);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("Exception reading decoded log file. " + IpAddress + ": " + DecodeFileName, ex);
                return false;
            }
        }



        public override string ToString()
        {
            return NameOfLog;
        }
    }
}
