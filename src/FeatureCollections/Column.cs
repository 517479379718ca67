using System;
using TeltaTro.MelsaNex.MiGeometry;

namespace TeltaTro.MelsaNex.MiWFS.FeatureCollections
{
    /// <summary>
    /// A column of a feature collection: its alias and data type.
    /// </summary>
    public class Column : IColumn
    {
        public Column(String alias, MiDbType dataType)
        {
            Alias = alias;
            DataType = dataType;
        }

        public String Alias { get; private set; }
        public MiDbType DataType { get; private set; }
        public bool Nullable { get; set; } = true;
        public int Width { get; set; }
        public int Decimals { get; set; }
        public bool ReadOnly { get; set; }
    }

    /// <summary>
    /// A column of geometries in a coordinate system.
    /// </summary>
    public class GeometryColumn : Column, IGeometryColumn
    {
        public GeometryColumn(String alias, CoordSys coordSys) : base(alias, MiDbType.FeatureGeometry)
        {
            CoordSys = coordSys;
        }

        public CoordSys CoordSys { get; private set; }
    }
}
