using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace Privevex.Noah.ClientCore
{
    /// <summary>
    /// The XML schemas of action data, embedded in the core, by data type and format.
    /// </summary>
    internal static class ActionXmlSchemas
    {
        internal const short AudiogramDataType = 1;
        internal const short AudiogramXmlFmt = 2;

        private static readonly Dictionary<(short DataType, short DataFmt), string> Schemas = new Dictionary<(short, short), string>
        {
            { (AudiogramDataType, AudiogramXmlFmt), "Schemas.Audiogram.xsd" }
        };

        /// <summary>
        /// Validates data against the schema of its data type and format; resultString gets the
        /// reasons it is not valid, one a line, or "" when it is.
        /// </summary>
        internal static bool Validate(byte[] data, short dataType, short dataFmt, out string resultString)
        {
            string resource;
            if (!Schemas.TryGetValue((dataType, dataFmt), out resource))
            {
                resultString = "No XML schema for data type " + dataType + ", format " + dataFmt;
                return false;
            }
            XmlReaderSettings settings = new XmlReaderSettings { ValidationType = ValidationType.Schema };
            using (Stream s = typeof(ActionXmlSchemas).Assembly.GetManifestResourceStream(resource))
                settings.Schemas.Add(XmlSchema.Read(s, null));
            List<string> errors = new List<string>();
            settings.ValidationEventHandler += (sender, e) =>
                errors.Add("Line " + e.Exception.LineNumber + ", position " + e.Exception.LinePosition + ": " + e.Message);
            try
            {
                using (XmlReader r = XmlReader.Create(new MemoryStream(data), settings))
                    while (r.Read())
                        ;
            }
            catch (XmlException e)
            {
                errors.Add(e.Message);
            }
            resultString = String.Join(Environment.NewLine, errors);
            return errors.Count == 0;
        }
    }
}
