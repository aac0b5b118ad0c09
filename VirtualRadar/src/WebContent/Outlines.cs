/*
 * Parses every *.out file in the configured outlines folder and caches the results, reloading them
 * whenever the configuration changes. Each request then writes the cached outlines as Json text.
 * The cache is read and written only under _SyncObject, so a reload swaps the whole set in a
 * single step. Outlines whose type is one of the three image types are left out of the output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using Microsoft.Practices.Unity;
using VirtualRadar.Interface;
using VirtualRadar.Interface.BaseStation;
using VirtualRadar.Interface.Configuration;
using VirtualRadar.Library;

namespace VirtualRadar.WebContent
{
    /// <summary>
    /// A web page class that returns the content of the outline files as Json.
    /// </summary>
    class Outlines : WebPage
    {
        /// <summary>
        /// Gets the address that the site serves the output for.
        /// </summary>
        public override string Address         { get { return "Outlines.json"; } }

        /// <summary>
        /// Gets the list of additional addresses.
        /// </summary>
        public override List<string> Addresses { get { return null; } }

        // These must be locked for access.
        private object _SyncObject = new object();
        /// <summary>
        /// LoadOutlines replaces this list's contents and ServePage reads it, so it holds whatever
        /// the most recent load produced.
        /// </summary>
        private List<IBaseStationOutline> _Outlines = new List<IBaseStationOutline>();

        /// <summary>
        /// Initialises the object.
        /// </summary>
        public Outlines()
        {
            // Each configuration change triggers a full reload, so a change of outlines folder
            // takes effect without a restart.
            Program.GlobalEvents.ConfigurationChanged += new EventHandler(ConfigurationChangedHandler);
            LoadOutlines();
        }

        /// <summary>
        /// Called when the configuration changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void ConfigurationChangedHandler(object sender, EventArgs args)
        {
            LoadOutlines();
        }

        /// <summary>
        /// Loads all of the outline files from disk.
        /// </summary>
        private void LoadOutlines()
        {
            // Parsing and file reads fill this local list outside the lock, so requests are not
            // blocked while files are read.
            var outlines = new List<IBaseStationOutline>();

            var configurationStorage = IocContainer.Container.Resolve<IConfigurationStorage>();
            var configuration = configurationStorage.Load();

            // If the folder setting is null, empty or missing on disk, this list stays empty and
            // the cache is cleared, so the page serves an empty outlines array.
            if(!String.IsNullOrEmpty(configuration.BaseStationSettings.OutlinesFolder) && Directory.Exists(configuration.BaseStationSettings.OutlinesFolder)) {
                var outlineParser = IocContainer.Container.Resolve<IBaseStationOutlineParser>();
                foreach(var file in Directory.GetFiles(configuration.BaseStationSettings.OutlinesFolder, "*.out")) {
                    try {
                        // The file name without its extension becomes the outline's name, e.g.
                        // "Runways.out" gives "Runways".
                        outlines.Add(outlineParser.Parse(Path.GetFileNameWithoutExtension(file), File.ReadAllText(file)));
                    } catch(Exception ex) {
                        // A file that fails to read or parse is logged and skipped, and the
                        // remaining files still load.
                        Program.Log.WriteLine("Caught exception while parsing outline file {0}: {1}", file, ex.ToString());
                    }
                }
            }

            lock(_SyncObject) {
                // Clear and AddRange run under one lock, so ServePage sees either the old set or
                // the new one in full.
                _Outlines.Clear();
                _Outlines.AddRange(outlines);
            }
        }

        /// <summary>
        /// Writes the content that the page serves back to the browser.
        /// </summary>
        /// <param name="page"></param>
        /// <param name="context"></param>
        /// <param name="mimeType"></param>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public override WebContentClassification ServePage(string page, HttpListenerContext context, string mimeType, Configuration configuration)
        {
            var text = new StringBuilder();
            text.AppendLine("{");
            text.AppendLine("  outlines: [");

            lock(_SyncObject) {
                bool first = true;
                foreach(var outline in _Outlines) {
                    switch(outline.Type) {
                        // Image outlines write nothing and leave first unchanged, so the next
                        // written entry still gets no leading comma.
                        case BaseStationOutlineType.DecorationImage:    break;
                        case BaseStationOutlineType.MarkerImage:        break;
                        case BaseStationOutlineType.PixelImage:         break;
                        default:
                            // The comma goes before every entry except the first written one, and
                            // oType is the enum's integer value.
                            text.AppendFormat("  {0}{{ name: \"{1}\", oType:{2}, sets: [ ", first ? "" : ",", outline.Name, (int)outline.Type);
                            // Each point set becomes a flat array of alternating X and Y values,
                            // e.g. points (1,2) and (3,4) give [ 1,2,3,4 ].
                            for(var i = 0;i < outline.Points.Count;i++) {
                                var set = outline.Points[i];
                                text.AppendFormat("{0}[ ", i == 0 ? "" : ", ");
                                for(var j = 0;j < set.Count;++j) {
                                    var coord = set[j];
                                    text.AppendFormat("{0}{1},{2}", j == 0 ? "" : ",",
                                        WebPage.FormatFloatingPoint(coord.X), WebPage.FormatFloatingPoint(coord.Y));
                                }
                                text.AppendFormat(" ]");
                            }
                            text.AppendLine(" ] }");

                            first = false;
                            break;
                    }
                }
            }

            text.AppendLine("  ]");
            text.AppendLine("}");
            SendText(context, text.ToString());

            // The Json classification is returned even when no outlines were written.
            return WebContentClassification.Json;
        }
    }
}
