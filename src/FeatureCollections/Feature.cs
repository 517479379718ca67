/*
 * Creates a feature whose attributes start out null, one per column, each typed by its column. The
 * columns are kept as its metadata.
 */
using System.Linq;

namespace TeltaTro.MelsaNex.MiWFS.FeatureCollections
{
    /// <summary>
    /// A feature: one attribute value for each of its collection's columns.
    /// </summary>
    public class Feature : IFeature
    {
        public Feature(Columns columns)
        {
            Metadata = new FeatureMetadata(columns);
            // The attributes are in column order, so attribute i belongs to column i, which
            // GmlReader relies on when it looks up a column ordinal.
            Attributes = new AttributeValues(columns.Cast<IColumn>().Select(column => new AttributeValue(column.DataType)));
        }

        public IFeatureMetadata Metadata { get; private set; }

        public IAttributeValues Attributes { get; private set; }

        private class FeatureMetadata : IFeatureMetadata
        {
            public FeatureMetadata(IColumns columns)
            {
                Columns = columns;
            }

            public IColumns Columns { get; private set; }
        }
    }
}
