/*
 * Enumerates WFS versions by name; the single member is V11.
 */
namespace TeltaTro.MelsaNex.MiWFS
{
    public enum MiWfsVersion
    {
        V11
    }
}
