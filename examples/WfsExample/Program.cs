/*
 * Fetches a WFS capabilities document and prints its service details, feature types and filter
 * operators. If a feature type is given, it also downloads that type's features and prints them.
 * Main removes the optional --token group from the arguments, then calls GetCapabilities, whose
 * reader feeds PrintFeatures. Credentials pass between the two requests through the static fields,
 * which GetCapabilities overwrites with what its request returns. PrintFeatures builds columns
 * from "alias:type" arguments and sends GetFeature by POST or GET, as the capabilities name. It
 * reads the response into a feature collection and prints each feature through the Describe
 * overloads. The exit code is 0 on success, 1 on an error or an unknown feature type, and 2 on bad
 * usage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TeltaTro.MelsaNex.MiGeometry;
using TeltaTro.MelsaNex.MiWFS;
using TeltaTro.MelsaNex.MiWFS.FeatureCollections;

namespace TeltaTro.MelsaNex.WfsExample
{
    /// <summary>
    /// Reads a WFS's capabilities and, given a feature type and its columns, its features.
    /// Usage: WfsExample &lt;service URL&gt; &lt;1.1.0|2.0.0&gt; [&lt;feature type&gt; &lt;column&gt;:&lt;MiDbType&gt;...] [--token &lt;token URL&gt; &lt;user&gt; &lt;password&gt;]
    /// </summary>
    internal static class Program
    {
        // a console has no window: any non-zero handle stands for the owner that the requests require
        private static readonly IntPtr _hwndOwner = new IntPtr(1);
        private const int _timeout = 60000;

        /// <summary>
        /// These three are null unless --token is given. GetCapabilities replaces the user name and
        /// password with what its request reports, and later requests use those.
        /// </summary>
        private static string _tokenUrl;
        private static string _username;
        private static string _password;

        private static int Main(string[] args)
        {
            var arguments = args.ToList();
            // "--token" may appear anywhere, but it is taken only when three values follow it. For
            // "url 2.0.0 --token t u", the count is 5 and the index is 2, which needs 6, so
            // "--token" stays in place and is read as the feature type.
            int token = arguments.IndexOf("--token");
            if (token >= 0 && arguments.Count >= token + 4)
            {
                _tokenUrl = arguments[token + 1];
                _username = arguments[token + 2];
                _password = arguments[token + 3];
                // Removing the four entries leaves the service URL at position 0, the version at
                // 1, the feature type at 2 and the columns after it.
                arguments.RemoveRange(token, 4);
            }
            if (arguments.Count < 2)
            {
                Console.Error.WriteLine("usage: WfsExample <service URL> <1.1.0|2.0.0> [<feature type> <column>:<MiDbType>...] [--token <token URL> <user> <password>]");
                return 2;
            }

            try
            {
                // A malformed version string makes new Version throw, and the catch below reports
                // it with exit code 1.
                var capabilities = GetCapabilities(arguments[0], new Version(arguments[1]));
                // With only a URL and version this prints the capabilities and stops. Otherwise
                // Skip(3) passes everything after the feature type as column arguments.
                return (arguments.Count > 2) ? PrintFeatures(capabilities, arguments[2], arguments.Skip(3)) : 0;
            }
            catch (Exception ex)
            {
                // When the outer message is empty the inner exception's message is used. Line
                // breaks are flattened so the error fits on one line.
                string message = string.IsNullOrEmpty(ex.Message) && null != ex.InnerException ? ex.InnerException.Message : ex.Message;
                Console.Error.WriteLine(ex.GetType().Name + ": " + message.Replace(Environment.NewLine, " ").Trim());
                return 1;
            }
        }

        private static WfsCapabilitiesReader GetCapabilities(string url, Version version)
        {
            // The temporary file receives the capabilities document and is deleted right after the
            // reader is built from it.
            string capabilitiesFile = Path.GetTempFileName();
            // Only the request's WfsCommunicate is used; it performs the download and afterwards
            // reports the credentials.
            var communicate = new WfsGetCapabilitiesRequest(url, _hwndOwner, version, _timeout, _timeout, _tokenUrl, _username, _password).WfsCommunicate;
            communicate.Get(capabilitiesFile);

            // what the credential prompt asked for serves the next request too
            _username = communicate.GetUsername();
            _password = communicate.GetPassword();

            var capabilities = new WfsCapabilitiesReader(capabilitiesFile);
            File.Delete(capabilitiesFile);

            Console.WriteLine("Version: " + capabilities.Version);
            Console.WriteLine("Name: " + capabilities.Name);
            Console.WriteLine("Title: " + capabilities.Title);
            Console.WriteLine("Abstract: " + capabilities.Abstract);
            Console.WriteLine("Paging: " + capabilities.ImplementResultPaging + ", default max features: " + capabilities.DefaultMaxFeatures);
            Console.WriteLine("GML 2.1.2: " + capabilities.SupportsGml212 + ", GML 3.1.1: " + capabilities.SupportsGml311 + ", GML 3.2: " + capabilities.SupportsGml32);
            Console.WriteLine("GetCapabilities: " + capabilities.GetCapabilitiesUrl);
            Console.WriteLine("DescribeFeatureType: " + capabilities.DescribeFeatureTypeMethod + " " + capabilities.DescribeFeatureTypeUrl);
            Console.WriteLine("GetFeature: " + capabilities.GetFeatureMethod + " " + capabilities.GetFeatureUrl);
            for (int i = 0; i < capabilities.FeatureTypeCount; i++)
            {
                var featureType = capabilities.GetFeatureType(i);
                Console.WriteLine("Feature type: " + featureType.Name + " \"" + featureType.Title + "\" " + featureType.DefaultSrs);
            }
            var filters = capabilities.Filters;
            // The filter capabilities may be absent, in which case no operator lines are printed.
            if (null != filters)
            {
                Console.WriteLine("Spatial operators: " + string.Join(", ", filters.SpatialOperators));
                Console.WriteLine("Comparison operators: " + string.Join(", ", filters.ComparisonOperators));
            }
            return capabilities;
        }

        private static int PrintFeatures(WfsCapabilitiesReader capabilities, string typeName, IEnumerable<string> columnArguments)
        {
            var featureType = capabilities.GetFeatureType(typeName);
            // An unknown type name is reported as exit code 1 rather than thrown.
            if (null == featureType)
            {
                Console.Error.WriteLine("The service has no feature type " + typeName + ".");
                return 1;
            }

            // Each argument is "alias:type", with the type parsed by Enum.Parse, which is
            // case-sensitive. An argument without a colon makes parts[1] throw, and Main reports
            // it. For example, "pop:Int" becomes an Int column, while "geom:FeatureGeometry"
            // becomes a geometry column in the feature type's default SRS.
            var columns = new Columns(columnArguments.Select(argument =>
            {
                string[] parts = argument.Split(':');
                var dataType = Enum.Parse<MiDbType>(parts[1]);
                return (MiDbType.FeatureGeometry == dataType) ? new GeometryColumn(parts[0], new CoordSys(featureType.DefaultSrs)) : new Column(parts[0], dataType);
            }));

            // For "topp:states" the prefix is "topp", and its namespace is looked up among the
            // capabilities' namespaces. The namespace serves both the POST body and matching
            // feature elements in the response. If the lookup gives null it becomes empty.
            int colon = typeName.IndexOf(':');
            string prefix = (colon < 0) ? string.Empty : typeName.Substring(0, colon);
            string typeNamespace = capabilities.WfsNamespaceManager.NamespaceManager.LookupNamespace(prefix) ?? string.Empty;
            var version = capabilities.Version;
            // WFS 2 names the parameter typeNames; earlier versions use typeName.
            string typeNameKey = (version.Major >= 2) ? "typeNames" : "typeName";

            string responseFile = Path.GetTempFileName();
            if ("Post" == capabilities.GetFeatureMethod)
            {
                string postFile = Path.GetTempFileName();
                // The body holds one Query. The xmlns declaration for the prefix is added only
                // when the type name is qualified.
                File.WriteAllText(postFile, "<wfs:GetFeature service=\"WFS\" version=\"" + version + "\" xmlns:wfs=\"" + new WfsNamespaces(version).WfsUri + "\""
                    + (colon < 0 ? "" : " xmlns:" + prefix + "=\"" + typeNamespace + "\"") + "><wfs:Query " + typeNameKey + "=\"" + typeName + "\"/></wfs:GetFeature>");
                new WfsCommunicate(capabilities.GetFeatureUrl, _hwndOwner, _timeout, _timeout, _tokenUrl, _username, _password).Post(postFile, responseFile, false);
            }
            else
            {
                string url = WfsRequest.CleanOgcUrl(capabilities.GetFeatureUrl);
                // An '&' is appended unless the URL already ends in '?' or '&'. The key is
                // upper-cased and the name is escaped, so "topp:states" is sent as
                // TYPENAMES=topp%3Astates.
                url += (url.EndsWith("?") || url.EndsWith("&") ? "" : "&") + "SERVICE=WFS&REQUEST=GetFeature&VERSION=" + version + "&" + typeNameKey.ToUpperInvariant() + "=" + Uri.EscapeDataString(typeName);
                new WfsCommunicate(url, _hwndOwner, _timeout, _timeout, _tokenUrl, _username, _password).Get(responseFile);
            }

            // No coordinate system is passed, so geometries take theirs from their own srsName. A
            // null result is counted as zero features.
            var features = (IDynamicFeatureCollection)new WfsReader().ReadGetFeature(responseFile, typeName, columns, typeNamespace, null, version);
            File.Delete(responseFile);
            int count = (null == features) ? 0 : features.Count;
            Console.WriteLine(count + " features of " + typeName);
            for (int i = 0; i < count; i++)
            {
                var feature = features[i];
                // Values are paired with columns by position, which works because attributes are
                // built in column order.
                var values = Enumerable.Range(0, columns.Count).Select(c => columns[c].Alias + "=" + Describe((IAttributeValue)feature.Attributes[c]));
                Console.WriteLine("  " + string.Join("; ", values));
            }
            return 0;
        }

        /// <summary>
        /// Null values print as "null" and geometries are expanded; every other value prints
        /// through its ToString.
        /// </summary>
        private static string Describe(IAttributeValue value)
        {
            if (value.IsNull)
            {
                return "null";
            }
            return (MiDbType.FeatureGeometry == value.DataType) ? Describe(value.GetFeatureGeometry()) : value.ToString();
        }

        private static string Describe(FeatureGeometry geometry)
        {
            // Anything other than the four named geometry types is treated as a collection, whose
            // members are described recursively and separated by "; ".
            switch (geometry)
            {
                case Point point:
                    return "Point " + Describe(new[] { point.Position });
                case MultiPoint multiPoint:
                    return "MultiPoint " + Describe(multiPoint.Points);
                case MultiCurve multiCurve:
                    return "MultiCurve " + string.Join(" ", multiCurve.Curves.Select(Describe));
                case MultiPolygon multiPolygon:
                    // Each polygon is bracketed and holds its rings, each printed as a
                    // parenthesised point list.
                    return "MultiPolygon " + string.Join(" ", multiPolygon.Polygons.Select(polygon => "[" + string.Join(" ", polygon.Select(Describe)) + "]"));
                default:
                    return "GeometryCollection [" + string.Join("; ", ((FeatureGeometryCollection)geometry).Geometries.Select(Describe)) + "]";
            }
        }

        private static string Describe(IEnumerable<DPoint> points)
        {
            // Formatting with the invariant culture keeps '.' as the decimal point, for example
            // "(1.5 2, 3 4)".
            return "(" + string.Join(", ", points.Select(p => FormattableString.Invariant($"{p.X} {p.Y}"))) + ")";
        }
    }
}
