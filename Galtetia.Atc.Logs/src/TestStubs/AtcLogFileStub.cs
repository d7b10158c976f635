/*
 * Stands in for an IAtcLogFile in tests: every FTP and log method returns a preset value instead
 * of touching the network or disk. The static instances preconfigure common outcomes, from a
 * failing access check to a fully successful check, download and delete. Record queries return
 * arrays of the requested size filled with nulls, so callers can test counting and chunking but
 * not record contents.
 */
using System;
using System.Collections.Generic;

namespace Galtetia.Atc.Logs.TestStubs
{
    public class AtcLogFileStub : IAtcLogFile
    {
        private bool _onlyFirstAccessCheckFails;
        /// <summary>
        /// When true, only the first parameterless CheckRemoteAccess call returns the preset
        /// result, and every later call returns Ok. The overloads that take credentials ignore this
        /// flag.
        /// </summary>
        public bool OnlyFailAccessCheckFirstTime
        {
            get => _onlyFirstAccessCheckFails;
            set => _onlyFirstAccessCheckFails = value;
        }
        public string RemoteFileWithSd { get; set; }
        public string RemoteFileWithoutSd { get; set; }

        /// <summary>
        /// The static instances are shared by every test in the process, so the first-call state
        /// and any property changes carry over between tests that use the same instance.
        /// </summary>
        public static AtcLogFileStub AtcLogFile_ConnectionFailureOnCheck = new AtcLogFileStub()
        {
            _checkRemoteAccessResponse = FtpAccessResponse.ConnectionFailure,
        };

        public static AtcLogFileStub AtcLogFile_AuthenticationFailureOnCheck = new AtcLogFileStub()
        {
            _checkRemoteAccessResponse = FtpAccessResponse.AuthenticationFailure,
        };

        public static AtcLogFileStub AtcLogFile_UnexpectedFailureOnCheck = new AtcLogFileStub()
        {
            _checkRemoteAccessResponse = FtpAccessResponse.UnexpectedFailure,
        };
        /// <summary>
        /// Field initializers run before this object initializer, so 10 and 5 replace the defaults
        /// 2 and 1. LogRecordsSince(long) then returns five null entries.
        /// </summary>
        public static AtcLogFileStub AtcLogFile_OkOnCheckAndGetLog = new AtcLogFileStub()
        {
            _checkRemoteAccessResponse = FtpAccessResponse.Ok,
            _getLogFileAccessResponse = FtpAccessResponse.Ok,
            _totalLogRecords = 10,
            _logRecordsSince = 5,
            _deleteFileResponse = true,
            _downloadFileResponse = true,
        };

        private FtpAccessResponse _checkRemoteAccessResponse;
        private FtpAccessResponse _getLogFileAccessResponse;
        private bool _downloadFileResponse;
        private bool _deleteFileResponse;


        private bool _dataOnSdCard;
        private string _nameOfLog;

        public string NameOfLog
        {            
            // Always returns testLogFile; a value written through the setter is stored but never
            // read back.
            get => "testLogFile";
            set => _nameOfLog = value;
        }

        public bool DataOnSdCard
        {
            get => _dataOnSdCard;
            set => _dataOnSdCard = value;
        }

        public bool DeleteAfterDownload {get; set;}
        public string DecompressedFileName { get; set; }
        public string IpAddress { get; set; }
        public string[] LogRecords
        {
            // Every read returns a fresh array of five nulls, and assignments are discarded.
            get => new string[5];
            set { }
        }

        public DateTime OldestRecordDateTime { get; set; }

        private int _totalLogRecords = 2;
        private int _logRecordsSince = 1;
        

        public string[] LogRecordsSince(long epochTimestamp)
        {
            return new string[_logRecordsSince];       
        }

        /// <summary>
        /// Ignores the timestamp and always returns exactly one chunk of recordsPerChunk nulls.
        /// </summary>
        public List<string[]> LogRecordsSince(long epochTimestamp, int recordsPerChunk)        
        {
            return new List<string[]>(1)
            {
                new string[recordsPerChunk]
            };    
        }

        public FtpAccessResponse GetLogFile()
        {
            return _getLogFileAccessResponse;
        }

        /// <summary>
        /// Starts true and is cleared on the first check and never reset, so each instance fails at
        /// most once in first-time-only mode.
        /// </summary>
        private bool _firstTimeChecked = true;
        public FtpAccessResponse CheckRemoteAccess()
        {
            if (_onlyFirstAccessCheckFails)
            {
                if (_firstTimeChecked)
                {
                    _firstTimeChecked = false;
                    return _checkRemoteAccessResponse;
                }
                else
                    return FtpAccessResponse.Ok;
            }
            else
                return _checkRemoteAccessResponse;
        }

        public FtpAccessResponse CheckRemoteAccess(string userName, string password)
        {
            return _checkRemoteAccessResponse;
        }

        public FtpAccessResponse CheckRemoteAccess(string userName, string password, string remoteDirectory)
        {
            return _checkRemoteAccessResponse;
        }

        public bool DownloadFile(string userName, string password, string ftpSourceFilePath, string localDestinationFilePath)
        {
            return _downloadFileResponse;
        }

        public bool DeleteFile(string userName, string password, string ftpSourceFilePath)
        {
            return _deleteFileResponse;
        }

        public DateTime NewestRecordDateTime { get; }
        public string LocalLogFolder { get; set; }
        
    }
}
