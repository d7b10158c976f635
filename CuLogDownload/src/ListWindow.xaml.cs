/*
 * Shows one log's records in a filterable grid and can post them as JSON. The log comes either
 * from the controller list or from a file picked on disk. Both working constructors run
 * LoadSettings and build a CuLogSupport. They then set DecodeFileName on a CuLogFile from
 * CuLogSupport.DecodePath and the file name, call ReadLogFile, and bind the records to the grid.
 * Publishing later uses the LogFile and SpinnakerReportsUrl set during construction. Construction
 * failures are logged and shown, but the window is still handed back to its caller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using log4net;
using Microsoft.Win32;
using Galtetia.Atc.Logs;
using System.IO;
using System.Text;
using CuLogDownload.Properties;
using System.Text.Json;
using System.Net;

namespace CuLogDownload
{
    /// <summary>
    /// Interaction logic for ListWindow.xaml
    /// </summary>
    public partial class ListWindow : Window
    {
        readonly ILog _logger = LogManager.GetLogger(typeof(ListWindow));

        public ListWindow()
        {
            InitializeComponent();
            LoadSettings();
        }

        /// <summary>
        /// The route and DeviceId are appended directly to the configured base, so the base must
        /// end with '/'. When the setting is empty, the panel keeps its hidden markup state.
        /// </summary>
        private void LoadSettings()
        {
            SpinnakerReportsUrl = Settings.Default.SpinnakerPublishUrl;

            if (!string.IsNullOrEmpty(SpinnakerReportsUrl))
            {
                SpinnakerReportsUrl = SpinnakerReportsUrl + "Intersection/CuLogRecordsFrom/" + Settings.Default.DeviceId;
                PublishUrl.Content = SpinnakerReportsUrl;
                // The panel shows only when there is a base address and ShowPublish is also set.
                CanPublish = Settings.Default.ShowPublish;
                PublishPanel.Visibility = CanPublish ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public CuLogFile LogFile { get; set; }
        public bool CanPublish { get; set; }
        public string SpinnakerReportsUrl { get; set; }

        /// <summary>
        /// Used for a log chosen from the controller list. GetLogFile runs first. Then .gz files in
        /// DownloadPath are moved to ArchivePath, and only after that does DecodeFiles run. The
        /// .dat files in DownloadPath are deleted last, after the records are read.
        /// </summary>
        public ListWindow(CuLogFile logFile, string ipAddress)
        {
            InitializeComponent();
            LoadSettings();

            try
            {
                LogFile = logFile;
                LogFile.GetLogFile();

                CuLogSupport _CuLogSupport = new CuLogSupport(ipAddress);
                _CuLogSupport.IncludeExtendedEventCodes = Settings.Default.IncludeExtendedEventCodes;
                _CuLogSupport.ArchiveDownloadedFiles = true;

                if (_CuLogSupport.ArchiveDownloadedFiles)
                {
                    _CuLogSupport.MoveFiles(_CuLogSupport.DownloadPath, _CuLogSupport.ArchivePath, new string[] { ".gz" });
                }
                else
                {
                    _CuLogSupport.DeleteFiles(_CuLogSupport.DownloadPath, new string[] { ".gz" });
                }

                _CuLogSupport.DecodeFiles();

                // The dat.gz case replaces the whole suffix so that no .gz survives: cu_01.dat.gz
                // becomes cu_01.csv, and the plain dat case turns cu_01.dat into cu_01.csv. A name
                // ending in neither leaves DecodeFileName and Title unchanged.
                if (LogFile.NameOfLog.EndsWith("dat.gz"))
                {
                    LogFile.DecodeFileName = _CuLogSupport.DecodePath + LogFile.NameOfLog.Replace("dat.gz", "csv");
                    Title = LogFile.NameOfLog.Replace("dat.gz", "csv") + " Events from " + _CuLogSupport.IpAddress;
                }
                else if (LogFile.NameOfLog.EndsWith("dat"))
                {
                    LogFile.DecodeFileName = _CuLogSupport.DecodePath + LogFile.NameOfLog.Remove(LogFile.NameOfLog.Length - 3) + "csv";
                    Title = LogFile.NameOfLog.Remove(LogFile.NameOfLog.Length - 3) + "csv Events from " + _CuLogSupport.IpAddress;
                }

                LogFile.ReadLogFile();
                FilterDataGrid.ItemsSource = logFile.Records;
                // This is reached only after ReadLogFile returns, so an exception earlier in the
                // block skips this cleanup.
                _CuLogSupport.DeleteFiles(_CuLogSupport.DownloadPath, new string[] { ".dat" });
            }
            catch (Exception ex)
            {
                _logger.Error("Exception in ListWindow(CuLogFIle, string)", ex);
                MessageBox.Show(this, $"Unexpected error opening ListWindow with downloaded file: {ex.Message}");
            }
        }

        /// <summary>
        /// Used for a file picked on disk. Path.GetExtension picks the branch, so a.dat.gz counts
        /// as .gz. Only the exact lower-case .gz, .dat and .csv set DecodeFileName: a picked .csv
        /// is read itself, and for .gz and .dat the decoded CSV is looked up under DecodePath.
        /// </summary>
        public ListWindow(string IpAddress, OpenFileDialog fileDialog)
        {
            InitializeComponent();
            LoadSettings();

            try
            {
                string nameOfTheFile = fileDialog.SafeFileName;
                string extensionOfTheFile = Path.GetExtension(nameOfTheFile);

                CuLogSupport _CuLogSupport = new CuLogSupport(fileDialog.FileName, fileDialog.SafeFileName,
                                                              extensionOfTheFile);
                _CuLogSupport.IncludeExtendedEventCodes = Settings.Default.IncludeExtendedEventCodes;

                LogFile = new CuLogFile();

                if (extensionOfTheFile == ".gz")
                {
                    var fi = new FileInfo(fileDialog.FileName);
                    // Decompression runs before DecodeFiles, and a.dat.gz then maps to DecodePath
                    // plus a.csv.
                    LogFile.Decompress(fi);
                    _CuLogSupport.DecodeFiles();
                    LogFile.DecodeFileName = _CuLogSupport.DecodePath + nameOfTheFile.Replace("dat.gz", "csv");
                }

                if (extensionOfTheFile == ".dat")
                {
                    _CuLogSupport.DecodeFiles();
                    LogFile.DecodeFileName = _CuLogSupport.DecodePath + nameOfTheFile.Remove(nameOfTheFile.Length - 3) + "csv";
                }

                if (extensionOfTheFile == ".csv")
                {
                    LogFile.DecodeFileName = fileDialog.FileName;
                }

                Title = nameOfTheFile + " Events from " + _CuLogSupport.DownloadPath;

                LogFile.ReadLogFile();
                FilterDataGrid.ItemsSource = LogFile.Records;
            }
            catch (Exception ex)
            {
                _logger.Error("Exception in ListWindow(string, FileDialog)", ex);
                MessageBox.Show(this, $"Unexpected error opening ListWindow with browsed file: {ex.Message}");
            }
        }

        /// <summary>
        /// Any failure while posting ends here as a log entry and a message box. That includes a
        /// null LogFile left by a failed construction.
        /// </summary>
        private void PublishButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                PostLogRecordsToSpinnaker();
            }
            catch (Exception ex)
            {
                _logger.Error("Exception in publish button click event", ex);
                MessageBox.Show(this, $"Unexpected error in Publish button event: {ex.Message}");
            }
        }

        /// <summary>
        /// The header is the row's index in the grid's current view plus one, so the first shown
        /// row reads 1 whichever record it holds.
        /// </summary>
        private void FilterDataGridAuto_LoadingRow(object sender, System.Windows.Controls.DataGridRowEventArgs e)
        {
            // adding numbers

            int index = e.Row.GetIndex() + 1;
            e.Row.Header = $"{index}";
        }

        /// <summary>
        /// Sends LogFile.DataRecords as a single JSON body to SpinnakerReportsUrl. ContentLength is
        /// the UTF-8 byte count, not the string length, because non-ASCII characters take several
        /// bytes. GetResponse raises a WebException on an error status, and PublishButtonClick
        /// reports it.
        /// </summary>
        private void PostLogRecordsToSpinnaker()
        {
            WebRequest request = WebRequest.Create(SpinnakerReportsUrl);
            // Set the Method property of the request to POST.  
            request.Method = "POST";
            string postData = JsonSerializer.Serialize(LogFile.DataRecords);
            byte[] byteArray = Encoding.UTF8.GetBytes(postData);
            request.ContentType = "application/json";
            request.ContentLength = byteArray.Length;

            // Get the request stream.  
            using Stream dataStream = request.GetRequestStream();
            // Write the data to the request stream.  
            dataStream.Write(byteArray, 0, byteArray.Length);

            // Get the response.  
            using WebResponse response = request.GetResponse();
            // Display the status.  
            Console.WriteLine(((HttpWebResponse)response).StatusDescription);

            // Get the stream containing content returned by the server.  
            // The using block ensures the stream is automatically closed.  
            using Stream stream = response.GetResponseStream();
            // Open the stream using a StreamReader for easy access.  
            using StreamReader reader = new StreamReader(stream);

            // Read the content.  
            reader.ReadToEnd();
        }
    }
}
