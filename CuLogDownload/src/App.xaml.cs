/*
 * Configures log4net from log4net.config beside the program, then opens MainWindow.
 */
using System;
using System.IO;
using System.Windows;
using log4net.Config;

namespace CuLogDownload
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            XmlConfigurator.Configure(new FileInfo(Path.Combine(AppContext.BaseDirectory, "log4net.config")));
            new MainWindow().Show();
        }
    }
}
