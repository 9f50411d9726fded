using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;

namespace torneTec.SessionManager.Services
{
    /// <summary>
    ///  Validates an XML file against an XML schema file.
    /// </summary>
    public class XMLValidator
    {
        private readonly List<string> errors = new List<string>();
        private readonly List<string> warnings = new List<string>();

        /// <summary>
        /// Creates an instance of XMLValidator class and validates the XML file.
        /// </summary>
        /// <param name="xmlFile">The XML file to validate.</param>
        /// <param name="schemaFile">The schema file; if null, the XML file is only checked to be well-formed.</param>
        public XMLValidator(FileInfo xmlFile, FileInfo schemaFile)
        {
            var settings = new XmlReaderSettings();
            // Without a schema, ValidationType stays None and no handler is attached, so only
            // well-formedness is checked.
            if (schemaFile != null)
            {
                settings.ValidationType = ValidationType.Schema;
                // Warnings are reported only with this flag; they go to the warnings list and
                // never make HasErrors true.
                settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
                // A null namespace takes the one the schema declares; a missing or invalid schema
                // file throws here, outside the try below.
                settings.Schemas.Add(null, schemaFile.FullName);
                settings.ValidationEventHandler += (sender, args) =>
                    (args.Severity == XmlSeverityType.Error ? errors : warnings).Add(
                        string.Format("Line {0}: {1}", args.Exception.LineNumber, args.Message));
            }

            try
            {
                using (XmlReader reader = XmlReader.Create(xmlFile.FullName, settings))
                {
                    // Validation events fire during Read, so the file must be read to the end or
                    // later errors are missed.
                    while (reader.Read())
                    {
                    }
                }
            }
            catch (XmlException exception)
            {
                // A well-formedness error ends reading, so anything after it in the file is not
                // reported.
                errors.Add(string.Format("Line {0}: {1}", exception.LineNumber, exception.Message));
            }
        }

        /// <summary>
        /// Indicates whether the validation found errors.
        /// </summary>
        public bool HasErrors
        {
            get { return errors.Count > 0; }
        }

        /// <summary>
        /// Indicates whether the validation found warnings.
        /// </summary>
        public bool HasWarnings
        {
            get { return warnings.Count > 0; }
        }

        /// <summary>
        /// Gets a text naming the validated file and each error and warning with its line.
        /// </summary>
        /// <param name="xmlFilePath">The path of the validated XML file.</param>
        /// <returns>The error text.</returns>
        public string GetErrorText(string xmlFilePath)
        {
            // The header is always written, even with no errors or warnings, so the text alone
            // does not show a failure.
            var text = new StringBuilder(string.Format("Validation of '{0}' failed.", xmlFilePath));
            errors.ForEach(error => text.AppendLine().Append("Error: ").Append(error));
            warnings.ForEach(warning => text.AppendLine().Append("Warning: ").Append(warning));
            return text.ToString();
        }
    }
}
