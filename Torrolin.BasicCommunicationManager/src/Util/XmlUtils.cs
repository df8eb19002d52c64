/*
 * Validates an XML string against a schema file, and loads XML text into an XmlDocument with DTDs
 * allowed but with no external resolution and no validation.
 */
namespace Torrolin.BasicCommunicationManager.Util
{
    using log4net;
    using System;
    using System.Xml;
    using System.Xml.Schema;

    public class XmlUtils
    {
        /// <summary>
        /// Returns an empty string for a valid document. Otherwise it returns all schema error and
        /// warning texts, plus any exception message (for malformed XML or a missing schema file),
        /// joined with no separator.
        /// </summary>
        public static string ValidateXml(string xmlDocumentString, string schemafile, string path)
        {
            string xmlError = "";

            try
            {
                // validate xml
                xmlError = "";
                var rs = new XmlReaderSettings { CloseInput = true };
                rs.ValidationEventHandler += (sender, args) =>
                {
                    try
                    {
                        if (args.Severity == XmlSeverityType.Error || args.Severity == XmlSeverityType.Warning)
                        {
                            // The accumulated text is printed after each append, so the console
                            // repeats earlier messages.
                            xmlError += string.Format(
                                "Line: {0}, Position: {1} \"{2}\"",
                                args.Exception.LineNumber,
                                args.Exception.LinePosition,
                                args.Exception.Message);
                            Console.WriteLine(xmlError);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                };
                rs.ValidationType = ValidationType.Schema;
                // A null target namespace makes the schema's own targetNamespace apply.
                // Path.Combine returns schemafile unchanged if it is absolute.
                rs.Schemas.Add(null, System.IO.Path.Combine(path, schemafile));
                rs.ValidationFlags = XmlSchemaValidationFlags.ProcessInlineSchema |
                                        XmlSchemaValidationFlags.ProcessSchemaLocation |
                                        XmlSchemaValidationFlags.ReportValidationWarnings |
                                        XmlSchemaValidationFlags.ProcessIdentityConstraints;

                var strReader = new System.IO.StringReader(xmlDocumentString);
                using (var reader = XmlReader.Create(strReader, rs))
                {
                    // Reading to the end is what drives validation. A well-formedness error throws
                    // out of this loop, so later content goes unchecked.
                    while (reader.Read())
                    {
                        // do nothing, see that the document is valid
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                xmlError += e.Message;
            }

            return xmlError;
        }

        public static XmlDocument Load(string contentXml)
        {
            var xmlDocument = new XmlDocument();

            var xmlReaderSettings = new XmlReaderSettings();
            // With no resolver, external DTDs and entities are not fetched. The internal DTD
            // subset and DOCTYPE are kept, and entity expansion is capped at 10,000,000
            // characters.
            xmlReaderSettings.XmlResolver = null;
            xmlReaderSettings.ProhibitDtd = false;
            xmlReaderSettings.MaxCharactersFromEntities = 10000000L;
            xmlReaderSettings.ValidationType = ValidationType.None;

            using (var reader = XmlReader.Create(new System.IO.StringReader(contentXml), xmlReaderSettings))
            {
                xmlDocument.XmlResolver = null;
                // Malformed input throws XmlException to the caller.
                xmlDocument.Load(reader);
            }

            return xmlDocument;
        }
    }
}
