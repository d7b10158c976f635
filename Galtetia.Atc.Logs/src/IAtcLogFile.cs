/*
 * Declares a contract for getting a log file over FTP and reading its records by timestamp, along
 * with the result codes that the access checks return.
 */
using System;
using System.Collections.Generic;

namespace Galtetia.Atc.Logs
{
    /// <summary>
    /// GetLogFile and every CheckRemoteAccess overload return this; Ok is its only success value.
    /// </summary>
    public enum FtpAccessResponse
    {
        Ok,
        ConnectionFailure,
        AuthenticationFailure,
        FileNotFound,
        UnexpectedFailure,
        FtpNotAvailable
    }

    /// <summary>
    /// NoResponse is the first member, so it is this enum's default value (0).
    /// </summary>
    public enum ValFtpDirectoryResponse
    {
        NoResponse,
        DirectoryNotValid,
        DirectoryValid
    }

    public interface IAtcLogFile
    {
        string RemoteFileWithSd { get; set; }
        string RemoteFileWithoutSd { get; set; }
        string NameOfLog { get; set; }    
        bool DataOnSdCard { get; set; }
        bool DeleteAfterDownload { get; set; }

        string DecompressedFileName { get; set; }

        string IpAddress { get; set; }
        string[] LogRecords { get; set; }
        DateTime OldestRecordDateTime { get; set; }
        /// <summary>
        /// Read-only through this interface, unlike OldestRecordDateTime, so callers cannot set it.
        /// </summary>
        DateTime NewestRecordDateTime { get; }
        string LocalLogFolder { get; set; }

        string[] LogRecordsSince(long epochTimestamp);
        /// <summary>
        /// Same epoch filter as above, but the result is grouped into a list of string arrays sized
        /// by recordsPerChunk.
        /// </summary>
        List<string[]> LogRecordsSince(long epochTimestamp, int recordsPerChunk);

        FtpAccessResponse GetLogFile();
        FtpAccessResponse CheckRemoteAccess();
        FtpAccessResponse CheckRemoteAccess(string userName, string password);
        FtpAccessResponse CheckRemoteAccess(string userName, string password, string remoteDirectory);
        /// <summary>
        /// Unlike the access checks, these take explicit credentials and paths and report only
        /// success or failure as a bool.
        /// </summary>
        bool DownloadFile(string userName, string password, string ftpSourceFilePath, string localDestinationFilePath);
        bool DeleteFile(string userName, string password, string ftpSourceFilePath);
    }
}
