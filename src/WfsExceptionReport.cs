/*
 * Loads a WFS exception report from XML and exposes its message text. The constructor reads the
 * whole document, infers the report version from the root element's local name and registers the
 * namespace prefixes that ExceptionText later uses in its XPath lookups. Parsing finishes inside
 * the constructor, so the reader is closed before it returns, while the stream is closed only when
 * asked.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace TeltaTro.MelsaNex.MiWFS
{
    public class WfsExceptionReport
    {
        private readonly XElement _root;
        private readonly WfsNamespaceManager _namespaceManager;
        private readonly Version _version;

        public WfsExceptionReport(Stream stream, bool bCloseStream = false)
        {
            XmlReader reader = null;
            try
            {
                // Rewinds so a stream the caller has already read is parsed from the start; a
                // non-seekable stream makes this throw.
                stream.Seek(0, SeekOrigin.Begin);
                reader = XmlReader.Create(stream);
                // Use XDocument to handle a stream that can preceded the XML file.  
                XDocument xmlDocument = XDocument.Load(reader);
                _root = xmlDocument.Root;
                if (_root == null)
                {
                    throw new InvalidDataException();
                }

                // Only the root's local name is compared, case-sensitively, so any namespace is
                // accepted; ExceptionReport maps to 1.1.0 and ServiceExceptionReport to 1.0.0, and
                // the minor part later picks the lookup path.
                if (0 == string.Compare(_root.Name.LocalName, "ExceptionReport", false, CultureInfo.InvariantCulture))
                {
                    _version = new Version(1, 1, 0);
                }
                else if (0 == string.Compare(_root.Name.LocalName, "ServiceExceptionReport", false, CultureInfo.InvariantCulture))
                {
                    _version = new Version(1, 0, 0);
                }
                else
                {
                    throw new InvalidDataException();
                }

                _namespaceManager = new WfsNamespaceManager(reader);
                // A default namespace is bound to the dns prefix so the 1.0 lookup can find its
                // element; roots without one skip this.
                if (!String.IsNullOrEmpty(_root.GetDefaultNamespace().NamespaceName))
                {
                    _namespaceManager.NamespaceManager.AddNamespace("dns", _root.GetDefaultNamespace().NamespaceName);
                }
                _namespaceManager.AddNamespace("owsns", "http://www.opengis.net/ows/1.1");
                _namespaceManager.AddNamespace("ows", "http://www.opengis.net/ows");
            }
            finally
            {
                if (bCloseStream)
                {
                    stream?.Close();
                }

                reader?.Close();
            }
        }

        /// <summary>
        /// Passes true so the FileStream opened here is closed once parsing ends.
        /// </summary>
        public WfsExceptionReport(string fileName) : this(new FileStream(fileName, FileMode.Open), true)
        {
        }

        public string ExceptionText
        {
            get
            {
                switch (_version.Minor)
                {
                    case 0:
                        return GetElement("dns", "./ServiceException ");
                    case 1:
                        // Tries the ows prefix first and falls back to owsns, because GetElement
                        // returns an empty string rather than null when nothing matches.
                        string str = GetElement("ows", "./Exception/ExceptionText");
                        if (String.IsNullOrEmpty(str))
                        {
                            str = GetElement("owsns", "./Exception/ExceptionText");
                        }
                        return str;
                    default: return null;
                }
            }
        }

        private string GetElement(string prefix, string path)
        {
            return _root.XPathSelectElement(_namespaceManager.NamespaceManager.XPathWithNamespace(prefix, path), _namespaceManager.NamespaceManager)?.Value ?? string.Empty;
        }
    }
}
