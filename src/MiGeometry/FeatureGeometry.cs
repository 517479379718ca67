/*
 * Defines the geometry model: an abstract base that holds a CoordSys, plus point, multi-point,
 * multi-curve, multi-polygon and collection types built on it. Coordinates are DPoint values,
 * nested in lists by depth: one list per curve, a ring list per polygon. Every constructor passes
 * the coordinate system to the base and stores its arguments as given.
 */
using System;
using System.Collections.Generic;

namespace TeltaTro.MelsaNex.MiGeometry
{
    /// <summary>
    /// The base of all geometries: a geometry in a coordinate system.
    /// </summary>
    public abstract class FeatureGeometry
    {
        /// <summary>
        /// Protected, so a geometry is made only through a subclass. The coordinate system is
        /// stored without a null check.
        /// </summary>
        protected FeatureGeometry(CoordSys coordSys)
        {
            CoordSys = coordSys;
        }

        public CoordSys CoordSys { get; private set; }
    }

    /// <summary>
    /// A 2D position.
    /// </summary>
    public struct DPoint
    {
        /// <summary>
        /// DPoint is a value type and its setters are private, so a copied position never changes
        /// after construction.
        /// </summary>
        public DPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; private set; }
        public double Y { get; private set; }
    }

    public class Point : FeatureGeometry
    {
        public Point(CoordSys coordSys, DPoint position) : base(coordSys)
        {
            Position = position;
        }

        public DPoint Position { get; private set; }
    }

    public class MultiPoint : FeatureGeometry
    {
        public MultiPoint(CoordSys coordSys, List<DPoint> points) : base(coordSys)
        {
            // The list is kept by reference, so later changes the caller makes to it show up in
            // Points.
            Points = points;
        }

        public List<DPoint> Points { get; private set; }
    }

    public class MultiCurve : FeatureGeometry
    {
        /// <summary>
        /// Each inner list holds one curve's points in drawing order.
        /// </summary>
        public MultiCurve(CoordSys coordSys, List<List<DPoint>> curves) : base(coordSys)
        {
            Curves = curves;
        }

        public List<List<DPoint>> Curves { get; private set; }
    }

    /// <summary>
    /// Polygons, each a list of rings, the first ring the exterior.
    /// </summary>
    public class MultiPolygon : FeatureGeometry
    {
        /// <summary>
        /// For example, Polygons[0][0] is the exterior ring of the first polygon and Polygons[0][1]
        /// its first hole.
        /// </summary>
        public MultiPolygon(CoordSys coordSys, List<List<List<DPoint>>> polygons) : base(coordSys)
        {
            Polygons = polygons;
        }

        public List<List<List<DPoint>>> Polygons { get; private set; }
    }

    public class FeatureGeometryCollection : FeatureGeometry
    {
        /// <summary>
        /// Members keep their own CoordSys, and nothing here checks that it matches the
        /// collection's.
        /// </summary>
        public FeatureGeometryCollection(CoordSys coordSys, List<FeatureGeometry> geometries) : base(coordSys)
        {
            Geometries = geometries;
        }

        public List<FeatureGeometry> Geometries { get; private set; }
    }
}
