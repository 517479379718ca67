/*
 * Stores one feature attribute as an object tagged with its column's data type, and groups a
 * feature's values into an indexed, read-only list. A null object stands for a null value. Each
 * getter casts the stored object, so a getter of a different type from the one last set throws
 * InvalidCastException. A value-type getter on a null value throws NullReferenceException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TeltaTro.MelsaNex.MiGeometry;

namespace TeltaTro.MelsaNex.MiWFS.FeatureCollections
{
    /// <summary>
    /// One value of a feature, of its column's data type, or null.
    /// </summary>
    public class AttributeValue : IAttributeValue
    {
        /// <summary>
        /// This starts as null, so a new value reads as null until a setter runs.
        /// </summary>
        private object _value;

        public AttributeValue(MiDbType dataType)
        {
            // The data type is fixed here; the setters do not check that they match it.
            DataType = dataType;
        }

        public MiDbType DataType { get; private set; }

        public bool IsNull
        {
            get { return null == _value; }
        }

        public bool GetBoolean() { return (bool)_value; }
        public int GetInt() { return (int)_value; }
        public long GetLargeInt() { return (long)_value; }
        public short GetShort() { return (short)_value; }
        public double GetDouble() { return (double)_value; }
        public String GetString() { return (String)_value; }
        public DateTime GetDateTime() { return (DateTime)_value; }
        public Date GetDate() { return (Date)_value; }
        public Time GetTime() { return (Time)_value; }
        public FeatureGeometry GetFeatureGeometry() { return (FeatureGeometry)_value; }

        public void SetNull() { _value = null; }
        public void SetBoolean(bool value) { _value = value; }
        public void SetInt(int value) { _value = value; }
        public void SetLargeInt(long value) { _value = value; }
        public void SetShort(short value) { _value = value; }
        public void SetDouble(double value) { _value = value; }
        public void SetString(String value) { _value = value; }
        public void SetFeatureGeometry(FeatureGeometry value) { _value = value; }
        public void SetDateTime(DateTime value) { _value = value; }
        public void SetDate(Date value) { _value = value; }
        public void SetTime(Time value) { _value = value; }

        public override String ToString()
        {
            // A null value gives an empty string, and other values use the stored object's
            // ToString, which follows the current culture for numbers. Callers that need to tell
            // null from empty should check IsNull.
            return (null == _value) ? String.Empty : _value.ToString();
        }
    }

    /// <summary>
    /// The attribute values of a feature, in column order.
    /// </summary>
    public class AttributeValues : IAttributeValues
    {
        private readonly List<IAttributeValue> _values;

        public AttributeValues(IEnumerable<IAttributeValue> values)
        {
            // The sequence is copied into a list once. A lazy query, such as the one Feature
            // passes in, is therefore evaluated only here, and every index returns the same value
            // object.
            _values = new List<IAttributeValue>(values);
        }

        public int Count
        {
            get { return _values.Count; }
        }

        public IAttributeValue this[int index]
        {
            get { return _values[index]; }
        }

        public IEnumerator GetEnumerator()
        {
            return _values.GetEnumerator();
        }
    }
}
