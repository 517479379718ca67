using System;

namespace TeltaTro.MelsaNex.MiWFS
{
    /// <summary>
    /// Specifies the unit of measure for areas.
    /// </summary>
    public enum AreaUnit
    {
        /// <summary>
        /// Area measured in acres.
        /// </summary>
        Acre = 28,

        /// <summary>
        /// Area measured in hectares.
        /// </summary>
        Hectare = 29,

        /// <summary>
        /// Area measured in perches.
        /// </summary>
        Perch = 36,

        /// <summary>
        /// Area measured in roods.
        /// </summary>
        Rood = 37,

        /// <summary>
        /// Area measured in square centimeters.
        /// </summary>
        SquareCentimeter = 20,

        /// <summary>
        /// Area measured in square chains.
        /// </summary>
        SquareChain = 34,

        /// <summary>
        ///  Area measured in square feet.
        /// </summary>
        SquareFoot = 17,

        /// <summary>
        /// Area measured in square inches.
        /// </summary>
        SquareInch = 16,

        /// <summary>
        /// Area measured in square kilometers.
        /// </summary>
        SquareKilometer = 15,

        /// <summary>
        /// Area measured in square links.
        /// </summary>
        SquareLink = 33,

        /// <summary>
        /// Area measured in square meters.
        /// </summary>
        SquareMeter = 21,

        /// <summary>
        /// Area measured in square miles.
        /// </summary>
        SquareMile = 14,

        /// <summary>
        /// Area measured in square millimeters.
        /// </summary>
        SquareMillimeter = 19,

        /// <summary>
        /// Area measured in square nautical miles.
        /// </summary>
        SquareNauticalMile = 23,

        /// <summary>
        /// Area measured in square picas.
        /// </summary>
        SquarePica = 26,

        /// <summary>
        /// Area measured in square points.
        /// </summary>
        SquarePoint = 25,

        /// <summary>
        /// Area measured in square rods.
        /// </summary>
        SquareRod = 35,

        /// <summary>
        /// Area measured in square survey feet.
        /// </summary>
        SquareSurveyFoot = 22,

        /// <summary>
        /// Area measured in square twips.
        /// </summary>
        SquareTwip = 24,

        /// <summary>
        /// Area measured in square yards.
        /// </summary>
        SquareYard = 18
    }

    /// <summary>
    /// Specifies the unit of measure for distances.
    /// </summary>
    public enum DistanceUnit
    {
        /// <summary>
        /// Distance measured in centimeters.
        /// </summary>
        Centimeter = 6,

        /// <summary>
        /// Distance measured in chains.
        /// </summary>
        Chain = 31,

        /// <summary>
        /// Distance measured in degrees.
        /// </summary>
        Degree = 13,

        /// <summary>
        /// Distance measured in feet.
        /// </summary>
        Foot = 3,

        /// <summary>
        /// Distance measured in inches.
        /// </summary>
        Inch = 2,

        /// <summary>
        /// Distance measured in kilometers.
        /// </summary>
        Kilometer = 1,

        /// <summary>
        /// Distance measured in links.
        /// </summary>
        Link = 30,

        /// <summary>
        /// Distance measured in meters.
        /// </summary>
        Meter = 7,

        /// <summary>
        /// Distance measured in miles.
        /// </summary>
        Mile = 0,

        /// <summary>
        /// Distance measured in millimeters.
        /// </summary>
        Millimeter = 5,

        /// <summary>
        /// Distance measured in nautical miles.
        /// </summary>
        NauticalMile = 9,

        /// <summary>
        /// Distance measured in rods.
        /// </summary>
        Rod = 32,

        /// <summary>
        /// Distance measured in survey feet.
        /// </summary>
        SurveyFoot = 8,

        /// <summary>
        /// Distance measured in yards.
        /// </summary>
        Yard = 4
    }

    /// <summary>
    /// Specifies the attributes of an element in a GML file.
    /// </summary>
    static class GmlAttributes
    {
        /// <summary>
        /// Attribute names are matched case-sensitively, as XML requires, so each value must keep
        /// its exact spelling. Cs, Decimal and Ts are the separator attributes of a GML coordinates
        /// element: coordinate separator, decimal mark and tuple separator.
        /// </summary>
        public const String CodeSpace = "codeSpace";
        public const String Cs = "cs";
        public const String Decimal = "decimal";
        /// <summary>
        /// Names the coordinate reference system that a geometry's coordinate values are given in.
        /// </summary>
        public const String SrsName = "srsName";
        public const String Ts = "ts";
    }

    /// <summary>
    /// Specifies the elements in a GML file.
    /// </summary>
    static class GmlElements
    {
        /// <summary>
        /// Both bounding forms are listed: the GML 2 Box with coord children, and the GML 3
        /// Envelope with lowerCorner and upperCorner children.
        /// </summary>
        public const String BoundedBy = "boundedBy";
        /// <summary>
        /// Type names start with a capital letter and property names with a small one; "Box" and
        /// "boundedBy" differ only by that rule.
        /// </summary>
        public const String Box = "Box";
        public const String Coord = "coord";
        public const String LowerCorner = "lowerCorner";
        public const String UpperCorner = "upperCorner";

        public const String CompositeCurve = "CompositeCurve";
        /// <summary>
        /// The GML 2 coordinates element holds a whole tuple list in one string, split by the cs
        /// and ts attributes. The pos and posList elements are the GML 3 equivalents.
        /// </summary>
        public const String Coordinates = "coordinates";
        public const String Curve = "Curve";
        public const String CurveMember = "curveMember";
        public const String CurveMembers = "curveMembers";
        public const String Description = "description";
        public const String Envelope = "Envelope";
        public const String Exterior = "exterior";
        /// <summary>
        /// Both container forms are kept: featureMember wraps one feature each, and featureMembers
        /// wraps many.
        /// </summary>
        public const String FeatureMembers = "featureMembers";
        public const String FeatureMember = "featureMember";
        public const String GeometryCollection = "GeometryCollection";
        public const String GeometryMember = "geometryMember";
        public const String GeometryMembers = "geometryMembers";
        /// <summary>
        /// The innerBoundaryIs and outerBoundaryIs elements are the GML 2 polygon boundaries.
        /// Interior and exterior play the same role in GML 3.
        /// </summary>
        public const String InnerBoundaryIs = "innerBoundaryIs";
        public const String Interior = "interior";
        public const String LinearRing = "LinearRing";
        public const String LineString = "LineString";
        public const String LineStringMember = "lineStringMember";
        public const String LineStringSegment = "LineStringSegment";
        public const String Member = "member";
        /// <summary>
        /// The value spells "metaDataProperty" with a capital D, unlike the constant name; matching
        /// uses the value.
        /// </summary>
        public const String MetadataProperty = "metaDataProperty";
        public const String MultiCurve = "MultiCurve";
        public const String MultiGeometry = "MultiGeometry";
        public const String MultiLineString = "MultiLineString";
        public const String MultiPoint = "MultiPoint";
        public const String MultiPolygon = "MultiPolygon";
        public const String MultiSurface = "MultiSurface";
        public const String Name = "name";
        public const String Null = "Null";
        public const String OuterBoundaryIs = "outerBoundaryIs";
        /// <summary>
        /// Patches and PolygonPatch hold the parts of a GML 3 Surface, in the same way that
        /// segments and LineStringSegment hold the parts of a Curve.
        /// </summary>
        public const String Patches = "patches";
        public const String Pos = "pos";
        public const String PosList = "posList";
        public const String Point = "Point";
        public const String PointMember = "pointMember";
        public const String PointMembers = "pointMembers";
        public const String Polygon = "Polygon";
        public const String PolygonMember = "polygonMember";
        public const String PolygonPatch = "PolygonPatch";
        public const String Ring = "Ring";
        public const String Segments = "segments";
        public const String Surface = "Surface";
        /// <summary>
        /// Plural member containers sit beside the singular ones for every multi-geometry, because
        /// a document may use either form.
        /// </summary>
        public const String SurfaceMembers = "surfaceMembers";
        public const String SurfaceMember = "surfaceMember";
        /// <summary>
        /// These are the GML 2 coord child elements. They are capitalised because they are compared
        /// exactly as written.
        /// </summary>
        public const String X = "X";
        public const String Y = "Y";
        public const String Z = "Z";
    }

    public enum KeyType
    {
        Implicit,
        Explicit,
        None
    }

    /// <summary>
    /// Specifies the type.
    /// </summary>
    public enum MiDbType
    {
        /// <summary>
        /// 32-bit signed int value. The range is -2,147,483,647 to +2,147,483,647.
        /// </summary>
        Int,
        /// <summary>
        /// 16-bit signed int value. The range is -32,767 to +32,767.
        /// </summary>
        SmallInt,
        /// <summary>
        /// 64-bit signed int value. The range is -9,223,372,036,854,775,807 to +9,223,372,036,854,775,807.
        /// </summary>
        Int64,
        /// <summary>
        /// 64-bit signed double value.
        /// </summary>
        Double,
        /// <summary>
        /// Always 19-digit 64-bit signed double value with differing number of decimal places.
        /// </summary>
        DbaseDecimal,
        /// <summary>
        ///   Boolean values
        /// </summary>
        Boolean,
        /// <summary>
        /// Variable length Unicode String (at most 254 plus null-character)
        /// </summary>
        String,
        /// <summary>
        /// Date having day, month and year with day value between 1-31, month value between 1-12 and year value anywhere between or equal to -25000 to 25000
        /// </summary>
        Date,
        /// <summary>
        /// DateTime structure represents an instant in time, typically expressed as a date and time of day. 
        /// </summary>
        DateTime,
        /// <summary>
        /// Time having hour, minutes and seconds with hour value between 0-23, and minutes and seconds value between 0-59.
        /// </summary>
        Time,
        /// <summary>
        /// FeatureGeometry Object Type.
        /// </summary>
        FeatureGeometry,
        /// <summary>
        /// CoordinateSystem Object Type.
        /// </summary>
        CoordSys
    }
}
