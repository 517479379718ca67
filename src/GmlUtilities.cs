/*
 * Shared constants giving the GML XML namespace URI and its default prefix.
 */
namespace TeltaTro.MelsaNex.MiWFS
{
	public static class GmlUtilities
	{
		#region Public Constants

		public const string GmlNamespaceUri = "http://www.opengis.net/gml";
		public const string DefaultGmlPrefix = "gml";

		#endregion
	}
}
