/*
 * Holds a list of features that share one Columns instance. Features can be added or removed
 * singly, as another collection, or by index. A hand-written enumerator walks the same list that
 * the indexer and Count read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TeltaTro.MelsaNex.MiWFS.FeatureCollections
{
    /// <summary>
    /// Features of one feature type, held in a list.
    /// </summary>
    public class FeatureCollection : IDynamicFeatureCollection
    {
        private readonly List<Feature> _features = new List<Feature>();

        public FeatureCollection(String alias, Columns columns)
        {
            Alias = alias;
            Columns = columns;
        }

        public String Alias { get; set; }

        public Columns Columns { get; private set; }

        public int Count
        {
            get { return _features.Count; }
        }

        public Feature this[int index]
        {
            get { return _features[index]; }
        }

        public bool Contains(Feature feature)
        {
            return _features.Contains(feature);
        }

        public void Add(Feature feature)
        {
            _features.Add(feature);
        }

        public void Add(IFeatureCollection features)
        {
            // The other collection's items are cast to Feature, which throws for any other type.
            // They are copied into a list first, so adding a collection to itself does not change
            // the list while it is being read.
            _features.AddRange(features.Cast<Feature>().ToList());
        }

        public void Remove(Feature feature)
        {
            _features.Remove(feature);
        }

        public void Remove(IFeatureCollection features)
        {
            // The snapshot lets a collection remove its own features without changing the list
            // under its own enumeration.
            foreach (Feature feature in features.Cast<Feature>().ToList())
            {
                // List.Remove drops only the first equal entry, so a feature added twice needs two
                // removals.
                _features.Remove(feature);
            }
        }

        public void Remove(int index)
        {
            _features.RemoveAt(index);
        }

        public void Clear()
        {
            _features.Clear();
        }

        public IFeatureEnumerator GetFeatureEnumerator()
        {
            // The enumerator reads the live list, not a copy, so additions or removals during
            // enumeration show up in it without any error.
            return new FeatureEnumerator(_features);
        }

        public IEnumerator GetEnumerator()
        {
            return _features.GetEnumerator();
        }

        private class FeatureEnumerator : IFeatureEnumerator
        {
            private readonly List<Feature> _features;
            /// <summary>
            /// The index starts at -1, before the first feature. Reading Current before MoveNext,
            /// or after it returns false, throws ArgumentOutOfRangeException.
            /// </summary>
            private int _index = -1;

            public FeatureEnumerator(List<Feature> features)
            {
                _features = features;
            }

            public Feature Current
            {
                get { return _features[_index]; }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool SkipGeometry { get; set; }

            public bool MoveNext()
            {
                return ++_index < _features.Count;
            }

            public void Reset()
            {
                _index = -1;
            }

            public IEnumerator GetEnumerator()
            {
                // It returns itself, so a foreach over it resumes from the current position
                // instead of starting again.
                return this;
            }

            public void Dispose()
            {
            }
        }
    }
}
