/*
 * Turns the members of a GML FeatureCollection into a FeatureCollection of Features.
 * CreateFeatureCollection reads each member subtree from the reader's current position and keeps
 * the elements of the requested feature type. ReadFeature and SetValue convert each
 * column-namespace child according to its column's data type. Geometry is read recursively:
 * ReadGeometry dispatches on the element's local name to ReadCurve, ReadPolygons, ReadMembers and
 * ReadPositions, and every point is two-dimensional. The reader and file stream are closed whether
 * or not reading succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using TeltaTro.MelsaNex.MiGeometry;
using TeltaTro.MelsaNex.MiWFS.FeatureCollections;

namespace TeltaTro.MelsaNex.MiWFS
{
    /// <summary>
    /// Reads the features of a GML 2, GML 3.1.1 or GML 3.2 FeatureCollection into a feature collection.
    /// </summary>
    public class GmlReader : IGmlFeatureCollectionFactory
    {
        /// <summary>
        /// These are the local names accepted as wrappers of features. Their namespace is not
        /// checked.
        /// </summary>
        private static readonly String[] _featureMemberElements =
        {
            GmlElements.FeatureMember, GmlElements.FeatureMembers, GmlElements.Member
        };

        /// <summary>
        /// These are the local names of the member wrappers inside multi-geometries and geometry
        /// collections, matched without regard to namespace.
        /// </summary>
        private static readonly String[] _geometryMemberElements =
        {
            GmlElements.PointMember, GmlElements.PointMembers, GmlElements.LineStringMember, GmlElements.CurveMember, GmlElements.CurveMembers,
            GmlElements.PolygonMember, GmlElements.SurfaceMember, GmlElements.SurfaceMembers, GmlElements.GeometryMember, GmlElements.GeometryMembers
        };

        /// <summary>
        /// These are the wrappers of a polygon's outer and inner rings, of both kinds that the list
        /// names.
        /// </summary>
        private static readonly String[] _ringElements =
        {
            GmlElements.Exterior, GmlElements.OuterBoundaryIs, GmlElements.Interior, GmlElements.InnerBoundaryIs
        };

        /// <summary>
        /// This is set on each call and used only to report unsupported elements, so one instance
        /// should not serve two calls at once.
        /// </summary>
        private XmlReader _reader;

        #region Features

        public IFeatureCollection CreateFeatureCollection(XmlReader reader, Stream fileStream, String featureType,
            Columns columns, String columnNamespaceUrl, CoordSys coordSys, WfsNamespaces wfsNamespaces)
        {
            _reader = reader;
            var featureCollection = new FeatureCollection(featureType, columns);
            XNamespace columnNamespace = columnNamespaceUrl;
            // Only the local name after the first colon is used. "topp:states" is matched as
            // {namespace}states, and a name without a colon is used whole.
            XName featureName = columnNamespace + featureType.Substring(featureType.IndexOf(':') + 1);
            try
            {
                // each member of the collection, up to its end; boundedBy and others are skipped
                while (XmlNodeType.Element == reader.MoveToContent())
                {
                    var member = (XElement)XNode.ReadFrom(reader);
                    if (_featureMemberElements.Contains(member.Name.LocalName))
                    {
                        // Only direct children with exactly the feature's name are kept; members
                        // of other types are skipped, and one featureMembers wrapper may yield
                        // several features.
                        foreach (var element in member.Elements(featureName))
                        {
                            featureCollection.Add(ReadFeature(element, columns, columnNamespace, coordSys));
                        }
                    }
                }
            }
            finally
            {
                // Both are closed even when reading throws, so the caller cannot go on using the
                // reader or the stream afterwards.
                reader.Close();
                fileStream.Close();
            }
            return featureCollection;
        }

        private Feature ReadFeature(XElement element, Columns columns, XNamespace columnNamespace, CoordSys coordSys)
        {
            var feature = new Feature(columns);
            // Children outside the column namespace are ignored. The rest are matched to columns
            // by local name, ignoring case, and children with no matching column are skipped.
            foreach (var child in element.Elements().Where(e => e.Name.Namespace == columnNamespace))
            {
                int ordinal = columns.GetOrdinal(child.Name.LocalName);
                // A child with xsi:nil="true", or one with neither text nor child elements such as
                // <name/>, leaves its attribute null.
                bool nil = (bool?)child.Attribute(XName.Get("nil", XmlUtils.XsiNamespaceUri)) ?? false;
                if (ordinal >= 0 && !nil && (child.HasElements || 0 != child.Value.Length))
                {
                    SetValue((AttributeValue)feature.Attributes[ordinal], child, coordSys);
                }
            }
            return feature;
        }

        private void SetValue(AttributeValue value, XElement element, CoordSys coordSys)
        {
            // Value joins all the descendant text of the element, which is what the non-geometry
            // cases parse.
            String text = element.Value;
            switch (value.DataType)
            {
                case MiDbType.Int:
                    // XmlConvert parses the XML Schema forms regardless of the current culture.
                    // Malformed or out-of-range text throws and ends the whole read.
                    value.SetInt(XmlConvert.ToInt32(text));
                    break;
                case MiDbType.SmallInt:
                    value.SetShort(XmlConvert.ToInt16(text));
                    break;
                case MiDbType.Int64:
                    value.SetLargeInt(XmlConvert.ToInt64(text));
                    break;
                case MiDbType.Double:
                // Decimal columns are stored as doubles.
                case MiDbType.DbaseDecimal:
                    value.SetDouble(XmlConvert.ToDouble(text));
                    break;
                case MiDbType.Boolean:
                    value.SetBoolean(XmlConvert.ToBoolean(text));
                    break;
                case MiDbType.Date:
                    // Any time-zone offset is dropped, keeping the date and clock time as written.
                    value.SetDate(Date.FromDateTime(XmlConvert.ToDateTimeOffset(text).DateTime));
                    break;
                case MiDbType.DateTime:
                    // RoundtripKind records in the result's Kind whether the text gave UTC, an
                    // offset or no zone.
                    value.SetDateTime(XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind));
                    break;
                case MiDbType.Time:
                    value.SetTime(Time.FromDateTime(XmlConvert.ToDateTimeOffset(text).DateTime));
                    break;
                case MiDbType.FeatureGeometry:
                    // The first child element is taken as the geometry. A geometry element with
                    // only text leaves the value null.
                    var geometry = element.Elements().FirstOrDefault();
                    if (null != geometry)
                    {
                        String srsName = (String)geometry.Attribute(GmlAttributes.SrsName);
                        // A coordinate system passed in takes precedence over the geometry's
                        // srsName. If neither is present, the geometry has none.
                        value.SetFeatureGeometry(ReadGeometry(geometry, coordSys ?? ((null == srsName) ? null : new CoordSys(srsName))));
                    }
                    break;
                default:
                    value.SetString(text);
                    break;
            }
        }

        #endregion

        #region Geometries

        private FeatureGeometry ReadGeometry(XElement element, CoordSys coordSys)
        {
            switch (element.Name.LocalName)
            {
                case GmlElements.Point:
                    // A point uses its first position; a point element with none makes the index
                    // throw.
                    return new Point(coordSys, ReadPositions(element)[0]);
                case GmlElements.LineString:
                case GmlElements.Curve:
                case GmlElements.CompositeCurve:
                    // A single curve is wrapped as a one-curve MultiCurve, so every linear
                    // geometry is read back as a MultiCurve.
                    return new MultiCurve(coordSys, new List<List<DPoint>> { ReadCurve(element) });
                case GmlElements.Polygon:
                case GmlElements.Surface:
                case GmlElements.Box:
                case GmlElements.Envelope:
                    // Boxes and envelopes become one rectangular polygon.
                    return new MultiPolygon(coordSys, ReadPolygons(element));
                case GmlElements.MultiPoint:
                    // Each member must read as a Point, whose positions are flattened into one
                    // list. The multi-line and multi-polygon cases below flatten their members'
                    // curves and polygons in the same way.
                    return new MultiPoint(coordSys, ReadMembers(element, coordSys).Select(member => ((Point)member).Position).ToList());
                case GmlElements.MultiLineString:
                case GmlElements.MultiCurve:
                    return new MultiCurve(coordSys, ReadMembers(element, coordSys).SelectMany(member => ((MultiCurve)member).Curves).ToList());
                case GmlElements.MultiPolygon:
                case GmlElements.MultiSurface:
                    return new MultiPolygon(coordSys, ReadMembers(element, coordSys).SelectMany(member => ((MultiPolygon)member).Polygons).ToList());
                case GmlElements.MultiGeometry:
                case GmlElements.GeometryCollection:
                    // Collections keep their members as read, including nested collections.
                    return new FeatureGeometryCollection(coordSys, ReadMembers(element, coordSys).ToList());
                default:
                    XmlUtils.ThrowUnsupportedXmlException(_reader, "geometry", element.Name.LocalName);
                    return null;
            }
        }

        // the geometries in the member elements of a multi geometry
        private IEnumerable<FeatureGeometry> ReadMembers(XElement element, CoordSys coordSys)
        {
            // The result is lazy and rereads the XML each time it is enumerated; each caller here
            // enumerates it once.
            return ElementsIn(element, _geometryMemberElements).Select(member => ReadGeometry(member, coordSys));
        }

        private List<DPoint> ReadCurve(XElement element)
        {
            switch (element.Name.LocalName)
            {
                case GmlElements.LineString:
                case GmlElements.LineStringSegment:
                case GmlElements.LinearRing:
                    return ReadPositions(element);
                case GmlElements.Curve:
                    // The points of all segments are joined in order, so shared endpoints repeat:
                    // segments (0 0, 1 1) and (1 1, 2 0) give four points.
                    return ElementsIn(element, GmlElements.Segments).SelectMany(ReadCurve).ToList();
                case GmlElements.CompositeCurve:
                case GmlElements.Ring:
                    // Composite curves and rings join the curves inside their curveMember
                    // wrappers.
                    return ElementsIn(element, GmlElements.CurveMember).SelectMany(ReadCurve).ToList();
                default:
                    XmlUtils.ThrowUnsupportedXmlException(_reader, "curve", element.Name.LocalName);
                    return null;
            }
        }

        private List<List<List<DPoint>>> ReadPolygons(XElement element)
        {
            switch (element.Name.LocalName)
            {
                case GmlElements.Polygon:
                case GmlElements.PolygonPatch:
                    // the exterior comes first
                    var rings = ElementsIn(element, _ringElements).Select(ReadCurve).ToList();
                    return new List<List<List<DPoint>>> { rings };
                case GmlElements.Surface:
                    // Each patch of a surface adds its own polygons.
                    return ElementsIn(element, GmlElements.Patches).SelectMany(ReadPolygons).ToList();
                case GmlElements.Box:
                case GmlElements.Envelope:
                    // the rectangle of its two corners
                    var corners = ReadPositions(element);
                    // Fewer than two corner positions makes these indexes throw.
                    DPoint lower = corners[0];
                    DPoint upper = corners[1];
                    // With corners (0 0) and (2 1) the ring is (0 0), (2 0), (2 1), (0 1), (0 0):
                    // closed by repeating the first point.
                    var ring = new List<DPoint> { lower, new DPoint(upper.X, lower.Y), upper, new DPoint(lower.X, upper.Y), lower };
                    return new List<List<List<DPoint>>> { new List<List<DPoint>> { ring } };
                default:
                    XmlUtils.ThrowUnsupportedXmlException(_reader, "surface", element.Name.LocalName);
                    return null;
            }
        }

        // the elements inside those children of element whose local name is one of names
        private static IEnumerable<XElement> ElementsIn(XElement element, params String[] names)
        {
            // This looks two levels down. For <pointMember><Point/></pointMember> the wrapper
            // matches by name, and the Point inside it is returned.
            return element.Elements().Where(e => names.Contains(e.Name.LocalName)).Elements();
        }

        // the positions given by the pos, posList, lowerCorner, upperCorner, coordinates or coord elements of a geometry
        private static List<DPoint> ReadPositions(XElement element)
        {
            var positions = new List<DPoint>();
            foreach (var child in element.Elements())
            {
                switch (child.Name.LocalName)
                {
                    case GmlElements.Pos:
                    case GmlElements.PosList:
                    case GmlElements.LowerCorner:
                    case GmlElements.UpperCorner:
                        // Values are split on whitespace and taken two at a time as x and y; a
                        // trailing unpaired value is dropped. "1 2 3 4 5" gives (1 2) and (3 4).
                        var values = child.Value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i + 1 < values.Length; i += 2)
                        {
                            positions.Add(new DPoint(XmlConvert.ToDouble(values[i]), XmlConvert.ToDouble(values[i + 1])));
                        }
                        break;
                    case GmlElements.Coordinates:
                        positions.AddRange(ReadCoordinates(child));
                        break;
                    case GmlElements.Coord:
                        // Both X and Y children must exist, or First throws.
                        positions.Add(new DPoint(XmlConvert.ToDouble(child.Elements().First(e => GmlElements.X == e.Name.LocalName).Value),
                            XmlConvert.ToDouble(child.Elements().First(e => GmlElements.Y == e.Name.LocalName).Value)));
                        break;
                }
            }
            return positions;
        }

        // GML 2 coordinates: tuples separated by ts, values by cs, with decimal as the decimal point
        private static IEnumerable<DPoint> ReadCoordinates(XElement element)
        {
            // The separators default to "," between values and "." as the decimal point. Without a
            // usable ts attribute, tuples are split on whitespace, so "1,2 3,4" gives (1 2) and (3
            // 4).
            String cs = (String)element.Attribute(GmlAttributes.Cs) ?? ",";
            String ts = (String)element.Attribute(GmlAttributes.Ts);
            String decimalPoint = (String)element.Attribute(GmlAttributes.Decimal) ?? ".";
            var tuples = String.IsNullOrWhiteSpace(ts) ? element.Value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries) : element.Value.Split(ts, StringSplitOptions.RemoveEmptyEntries);
            foreach (String tuple in tuples)
            {
                // Each value has its decimal mark replaced with '.' before parsing: with cs=";"
                // and decimal=",", "1,5;2" gives 1.5 and 2.
                var values = tuple.Split(cs).Select(value => XmlConvert.ToDouble(value.Trim().Replace(decimalPoint, "."))).ToArray();
                // Only the first two values of a tuple are used. Points are produced lazily as the
                // caller's AddRange reads them.
                yield return new DPoint(values[0], values[1]);
            }
        }

        #endregion
    }
}
