/*
 * Wraps an XmlNamespaceManager built on the capabilities reader's name table and fills it with the
 * prefix bindings that the XPath queries use. GetNamespaces copies the prefixed declarations found
 * on one element. After that, the string overload of AddNamespace can impose fixed URIs, replacing
 * any differing binding.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Linq;

namespace TeltaTro.MelsaNex.MiWFS
{
    public class WfsNamespaceManager
    {
        public WfsNamespaceManager(XmlReader reader)
        {
            var nt = reader.NameTable;
            if (null == nt)
            {
                throw new WfsCapabilitiesReader.WfsCapabilitiesReadException("Null nametable.");
            }
            NamespaceManager = new XmlNamespaceManager(nt);
        }

        public XmlNamespaceManager NamespaceManager { get; }

        /// <summary>
        /// When node has no declaration in scope for the prefix, node's default namespace is bound
        /// under that prefix instead.
        /// </summary>
        public void AddNamespace(string nsPrefix, XElement node)
        {
            // only 1 namespace per prefix, first one wins
            if (!NamespaceManager.HasNamespace(nsPrefix))
            {
                var ns = node.GetNamespaceOfPrefix(nsPrefix);
                NamespaceManager.AddNamespace(nsPrefix, (null == ns) ? node.GetDefaultNamespace().NamespaceName : ns.NamespaceName);
            }
        }

        public void AddNamespace(string nsPrefix, string nsUri)
        {
            if (!NamespaceManager.HasNamespace(nsPrefix))
            {
                NamespaceManager.AddNamespace(nsPrefix, nsUri);
            }
            else
            {
                // add method keeps first
                string previousValue = NamespaceManager.LookupNamespace(nsPrefix);

                // An identical URI is a no-op. A different one is removed and re-added, so the
                // last call wins here, unlike the XElement overload.
                if ((null != previousValue) && (0 != string.Compare(previousValue, nsUri, StringComparison.InvariantCulture)))
                {
                    // remove and add to replace value
                    NamespaceManager.RemoveNamespace(nsPrefix, previousValue);
                    NamespaceManager.AddNamespace(nsPrefix, nsUri);
                }
            }
        }

        /// <summary>
        /// Reads only declarations on node itself, not on its descendants. An xmlns:p attribute
        /// lies in the xmlns namespace, while a default xmlns attribute has none and is skipped.
        /// </summary>
        public void GetNamespaces(XElement node)
        {
            if (node.HasAttributes)
            {
                foreach (var attribute in node.Attributes().Where(attribute => attribute.IsNamespaceDeclaration && !string.IsNullOrEmpty(attribute.Name.NamespaceName)))
                {
                    var ns = node.GetNamespaceOfPrefix(attribute.Name.LocalName);
                    NamespaceManager.AddNamespace(attribute.Name.LocalName, (null == ns) ? node.GetDefaultNamespace().NamespaceName : ns.NamespaceName);
                }
            }
        }
    }
}
