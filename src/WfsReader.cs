/*
 * Opens a GML GetFeature response file and checks its root before handing the reader and the
 * still-open stream to GmlHandlerFactory, which builds the feature collection. An OGC
 * ServiceExceptionReport root, or a root other than FeatureCollection, closes the file and throws;
 * an empty FeatureCollection closes it and returns null.
 */
using System.IO;
using TeltaTro.MelsaNex.MiGeometry;
using TeltaTro.MelsaNex.MiWFS.FeatureCollections;
using System;
using System.Xml;


namespace TeltaTro.MelsaNex.MiWFS
{
    /// <summary>
    /// Class that will read wfs responses and return a give FeatureCollection object.
    /// </summary>
    public class WfsReader
    {
        public IFeatureCollection ReadGetFeature(string gmlFileName, string featureType, Columns columns, string columnNamespaceUrl, CoordSys coordSys, Version version)
        {
            WfsNamespaces ns = new WfsNamespaces(version);
            IFeatureCollection fcol = null;
            Stream fileStream = File.OpenRead(gmlFileName);

            // A null XmlResolver keeps the reader from fetching external resources such as DTDs.
            XmlReader tr = new XmlTextReader(fileStream) { XmlResolver = null };
            tr.MoveToContent();

            if (tr.IsStartElement("ServiceExceptionReport", ns.OgcUri))
            {
                fileStream.Close();
                tr.Close();
                throw new Exception("ServiceExceptionReport");
            }

            // The FeatureCollection namespace is taken from the root itself, so any namespace
            // passes this check.
            string featureCollectionNsUri = tr.NamespaceURI;
            if (!tr.IsStartElement("FeatureCollection", featureCollectionNsUri))
            {
                fileStream.Close();
                fileStream.Dispose();
                tr.Close();
                throw new Exception("GML file does not start with FeatureCollection.");
            }

            tr.MoveToContent();
            if (tr.IsEmptyElement)
            {
                tr.Skip();
                fileStream.Close();
                tr.Close();
            }
            else
            {
                // Consumes the start tag so the factory begins at the first child.
                tr.ReadStartElement("FeatureCollection", featureCollectionNsUri);
                fcol = GmlHandlerFactory.CreateFeatureCollection(tr, fileStream, featureType, columns,
                    columnNamespaceUrl, coordSys, ns);
            }

            return fcol;
        }
    }
}
