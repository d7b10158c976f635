/*
 * Downloads one gzipped log from a controller over FTP, unpacks it and keeps its space-separated
 * lines in memory, with each line starting with an epoch-seconds timestamp. Setting IpAddress
 * rebuilds the SD-card and RAM base directories. CheckRemoteAccess probes those directories and
 * sets DataOnSdCard. GetLogFile then picks RemoteFileWithSd or RemoteFileWithoutSd from that flag
 * and runs a fixed chain: DownloadFile, an optional DeleteFile, Decompress, ReadLogFile and
 * UpdateTimestampsForFile. Each step reads the state the one before it left, such as
 * DecompressedFileName and LogRecords. LogRecordsSince and RemoveLastRecordIfBad work on
 * LogRecords once it has been loaded.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.IO.Compression;
using log4net;


namespace Galtetia.Atc.Logs
{
    public class AtcLogFileBase : IAtcLogFile
    {
        #region Fields

        /// <summary>
        /// This logger is tied to this base type, so messages from these methods carry its name
        /// even when a derived instance runs them.
        /// </summary>
        private readonly ILog _logger = LogManager.GetLogger(typeof(AtcLogFileBase));
        private string _ipAddress;
        /// <summary>
        /// The default FTP credentials, used by GetLogFile and the parameterless CheckRemoteAccess.
        /// The password comes from the environment and is null when that variable is not set.
        /// </summary>
        protected readonly string _userName = "atc";
        protected readonly string _password = Environment.GetEnvironmentVariable("ATCFTPPASSWORD");
        /// <summary>
        /// Both base directories are set only by the IpAddress setter, so they stay null until an
        /// address is assigned.
        /// </summary>
        protected string _baseDirOnSdCard;
        protected string _baseDirInRam;

        #endregion

        #region Properties

        /// <summary>
        /// Full remote file URIs. GetLogFile uses the first when DataOnSdCard is true and the
        /// second otherwise.
        /// </summary>
        public string RemoteFileWithSd { get; set; }
        public string RemoteFileWithoutSd { get; set; }
        public virtual string NameOfLog { get; set; }
        /// <summary>
        /// Set by the two-argument CheckRemoteAccess, so that check must run before GetLogFile for
        /// the right remote file to be chosen.
        /// </summary>
        public bool DataOnSdCard { get; set; }
        public bool DeleteAfterDownload { get; set; }
        /// <summary>
        /// Written by Decompress and read by ReadLogFile, so Decompress has to run first.
        /// </summary>
        public string DecompressedFileName { get; set; }

        public string IpAddress
        {
            get
            {
                return _ipAddress;
            }

            set
            {
                _ipAddress = value;
                // The encoded slash (%2F) makes each path start at the server's root rather than
                // at the login directory. Both strings are rebuilt on every assignment.
                _baseDirOnSdCard = @"ftp://" + IpAddress + @"/%2F/mnt/sd_card/spltyLogging/";
                _baseDirInRam = @"ftp://" + IpAddress + @"/%2F/root/northwind/Logging/spltyLogging/";
            }
        }

        /// <summary>
        /// Combined with the address and log name in GetLogFile to form the local .gz path.
        /// </summary>
        public string LocalLogFolder { get; set; } = @"C:/ProgramData/Northwind Signals/";

        public string[] LogRecords { get; set; } = Array.Empty<string>();

        /// <summary>
        /// Only UpdateTimestampsForFile sets NewestRecordDateTime. This one can also be set from
        /// outside.
        /// </summary>
        public DateTime OldestRecordDateTime { get; set; } = DateTime.MinValue;


        public DateTime NewestRecordDateTime { get; private set; } = DateTime.MinValue;

        #endregion



        #region Public methods
        /// <summary>
        /// Keeps records whose first space-separated field, parsed as a long, is strictly greater
        /// than epochTimestamp, so a record equal to the cutoff is dropped. A non-numeric first
        /// field throws FormatException.
        /// </summary>
        public string[] LogRecordsSince(long epochTimestamp)
        {
            List<string> recordsSince = new List<string>();
            foreach (string logRecord in LogRecords)
            {
                if (long.Parse(logRecord.Split(' ')[0]) > epochTimestamp)
                {
                    recordsSince.Add(logRecord);
                }
            }
            return recordsSince.ToArray();
        }

        /// <summary>
        /// Splits the filtered records into arrays of recordsPerChunk, with a shorter last array
        /// for any remainder. A recordsPerChunk of zero throws DivideByZeroException, and no
        /// matching records gives an empty list.
        /// </summary>
        public List<string[]> LogRecordsSince(long epochTimestamp, int recordsPerChunk)
        {
            List<string[]> recordGroups = new List<string[]>();

            string[] allRecords = LogRecordsSince(epochTimestamp);
            int totalRecords = allRecords.Length;

            // Example: 10 records in chunks of 4 give leftovers 2 and totalGroups 3, so the groups
            // cover records 0–3, 4–7 and 8–9.
            int leftovers = totalRecords % recordsPerChunk;
            int totalGroups = totalRecords / recordsPerChunk;
            if (leftovers > 0)
            {
                totalGroups++;
            }

            for (int g = 0; g < totalGroups; g++)
            {
                string[] thisChunk = new string[recordsPerChunk];
                int recordStart = g * recordsPerChunk;
                int recordStop = recordStart + recordsPerChunk - 1;
                // Only the last group is resized, and only when the division left a remainder.
                if ((g + 1 == totalGroups) && leftovers > 0)
                {
                    thisChunk = new string[leftovers];
                    recordStop = recordStart + leftovers - 1;
                }
                // The length is recordStop − recordStart + 1 because recordStop is an inclusive
                // index.
                Array.Copy(allRecords, recordStart, thisChunk, 0, recordStop - recordStart  +1);
                recordGroups.Add(thisChunk);
            }
            return recordGroups;
        }

        public virtual FtpAccessResponse GetLogFile()
        {
            // The local name is "<ip>-<log name>.gz" inside LocalLogFolder, and any earlier
            // download of the same log is overwritten.
            string localNameAndPath = Path.Combine(LocalLogFolder, this.IpAddress + '-' + this.NameOfLog + ".gz");

            FtpAccessResponse response = FtpAccessResponse.Ok;

            string remoteFileName = DataOnSdCard ? RemoteFileWithSd : RemoteFileWithoutSd;

            // A failed download returns FileNotFound and clears LogRecords. Once the download
            // succeeds the result stays Ok, whatever the later steps return.
            if (DownloadFile(_userName, _password, remoteFileName, localNameAndPath))
            {
                if (DeleteAfterDownload)
                {
                    // The delete runs under a second account whose password comes from the
                    // environment, not under the download credentials. Its result is not checked.
                    DeleteFile("root", Environment.GetEnvironmentVariable("ATCROOTPASSWORD"), remoteFileName);
                }

                FileInfo fileToDecompress = new FileInfo(localNameAndPath);
                Decompress(fileToDecompress);
                // ReadLogFile reads the DecompressedFileName that Decompress just set, and
                // UpdateTimestampsForFile needs the LogRecords it loads.
                this.ReadLogFile();
                UpdateTimestampsForFile();
            }
            else
            {
                response = FtpAccessResponse.FileNotFound;
                LogRecords = Array.Empty<string>();
            }

            return response;
        }

        public FtpAccessResponse CheckRemoteAccess()
        {
            return CheckRemoteAccess(_userName, _password);
        }

        /// <summary>
        /// IpAddress must be set first, because both the ping and the directory URIs depend on it.
        /// </summary>
        public FtpAccessResponse CheckRemoteAccess(string userName, string password)
        {
            _logger.Debug("Checking remote access to: " + _baseDirOnSdCard);

            using Ping ping = new Ping();
            // The ping result is used only at the end, to tell an unreachable host apart from a
            // host that answers but whose FTP fails.
            PingReply pingReply = ping.Send(IpAddress);

            // Check for SD card directory first, if not found, then check directory in RAM
            FtpAccessResponse response = CheckRemoteAccess(userName, password, _baseDirOnSdCard);

            if (response == FtpAccessResponse.Ok)
            {
                _logger.Debug("    SD Card dir found  for " + IpAddress);
                DataOnSdCard = true;
            }
            else
            {
                _logger.Debug("SD card not found, Checking remote access to: " + _baseDirInRam);
                // DataOnSdCard becomes false whenever the SD directory fails for any reason, even
                // when the RAM directory fails too.
                DataOnSdCard = false;
                response = CheckRemoteAccess(userName, password, _baseDirInRam);
                _logger.Debug($"    CheckRemoteAccess to Flash location returned {response}");
            }

            // Host up but FTP connection refused or timed out: reported as FtpNotAvailable instead
            // of ConnectionFailure.
            if (pingReply.Status == IPStatus.Success && response == FtpAccessResponse.ConnectionFailure)
            {
                response = FtpAccessResponse.FtpNotAvailable;
            }

            return response;
        }

        /// <summary>
        /// Reaches the server by listing remoteDirectory and maps the outcome to FtpAccessResponse.
        /// It catches every exception and never throws.
        /// </summary>
        public FtpAccessResponse CheckRemoteAccess(string userName, string password, string remoteDirectory)
        {
            FtpAccessResponse response;

            FtpWebRequest request = CreateFtpWebRequest(remoteDirectory, userName, password);
            request.Method = WebRequestMethods.Ftp.ListDirectory;
            request.Timeout = 10000; // 10  seconds

            try
            {
                // Any successful listing counts as Ok. The response is closed straight away
                // because its contents are not used.
                FtpWebResponse listResponse = (FtpWebResponse)request.GetResponse();
                listResponse.Close();
                response = FtpAccessResponse.Ok;
            }
            catch (WebException ex)
            {
                _logger.Debug("WebException being handled in AtcLogFileBase.CheckRemoteAccess()", ex);

                switch (ex.Status)
                {
                    case WebExceptionStatus.ConnectFailure:
                        response = FtpAccessResponse.ConnectionFailure;
                        break;
                    // Every FTP protocol error is reported as an authentication failure.
                    case WebExceptionStatus.ProtocolError:
                        response = FtpAccessResponse.AuthenticationFailure;
                        break;
                    case WebExceptionStatus.Timeout:
                        response = FtpAccessResponse.ConnectionFailure;
                        break;
                    default:
                        _logger.Error(
                            $" Unexpected WebException in AtcLogFileBase.CheckRemoteAccess with Status = {ex.Status}", ex);
                        // For other statuses, a "(550)" in the message (the FTP code for an
                        // unavailable file) maps to FileNotFound.
                        response = ex.Message.Contains("(550)") ? FtpAccessResponse.FileNotFound : FtpAccessResponse.UnexpectedFailure;
                        break;
                }
                // Closes any error response that came with the exception.
                ex.Response?.Close();
            }
            catch (Exception ex)
            {
                _logger.Error("Unexpected General Exception in AtcLogFileBase.CheckRemoteAccess.", ex);
                response = FtpAccessResponse.UnexpectedFailure;
            }

            return response;
        }

        /// <summary>
        /// Streams the remote file into localDestinationFilePath in 2048-byte reads until Read
        /// returns 0. It returns false on any exception and never throws. The local file is created
        /// only after the server has answered, and FileMode.Create overwrites any existing copy.
        /// </summary>
        public bool DownloadFile(string userName, string password, string ftpSourceFilePath, string localDestinationFilePath)
        {
            try
            {
                byte[] buffer = new byte[2048];

                _logger.Debug("Downloading file: " + ftpSourceFilePath);

                FtpWebRequest request = CreateFtpWebRequest(ftpSourceFilePath, userName, password);
                request.Method = WebRequestMethods.Ftp.DownloadFile;

                using FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                Stream responseStream = response.GetResponseStream();


                // Create a file on the local machine to copy the file into.
                using var fileStream = new FileStream(localDestinationFilePath, FileMode.Create);

                // Copy the file from server to local machine.
                while (true)
                {
                    if (responseStream != null)
                    {
                        int bytesRead = responseStream.Read(buffer, 0, buffer.Length);

                        if (bytesRead == 0)
                        {
                            break;
                        }

                        fileStream.Write(buffer, 0, bytesRead);
                    }
                }
                _logger.Debug("    done");

                // Close the streams.
                fileStream.Close();
                // Closing here ends the copy before returning true. The using declarations dispose
                // the streams again at scope exit, which is harmless.
                fileStream.Dispose();
                response.Close();

            }
            catch (WebException ex)
            {
                var faultResponse = (FtpWebResponse)ex.Response;
                // An unavailable file (550) is logged only at debug level. Any other WebException
                // is logged as an error, and both return false.
                if (faultResponse?.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
                {
                    _logger.Debug("Log file is not available on device " + IpAddress + ": " + ftpSourceFilePath);
                }
                else
                {
                    _logger.Error("WebException downloading file. " + IpAddress + ": " + ftpSourceFilePath, ex);
                }

                faultResponse?.Close();

                return false;
            }
            catch (Exception ex)
            {
                _logger.Error("Unexpected Exception downloading file. " + IpAddress + ": " + ftpSourceFilePath, ex);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when the file was deleted or was already unavailable, so a repeated delete
        /// still counts as success.
        /// </summary>
        public bool DeleteFile(string userName, string password, string ftpSourceFilePath)
        {
            bool success = false;

            try
            {
                _logger.Debug("Deleting remote file: " + ftpSourceFilePath);

                FtpWebRequest request = CreateFtpWebRequest(ftpSourceFilePath, userName, password);
                request.Method = WebRequestMethods.Ftp.DeleteFile;

                FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                _logger.Debug($"    delete returned {response.StatusCode}: {response.StatusDescription}");

                FtpStatusCode status = response.StatusCode;
                // A status response of "file unavailable" is also treated as deleted.
                if ((status == FtpStatusCode.FileActionOK) || (status == FtpStatusCode.ActionNotTakenFileUnavailable))
                {
                    success = true;
                }
                response.Close();

            }
            catch (WebException ex)
            {
                var faultResponse = (FtpWebResponse)ex.Response;
                // The same rule is applied when the file-unavailable status arrives as a
                // WebException.
                if (faultResponse?.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
                {
                    _logger.Info("Log file is not available to delete on device " + IpAddress + ": " + ftpSourceFilePath);
                    success = true;
                }
                else
                {
                    _logger.Error("WebException deleting file. " + IpAddress + ": " + ftpSourceFilePath, ex);
                    success = false;
                }

                faultResponse?.Close();
            }
            catch (Exception ex)
            {
                success = false;
                _logger.Error("Unexpected Exception deleting file. " + IpAddress + ": " + ftpSourceFilePath, ex);
            }

            return success;
        }



        #endregion

        #region Private methods

        /// <summary>
        /// ftpDirectoryPath must be an absolute URI, otherwise the Uri constructor throws. Callers
        /// also pass full file URIs here.
        /// </summary>
        private FtpWebRequest CreateFtpWebRequest(string ftpDirectoryPath, string userName, string password, bool keepAlive = false)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri(ftpDirectoryPath));
            request.Proxy = null;
            // Passive mode lets the client open the data connection, and binary mode keeps the
            // gzip bytes unchanged.
            request.UsePassive = true;
            request.UseBinary = true;
            // Off by default, so each request uses a new control connection that closes when the
            // request ends.
            request.KeepAlive = keepAlive;
            request.Credentials = new NetworkCredential(userName, password);
            return request;
        }

        /// <summary>
        /// Decompresses a gzipped log file into a .dat file beside it.
        /// </summary>
        /// <param name="fileToDecompress"></param>
        public virtual void Decompress(FileInfo fileToDecompress)
        {
            using (FileStream originalFileStream = fileToDecompress.OpenRead())
            {
                string currentFileName = fileToDecompress.FullName;
                // Swaps the last extension for ".dat", so "x.gz" becomes "x.dat" in the same
                // folder.
                string newFileName = currentFileName.Remove(currentFileName.Length - fileToDecompress.Extension.Length) + ".dat";

                using (FileStream decompressedFileStream = File.Create(newFileName))
                {
                    using (GZipStream decompressionStream = new GZipStream(originalFileStream, CompressionMode.Decompress))
                    {
                        decompressionStream.CopyTo(decompressedFileStream);
                        Console.WriteLine("Decompressed: {0}", fileToDecompress.Name);
                    }

                    // Set only after the copy finishes, so a failed decompression leaves the
                    // previous value in place.
                    DecompressedFileName = newFileName;
                }
            }
        }

        /// <summary>
        /// Loads every line of DecompressedFileName into LogRecords. On any error it logs, returns
        /// false and leaves LogRecords as it was.
        /// </summary>
        public virtual bool ReadLogFile()
        {
            try
            {
                LogRecords = File.ReadLines(DecompressedFileName).ToArray();
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("Exception reading log file. " + IpAddress + ": " + DecompressedFileName, ex);
                return false;
            }
        }

        /// <summary>
        /// Drops the last record when it has fewer than minFields space-separated fields, for
        /// example a cut-off final line. It always returns true, and null or empty LogRecords is
        /// left alone.
        /// </summary>
        public bool RemoveLastRecordIfBad(int minFields = 3)
        {
            if ((LogRecords != null) && (LogRecords.Length > 0))
            {
                string lastRecord = LogRecords.Last().Trim();
                // Example: "123 A" splits into 2 fields, which is below the default 3, so it is
                // removed. Double spaces inside a line add empty fields to the count.
                int fields = lastRecord.Split(' ').Length;
                if (fields < minFields)
                {
                    string[] tempArray = new string[LogRecords.Length - 1];
                    Array.Copy(LogRecords, tempArray, LogRecords.Length - 1);
                    LogRecords = tempArray;
                }
            }

            return true;
        }


        /// <summary>
        /// Finds the oldest and newest record times from the first space-separated field of each
        /// record, read as seconds after the 1970 epoch. With no records, both become MinValue.
        /// </summary>
        public virtual void UpdateTimestampsForFile()
        {
            if (LogRecords.Length > 0)
            {
                // Starting Oldest at MaxValue and Newest at MinValue lets the first record set
                // both values.
                OldestRecordDateTime = DateTime.MaxValue;
                NewestRecordDateTime = DateTime.MinValue;
            }
            else
            {
                OldestRecordDateTime = DateTime.MinValue;
                NewestRecordDateTime = DateTime.MinValue;
            }

            foreach (string logRecord in LogRecords)
            {
                // A non-numeric first field throws FormatException here, and that exception is not
                // caught.
                long epoch = long.Parse(logRecord.Split(' ')[0]);

                // The result has Unspecified kind. The seconds are added to midnight at the 1970
                // epoch with no time-zone conversion.
                DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                dateTime = dateTime.AddSeconds(epoch);
                if (dateTime < OldestRecordDateTime)
                {
                    OldestRecordDateTime = dateTime;
                }

                if (dateTime > NewestRecordDateTime)
                {
                    NewestRecordDateTime = dateTime;
                }
            }
        }


        #endregion
    }
}
