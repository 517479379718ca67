/*
 * Lists the spatial and comparison operator names found under a filter capabilities element. The
 * paths are qualified with the "ogc" prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace TeltaTro.MelsaNex.MiWFS
{
    /// <summary>
    /// The filter capabilities of a WFS: the operators that its filters may use.
    /// </summary>
    public class Filters
    {
        public IList<string> SpatialOperators { get; private set; }
        public IList<string> ComparisonOperators { get; private set; }

        public static Filters Create(Version version, XElement element, XmlNamespaceManager namespaceManager)
        {
            if (null == element)
            {
                // Creating the lists from a missing element is rejected outright.
                throw new ArgumentNullException("element");
            }

            var spatial = element.XPathSelectElements(namespaceManager.XPathWithNamespace("ogc", "./Spatial_Capabilities/SpatialOperators/SpatialOperator"), namespaceManager);
            var comparison = element.XPathSelectElements(namespaceManager.XPathWithNamespace("ogc", "./Scalar_Capabilities/ComparisonOperators/ComparisonOperator"), namespaceManager);

            return new Filters
            {
                SpatialOperators = spatial.Select(e => (string)e.Attribute("name")).ToList(),
                ComparisonOperators = comparison.Select(e => version.Major >= 2 ? (string)e.Attribute("name") : e.Value).ToList()
            };
        }
    }
}
