/*
 * Tests IMConfigFileAccessor against files written to a fresh temporary directory: loading flags,
 * rejecting missing, malformed or out-of-schema files, and copying files out and in through export
 * and import. xUnit builds a new instance for each test, so each test gets its own directory,
 * which Dispose removes.
 */
using System;
using System.IO;
using torneTec.SessionManagerGUI.Config;
using Xunit;

namespace torneTec.SessionManagerGUI.Tests
{
    public class IMConfigFileAccessorTests : IDisposable
    {
        /// <summary>
        /// The expected flags are Verbose and ShowLicenseTab true and the rest false: "True" in
        /// capitals is expected to count as true, the Unknown item to be ignored, and the absent
        /// ShowLogFile to stay false.
        /// </summary>
        private const string ValidConfig = "<IMConfig Version=\"1.0.0.0\">" +
                                           "<ConfigItem Name=\"Verbose\" Value=\"true\" />" +
                                           "<ConfigItem Name=\"ShowDevelopTab\" Value=\"false\" />" +
                                           "<ConfigItem Name=\"ShowLicenseTab\" Value=\"True\" />" +
                                           "<ConfigItem Name=\"Unknown\" Value=\"true\" /></IMConfig>";

        private readonly string directory = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(directory, true);
        }

        /// <summary>
        /// Returns the full path so tests can pass it straight to the accessor.
        /// </summary>
        private string WriteFile(string name, string content)
        {
            string path = Path.Combine(directory, name);
            File.WriteAllText(path, content);
            return path;
        }

        private static void AssertFlags(IMConfiguration config, bool verbose, bool showDevelopTab,
            bool showLicenseTab, bool showLogFile)
        {
            Assert.Equal(new[] { verbose, showDevelopTab, showLicenseTab, showLogFile },
                new[] { config.Verbose, config.ShowDevelopTab, config.ShowLicenseTab, config.ShowLogFile });
        }

        [Fact]
        public void TryLoad_ReturnsTheFlagsTheFileSets()
        {
            Assert.True(new IMConfigFileAccessor(WriteFile("IMConfig.xml", ValidConfig)).TryLoad(out var config));
            AssertFlags(config, true, false, true, false);
        }

        [Fact]
        public void TryLoad_FailsForMissingOrMalformedFile_AndEmptyPathThrows()
        {
            // Missing and truncated files are both expected to make TryLoad return false rather
            // than throw.
            Assert.False(new IMConfigFileAccessor(Path.Combine(directory, "missing.xml")).TryLoad(out _));
            Assert.False(new IMConfigFileAccessor(WriteFile("bad.xml", "<IMConfig Version=")).TryLoad(out _));
            // A blank path is expected to throw from the constructor itself, not to make TryLoad
            // fail.
            Assert.Throws<ArgumentNullException>(() => new IMConfigFileAccessor(" "));
        }

        [Theory]
        [InlineData("<IMConfig Version=\"2.0.0.0\"><ConfigItem Name=\"Verbose\" Value=\"true\" /></IMConfig>")]
        [InlineData("<IMConfig Version=\"1.0.0.0\"><ConfigItem Name=\"Verbose\" Value=\"yes\" /></IMConfig>")]
        public void TryLoad_LeavesFlagsFalse_ForOtherVersionOrNonBoolValue(string content)
        {
            Assert.True(new IMConfigFileAccessor(WriteFile("IMConfig.xml", content)).TryLoad(out var config));
            AssertFlags(config, false, false, false, false);
        }

        [Fact]
        public void TryLoad_AtDefaultLocation_ValidatesAgainstSchema()
        {
            string dataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // Uses the parameterless constructor's location under CommonApplicationData, with the
            // schema copied beside the config, so this test writes outside its temporary
            // directory.
            string configPath = Path.Combine(dataPath, @"torneTec\InstallationManager\Data\Config\IMConfig.xml");
            string schemaPath = Path.Combine(dataPath, @"torneTec\InstallationManager\Data\Config\IMConfig.xsd");
            Directory.CreateDirectory(Path.GetDirectoryName(configPath));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "IMConfig.xsd"), schemaPath, true);
            try
            {
                string shippedConfig = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "IMConfig.xml"));
                File.WriteAllText(configPath, shippedConfig);
                Assert.True(new IMConfigFileAccessor().TryLoad(out _));

                // Renaming every Value attribute is expected to break schema validation, so
                // TryLoad returns false.
                File.WriteAllText(configPath, shippedConfig.Replace("Value=", "Setting="));
                Assert.False(new IMConfigFileAccessor().TryLoad(out _));
            }
            finally
            {
                // Removes the files but leaves the created directories in place.
                File.Delete(configPath);
                File.Delete(schemaPath);
            }
        }

        [Fact]
        public void ExportXmlFile_CopiesTheConfigFile_AndRefusesOtherExtensions()
        {
            var accessor = new IMConfigFileAccessor(WriteFile("IMConfig.xml", ValidConfig));
            // An existing file at the export path is expected to be overwritten, and success is
            // expected to leave the message empty.
            string exportPath = WriteFile("export.xml", "earlier export");

            Assert.True(accessor.ExportXmlFile(exportPath, out string message));
            Assert.Equal(string.Empty, message);
            Assert.Equal(ValidConfig, File.ReadAllText(exportPath));

            Assert.False(accessor.ExportXmlFile(Path.Combine(directory, "export.txt"), out message));
            Assert.Equal("The file extension is not 'xml'.", message);
        }

        [Fact]
        public void ImportXmlFile_ReplacesTheConfigFile_AndRefusesOtherExtensions()
        {
            string configPath = WriteFile("IMConfig.xml", "<IMConfig Version=\"1.0.0.0\" />");
            var accessor = new IMConfigFileAccessor(configPath);

            // A refused import must leave the current config file untouched.
            Assert.False(accessor.ImportXmlFile(WriteFile("import.txt", ValidConfig), out string message));
            Assert.Equal("The file extension is not 'xml'.", message);
            Assert.Equal("<IMConfig Version=\"1.0.0.0\" />", File.ReadAllText(configPath));

            Assert.True(accessor.ImportXmlFile(WriteFile("import.xml", ValidConfig), out message));
            Assert.Equal(string.Empty, message);
            // Loading again through the same accessor shows the imported flags.
            Assert.True(accessor.TryLoad(out var config));
            AssertFlags(config, true, false, true, false);
        }
    }
}
