/*
 * Paper units; shared members reuse DistanceUnit's numeric values, e.g. Inch = 2.
 */
namespace TeltaTro.MelsaNex.MiWFS
{
    public enum PaperUnit
    {
        Centimeter = 6,
        Foot = 3,
        Inch = 2,
        Meter = 7,
        Millimeter = 5,
        Pica = 12,
        Point = 11,
        Twip = 10
    }
}
