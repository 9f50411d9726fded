/*
 * Locates the Installation Manager's XML configuration, validates it against its schema, parses
 * its ConfigItem entries into an IMConfiguration, and copies it for export and import. The
 * configFile field names the file that copy operations read from. ImportXmlFile points it briefly
 * at the import source so that Save copies that source over the configured path, then points it
 * back. Loading runs TryLoad, then ReadConfig, then ValidateXml, then the static ReadConfig, and
 * only a file that passes validation is parsed. Errors come back as boolean results, out messages
 * and trace log entries rather than exceptions, except for the path constructor's argument check.
 */
using System;
using System.IO;
using torneTec.SessionManager.Services;
using torneTec.SessionManagerGUI.Logging;
using System.Xml.Linq;

namespace torneTec.SessionManagerGUI.Config
{
    /// <summary>
    ///  Represents the Installation Manager configuration file.
    /// </summary>
    public class IMConfigFileAccessor
    {
        /// <summary>
        /// Fixed target path; unlike configFile, it is never reassigned after construction.
        /// </summary>
        private string configFilePath;
        private string schemaFilePath;

        /// <summary>
        /// Source of copy operations. ImportXmlFile swaps it temporarily and then restores it from
        /// configFilePath.
        /// </summary>
        private FileInfo configFile;
        private FileInfo schemaFile;

        /// <summary>
        /// Creates an instance of IMConfigFileAccessor class.
        /// </summary>
        /// <param name="filepath">Path to the Installation Manager configuration file.</param>
        public IMConfigFileAccessor(string filepath)
        {
            // Whitespace-only paths are rejected too, with the same exception type as null.
            if (string.IsNullOrWhiteSpace(filepath))
            {
                throw new ArgumentNullException("filepath");
            }

            configFilePath = filepath;
            configFile = new FileInfo(configFilePath);
        }

        /// <summary>
        /// Creates an instance of IMConfigFileAccessor class.
        /// Uses the default Installation Manager configuration file path.
        /// </summary>
        public IMConfigFileAccessor()
        {
            // CommonApplicationData is the machine-wide data folder, so the config and schema
            // files share one tree for all users.
            var dataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string imConfigFilePath = Path.Combine(dataPath, @"torneTec\InstallationManager\Data\Config\IMConfig.xml");
            configFilePath = imConfigFilePath;
            configFile = new FileInfo(configFilePath);

            schemaFilePath = Path.Combine(dataPath, @"torneTec\InstallationManager\Data\Config\IMConfig.xsd");
            schemaFile = new FileInfo(schemaFilePath);
        }

        /// <summary>
        /// Checks the file held in configFile against schemaFile. A file counts as valid only with
        /// neither errors nor warnings, and an exception during validation also yields false.
        /// </summary>
        private bool ValidateXml(string xmlFilePath, string schemaFilePath)
        {
            bool isValid = false;

            try
            {
                var validator = new XMLValidator(configFile, schemaFile);

                isValid = !validator.HasErrors && !validator.HasWarnings;

                if (!isValid)
                {
                    TraceLogger.LogError(validator.GetErrorText(xmlFilePath));
                }
            }
            catch (Exception exception)
            {
                TraceLogger.LogExceptionAsError(
                    string.Format("Validation of '{0}' against '{1}' failed.", xmlFilePath, schemaFilePath), exception);
            }

            return isValid;
        }

        /// <summary>
        /// Returns false with a message for a missing file, a failed validation or an exception. In
        /// each of those cases, config is the default instance with every flag false.
        /// </summary>
        private bool ReadConfig(out IMConfiguration config, out string message)
        {
            string localMessage = string.Empty;

            config = new IMConfiguration();

            bool isSucessful = false;

            try
            {
                if (File.Exists(configFilePath))
                {
                    if (ValidateXml(configFilePath, schemaFilePath))
                    {
                        config = ReadConfig(configFilePath);
                        isSucessful = true;
                    }
                    else
                    {
                        localMessage = "Validation against schema failed.";
                    }
                }
                else
                {
                    localMessage = "File does not exist: " + configFilePath;
                }
            }
            catch
            {
                isSucessful = false;
                localMessage = "Exceptional behavior for file: " + configFilePath;
            }

            message = localMessage;

            return isSucessful;
        }

        /// <summary>
        /// Parses into local flags first and applies them with one Initialize call after the try.
        /// Flags parsed before an exception are therefore kept, and the rest stay false.
        /// </summary>
        private static IMConfiguration ReadConfig(string configFilePath)
        {
            IMConfiguration config = new IMConfiguration();
            bool verbose = false;
            bool showDevelopTab = false;
            bool showLicenseTab = false;
            bool showLogFile = false;

            try
            {
                XElement root = XElement.Load(configFilePath);
                XAttribute version = root.Attribute("Version");
                if (version != null && new Version(version.Value) == new Version("1.0.0.0"))
                {

                    foreach (var item in root.Descendants("ConfigItem"))
                    {
                        // A ConfigItem without a Name or Value attribute throws here, which ends
                        // the loop through the catch below and keeps the flags already parsed.
                        string key = item.Attribute("Name").Value;
                        string value = item.Attribute("Value").Value;
                        switch (key)
                        {
                            case "Verbose":
                                // bool.TryParse ignores case, so 'True' and 'true' both parse. On
                                // failure it writes false to the flag, so a bad later duplicate
                                // clears an earlier true; with duplicates, the last one wins.
                                if (!bool.TryParse(value, out verbose))
                                {
                                    TraceLogger.LogInfo("Parsing value Verbose failed.");
                                }
                                break;
                            case "ShowDevelopTab":
                                if (!bool.TryParse(value, out showDevelopTab))
                                {
                                    TraceLogger.LogInfo("Parsing value ShowDevelopTab failed.");
                                }
                                break;
                            case "ShowLicenseTab":
                                if (!bool.TryParse(value, out showLicenseTab))
                                {
                                    TraceLogger.LogInfo("Parsing value ShowLicenseTab failed.");
                                }
                                break;
                            case "ShowLogFile":
                                if (!bool.TryParse(value, out showLogFile))
                                {
                                    TraceLogger.LogInfo("Parsing value ShowLogFile failed.");
                                }
                                break;
                            // Unknown names are logged at info level and ignored, not treated as
                            // errors.
                            default:
                                {
                                    TraceLogger.LogInfo(
                                        string.Format("Unknown option - key: '{0}' value:'{1}'", key, value));
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                TraceLogger.LogExceptionAsError(string.Format("Failed reading config file: '{0}'.", configFilePath),
                    exception);
            }

            // Runs on every path, including a wrong version or an exception, so the returned
            // object is always initialized.
            config.Initialize(verbose, showDevelopTab, showLicenseTab, showLogFile);

            return config;
        }

        /// <summary>
        ///  Triggers the Installation Manager's configuration file save operation.
        /// </summary>
        /// <param name="message">The error message if the save operation fails.</param>
        /// <returns>True if successfully saved, false otherwise.</returns>
        public bool Save(out string message)
        {
            // Writes to configFilePath. ImportXmlFile relies on this after pointing configFile at
            // the import source.
            return SaveAs(configFilePath, out message);
        }

        /// <summary>
        /// Saves the Installation Manager's configuration file at the provided path.
        /// </summary>
        /// <param name="location">The destination path where the file will be saved.</param>
        /// <param name="message">The error message if the save operation fails.</param>
        /// <returns>True if successfully saved, false otherwise.</returns>
        public bool SaveAs(string location, out string message)
        {
            string localMessage = string.Empty;
            bool success = false;
            try {
                // A missing source is skipped without error and still reports success. CopyTo with
                // true overwrites an existing destination.
                if (configFile.Exists) {
                    configFile.CopyTo(location, true);
                }
                success = true;
            }
            catch (Exception exception)
            {
                localMessage = string.Format("Failed saving Installation Manager config file to '{0}'.", location);
                TraceLogger.LogExceptionAsError(localMessage, exception);
            }
            message = localMessage;

            return success;
        }

        private bool IsFileWithExtension(string path, string ext)
        {
            bool hasExtension = false;
            // FileInfo.Extension includes the leading dot. For example, 'C:\x\Setup.XML' gives
            // '.XML', which matches '.xml' ignoring case. Null, empty or whitespace paths return
            // false.
            if (!string.IsNullOrWhiteSpace(path) &&
                new FileInfo(path).Extension.Equals(ext, StringComparison.InvariantCultureIgnoreCase))
            {
                hasExtension = true;
            }

            return hasExtension;
        }

        /// <summary>
        ///  Exports the current Installation Manager configuration file to the provided path (import functionality of configuration file on other machine) .
        /// </summary>
        /// <param name="path">The path where the file will be saved.</param>
        /// <param name="message">The error message if the save operation fails.</param>
        /// <returns>True if successfully saved, false otherwise.</returns>
        public bool ExportXmlFile(string path, out string message)
        {
            string localMessage = string.Empty;
            bool success = false;

            // The extension check runs before any copy, so a target without .xml leaves every file
            // untouched.
            if (IsFileWithExtension(path, ".xml"))
            {
                success = SaveAs(path, out localMessage);
            } else
            {
                localMessage = "The file extension is not 'xml'.";
            }

            message = localMessage;

            return success;
        }

        /// <summary>
        ///  Imports the provided Installation Manager configuration file.
        /// </summary>
        /// <param name="path">The path of the file.</param>
        /// <param name="message">The error message if the read operation fails.</param>
        /// <returns>True if successfully saved, false otherwise.</returns>
        public bool ImportXmlFile(string path, out string message)
        {
            string localMessage = string.Empty;
            bool success = false;

            try
            {
                if (IsFileWithExtension(path, ".xml"))
                {
                    // Points configFile at the source so that Save copies it over the configured
                    // file. SaveAs catches its own exceptions, so the restore below still runs.
                    // The imported file is copied as is, without a schema check.
                    configFile = new FileInfo(path);
                    if (Save(out localMessage))
                    {
                        success = true;
                    }
                    configFile = new FileInfo(configFilePath);
                }
                else
                {
                    localMessage = "The file extension is not 'xml'.";
                }
            }
            catch
            {
                // Covers failures before the swap, such as a path the FileInfo constructor
                // rejects; in that case configFile is not reassigned.
                localMessage = "Failed parsing the XML file.";
                success = false;
            }

            message = localMessage;
            return success;
        }

        /// <summary>
        /// Tries to read the Installation Manager's configuration file.
        /// </summary>
        /// <param name="config">The read configuration data.</param>
        /// <returns>True if successfully read, false otherwise.</returns>
        public bool TryLoad(out IMConfiguration config)
        {
            bool success = false;

            string message;

            // config is always set, to defaults when reading fails, so callers can use it whatever
            // the result. The failure reason is logged at info level only.
            if (!ReadConfig(out config, out message))
            {
                TraceLogger.LogInfo(message);
            }
            else
            {
                success = true;
            }

            return success;
        }
    }
}
