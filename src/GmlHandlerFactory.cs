using System;
using System.IO;
using System.Xml;
using TeltaTro.MelsaNex.MiGeometry;
using TeltaTro.MelsaNex.MiWFS.FeatureCollections;

namespace TeltaTro.MelsaNex.MiWFS
{
    /// <summary>
    /// Hands a GML reader, positioned inside a FeatureCollection, to the GML reader that makes the feature collection.
    /// </summary>
    public static class GmlHandlerFactory
    {
        public static IFeatureCollection CreateFeatureCollection(XmlReader reader, Stream fileStream, String featureType,
            Columns columns, String columnNamespaceUrl, CoordSys coordSys, WfsNamespaces wfsNamespaces)
        {
            IGmlFeatureCollectionFactory factory = new GmlReader();
            return factory.CreateFeatureCollection(reader, fileStream, featureType, columns, columnNamespaceUrl, coordSys, wfsNamespaces);
        }
    }
}
