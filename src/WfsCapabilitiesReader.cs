/*
 * Loads a WFS GetCapabilities XML document from a file and exposes its service metadata, operation
 * endpoints, feature types, filter capabilities and the GML output formats it supports. The
 * constructor parses the file into an XDocument and rejects versions other than 1.1.0 and 2.0.0.
 * It then builds a WfsNamespaceManager from the reader's name table, and all the XPath-based
 * properties run prefixed queries against the root through that manager, so loading must finish
 * before any of them is read. Apart from the document itself, nothing is cached: each property
 * re-runs its query, and Version re-parses the attribute on every access. Loading failures surface
 * as WfsCapabilitiesReadException or its version subclass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Configuration;

namespace TeltaTro.MelsaNex.MiWFS
{
    public class WfsCapabilitiesReader
    {
        #region Public

        /// <summary>
        /// Any WfsCapabilitiesReadException, including the version subclass, passes through
        /// unchanged. An XmlException is wrapped with its own message, so Show is true. Every other
        /// failure, such as a missing file, an empty name or unparsable version text, is wrapped
        /// with an empty message and Show false.
        /// </summary>
        public WfsCapabilitiesReader(string fileName)
        {
            try
            {
                Load(fileName);
            }
            catch (WfsCapabilitiesReadException)
            {
                throw;
            }
            catch (XmlException xmlEx)
            {
                throw new WfsCapabilitiesReadException(xmlEx.Message, xmlEx);
            }
            catch (Exception ex)
            {
                throw new WfsCapabilitiesReadException(ex);
            }
        }

        private void Load(string fileName)
        {
            // The ArgumentNullException raised here is wrapped by the constructor with an empty
            // message.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            // FileMode.Open throws if the file does not exist. Stream and reader stay open until
            // SetNamespaces has taken the reader's name table.
            using (var stream = new FileStream(fileName, FileMode.Open))
            {
                using (var reader = XmlReader.Create(stream))
                {
                    _capabilities = XDocument.Load(reader);
                    // _root must be assigned before CheckVersion, because Version reads the
                    // version attribute from it.
                    _root = _capabilities.Root;
                    CheckVersion();

                    // validate after version check for better error message
                    Validate();

                    // namespaces affected by version
                    SetNamespaces(reader);
                }
            }
        }

        private void CheckVersion()
        {
            // System.Version compares every component, so a version attribute of "1.1" (build -1)
            // is not equal to 1.1.0 and is rejected here.
            if(!Version.Equals(_v110) && !Version.Equals(_v200))
            {
                throw new WfsCapabilitiesVersionException(string.Format("Incorrect version {0}.", Version));
            }
        }

        private void Validate()
        {
            // currently not using capabilities schema File
            if(null == _schemaSet)
            {
                // The schema set is static, so it is created by the first reader and shared by all
                // later instances.
                _schemaSet = new XmlSchemaSet();
            }
        }

        private void SetNamespaces(XmlReader reader)
        {
            // must be supported
            if (!Version.Equals(_v110) && !Version.Equals(_v200))
            {
                throw new WfsCapabilitiesVersionException(string.Format("Incorrect version {0}.", Version));
            }

            // Declarations on the root are copied first. The string overload of AddNamespace below
            // then replaces any differing binding, so a root that binds ows to another URI ends up
            // with the version-specific one.
            WfsNamespaceManager = new WfsNamespaceManager(reader);
            WfsNamespaceManager.GetNamespaces(_root);

            // we add some standard name spaces by uri (attributes only)
            var namespaces = new WfsNamespaces(Version);
            WfsNamespaceManager.AddNamespace("wfs", namespaces.WfsUri);
            WfsNamespaceManager.AddNamespace("ogc", namespaces.OgcUri);
            WfsNamespaceManager.AddNamespace("ows", namespaces.OwsUri);
            WfsNamespaceManager.AddNamespace("gml", namespaces.GmlUri);

            // add default namespace (prefix is empty)
            if (!string.IsNullOrEmpty(_root.GetDefaultNamespace().NamespaceName))
            {
                // XPath 1.0 matches unprefixed names only in no namespace, so a default namespace
                // on the root is registered under the prefix dns to make its elements addressable.
                WfsNamespaceManager.NamespaceManager.AddNamespace("dns", _root.GetDefaultNamespace().NamespaceName);
            }
        }

        /// <summary>
        /// Set during construction by SetNamespaces. Every XPath property below depends on it.
        /// </summary>
        public WfsNamespaceManager WfsNamespaceManager { get; private set; }
        #endregion

        #region Capabilities

        /// <summary>
        /// Parsed from the root's version attribute on each access. A missing attribute throws
        /// WfsCapabilitiesReadException, and text the Version constructor cannot parse throws from
        /// that constructor.
        /// </summary>
        public Version Version
        {
            get
            {
                var version = _root.Attribute("version");
                if (null == version)
                {
                    throw new WfsCapabilitiesReadException("No version.");
                }
                return new Version(version.Value);
            }
        }

        public string Name
        {
            get { return GetElement("ows", "./ServiceIdentification/Name"); }
        }

        public string Title
        {
            get { return GetElement("ows", "./ServiceIdentification/Title"); }
        }

        public string Abstract
        {
            get { return GetElement("ows", "./ServiceIdentification/Abstract"); }
        }

        /// <summary>
        /// Reads the ImplementsResultPaging constraint from its Value child, falling back to
        /// DefaultValue, and is false when neither exists. Convert.ToBoolean accepts "true" or
        /// "false" in any case; text such as "1" throws FormatException.
        /// </summary>
        public bool ImplementResultPaging
        {
            get
            {
                bool value = false;
                var elem = _root.XPathSelectElement(Extensions.XPathWithNamespace(WfsNamespaceManager.NamespaceManager, "ows", "./OperationsMetadata/Constraint[@name='ImplementsResultPaging']/Value"), WfsNamespaceManager.NamespaceManager);
                if (null != elem)
                {
                    value = Convert.ToBoolean(elem.Value);
                }
                else
                {
                    // Geological Survey of Finland WFS
                    elem = _root.XPathSelectElement(Extensions.XPathWithNamespace(WfsNamespaceManager.NamespaceManager, "ows", "./OperationsMetadata/Constraint[@name='ImplementsResultPaging']/DefaultValue"), WfsNamespaceManager.NamespaceManager);
                    if (null != elem)
                    {
                        value = Convert.ToBoolean(elem.Value);
                    }
                }
                return value;
            }
        }

        /// <summary>
        /// Returns -1 when no limit is advertised. Three locations are tried in order: the
        /// DefaultMaxFeatures constraint's Value, then the CountDefault constraint's Value, then
        /// its DefaultValue; the first one found wins. Convert.ToInt32 throws FormatException on
        /// non-numeric text and OverflowException beyond the int range.
        /// </summary>
        public int DefaultMaxFeatures
        {
            get
            {
                int value = -1;
                var elem = _root.XPathSelectElement(Extensions.XPathWithNamespace(WfsNamespaceManager.NamespaceManager, "ows", "./OperationsMetadata/Constraint[@name='DefaultMaxFeatures']/Value"), WfsNamespaceManager.NamespaceManager);
                if (null != elem)
                {
                    value = Convert.ToInt32(elem.Value);
                }
                else
                {
                    // Source Cooperative WFS
                    elem = _root.XPathSelectElement(Extensions.XPathWithNamespace(WfsNamespaceManager.NamespaceManager, "ows", "./OperationsMetadata/Constraint[@name='CountDefault']/Value"), WfsNamespaceManager.NamespaceManager);
                    if (null != elem)
                    {
                        value = Convert.ToInt32(elem.Value);
                    }
                    else
                    {
                        // Geological Survey of Finland WFS
                        elem = _root.XPathSelectElement(Extensions.XPathWithNamespace(WfsNamespaceManager.NamespaceManager, "ows", "./OperationsMetadata/Constraint[@name='CountDefault']/DefaultValue"), WfsNamespaceManager.NamespaceManager);
                        if (null != elem)
                        {
                            value = Convert.ToInt32(elem.Value);
                        }
                    }
                }
                return value;
            }
        }

        // returns empty string if element empty or doesn't exist
        private string GetElement(string prefix, string path)
        {
            return _root.XPathSelectElement(Extensions.XPathWithNamespace(WfsNamespaceManager.NamespaceManager, prefix, path), WfsNamespaceManager.NamespaceManager)?.Value ?? string.Empty;
        }

        /// <summary>
        /// Always the GET endpoint, since OperationMethod forces Get for GetCapabilities.
        /// </summary>
        public string GetCapabilitiesUrl
        {
            get { return GetOperationsUrl("GetCapabilities"); }
        }

        /// <summary>
        /// The appSettings section is refreshed on every call, so a changed WfsUseGet value in the
        /// configuration file takes effect without a restart. Get is chosen when WfsUseGet parses
        /// as true, for GetCapabilities, or when the operation lists no Post endpoint. For example,
        /// WfsUseGet="yes" fails bool.TryParse and is ignored, leaving Post if the service offers
        /// it.
        /// </summary>
        private string OperationMethod(string operationName)
        {
            bool forceGet = false;
            ConfigurationManager.RefreshSection("appSettings");

            if ((bool.TryParse(ConfigurationManager.AppSettings["WfsUseGet"], out forceGet) && forceGet) || ("GetCapabilities" == operationName) || !OperationSupportsMethod(operationName, "Post"))
            {
                return "Get";
            }
            return "Post";
        }


        public string DescribeFeatureTypeMethod
        {
            get { return OperationMethod("DescribeFeatureType"); }
        }

        public string DescribeFeatureTypeUrl
        {
            get { return GetOperationsUrl("DescribeFeatureType"); }
        }

        public string GetFeatureMethod
        {
            get { return OperationMethod("GetFeature"); }
        }

        public string GetFeatureUrl
        {
            get { return GetOperationsUrl("GetFeature"); }
        }

        /// <summary>
        /// True when the operation's DCP/HTTP block has a child element named after the method,
        /// such as Post. The operation name and the method are inserted verbatim into the XPath.
        /// </summary>
        private bool OperationSupportsMethod(string operationName, string method)
        {
            // ./OperationsMetadata/Operation[@name='GetCapabilities']/DCP/HTTP/Post

            string xpath = "./OperationsMetadata/Operation[@name='" + operationName + "']/DCP/HTTP/" + method;
            var elem = _root.XPathSelectElement(Extensions.XPathWithNamespace(WfsNamespaceManager.NamespaceManager, "ows", xpath), WfsNamespaceManager.NamespaceManager);
            return null != elem;
        }

        /// <summary>
        /// The endpoint is read under the same method that OperationMethod picks, so the URL agrees
        /// with the matching Method property. An empty string is returned when the method element
        /// is missing, when the root did not declare the XLink namespace, or when href is absent.
        /// </summary>
        private string GetOperationsUrl(string operationName)
        {
            string url = string.Empty;

            // assume post supported, try to use post, fallback to get if only get available

            // ./OperationsMetadata/Operation[@name='GetCapabilities']/DCP/HTTP/Post
            string xpath = "./OperationsMetadata/Operation[@name='" + operationName + "']/DCP/HTTP/" + OperationMethod(operationName);

            // assume it exists (all service should support GetCapabilities)
            var elem = _root.XPathSelectElement(Extensions.XPathWithNamespace(WfsNamespaceManager.NamespaceManager, "ows", xpath), WfsNamespaceManager.NamespaceManager);

            if (null != elem)
            {
                // The XLink prefix is looked up by URI, because documents may bind it to any
                // prefix. It is found only if GetNamespaces copied that declaration from the root.
                string xlinkInScope = WfsNamespaceManager.NamespaceManager.LookupPrefix("http://www.w3.org/1999/xlink");
                if (null != xlinkInScope)
                {
                    // A string converts implicitly to XNamespace and a null string yields null,
                    // hence the check below.
                    XNamespace xlink = WfsNamespaceManager.NamespaceManager.LookupNamespace(xlinkInScope);

                    // does element have the xlink:href attribute?
                    if (null != xlink)
                    {
                        var attr = elem.Attribute(xlink + "href");
                        if (null != attr)
                        {
                            // The XML parser has already resolved entities once, and HtmlDecode
                            // resolves a second level, so attribute text &amp;amp; becomes &.
                            url = System.Net.WebUtility.HtmlDecode(attr.Value);
                        }
                    }
                }
            }
            return url;
        }

        #endregion

        #region Feature types

        /// <summary>
        /// Re-runs the FeatureTypeList query on each read.
        /// </summary>
        public int FeatureTypeCount
        {
            get { return _featureTypes.Length; }
        }

        public FeatureType GetFeatureType(int index)
        {
            // One snapshot keeps the bounds check and the indexing on the same array, since
            // _featureTypes re-queries on every read.
            var featureTypes = _featureTypes;

            if (index < 0 || index >= featureTypes.Length)
            {
                throw new WfsCapabilitiesReadException(string.Format("Invalid FeatureType index {0}.", index));
            }

            // A new FeatureType is built on every call.
            return FeatureType.Create(Version, featureTypes[index], WfsNamespaceManager);
        }

        /// <summary>
        /// Matches the first FeatureType whose wfs:Name child text equals name exactly, including
        /// any prefix written in it, and returns null when none matches.
        /// </summary>
        public FeatureType GetFeatureType(string name)
        {
            // to be valid requires matter what's in namespace
            string xpath = Extensions.XPathWithNamespace(WfsNamespaceManager.NamespaceManager, "wfs", "./FeatureTypeList/FeatureType[wfs:Name='" + name + "']");
            var element = _root.XPathSelectElement(xpath, WfsNamespaceManager.NamespaceManager);
            if (null == element)
            {
                return null;
            }

            return FeatureType.Create(Version, element, WfsNamespaceManager);
        }

        private XElement[] _featureTypes
        {
            get
            {
                // to be valid requires matter what's in namespace
                string xpath = Extensions.XPathWithNamespace(WfsNamespaceManager.NamespaceManager, "wfs", "./FeatureTypeList/FeatureType");
                var selection = _root.XPathSelectElements(xpath, WfsNamespaceManager.NamespaceManager);
                return selection.ToArray();
            }
        }
        #endregion

        #region Filters

        /// <summary>
        /// A missing Filter_Capabilities element passes null to Filters.Create. An
        /// ArgumentNullException from Create makes this property return null.
        /// </summary>
        public Filters Filters
        {
            get
            {
                try
                {
                    // to be valid requires matter what's in namespace
                    var element = _root.XPathSelectElement(Extensions.XPathWithNamespace(WfsNamespaceManager.NamespaceManager, "ogc", "./Filter_Capabilities"), WfsNamespaceManager.NamespaceManager);
                    return Filters.Create(Version, element, WfsNamespaceManager.NamespaceManager);
                }
                catch (ArgumentNullException)
                {
                    return null;
                }
            }
        }

        #endregion

        #region GetFeature Support

        public bool SupportsGml212
        {
            get
            {
                // always supported in 1.0.0
                if (Version.Equals(new Version(1, 0, 0)))
                {
                    return true;
                }
                // "GML2" matches in any case. Contains is case-sensitive, so the text/xml format
                // must carry gml/2.1.2 in lowercase.
                return _formats.Any(element => element.Value.Equals("GML2", StringComparison.InvariantCultureIgnoreCase) || (element.Value.StartsWith("text/xml", StringComparison.InvariantCultureIgnoreCase) && element.Value.Contains("gml/2.1.2")));
            }
        }

        /// <summary>
        /// Documents of version 1.1.0 always report true. For 2.0.0, a format such as "text/xml;
        /// subtype=gml/3.1.1" must be listed.
        /// </summary>
        public bool SupportsGml311
        {
            get
            {
                // always supported in 1.1.0
                if (Version.Equals(_v110))
                {
                    return true;
                }
                return _formats.Any(element => element.Value.StartsWith("text/xml", StringComparison.InvariantCultureIgnoreCase) && element.Value.Contains("gml/3.1.1"));
            }
        }

        /// <summary>
        /// Contains("gml/3.2") also matches formats naming gml/3.2.1.
        /// </summary>
        public bool SupportsGml32
        {
            get
            {
                // always supported in 2.0.0
                if (Version.Equals(_v200))
                {
                    return true;
                }
                return _formats.Any(element => element.Value.StartsWith("text/xml", StringComparison.InvariantCultureIgnoreCase) && element.Value.Contains("gml/3.2"));
            }
        }

        /// <summary>
        /// Collects every Value below the GetFeature outputFormat parameter, at any depth. The
        /// query is lazy and runs again for each Any call.
        /// </summary>
        private IEnumerable<XElement> _formats
        {
            get
            {
                return _root.XPathSelectElements(Extensions.XPathWithNamespace(WfsNamespaceManager.NamespaceManager, "ows", "./OperationsMetadata/Operation[@name='GetFeature']/Parameter[@name='outputFormat']//Value"), WfsNamespaceManager.NamespaceManager);
            }
        }

        #endregion

        #region Exceptions

        /// <summary>
        /// Show is true only when both an inner exception and a non-blank message are given. An
        /// XmlException wrapped by the reader's constructor has Show true, while "No version." (no
        /// inner exception) and anything wrapped with the empty message have Show false.
        /// </summary>
        public class WfsCapabilitiesReadException : Exception
        {
            public bool Show { get; private set; }

            public WfsCapabilitiesReadException(string msg, Exception inner)
                : base(msg, inner)
            {
                Show = (null != inner) && (!string.IsNullOrWhiteSpace(msg));
            }
            public WfsCapabilitiesReadException(Exception inner) : this("", inner)
            {
            }
            public WfsCapabilitiesReadException(string msg) : this(msg, null)
            {
            }
        }

        /// <summary>
        /// Derives from the read exception so that the reader's constructor rethrows it unchanged.
        /// Show is always false, because it carries no inner exception.
        /// </summary>
        public class WfsCapabilitiesVersionException : WfsCapabilitiesReadException
        {
            public WfsCapabilitiesVersionException(string msg) : base(msg)
            {
            }
        }
        #endregion

        #region Private

        /// <summary>
        /// Holds the parsed document. _root is its root element and the base of every query.
        /// </summary>
        private XDocument _capabilities;
        private XElement _root;
        private static XmlSchemaSet _schemaSet;

        private static readonly Version _v110 = new Version(1, 1, 0);
        private static readonly Version _v200 = new Version(2, 0, 0);

        /// <summary>
        /// Listed newest first.
        /// </summary>
        public static readonly IEnumerable<Version> SupportedVersions = new List<Version>()
            {
                _v200, _v110
            };

        #endregion
    }
}
