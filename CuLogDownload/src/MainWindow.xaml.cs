/*
 * Lists the logs held by a controller at the typed IP address, downloads selected ones, and opens
 * a ListWindow for a listed log or a picked file. DirectoryListButtonClick fills the logfiles
 * field and binds it to ListOfFiles. The download, view and double-click paths read their
 * selection from that list, so the directory must be fetched first. The list, download and view
 * handlers catch their own exceptions, log them through _logger and show a message box.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Galtetia.Atc.Logs;
using log4net;
using System.IO;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Timers;
using CuLogDownload.Properties;
using System.Text.Json;

namespace CuLogDownload
{
    public partial class MainWindow : Window
    {
        readonly ILog _logger = LogManager.GetLogger(typeof(MainWindow));
        private List<CuLogFile> logfiles;


        public MainWindow()
        {
            InitializeComponent();

            string appVersion = GetVersionString(Assembly.GetEntryAssembly(), 4);
            Title = $"Cu Log Downloader version {appVersion}";

            _logger.Info("====  Startup CuLogDownloader");
            _logger.Info($"====  Version {appVersion}");

            LoadSettings();
        }

        /// <summary>
        /// Whenever a base address is configured, CanPublish is forced false and the button is
        /// hidden. With no base address, this block is skipped and the button keeps its markup
        /// visibility.
        /// </summary>
        private void LoadSettings()
        {
            SpinnakerReportsUrl = Settings.Default.SpinnakerPublishUrl;

            if (!string.IsNullOrEmpty(SpinnakerReportsUrl))
            {
                SpinnakerReportsUrl = SpinnakerReportsUrl + "Intersection/CuLogRecordsFrom/" + Settings.Default.DeviceId;
                CanPublish = false;
                PublishButton.Visibility = CanPublish ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public static string GetVersionString(Assembly assembly, int fieldCount = 3) => (assembly?.GetName().Version ?? new Version(0,0,0,0)).ToString(fieldCount);

        public bool CanPublish { get; set; }
        public string SpinnakerReportsUrl { get; set; }

        /// <summary>
        /// The list is cleared before connecting, so a failed connection leaves no earlier logs
        /// selectable. If StartConnect returns null, nothing is bound and the label reads 0 CU logs
        /// on controller.
        /// </summary>
        private void DirectoryListButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ListOfFiles.ItemsSource = null;
                CuLogManager logmanager = new CuLogManager(IpAddress.Text);
                 logmanager.IncludeExtendedEventCodes = Settings.Default.IncludeExtendedEventCodes;
                logmanager.FtpPwd = Settings.Default.FtpPassword;
                logfiles = logmanager.StartConnect();

                if (logfiles != null)
                {
                    Connect.Content = "Requesting directory...";
                }

                this.ListOfFiles.ItemsSource = logfiles;
                Connect.Content = this.ListOfFiles.Items.Count + " CU logs on controller";
            }
            catch (Exception ex)
            {
                _logger.Error("Exception in directory list button click event", ex);
                MessageBox.Show(this, $"Unexpected error in Get Directory List event: {ex.Message}");
            }
        }
        /// <summary>
        /// The guards run in order: first an empty list, then no selection. GetLogFile is called on
        /// every selected CuLogFile. One CuLogSupport for the typed address then archives .gz files
        /// from DownloadPath and decodes once for the whole batch. Unlike the view path, this one
        /// deletes no .dat files from DownloadPath.
        /// </summary>
        private void DownloadButtonClick(object sender, RoutedEventArgs e)
        {
            string _Caption = "Download Selected Files";

            try
            { if (this.ListOfFiles.Items.Count == 0)
                {
                    MessageBox.Show("Please retrieve directory list from a connected device first.",
                                    _Caption, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
              if (this.ListOfFiles.SelectedItem == null)
                {
                    MessageBox.Show("Please select a log first.",
                                    _Caption, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

              int num_downloads = this.ListOfFiles.SelectedItems.Count;
              foreach (object item in this.ListOfFiles.SelectedItems)
               { (item as CuLogFile)?.GetLogFile(); }

                CuLogSupport _CuLogSupport = new CuLogSupport(IpAddress.Text);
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
                MessageBox.Show($"Download of {num_downloads} files complete.",
                                _Caption, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                _logger.Error("Exception in download button click event", ex);
                MessageBox.Show(this, $"Unexpected error in Download event: {ex.Message}");
            }
        }

        private void HandleDoubleClick(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ViewSelectedFile();
            }
            catch (Exception ex)
            {
                _logger.Error("Exception in file list double click event", ex);
                MessageBox.Show(this, "Exception in file list double click event");
            }
        }
        private void ViewButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ViewSelectedFile();
            }
            catch (Exception ex)
            {
                _logger.Error("Exception in View button click event", ex);
                MessageBox.Show(this, "Exception in View button click");
            }
        }

        /// <summary>
        /// Shared by the View button and row double-click. With several rows selected, only
        /// SelectedItem, the first one selected, is opened.
        /// </summary>
        private void ViewSelectedFile()
        {
            string message;

            if (this.ListOfFiles.Items.Count == 0)
            {
                message = "Please retrieve directory list from a connected device first.";
                string _Caption = "Empty directory list";

                MessageBox.Show(message, _Caption, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (this.ListOfFiles.SelectedItem == null)
            {
                message = "Please select a log from the directory list.";
                string _Caption = "No selected file";

                MessageBox.Show(message, _Caption, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            CuLogFile file = this.ListOfFiles.SelectedItem as CuLogFile;


            if (file != null)
            {
                // The ListWindow constructor runs GetLogFile, archiving, decoding and reading
                // itself, and catches its own errors. The window is therefore shown even when
                // loading failed.
                ListWindow dialog = new ListWindow(file, IpAddress.Text);
                // Owning the window to the main window keeps it above the main window and closes
                // it along with the main window.
                dialog.Owner = Application.Current.MainWindow;
                dialog.Show();
            }
        }
        private void BrowseButtonClick(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();

            // If the variable is undefined, ExpandEnvironmentVariables returns the text unchanged.
            string applicationPath = System.Environment.ExpandEnvironmentVariables("%ORIUXDATAFOLDER%");
            fileDialog.InitialDirectory = Path.Combine(applicationPath, "CuLog\\");
            fileDialog.Filter = "csv files (*.csv)|*.csv|dat files (*.dat)|*.dat|gz files (*.gz)|*.gz";
            // FilterIndex is 1-based, so 3 preselects the gz filter.
            fileDialog.FilterIndex = 3;
            fileDialog.RestoreDirectory = true;

            if (fileDialog.ShowDialog() == true)
            {
                ListWindow dialog = new ListWindow(IpAddress.Text, fileDialog);
                dialog.Owner = Application.Current.MainWindow;
                dialog.Show();
                return;
            }
        }

        private void btnPublish_Click(object sender, RoutedEventArgs e)
        {
            // leave unimplemented
        }
    }
}
