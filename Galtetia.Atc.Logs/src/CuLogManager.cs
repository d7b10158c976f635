/*
 * Runs a CU log session for one controller address. The constructor derives the local download,
 * archive and decode folders and the two remote directories. Each entry point first picks the
 * SD-card or RAM directory with SetRemoteFilePath, then lists it into LogCUList as CuLogFile
 * objects with their timestamps parsed from their names. Start filters that list by time,
 * downloads and unpacks each file, then has cus decode them and archive or delete the .dat files.
 * Continue re-lists and decodes without downloading, then reads each file's CSV. StartConnect only
 * lists.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Runtime.CompilerServices;

namespace Galtetia.Atc.Logs
{
    public class CuLogManager
    {
        /// <summary>
        /// Created in the constructor. The IncludeExtendedEventCodes setter uses it, so that
        /// property can only be set after construction.
        /// </summary>
        public CuLogSupport cus;
        private bool _includeExtendedEventCodes;

        /// <summary>
        /// These initial values are rebuilt in the constructor with the controller address added.
        /// </summary>
        public string DownloadPath = Path.Combine(Environment.ExpandEnvironmentVariables("%ORIUXDATAFOLDER%"), @"CuLog/");
        public string ArchivePath = Path.Combine(Environment.ExpandEnvironmentVariables("%ORIUXDATAFOLDER%"), @"CuLog/Archive/");
        public string DecodePath = Path.Combine(Environment.ExpandEnvironmentVariables("%ORIUXDATAFOLDER%"), @"CuLog/csv_files_e/");

        public bool IncludeExtendedEventCodes
        {
            get
            {
                return _includeExtendedEventCodes;
            }
            set
            {
                _includeExtendedEventCodes = value;
                cus.IncludeExtendedEventCodes = value;
                // Only DecodePath is rebuilt. DownloadPath and ArchivePath keep their values.
                DecodePath = Path.Combine(DownloadPath, IncludeExtendedEventCodes ? @"csv_files_x/" : @"csv_files_e/");
            }
        }

        /// <summary>
        /// contains all of the files that have been downloaded and unzipped
        /// </summary>
        private Dictionary<string, CuLogFile> CuLogList = new Dictionary<string, CuLogFile>();
        /// <summary>
        /// All of the files that were downloaded and were created after the time given.
        /// Those not within the specified time will not be added.
        /// </summary>
        public List<CuLogFile> LogCUList = new List<CuLogFile>();
        public string FtpUser { get; set; }
        public string FtpPwd { get; set; }
        public bool ArchiveDownloadedFiles { get; set; }
        /// <summary>
        /// Set to DownloadPath plus "/" so each CuLogFile can append its file name to it directly.
        /// </summary>
        private string DestinationFilePath { get; set; }

        public string RemoteDirectoryWithSd { get; set; }
        private string RemoteDirectoryWithoutSd { get; set; }
        public string RemoteFilePath { get; set; }
        public string IpAddress { get; set; }

        public CuLogManager(string ipAddress)
        {
            cus = new CuLogSupport(ipAddress);
            IpAddress = ipAddress;
            RemoteDirectoryWithSd = @"ftp://" + this.IpAddress + @"/%2F/mnt/sd_card/cuLogging/";
            RemoteDirectoryWithoutSd = @"ftp://" + this.IpAddress + @"/%2F/atc/ramdata/cuLogging/";
            FtpUser = @"atc";
            FtpPwd = Environment.GetEnvironmentVariable("ATCFTPPASSWORD");

            // Example: with the data folder D, DownloadPath becomes D/CuLog/<ip>, and ArchivePath
            // and DecodePath are created under it.
            DownloadPath = Path.Combine(DownloadPath, IpAddress);
            ArchivePath = Path.Combine(DownloadPath, @"Archive/");
            // The flag is still false during construction, so the "e" decode folder is always
            // chosen here.
            DecodePath = Path.Combine(DownloadPath, IncludeExtendedEventCodes ? @"csv_files_x/" : @"csv_files_e/");
            DestinationFilePath = DownloadPath + @"/";
        }

        public void Start(DateTime getFileSince, bool archive, bool delete)
        {
            string[] fileTypes = { ".gz" };
            cus.CreateFolder(DownloadPath);
            cus.CreateFolder(ArchivePath);

            ArchiveDownloadedFiles = archive;

            SetRemoteFilePath();
            // The result of SetRemoteFilePath is not checked. When it returns false,
            // RemoteFilePath keeps its previous value.
            GetCompleteDirectoryList(RemoteFilePath, new NetworkCredential(FtpUser, FtpPwd));

            // Replaces the full listing with only the files at or after the cutoff, so only those
            // are downloaded.
            LogCUList = GetLogFileSince(getFileSince);
            foreach (CuLogFile file in LogCUList)
            {
                file.GetLogFile();
            }

            if (delete)
            {
                // Deletes the downloaded .gz files, leaving the unpacked .dat files.
                cus.DeleteFiles(DownloadPath, fileTypes);
            }
            cus.DecodeFiles();
            string[] decodedFileTypes = { ".dat" };
            if (ArchiveDownloadedFiles)
            {
                cus.MoveFiles(DownloadPath, ArchivePath, decodedFileTypes);
            }
            else
            {
                cus.DeleteFiles(DownloadPath, decodedFileTypes);
            }
        }

        public void Continue(DateTime getFileSince)
        {
            SetRemoteFilePath();
            GetCompleteDirectoryList(RemoteFilePath, new NetworkCredential(FtpUser, FtpPwd));

            LogCUList = GetLogFileSince(getFileSince);

            cus.DecodeFiles();
            foreach (CuLogFile file in LogCUList)
            {
                // Example: "a_b_c_d.dat.gz" becomes DecodePath + "a_b_c_d.csv". DecodePath ends
                // with "/", so plain concatenation works.
                file.DecodeFileName = DecodePath + file.NameOfLog.Replace("dat.gz", "csv");
                file.ReadLogFile();
            }
        }



        /// <summary>
        /// Refreshes LogCUList with every listed file and applies no time filter.
        /// </summary>
        public List<CuLogFile> StartConnect()
        {
            cus.CreateFolder(DownloadPath);
            cus.CreateFolder(ArchivePath);

            SetRemoteFilePath();
            GetCompleteDirectoryList(RemoteFilePath, new NetworkCredential(FtpUser, FtpPwd));

            return LogCUList;
        }

        public List<CuLogFile> GetLogFileSince(DateTime getFileSince)
        {
            // The cutoff is inclusive. Files whose names did not parse carry the time they were
            // listed.
            return LogCUList.Where(l => l.Timestamp >= getFileSince).ToList();
        }

        public bool SetRemoteFilePath()
        {
            try
            {
                // The SD-card directory is preferred. Any answer other than valid, not valid or no
                // response leaves RemoteFilePath unchanged and returns true.
                switch (cus.ValFtpDirectory(RemoteDirectoryWithSd, new NetworkCredential(FtpUser, FtpPwd)))
                {
                    case ValFtpDirectoryResponse.DirectoryValid:
                        RemoteFilePath = RemoteDirectoryWithSd;
                        break;
                    case ValFtpDirectoryResponse.DirectoryNotValid:
                        RemoteFilePath = RemoteDirectoryWithoutSd;
                        break;
                    case ValFtpDirectoryResponse.NoResponse:
                        return false;
                }
            }
            catch (WebException)
            {
                return false;
            }
            return true;
        }

        public void GetCompleteDirectoryList(string ftp, NetworkCredential credentials)
        {
            try
            {
                // The list is replaced before the listing call, so a failed listing leaves it
                // empty.
                LogCUList = new List<CuLogFile>();
                // Each non-empty CRLF-separated line of the listing is taken as one file name.
                string[] directoryList = cus.ConnectFtp(ftp, credentials).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var log in directoryList)
                {
                    // NameOfLog is assigned first, which parses the timestamp. SetFtpDirectory
                    // then needs the IpAddress assigned here.
                    CuLogFile file = new CuLogFile()
                    {
                        NameOfLog = log,
                        IpAddress = this.IpAddress,
                        RemoteFilePath = RemoteFilePath,
                        DestinationFilePath = DestinationFilePath,
                        FtpPwd = FtpPwd,
                        FtpUser = FtpUser
                    };
                    file.SetFtpDirectory();
                    LogCUList.Add(file);
                }
            }
            catch (Exception)
            {
                // Exceptions are rethrown unchanged to the caller.
                throw;
            }
        }

    }
}
