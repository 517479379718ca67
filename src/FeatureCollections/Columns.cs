using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TeltaTro.MelsaNex.MiWFS.FeatureCollections
{
    /// <summary>
    /// The columns of a feature collection, in order.
    /// </summary>
    public class Columns : IColumns
    {
        private readonly List<IColumn> _columns;

        public Columns(IEnumerable<IColumn> columns)
        {
            _columns = columns.ToList();
        }

        public int Count
        {
            get { return _columns.Count; }
        }

        public IColumn this[int index]
        {
            get { return _columns[index]; }
        }

        public IColumn this[String columnAlias]
        {
            get
            {
                int ordinal = GetOrdinal(columnAlias);
                return (ordinal < 0) ? null : _columns[ordinal];
            }
        }

        /// <summary>
        /// Returns the position of the column with the alias (ignoring case), or -1 where there is none.
        /// </summary>
        public int GetOrdinal(String columnAlias)
        {
            return _columns.FindIndex(column => String.Equals(column.Alias, columnAlias, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator GetEnumerator()
        {
            return _columns.GetEnumerator();
        }
    }
}
