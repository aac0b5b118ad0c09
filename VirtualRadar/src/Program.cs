using System;
using System.IO;
using Microsoft.Practices.Unity;
using VirtualRadar.Interface.Configuration;
using VirtualRadar.Interface.WebSite;
using VirtualRadar.Library;
using VirtualRadar.WebContent;

namespace VirtualRadar
{
    /// <summary>
    /// Starts the web server and runs it until Enter is pressed.
    /// </summary>
    static class Program
    {
        #region Fields
        private static object _ConfigurationChangedLock = new object();
        private static FileSystemWatcher _ConfigurationWatcher;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the writer that messages are logged to. It can be written to from any thread.
        /// </summary>
        public static TextWriter Log { get; set; }

        /// <summary>
        /// Gets the events that are raised for the whole program.
        /// </summary>
        public static GlobalEvents GlobalEvents { get; private set; }
        #endregion

        /// <summary>
        /// Static ctor.
        /// </summary>
        static Program()
        {
            Log = TextWriter.Synchronized(Console.Out);
            GlobalEvents = new GlobalEvents();
        }

        /// <summary>
        /// The program's entry point.
        /// </summary>
        /// <param name="args"></param>
        static void Main(string[] args)
        {
            using(WebServer webServer = StartWebServer()) {
                Log.WriteLine("Press Enter to stop the server");
                Console.ReadLine();
                webServer.Stop();
            }
        }

        /// <summary>
        /// Creates the web server with its pages, starts it and raises ConfigurationChanged
        /// whenever the configuration file is changed or created.
        /// </summary>
        /// <returns></returns>
        public static WebServer StartWebServer()
        {
            WebServer webServer = new WebServer();
            webServer.AddWebPage(new Outlines());
            webServer.ListeningStatusChanged += (sender, args) => {
                Log.WriteLine(webServer.Listening ? "Listening on {0} and {1}" : "Stopped listening on {0} and {1}", WebServer.LocalAddress, WebServer.NetworkAddress);
            };
            webServer.WebPageRequestServiced += (sender, args) => {
                Log.WriteLine("Served {0} to {1}: {2} bytes of {3}", args.WebSiteAddress, args.UserAddress, args.BytesSent, args.Classification);
            };
            webServer.Start();

            IConfigurationStorage configurationStorage = IocContainer.Container.Resolve<IConfigurationStorage>();
            Directory.CreateDirectory(configurationStorage.Folder);
            _ConfigurationWatcher = new FileSystemWatcher(configurationStorage.Folder, ConfigurationStorage.FileName);
            _ConfigurationWatcher.Changed += ConfigurationFileChanged;
            _ConfigurationWatcher.Created += ConfigurationFileChanged;
            _ConfigurationWatcher.Renamed += ConfigurationFileChanged;
            _ConfigurationWatcher.EnableRaisingEvents = true;

            return webServer;
        }

        /// <summary>
        /// Called when the configuration file is changed or created.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private static void ConfigurationFileChanged(object sender, FileSystemEventArgs args)
        {
            // The file can be seen while it is still being written. A configuration that does
            // not load yet is skipped, as the end of the write raises another event.
            lock(_ConfigurationChangedLock) {
                try {
                    IocContainer.Container.Resolve<IConfigurationStorage>().Load();
                } catch(Exception ex) {
                    Log.WriteLine("Configuration file {0} cannot be loaded yet: {1}", args.FullPath, ex.Message);
                    return;
                }
                GlobalEvents.OnConfigurationChanged(EventArgs.Empty);
            }
        }
    }
}
