/*
 * Writes hand-made WFS capabilities and exception report documents to temporary files, reads them
 * with WfsCapabilitiesReader and WfsExceptionReport, and checks the values they expose. The two
 * capabilities documents cover WFS 1.1.0, with prefixed wfs elements, and WFS 2.0.0, with wfs in
 * the default namespace, and they give paging, default feature count and output formats in
 * different forms. One test writes the WfsUseGet app setting into the test host's configuration
 * file and removes it afterwards, so the tests share that file while it runs. WriteFile is also
 * used by the other test classes.
 */
using System;
using System.Configuration;
using System.IO;
using TeltaTro.MelsaNex.MiWFS;
using Xunit;

namespace TeltaTro.MelsaNex.MiWFS.Tests
{
    public class CapabilitiesTests
    {
        /// <summary>
        /// WFS 1.1.0 capabilities with both a GET and a POST endpoint for GetFeature, a single
        /// output format naming GML 2.1.2, paging and default max features given as Constraint
        /// Values, two feature types, and filter operators in the ogc namespace.
        /// </summary>
        private const string Capabilities110 = @"<?xml version='1.0'?>
<wfs:WFS_Capabilities version='1.1.0' xmlns:wfs='http://www.opengis.net/wfs' xmlns:ows='http://www.opengis.net/ows'
    xmlns:ogc='http://www.opengis.net/ogc' xmlns:xlink='http://www.w3.org/1999/xlink'>
  <ows:ServiceIdentification><ows:Name>places</ows:Name><ows:Title>Places WFS</ows:Title><ows:Abstract>Towns</ows:Abstract></ows:ServiceIdentification>
  <ows:OperationsMetadata>
    <ows:Operation name='GetCapabilities'><ows:DCP><ows:HTTP><ows:Get xlink:href='http://h/caps?'/></ows:HTTP></ows:DCP></ows:Operation>
    <ows:Operation name='GetFeature'>
      <ows:DCP><ows:HTTP><ows:Get xlink:href='http://h/wfs?map=a&amp;'/><ows:Post xlink:href='http://h/post'/></ows:HTTP></ows:DCP>
      <ows:Parameter name='outputFormat'><ows:Value>text/xml; subtype=gml/2.1.2</ows:Value></ows:Parameter>
    </ows:Operation>
    <ows:Constraint name='ImplementsResultPaging'><ows:Value>TRUE</ows:Value></ows:Constraint>
    <ows:Constraint name='DefaultMaxFeatures'><ows:Value>500</ows:Value></ows:Constraint>
  </ows:OperationsMetadata>
  <wfs:FeatureTypeList>
    <wfs:FeatureType><wfs:Name>ms:towns</wfs:Name><wfs:Title>Towns</wfs:Title><wfs:DefaultSRS>EPSG:4326</wfs:DefaultSRS></wfs:FeatureType>
    <wfs:FeatureType><wfs:Name>ms:roads</wfs:Name><wfs:Title>Roads</wfs:Title><wfs:DefaultSRS>EPSG:3067</wfs:DefaultSRS></wfs:FeatureType>
  </wfs:FeatureTypeList>
  <ogc:Filter_Capabilities>
    <ogc:Spatial_Capabilities><ogc:SpatialOperators><ogc:SpatialOperator name='BBOX'/><ogc:SpatialOperator name='Intersects'/></ogc:SpatialOperators></ogc:Spatial_Capabilities>
    <ogc:Scalar_Capabilities><ogc:ComparisonOperators><ogc:ComparisonOperator>EqualTo</ogc:ComparisonOperator></ogc:ComparisonOperators></ogc:Scalar_Capabilities>
  </ogc:Filter_Capabilities>
</wfs:WFS_Capabilities>";

        // wfs in the default namespace; paging and count as DefaultValue and CountDefault; output formats as AllowedValues
        private const string Capabilities200 = @"<?xml version='1.0'?>
<WFS_Capabilities version='2.0.0' xmlns='http://www.opengis.net/wfs/2.0' xmlns:ows='http://www.opengis.net/ows/1.1'
    xmlns:fes='http://www.opengis.net/fes/2.0' xmlns:xlink='http://www.w3.org/1999/xlink'>
  <ows:ServiceIdentification><ows:Title>Roads WFS</ows:Title></ows:ServiceIdentification>
  <ows:OperationsMetadata>
    <ows:Operation name='GetFeature'>
      <ows:DCP><ows:HTTP><ows:Get xlink:href='http://h/wfs2?'/></ows:HTTP></ows:DCP>
      <ows:Parameter name='outputFormat'><ows:AllowedValues><ows:Value>text/xml; subtype=gml/3.1.1</ows:Value></ows:AllowedValues></ows:Parameter>
    </ows:Operation>
    <ows:Constraint name='ImplementsResultPaging'><ows:DefaultValue>true</ows:DefaultValue></ows:Constraint>
    <ows:Constraint name='CountDefault'><ows:Value>1000</ows:Value></ows:Constraint>
  </ows:OperationsMetadata>
  <FeatureTypeList><FeatureType><Name>ms:roads</Name><Title>Roads</Title><DefaultCRS>urn:ogc:def:crs:EPSG::3067</DefaultCRS></FeatureType></FeatureTypeList>
  <fes:Filter_Capabilities>
    <fes:Spatial_Capabilities><fes:SpatialOperators><fes:SpatialOperator name='Within'/></fes:SpatialOperators></fes:Spatial_Capabilities>
    <fes:Scalar_Capabilities><fes:ComparisonOperators><fes:ComparisonOperator name='PropertyIsLike'/></fes:ComparisonOperators></fes:Scalar_Capabilities>
  </fes:Filter_Capabilities>
</WFS_Capabilities>";

        /// <summary>
        /// Writes the content to a new temporary file and returns its path; the readers under test
        /// take file paths, not strings. The files are not deleted afterwards.
        /// </summary>
        internal static string WriteFile(string content)
        {
            string fileName = Path.GetTempFileName();
            File.WriteAllText(fileName, content);
            return fileName;
        }

        [Fact]
        public void ReadsWfs110Capabilities()
        {
            var capabilities = new WfsCapabilitiesReader(WriteFile(Capabilities110));

            Assert.Equal(new Version(1, 1, 0), capabilities.Version);
            Assert.Equal(("places", "Places WFS", "Towns"), (capabilities.Name, capabilities.Title, capabilities.Abstract));
            Assert.True(capabilities.ImplementResultPaging);
            // DefaultMaxFeatures comes from the DefaultMaxFeatures constraint here and from
            // CountDefault in the 2.0.0 document (1000 at 463).
            Assert.Equal(500, capabilities.DefaultMaxFeatures);
            Assert.Equal("http://h/caps?", capabilities.GetCapabilitiesUrl);
            // With both a Get and a Post href offered and WfsUseGet unset, Post and its URL are
            // expected; the Get URL with its map parameter only shows when GET is forced (484).
            Assert.Equal("Post", capabilities.GetFeatureMethod);
            Assert.Equal("http://h/post", capabilities.GetFeatureUrl);
            // The expected flags do not follow the outputFormat list alone: only gml/2.1.2 is
            // listed, yet 3.1.1 is expected supported too, and for 2.0.0 only 3.1.1 is listed yet
            // 3.2 is expected and 2.1.2 is not (466).
            Assert.Equal((true, true, false), (capabilities.SupportsGml212, capabilities.SupportsGml311, capabilities.SupportsGml32));

            Assert.Equal(2, capabilities.FeatureTypeCount);
            // GetFeatureType(int) is zero-based, so index 1 is the second type, roads; index 2 is
            // past the end and throws, while an unknown name gives null instead.
            var roads = capabilities.GetFeatureType(1);
            Assert.Equal(("ms:roads", "Roads", "EPSG:3067"), (roads.Name, roads.Title, roads.DefaultSrs));
            Assert.Equal("Towns", capabilities.GetFeatureType("ms:towns").Title);
            Assert.Null(capabilities.GetFeatureType("ms:lakes"));
            Assert.Throws<WfsCapabilitiesReader.WfsCapabilitiesReadException>(() => capabilities.GetFeatureType(2));

            // Operators come back in document order; here spatial names come from name attributes
            // and comparison names from element text, while the 2.0.0 document gives both as name
            // attributes (471).
            Assert.Equal(new[] { "BBOX", "Intersects" }, capabilities.Filters.SpatialOperators);
            Assert.Equal(new[] { "EqualTo" }, capabilities.Filters.ComparisonOperators);
        }

        [Fact]
        public void ReadsWfs200Capabilities()
        {
            var capabilities = new WfsCapabilitiesReader(WriteFile(Capabilities200));

            Assert.Equal(new Version(2, 0, 0), capabilities.Version);
            // Name is expected as an empty string, not null, when ServiceIdentification has no
            // Name element.
            Assert.Equal(("", "Roads WFS"), (capabilities.Name, capabilities.Title));
            Assert.True(capabilities.ImplementResultPaging);
            Assert.Equal(1000, capabilities.DefaultMaxFeatures);
            Assert.Equal("Get", capabilities.GetFeatureMethod);
            Assert.Equal("http://h/wfs2?", capabilities.GetFeatureUrl);
            Assert.Equal((false, true, true), (capabilities.SupportsGml212, capabilities.SupportsGml311, capabilities.SupportsGml32));

            var roads = capabilities.GetFeatureType("ms:roads");
            Assert.Equal(("Roads", "urn:ogc:def:crs:EPSG::3067"), (roads.Title, roads.DefaultSrs));
            Assert.Equal(new[] { "Within" }, capabilities.Filters.SpatialOperators);
            Assert.Equal(new[] { "PropertyIsLike" }, capabilities.Filters.ComparisonOperators);
        }

        [Fact]
        public void WfsUseGetSettingForcesGet()
        {
            var capabilities = new WfsCapabilitiesReader(WriteFile(Capabilities110));
            // Adding the setting and saving changes the configuration file on disk; the finally
            // block removes it even when an assertion fails, since a leftover WfsUseGet would turn
            // later Post expectations into Get.
            var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            configuration.AppSettings.Settings.Add("WfsUseGet", "true");
            configuration.Save();
            try
            {
                Assert.Equal("Get", capabilities.GetFeatureMethod);
                Assert.Equal("http://h/wfs?map=a&", capabilities.GetFeatureUrl);
            }
            finally
            {
                configuration.AppSettings.Settings.Remove("WfsUseGet");
                configuration.Save();
            }
            // The same reader instance answers Post again once the setting is gone, so the method
            // is not fixed when the reader is built.
            Assert.Equal("Post", capabilities.GetFeatureMethod);
        }

        [Fact]
        public void UnsupportedVersionOrNoXmlRaises()
        {
            // A 1.0.0 document is refused with the version exception, while text that is not XML
            // gives the read exception.
            Assert.Throws<WfsCapabilitiesReader.WfsCapabilitiesVersionException>(() => new WfsCapabilitiesReader(WriteFile(Capabilities110.Replace("version='1.1.0'", "version='1.0.0'"))));
            Assert.Throws<WfsCapabilitiesReader.WfsCapabilitiesReadException>(() => new WfsCapabilitiesReader(WriteFile("not xml")));
        }

        /// <summary>
        /// Three report forms: OWS 1.1 in the default namespace, OWS 1.0 with an ows prefix, and an
        /// OGC ServiceExceptionReport whose message is the ServiceException element's own text.
        /// </summary>
        [Theory]
        [InlineData("<ExceptionReport xmlns='http://www.opengis.net/ows/1.1' version='2.0.0'><Exception exceptionCode='InvalidParameterValue'><ExceptionText>No such type</ExceptionText></Exception></ExceptionReport>")]
        [InlineData("<ows:ExceptionReport xmlns:ows='http://www.opengis.net/ows' version='1.0.0'><ows:Exception><ows:ExceptionText>No such type</ows:ExceptionText></ows:Exception></ows:ExceptionReport>")]
        [InlineData("<ServiceExceptionReport xmlns='http://www.opengis.net/ogc' version='1.2.0'><ServiceException code='InvalidParameterValue'>No such type</ServiceException></ServiceExceptionReport>")]
        public void ReadsExceptionReportText(string report)
        {
            // The text is trimmed before comparing, so whitespace kept around it by the reader
            // does not matter.
            Assert.Equal("No such type", new WfsExceptionReport(WriteFile(report)).ExceptionText.Trim());
        }
    }
}
