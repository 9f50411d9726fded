/*
 * Runs the configuration accessor and the dongle listing from the command line. Main builds an
 * IMConfigFileAccessor for args[0] or for its default location and prints the loaded flags. With
 * three or more arguments, it then imports or exports the file named by args[2], printing the
 * flags again after an import. It ends by listing DongleContentProvider.Dongles.
 */
using System;
using System.Diagnostics;
using torneTec.SessionManagerGUI.Config;
using torneTec.SessionManagerGUI.Dongles;

namespace torneTec.SessionManagerGUI.Example
{
    /// <summary>
    ///  Does the Session Manager GUI's part: loads, exports or imports the configuration file and lists the dongles.
    ///  Usage: [config path [export|import PATH]]
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Sends Trace messages written during the run, such as TraceLogger's, to the console.
            Trace.Listeners.Add(new ConsoleTraceListener());

            IMConfigFileAccessor accessor =
                args.Length > 0 ? new IMConfigFileAccessor(args[0]) : new IMConfigFileAccessor();
            PrintConfig(accessor);

            if (args.Length > 2)
            {
                string message;
                // Any second argument other than "import" exports, so "cfg.xml foo out.xml" writes
                // out.xml.
                bool success = args[1] == "import"
                    ? accessor.ImportXmlFile(args[2], out message)
                    : accessor.ExportXmlFile(args[2], out message);
                Console.WriteLine("{0} '{1}': {2} {3}", args[1], args[2], success, message);
                if (args[1] == "import")
                {
                    // Loads the configuration again so the printed flags show the imported file.
                    PrintConfig(accessor);
                }
            }

            Console.WriteLine("Dongles: {0}", DongleContentProvider.Dongles.Count);
            foreach (Dongle dongle in DongleContentProvider.Dongles)
            {
                Console.WriteLine("Licence {0}, serial {1}-{2}, {3}", dongle.LicenseIdentificationNumber,
                    dongle.SerialHigh, dongle.SerialLow, dongle.IsCodeMeterDongle ? "CodeMeter" : "WIBU-KEY");
            }
        }

        private static void PrintConfig(IMConfigFileAccessor accessor)
        {
            IMConfiguration config;
            bool loaded = accessor.TryLoad(out config);
            Console.WriteLine("Loaded: {0}; Verbose: {1}, ShowDevelopTab: {2}, ShowLicenseTab: {3}, ShowLogFile: {4}",
                loaded, config.Verbose, config.ShowDevelopTab, config.ShowLicenseTab, config.ShowLogFile);
        }
    }
}
