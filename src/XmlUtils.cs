using System;

using System.Xml;


namespace TeltaTro.MelsaNex.MiWFS
{
    /// <summary>
    /// Defines common methods and data structures for reading and writing GML utilizing the standard .NET interface System.Xml.XmlReader.
    /// </summary>
    public static class XmlUtils
    {
        public const String XmlNs = "xmlns";

        public const String Xsi = "xsi";

        public const String XsiNamespaceUri = "http://www.w3.org/2001/XMLSchema-instance";

        public const String SchemaLocation = "schemaLocation";

        /// <summary>
        /// Returns the value of an attribute or throws an XmlException if the attribute is not present.
        /// </summary>
        public static String ParseRequiredAttribute(XmlReader xmlReader, String name)
        {
            // Moves past the declaration and whitespace so that the attribute is read from an
            // element.
            xmlReader.MoveToContent();
            String value = xmlReader.GetAttribute(name);
            if (value == null)
            {
                ThrowXmlException(xmlReader, "TeltaTro.Persistence.MissingRequiredAttribute",
                    new String[] { "<" + xmlReader.Name + ">", name });
            }
            // ThrowXmlException never returns, so the value returned here is never null.
            return value;
        }

        public static void ThrowXmlException(XmlReader xmlReader, String msgKey, params String[][] args)
        {
            XmlTextReader xmlTextReader = xmlReader as XmlTextReader;
            // Line and position are attached only when the reader is an XmlTextReader.
            if (xmlTextReader != null)
            {
                throw new XmlException("None", null, xmlTextReader.LineNumber, xmlTextReader.LinePosition);
            }
            throw new XmlException("None", null);
        }

        public static void ThrowUnsupportedXmlException(XmlReader xmlReader, String description, string unsupported)
        {
            ThrowXmlException(xmlReader, "TeltaTro.Persistence.UnsupportedXml", new string[][] { new string[] { description, unsupported } });
        }
    }
}
