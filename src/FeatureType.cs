/*
 * Reads the name, title and default coordinate system of one FeatureType element from a
 * capabilities document. Each path is qualified with the "wfs" prefix through XPathWithNamespace,
 * and a missing element gives an empty string.
 */
using System;
using System.Xml.Linq;
using System.Xml.XPath;

namespace TeltaTro.MelsaNex.MiWFS
{
    /// <summary>
    /// A feature type that a WFS capabilities document lists.
    /// </summary>
    public class FeatureType
    {
        public string Name { get; private set; }
        public string Title { get; private set; }
        public string DefaultSrs { get; private set; }

        public static FeatureType Create(Version version, XElement element, WfsNamespaceManager namespaceManager)
        {
            var namespaces = namespaceManager.NamespaceManager;
            Func<string, string> getElement = path => element.XPathSelectElement(namespaces.XPathWithNamespace("wfs", path), namespaces)?.Value ?? string.Empty;

            return new FeatureType
            {
                Name = getElement("./Name"),
                Title = getElement("./Title"),
                DefaultSrs = getElement(version.Major >= 2 ? "./DefaultCRS" : "./DefaultSRS")
            };
        }
    }
}
