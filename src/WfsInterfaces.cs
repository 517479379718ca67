using System;
using System.Collections;
using System.IO;
using System.Xml;
using TeltaTro.MelsaNex.MiGeometry;
using TeltaTro.MelsaNex.MiWFS.FeatureCollections;

namespace TeltaTro.MelsaNex.MiWFS
{
    /// <summary>
    /// A collection of attribute values that are entries in a <see cref="IFeature">feature</see>.
    /// </summary>
    
    public interface IAttributeValues : IEnumerable
    {
        int Count { get; }        
        /// <summary>
        /// This gives positional access; the same attribute can also be found by column alias
        /// through IColumns.GetOrdinal.
        /// </summary>
        IAttributeValue this[int index]  { get; }
    }
    
    /// <summary>
    /// A column is a container for attribute values (<see cref="IAttributeValue">attributes values</see>) that have the same data type.
    /// </summary>    
    public interface IColumn
    {        
        String Alias { get; }
        MiDbType DataType { get; }
        bool Nullable { get; }        
        int Width { get; }
        int Decimals { get; }
        bool ReadOnly { get; }
    }
    
    /// <summary>
    /// A collection of column objects (<see cref="IColumn">columns</see>).
    /// </summary>
    
    public interface IColumns : IEnumerable
    {
        int Count { get; }
        IColumn this[int index] { get; }
        IColumn this[String columnAlias] { get; }
        int GetOrdinal(String columnAlias);
    }

    public interface IFeatureMetadata
    {        
        IColumns Columns { get; }
    }

    public interface IGeometryColumn : IColumn
    {        
        CoordSys CoordSys { get; }        
    }

    /// <summary>
    /// An entry in a <see cref="IFeatureCollection">feature collection</see>expressed as a collection of <see cref="IAttributeValue">attributes values</see>.
    /// </summary>    
    public interface IFeature
    {
        /// <summary>
        /// Immutable description and schema for the feature and its attributes.
        /// </summary>
        IFeatureMetadata Metadata { get; }
        
        /// <summary>
        /// A collection of attribute values that are described by the feature's metadata.
        /// </summary>
        IAttributeValues Attributes { get; }
    }

    /// <summary>
    /// Collection of <see cref="IFeature">features</see> and a <see cref="IColumns">schema</see> describing it's features.
    /// </summary>    
    public interface IFeatureCollection : IEnumerable
    {
        /// <summary>
        /// Gets the unique name for the feature collection.
        /// </summary>
        String Alias { get; set; }
        /// <summary>
        /// This returns the concrete Columns type, which is also what the GML factory receives.
        /// </summary>
        Columns Columns { get; }

        bool Contains(Feature feature);

        void Add(Feature feature);

        void Add(IFeatureCollection features);

        void Remove(Feature feature);
        
        void Remove(IFeatureCollection features);
        
        void Clear();

        IFeatureEnumerator GetFeatureEnumerator();
    }

    public interface IDynamicFeatureCollection : IFeatureCollection
    {
        /// <summary>
        /// Adds access by index to the base collection, which is only enumerable.
        /// </summary>
        int Count { get; }
        Feature this[int index] { get; }
        void Remove(int index);
    }

    /// <summary>
    /// Enumerates the features contained in a feature collection.
    /// </summary>
    public interface IFeatureEnumerator : IEnumerator, IEnumerable, IDisposable
    {
        /// <summary>
        /// Gets the feature at the current position.
        /// </summary>
        Feature Current { get; }
        bool SkipGeometry { get; set; }
    }
    
    /// <summary>
    /// Defines an interface implemented by all classes that can create a feature collection from a GML reader.
    /// </summary>
    public interface IGmlFeatureCollectionFactory
    {
        /// <summary>
        /// WfsReader passes a reader that has already consumed the FeatureCollection start tag,
        /// together with the stream under it, and closes neither.
        /// </summary>
        IFeatureCollection CreateFeatureCollection(XmlReader reader, Stream fileStream, String featureType,
            Columns columns, String columnNamespaceUrl, CoordSys coordSys, WfsNamespaces wfsNamespaces);
    }

    public interface IWfsCapabilities
    {
        String Name { get; }
        String Title { get; }
        String Abstract { get; }
        Version Version { get; }
        string GetCapabilitiesUrl { get; }
        string DescribeFeatureTypeUrl { get; }
        string GetFeatureUrl { get; }
    }

    /// <summary>
    /// Interface that defines a wfs request.
    /// </summary>
    public interface IWfsRequest
    {
        string GetUrl { get; }
        string PostUrl { get; }
        /// <summary>
        /// WfsRequest builds a new WfsCommunicate on every read of this property.
        /// </summary>
        WfsCommunicate WfsCommunicate { get; }
    }

    /// <summary>
    /// Provides one typed getter and setter per MiDbType value. IsNull and SetNull handle the
    /// absent case separately from the typed values.
    /// </summary>
    public interface IAttributeValue
    {
        MiDbType DataType { get; }
        bool IsNull { get; }

        bool GetBoolean();
        int GetInt();
        long GetLargeInt();
        short GetShort();
        double GetDouble();
        String GetString();
        DateTime GetDateTime();
        Date GetDate();
        Time GetTime();
        FeatureGeometry GetFeatureGeometry();

        void SetNull();
        void SetBoolean(bool value);
        void SetInt(int value);
        void SetLargeInt(long value);
        void SetShort(short value);
        void SetDouble(double value);
        void SetString(String value);
        void SetFeatureGeometry(FeatureGeometry value);
        void SetDateTime(DateTime value);
        void SetDate(Date value);
        void SetTime(Time value);
    }
}
