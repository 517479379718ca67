/*
 * Writes GML FeatureCollection documents to temporary files, reads them through
 * WfsReader.ReadGetFeature for feature type ms:towns with a fixed five-column layout, and checks
 * the geometries and attribute values that come back. The cases cover GML 3.1.1 featureMember, GML
 * 3.2 wfs:member with surfaces and curves, GML 2 coordinates and Box, an empty collection, and
 * documents that are no feature collection or hold an unsupported geometry.
 */
using System;
using System.IO;
using System.Xml;
using TeltaTro.MelsaNex.MiGeometry;
using TeltaTro.MelsaNex.MiWFS;
using TeltaTro.MelsaNex.MiWFS.FeatureCollections;
using Xunit;

namespace TeltaTro.MelsaNex.MiWFS.Tests
{
    public class ReaderTests
    {
        private const string MsUri = "http://mapserver.gis.umn.edu/mapserver";
        private const string Namespaces = "xmlns:wfs='http://www.opengis.net/wfs' xmlns:ms='" + MsUri + "' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'";

        /// <summary>
        /// Attributes are read by position, so this order matters: geometry at 0, then int, double,
        /// string and date. The geometry column has no coordinate system of its own.
        /// </summary>
        private static readonly Columns _columns = new Columns(new IColumn[]
        {
            new GeometryColumn("geom", null), new Column("id", MiDbType.Int), new Column("size", MiDbType.Double),
            new Column("name", MiDbType.String), new Column("founded", MiDbType.Date)
        });

        /// <summary>
        /// The result is cast to IDynamicFeatureCollection; coordSys, when given, is passed on to
        /// the reader and overrides srsName (749).
        /// </summary>
        private static IDynamicFeatureCollection Read(string gml, string version, CoordSys coordSys = null)
        {
            return (IDynamicFeatureCollection)new WfsReader().ReadGetFeature(CapabilitiesTests.WriteFile(gml), "ms:towns", _columns, MsUri, coordSys, new Version(version));
        }

        private static FeatureGeometry Geometry(IDynamicFeatureCollection features, int index)
        {
            return features[index].Attributes[0].GetFeatureGeometry();
        }

        [Fact]
        public void ReadsGml311FeatureMembers()
        {
            var features = Read(@"<wfs:FeatureCollection " + Namespaces + @" xmlns:gml='http://www.opengis.net/gml'>
  <gml:boundedBy><gml:Envelope><gml:lowerCorner>0 0</gml:lowerCorner><gml:upperCorner>9 9</gml:upperCorner></gml:Envelope></gml:boundedBy>
  <gml:featureMember><ms:towns gml:id='t.1'>
    <gml:boundedBy><gml:Envelope><gml:lowerCorner>60 24</gml:lowerCorner><gml:upperCorner>60 24</gml:upperCorner></gml:Envelope></gml:boundedBy>
    <ms:geom><gml:Point srsName='EPSG:4326'><gml:pos>60.17 24.94</gml:pos></gml:Point></ms:geom>
    <ms:id>1</ms:id><ms:size>2.5</ms:size><ms:name>Helsinki</ms:name><ms:founded>1550-06-12+05:00</ms:founded>
  </ms:towns></gml:featureMember>
  <gml:featureMember><ms:lakes gml:id='l.1'><ms:id>7</ms:id></ms:lakes></gml:featureMember>
  <gml:featureMember><ms:towns gml:id='t.2'>
    <ms:geom><gml:Polygon srsName='EPSG:3067'>
      <gml:exterior><gml:LinearRing><gml:posList>0 0 4 0 4 4 0 0</gml:posList></gml:LinearRing></gml:exterior>
      <gml:interior><gml:LinearRing><gml:posList>1 1 2 1 2 2 1 1</gml:posList></gml:LinearRing></gml:interior>
    </gml:Polygon></ms:geom>
    <ms:id>2</ms:id><ms:name xsi:nil='true'/><ms:founded></ms:founded>
  </ms:towns></gml:featureMember>
</wfs:FeatureCollection>", "1.1.0");

            // Two features, not three: the ms:lakes member is skipped because only ms:towns is
            // asked for, and the boundedBy envelopes become neither features nor attributes.
            Assert.Equal(2, features.Count);
            var point = (Point)Geometry(features, 0);
            // With no coordinate system passed, the point takes the srsName written on its own
            // element.
            Assert.Equal((60.17, 24.94, "EPSG:4326"), (point.Position.X, point.Position.Y, point.CoordSys.SrsName));
            var values = features[0].Attributes;
            // The founded value 1550-06-12+05:00 carries a time zone offset and is expected as the
            // plain date 1550-06-12.
            Assert.Equal((1, 2.5, "Helsinki", new DateOnly(1550, 6, 12)), (values[1].GetInt(), values[2].GetDouble(), values[3].GetString(), values[4].GetDate()));

            // A single gml:Polygon comes back as a MultiPolygon of one polygon whose ring 0 is the
            // exterior and ring 1 the interior; polygon[1][1] is the interior ring's second point,
            // 2 1.
            var polygon = ((MultiPolygon)Geometry(features, 1)).Polygons[0];
            Assert.Equal("EPSG:3067", Geometry(features, 1).CoordSys.SrsName);
            Assert.Equal(new[] { new DPoint(0, 0), new DPoint(4, 0), new DPoint(4, 4), new DPoint(0, 0) }, polygon[0]);
            Assert.Equal(new DPoint(2, 1), polygon[1][1]);
            Assert.Equal(2, features[1].Attributes[1].GetInt());
            // Size is missing, name is xsi:nil and founded is an empty element; all three read as
            // null.
            Assert.True(features[1].Attributes[2].IsNull && features[1].Attributes[3].IsNull && features[1].Attributes[4].IsNull);
        }

        [Fact]
        public void ReadsGml32Members()
        {
            // Replace switches the wfs namespace to the 2.0 one, and gml here is the 3.2
            // namespace.
            var features = Read(@"<wfs:FeatureCollection " + Namespaces.Replace("/wfs'", "/wfs/2.0'") + @" xmlns:gml='http://www.opengis.net/gml/3.2'>
  <wfs:member><ms:towns gml:id='t.1'><ms:geom><gml:MultiSurface srsName='urn:ogc:def:crs:EPSG::4326'>
    <gml:surfaceMember><gml:Polygon><gml:exterior><gml:LinearRing><gml:posList>0 0 1 0 1 1 0 0</gml:posList></gml:LinearRing></gml:exterior></gml:Polygon></gml:surfaceMember>
    <gml:surfaceMember><gml:Surface><gml:patches><gml:PolygonPatch><gml:exterior><gml:Ring><gml:curveMember><gml:LineString><gml:posList>5 5 6 5 6 6 5 5</gml:posList></gml:LineString></gml:curveMember></gml:Ring></gml:exterior></gml:PolygonPatch></gml:patches></gml:Surface></gml:surfaceMember>
  </gml:MultiSurface></ms:geom></ms:towns></wfs:member>
  <wfs:member><ms:towns gml:id='t.2'><ms:geom><gml:MultiCurve>
    <gml:curveMember><gml:LineString><gml:pos>0 0</gml:pos><gml:pos>1 1</gml:pos></gml:LineString></gml:curveMember>
    <gml:curveMember><gml:Curve><gml:segments><gml:LineStringSegment><gml:posList>2 2 3 3</gml:posList></gml:LineStringSegment><gml:LineStringSegment><gml:posList>4 4</gml:posList></gml:LineStringSegment></gml:segments></gml:Curve></gml:curveMember>
  </gml:MultiCurve></ms:geom></ms:towns></wfs:member>
</wfs:FeatureCollection>", "2.0.0", new CoordSys("EPSG:3067"));

            var surfaces = (MultiPolygon)Geometry(features, 0);
            Assert.Equal("EPSG:3067", surfaces.CoordSys.SrsName);
            Assert.Equal(2, surfaces.Polygons.Count);
            // The Surface built from a PolygonPatch and a Ring of curve members is read as the
            // second polygon; its exterior ring's second point is 6 5.
            Assert.Equal(new DPoint(6, 5), surfaces.Polygons[1][0][1]);
            var curves = ((MultiCurve)Geometry(features, 1)).Curves;
            Assert.Equal(new[] { new DPoint(0, 0), new DPoint(1, 1) }, curves[0]);
            // The two LineStringSegments of one Curve are joined into a single curve: 2 2 and 3 3
            // from the first, 4 4 from the second.
            Assert.Equal(new[] { new DPoint(2, 2), new DPoint(3, 3), new DPoint(4, 4) }, curves[1]);
        }

        [Fact]
        public void ReadsGml2Coordinates()
        {
            // featureMembers holds the features directly, without a wrapper per feature.
            var features = Read(@"<wfs:FeatureCollection " + Namespaces + @" xmlns:gml='http://www.opengis.net/gml'><gml:featureMembers>
  <ms:towns><ms:geom><gml:MultiPolygon srsName='EPSG:4326'><gml:polygonMember><gml:Polygon>
    <gml:outerBoundaryIs><gml:LinearRing><gml:coordinates cs=' ' ts=';' decimal=','>0 0;4,5 0;4,5 4;0 0</gml:coordinates></gml:LinearRing></gml:outerBoundaryIs>
    <gml:innerBoundaryIs><gml:LinearRing><gml:coordinates>1,1 2,1 2,2 1,1</gml:coordinates></gml:LinearRing></gml:innerBoundaryIs>
  </gml:Polygon></gml:polygonMember></gml:MultiPolygon></ms:geom></ms:towns>
  <ms:towns><ms:geom><gml:Box><gml:coord><gml:X>1</gml:X><gml:Y>2</gml:Y></gml:coord><gml:coord><gml:X>3</gml:X><gml:Y>4</gml:Y></gml:coord></gml:Box></ms:geom></ms:towns>
</gml:featureMembers></wfs:FeatureCollection>", "1.1.0");

            var polygon = ((MultiPolygon)Geometry(features, 0)).Polygons[0];
            // With cs space, ts semicolon and decimal comma, the tuple 4,5 0 reads as 4.5 and 0;
            // the inner ring without those attributes uses the defaults, so 2,1 reads as 2 and 1.
            Assert.Equal(new[] { new DPoint(0, 0), new DPoint(4.5, 0), new DPoint(4.5, 4), new DPoint(0, 0) }, polygon[0]);
            Assert.Equal(new DPoint(2, 1), polygon[1][1]);
            // The Box corners 1 2 and 3 4 become a closed five-point ring running through 3 2 and
            // 1 4 back to the start.
            Assert.Equal(new[] { new DPoint(1, 2), new DPoint(3, 2), new DPoint(3, 4), new DPoint(1, 4), new DPoint(1, 2) }, ((MultiPolygon)Geometry(features, 1)).Polygons[0][0]);
        }

        [Fact]
        public void EmptyFeatureCollectionGivesNullAndClosesTheFile()
        {
            string fileName = CapabilitiesTests.WriteFile("<wfs:FeatureCollection " + Namespaces + "/>");
            // An empty collection gives null rather than an empty collection.
            Assert.Null(new WfsReader().ReadGetFeature(fileName, "ms:towns", _columns, MsUri, null, new Version(1, 1, 0)));
            // Opening the file exclusively checks that the reader left no handle on it.
            File.Open(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }

        [Theory]
        [InlineData("<ServiceExceptionReport xmlns='http://www.opengis.net/ogc'><ServiceException>Bad</ServiceException></ServiceExceptionReport>", typeof(Exception), "ServiceExceptionReport")]
        [InlineData("<wfs:GetFeature xmlns:wfs='http://www.opengis.net/wfs'><wfs:Query/></wfs:GetFeature>", typeof(Exception), "GML file does not start")]
        [InlineData("<wfs:FeatureCollection " + Namespaces + " xmlns:gml='http://www.opengis.net/gml'><gml:featureMember><ms:towns><ms:geom><gml:Arc/></ms:geom></ms:towns></gml:featureMember></wfs:FeatureCollection>", typeof(XmlException), "None")]
        public void NoFeatureCollectionOrUnsupportedGeometryRaises(string gml, Type exceptionType, string message)
        {
            // Record.Exception captures the exception so its exact type and message start can be
            // checked separately.
            var ex = Record.Exception(() => Read(gml, "1.1.0"));
            Assert.IsType(exceptionType, ex);
            Assert.StartsWith(message, ex.Message);
        }
    }
}
