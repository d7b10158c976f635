/*
 * Manages a controller's cuLogging files locally. It lists remote FTP directories to check that
 * they exist, copies, moves or deletes local files filtered by extension, and launches
 * cuLogDecode.exe to turn downloaded logs into CSV files. All folders derive from one
 * per-controller DownloadPath. IncludeExtendedEventCodes keeps DecodePath and the decoder argument
 * in step. The file operations swallow per-file errors, so a failed file is skipped and the rest
 * still run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;

namespace Galtetia.Atc.Logs
{
    public class CuLogSupport
    {
        private bool _includeExtendedEventCodes = false;
        /// <summary>
        /// Setting this rebuilds DecodePath from the current DownloadPath, using csv_files_x for
        /// extended codes and csv_files_e otherwise. Set it after DownloadPath has its final value,
        /// or DecodePath keeps pointing under the old folder.
        /// </summary>
        public bool IncludeExtendedEventCodes 
        {
            get => _includeExtendedEventCodes;
            set 
            {
                _includeExtendedEventCodes = value;
                DecodePath = Path.Combine(DownloadPath, IncludeExtendedEventCodes ? @"csv_files_x/" : @"csv_files_e/");
            }
        }
        public string FtpUser { get; set; }
        public string FtpPwd { get; set; }

        public bool ArchiveDownloadedFiles { get; set; }
        private string DestinationFilePath { get;  set; }
        public string RemoteDirectoryWithSd { get; set; }
        private string RemoteDirectoryWithoutSd { get; set; }

        private string RemoteFilePath { get; set; }

        public string IpAddress { get; set; }

        /// <summary>
        /// Starts as CuLog under the folder named by the ORIUXDATAFOLDER environment variable. The
        /// IP constructor appends the address to it, and the file-path constructor replaces it
        /// outright.
        /// </summary>
        public string DownloadPath = Path.Combine(Environment.ExpandEnvironmentVariables("%ORIUXDATAFOLDER%"), @"CuLog/");
        public string ArchivePath = "";
        public string DecodePath = "";

        /// <summary>
        /// Builds DownloadPath\&lt;address&gt; with Archive and csv_files_e beneath it. DecodePath
        /// is set directly here, so IncludeExtendedEventCodes stays false until it is assigned.
        /// </summary>
        public CuLogSupport(string ipAddress)
        {
            IpAddress = ipAddress;
            RemoteDirectoryWithSd = "ftp://" + IpAddress + "/%2F/mnt/sd_card/cuLogging/"; ;
            RemoteDirectoryWithoutSd = "ftp://" + IpAddress + "/%2F/atc/ramdata/cuLogging/";
            FtpUser = "atc";
            FtpPwd = Environment.GetEnvironmentVariable("ATCFTPPASSWORD");
            DownloadPath = Path.Combine(DownloadPath, IpAddress);
            ArchivePath = Path.Combine(DownloadPath, @"Archive/");
            DecodePath = Path.Combine(DownloadPath, @"csv_files_e/");
            DestinationFilePath = DownloadPath + "/";
        }

        /// <summary>
        /// Removing fileName from filePath leaves its folder; for example, C:\logs\a.dat minus
        /// a.dat gives C:\logs\. For .csv input, DecodePath is that folder itself; otherwise it is
        /// the csv_files_e subfolder. IpAddress, the FTP paths and ArchivePath are not set here.
        /// </summary>
        public CuLogSupport(string filePath,string fileName, string ext)
        {
            var path = filePath.Remove(filePath.Length - fileName.Length);
            DestinationFilePath = path;
            DownloadPath = DestinationFilePath;
            if (ext == ".csv")
                DecodePath = path;
            else
                DecodePath = Path.Combine(path, @"csv_files_e/");
        }

        /// <summary>
        /// Returns DirectoryNotValid when the listing is empty or the server answers file
        /// unavailable (550), and NoResponse for any other failure. It returns DirectoryValid only
        /// when a non-empty listing came back.
        /// </summary>
        public ValFtpDirectoryResponse ValFtpDirectory(string ftp, NetworkCredential credentials)
        {
            try
            {
                if(ConnectFtp(ftp, credentials).Length == 0)
                    return ValFtpDirectoryResponse.DirectoryNotValid; 
            }
            catch(WebException ex)
            {
                var resp = ex.Response as FtpWebResponse;
                if (resp?.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
                    return ValFtpDirectoryResponse.DirectoryNotValid;
                else
                    return ValFtpDirectoryResponse.NoResponse;
            }
            catch(Exception ex)
            {
                return ValFtpDirectoryResponse.NoResponse;
            }
            return ValFtpDirectoryResponse.DirectoryValid;
        }

        /// <summary>
        /// Returns the raw name listing as one string. Any FTP or network failure propagates as an
        /// exception.
        /// </summary>
        public string ConnectFtp(string ftp,NetworkCredential credentials)
        {
            var request = (FtpWebRequest)WebRequest.Create(ftp);
            request.Method = WebRequestMethods.Ftp.ListDirectory;
            request.Credentials = credentials;
            using var resp = (FtpWebResponse)request.GetResponse();
            using var stream = new StreamReader(resp.GetResponseStream());
            string list = stream.ReadToEnd();
            stream.Close(); resp.Close();
            return list;
        }

        public void CreateFolder(string folder)
        {            
            try
            {
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The destination folder must exist and must not already hold a file of the same name;
        /// otherwise File.Copy throws and that file is skipped. Source attributes are reset to
        /// Normal first.
        /// </summary>
        public void CopyFiles(string pathOrigin, string pathDestination, string [] extensions)
        {            
            var files = GetFiles(pathOrigin, extensions);      
            foreach (var file in files)
            {
                try
                {
                    file.Attributes = FileAttributes.Normal;
                    File.Copy(file.FullName, pathDestination + "/" + file.Name);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Extensions need their leading dot. The wildcard result is narrowed to an exact,
        /// case-insensitive extension match, because a pattern such as *.csv can also return .csvx
        /// files. Repeating an extension in the array lists its files twice.
        /// </summary>
        public List<FileInfo> GetFiles(string path,params string [] extensions)
        {
            List<FileInfo> fileList = new List<FileInfo>();            
            foreach (var ext in extensions)
                fileList.AddRange(new DirectoryInfo(path).GetFiles("*" + ext).Where(p => p.Extension.Equals(ext, StringComparison.CurrentCultureIgnoreCase)).ToArray());
            return fileList;
        }

        public void DeleteFiles(string path, string[] extensions)
        {
            var files = GetFiles(path, extensions);
            foreach (var file in files)
            {
                try
                {
                    file.Attributes = FileAttributes.Normal;
                    File.Delete(file.FullName);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// The same per-file rules as CopyFiles apply: an existing target or a missing folder makes
        /// File.Move throw, and that file stays where it was.
        /// </summary>
        public void MoveFiles(string pathOrigin, string pathDestination, string[] extensions)
        {            
            var files = GetFiles(pathOrigin, extensions);
            foreach (var file in files)
            {
                try
                {
                    file.Attributes = FileAttributes.Normal;
                    File.Move(file.FullName, pathDestination + "/" + file.Name);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Starts the decoder from the application folder, with DownloadPath as the working
        /// directory, and waits for it to exit, so the CSV files are complete on return.
        /// </summary>
        public void DecodeFiles()
        {            
            Process p = new Process();
            ProcessStartInfo pinfo = new ProcessStartInfo();
            pinfo.FileName = AppContext.BaseDirectory + "cuLogDecode.exe";
            pinfo.WorkingDirectory = DownloadPath;
            // The x or e argument matches the csv_files_x or csv_files_e folder chosen for
            // DecodePath.
            pinfo.Arguments = IncludeExtendedEventCodes ? " . x " : " . e ";
            p.StartInfo.UseShellExecute = true;
            p.StartInfo = pinfo;      
            p.Start();
            p.WaitForExit();
        }
    }
}
