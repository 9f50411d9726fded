namespace torneTec.SessionManagerGUI.Config
{

    /// <summary>
    ///  Represents the loaded Installation Manager configuration file.
    /// </summary>
    public class IMConfiguration
    {
        /// <summary>
        /// All flags default to false, matching the values used when the file is missing or cannot
        /// be read.
        /// </summary>
        public IMConfiguration()
        {
            Verbose = false;
            ShowDevelopTab = false;
            ShowLicenseTab = false;
            ShowLogFile = false;
        }

        /// <summary>
        /// Internal, and the setters are private, so values can only change from this assembly,
        /// through the loader.
        /// </summary>
        internal void Initialize(bool verbose, bool showDevelopTab, bool showLicenseTab, bool showLogFile)
        {
            Verbose = verbose;
            ShowDevelopTab = showDevelopTab;
            ShowLicenseTab = showLicenseTab;
            ShowLogFile = showLogFile;
        }

        /// <summary>
        /// Indicates whether verbosity is activated or not.
        /// </summary>
        public bool Verbose { get; private set; }

        /// <summary>
        /// Indicates whether the Develop tab should be visible or not in the Installation Manager's GUI.
        /// </summary>
        public bool ShowDevelopTab { get; private set; }

        /// <summary>
        /// Indicates whether the License tab should be visible or not in the Installation Manager's GUI.
        /// </summary>
        public bool ShowLicenseTab { get; private set; }

        /// <summary>
        /// Indicates whether the log file should be visible or not in the Installation Manager's GUI.
        /// </summary>
        public bool ShowLogFile { get; private set; }
    }
}
