/*
 * Holds string and bool values in two separate sorted maps, so one key can carry a value of each
 * kind. Setting a key again overwrites it. Serialize writes the string map and then the bool map,
 * each as a count followed by key/value pairs in key order; Deserialize reads them in that same
 * order and replaces what was held.
 */
using System.Collections.Generic;

namespace CymeNia.UDF.Databinding
{
    /// <summary>
    /// Named values kept with data schemes, tables and columns, so new settings can be stored
    /// without changing the file layout. Each kind of value has its own keys.
    /// </summary>
    public class DynamicPropertiesHolder : IUdfSerializable
    {
        /// <summary>
        /// Sorted keys make the written bytes the same for the same contents, whatever order the
        /// values were set in.
        /// </summary>
        private readonly SortedDictionary<string, string> _stringProperties = new SortedDictionary<string, string>();
        private readonly SortedDictionary<string, bool> _boolProperties = new SortedDictionary<string, bool>();

        public bool ContainsStringPropertyKey(string key)
        {
            return _stringProperties.ContainsKey(key);
        }

        public string GetStringProperty(string key)
        {
            // A missing key throws KeyNotFoundException; callers check ContainsStringPropertyKey
            // first.
            return _stringProperties[key];
        }

        public void SetProperty(string key, string value)
        {
            _stringProperties[key] = value;
        }

        /// <summary>
        /// Removing a key that is not there does nothing.
        /// </summary>
        public void RemoveStringProperty(string key)
        {
            _stringProperties.Remove(key);
        }

        public bool ContainsBooleanPropertyKey(string key)
        {
            return _boolProperties.ContainsKey(key);
        }

        public bool GetBoolProperty(string key)
        {
            // As with strings, a missing key throws; check ContainsBooleanPropertyKey first.
            return _boolProperties[key];
        }

        public void SetProperty(string key, bool value)
        {
            _boolProperties[key] = value;
        }

        public DynamicPropertiesHolder Clone()
        {
            // Strings and bools cannot be changed in place, so copying the entries gives a copy
            // wholly apart from the original.
            var clone = new DynamicPropertiesHolder();
            foreach (KeyValuePair<string, string> property in _stringProperties)
                clone._stringProperties.Add(property.Key, property.Value);
            foreach (KeyValuePair<string, bool> property in _boolProperties)
                clone._boolProperties.Add(property.Key, property.Value);
            return clone;
        }

        public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
        {
            // Cleared so loading into a used holder drops its old values.
            _stringProperties.Clear();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string key = reader.ReadString();
                // The indexer means a key repeated in the stream keeps its last value instead of
                // throwing.
                _stringProperties[key] = reader.ReadString();
            }

            _boolProperties.Clear();
            count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string key = reader.ReadString();
                _boolProperties[key] = reader.ReadBoolean();
            }
        }

        public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
        {
            writer.Write(_stringProperties.Count);
            foreach (KeyValuePair<string, string> property in _stringProperties)
            {
                writer.Write(property.Key);
                writer.Write(property.Value);
            }

            writer.Write(_boolProperties.Count);
            foreach (KeyValuePair<string, bool> property in _boolProperties)
            {
                writer.Write(property.Key);
                writer.Write(property.Value);
            }
        }
    }
}
