using System;

namespace TeltaTro.MelsaNex.MiGeometry
{
    /// <summary>
    /// A coordinate system, known by its SRS name as a WFS writes it (EPSG:4326, urn:ogc:def:crs:EPSG::4326, ...).
    /// </summary>
    public class CoordSys
    {
        public CoordSys(String srsName)
        {
            SrsName = srsName;
        }

        public String SrsName { get; private set; }
    }
}
