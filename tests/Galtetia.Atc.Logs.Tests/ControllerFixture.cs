using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Galtetia.Atc.Logs.Tests
{
    /// <summary>
    /// Starts stubs/controller-ftp.py once on a temporary folder, the controller's file system, and
    /// points ORIUXDATAFOLDER at another, where the library keeps its downloads. ATCFTPPASSWORD and
    /// ATCROOTPASSWORD hold the stand-in controller's passwords.
    /// </summary>
    public sealed class ControllerFixture : IDisposable
    {
        public const string Ip = "127.0.0.1";
        public const string SdCuLogs = "mnt/sd_card/cuLogging";
        public const string RamCuLogs = "atc/ramdata/cuLogging";
        public const string SdSplitLogs = "mnt/sd_card/spltyLogging";
        public const string RamSplitLogs = "root/northwind/Logging/spltyLogging";
        public const string FtpPassword = "<ftp-password>";
        public const string RootPassword = "<root-password>";

        private readonly Process _server;
        public string Controller { get; } = Directory.CreateTempSubdirectory("controller").FullName;
        public string Data { get; } = Directory.CreateTempSubdirectory("oriuxdata").FullName;

        public ControllerFixture()
        {
            Environment.SetEnvironmentVariable("ORIUXDATAFOLDER", Data);
            Environment.SetEnvironmentVariable("ATCFTPPASSWORD", FtpPassword);
            Environment.SetEnvironmentVariable("ATCROOTPASSWORD", RootPassword);
            string stubs = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(stubs, "stubs", "controller-ftp.py")))
                stubs = Path.GetDirectoryName(stubs.TrimEnd('/'));
            _server = Process.Start("/usr/bin/python3", new[] { Path.Combine(stubs, "stubs", "controller-ftp.py"), Controller });
            for (int tries = 0; ; tries++)
            {
                try { using var client = new TcpClient(Ip, 21); return; }
                catch (SocketException) when (tries < 100 && !_server.HasExited) { Thread.Sleep(100); }
            }
        }

        /// <summary>Empties both folders, so that each test starts from a controller with no logs.</summary>
        public void Reset()
        {
            foreach (string folder in new[] { Controller, Data })
                foreach (var dir in new DirectoryInfo(folder).GetDirectories())
                    dir.Delete(true);
        }

        /// <summary>Puts a gzipped log on the controller and returns its path there.</summary>
        public string PutLog(string folder, string name, string content)
        {
            string path = Path.Combine(Controller, folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using var gz = new GZipStream(File.Create(path), CompressionMode.Compress);
            gz.Write(Encoding.ASCII.GetBytes(content));
            return path;
        }

        public void Dispose()
        {
            _server.Kill();
            _server.WaitForExit();
        }
    }

    [CollectionDefinition("controller")]
    public class ControllerCollection : ICollectionFixture<ControllerFixture>
    {
    }
}
