using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Drawing;

namespace CymeNia.UDF
{
    /// <summary> Label entity class for Entities that support custom properties. </summary>
    public class EntityWithDynamicProperties : EntityBase
    {
        /// <summary>
        /// Type identity written to both the type id and the shape type id; a copy restored by the
        /// data-contract serializer gets the type id back in the deserialization callback.
        /// </summary>
        private static readonly Guid Id = new Guid("68238AAD-B9E3-4C07-85A7-1D1465214486");

        /// <summary>
        /// Each value kind lives in its own sorted map, so one key can hold an int and a string at
        /// the same time, and enumeration is in ordinal key order.
        /// </summary>
        private SortedDictionary<string, int> _propIntColl = new SortedDictionary<string, int>();
        private SortedDictionary<string, string> _propStringColl = new SortedDictionary<string, string>();
        private SortedDictionary<string, double> _propDoubleColl = new SortedDictionary<string, double>();
        private SortedDictionary<string, bool> _propBoolColl = new SortedDictionary<string, bool>();
        private SortedDictionary<string, Color> _propColorColl = new SortedDictionary<string, Color>();
        private SortedDictionary<string, PointF> _propPointColl = new SortedDictionary<string, PointF>();

        /// <summary> Creates a new instance and sets the label type. </summary>
        public EntityWithDynamicProperties()
        {
            m_typeId = Id;
            m_shapeTypeId = Id;
        }

        /// <summary>
        /// Runs after data-contract deserialization, which bypasses the constructor; without it the
        /// type id would be whatever was stored.
        /// </summary>
        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            m_typeId = Id;
        }

        /// <summary>Returns whether or not a specific int property key exists.</summary>
        public bool ContainsIntPropertyKey(string key)
        {
            return _propIntColl.ContainsKey(key);
        }

        /// <summary> Gets the value of a specific int property. </summary>
        /// <returns> Property Value. </returns>
        public virtual int GetIntProperty(string key)
        {
            // Throws KeyNotFoundException for an unknown key; check ContainsIntPropertyKey first.
            // The other typed getters behave the same way.
            return _propIntColl[key];
        }

        /// <summary>Returns whether or not a specific string property key exists.</summary>
        public bool ContainsStringPropertyKey(string key)
        {
            return _propStringColl.ContainsKey(key);
        }
        
        /// <summary> Gets the value of a specific string property. </summary>
        /// <returns> Property Value. </returns>
        public virtual string GetStringProperty(string key)
        {
            return _propStringColl[key];
        }

        /// <summary>Returns whether or not a specific double property key exists.</summary>
        public bool ContainsDoublePropertyKey(string key)
        {
            return _propDoubleColl.ContainsKey(key);
        }
        
        /// <summary> Gets the value of a specific double property. </summary>
        /// <returns> Property Value. </returns>
        public virtual double GetDoubleProperty(string key)
        {
            return _propDoubleColl[key];
        }

        /// <summary>Returns whether or not a specific boolean property key exists.</summary>
        public bool ContainsBooleanPropertyKey(string key)
        {
            return _propBoolColl.ContainsKey(key);
        }
        
        /// <summary> Gets the value of a specific boolean property. </summary>
        /// <returns> Property Value. </returns>
        public virtual bool GetBoolProperty(string key)
        {
            return _propBoolColl[key];
        }

        /// <summary>Returns whether or not a specific color property key exists.</summary>
        public bool ContainsColorPropertyKey(string key)
        {
            return _propColorColl.ContainsKey(key);
        }
        
        /// <summary> Gets the value of a specific color property. </summary>
        /// <returns> Property Value. </returns>
        public virtual Color GetColorProperty(string key)
        {
            return _propColorColl[key];
        }

        /// <summary>Returns whether or not a specific point property key exists.</summary>
        public bool ContainsPointPropertyKey(string key)
        {
            return _propPointColl.ContainsKey(key);
        }
        
        /// <summary> Gets the value of a specific point property. </summary>
        /// <returns> Property Value. </returns>
        public virtual PointF GetPointProperty(string key)
        {
            return _propPointColl[key];
        }
        
        /// <summary> Sets the value of a specific property. </summary>
        private void SetProperty<T>(IDictionary<string, T> sortedDictionary, string key, T value)
        {
            // Adds or overwrites, so setting an existing key never throws. Every typed setter goes
            // through here so change notification is raised once per write.
            if (sortedDictionary.ContainsKey(key))
                sortedDictionary[key] = value;
            else
                sortedDictionary.Add(key, value);

            // Raised even when the value did not change.
            NotifyPropertyChanged(key);
        }

        /// <summary> Sets the value of a specific int property. </summary>
        public virtual void SetProperty(string key, int value)
        {
            SetProperty(_propIntColl, key, value);
        }

        
        /// <summary> Sets the value of a specific string property. </summary>
        public virtual void SetProperty(string key, string value)
        {
            SetProperty(_propStringColl, key, value);
        }
        
        /// <summary> Sets the value of a specific double property. </summary>
        public virtual void SetProperty(string key, double value)
        {
            SetProperty(_propDoubleColl, key, value);
        }
        
        /// <summary> Sets the value of a specific boolean property. </summary>
        public virtual void SetProperty(string key, bool value)
        {
            SetProperty(_propBoolColl, key, value);
        }
        
        /// <summary> Sets the value of a specific color property. </summary>
        public virtual void SetProperty(string key, Color value)
        {
            SetProperty(_propColorColl, key, value);
        }

        /// <summary> Sets the value of a specific point property. </summary>
        public virtual void SetProperty(string key, PointF value)
        {
            SetProperty(_propPointColl, key, value);
        }

        /// <summary> Clears all property collections (does not clear base class properties and label objects) </summary>
        public void ClearAllPropertyCollections()
        {
            _propBoolColl.Clear();
            _propDoubleColl.Clear();
            _propColorColl.Clear();
            _propIntColl.Clear();
            _propPointColl.Clear();
            _propStringColl.Clear();
        }

        /// <summary> Removes a specific int property. </summary>
        public void RemoveIntProperty(string key)
        {
            _propIntColl.Remove(key);
        }

        /// <summary> Removes a specific string property. </summary>
        public void RemoveStringProperty(string key)
        {
            _propStringColl.Remove(key);
        }

        /// <summary> Removes a specific double property. </summary>
        public void RemoveDoubleProperty(string key)
        {
            _propDoubleColl.Remove(key);
        }

        /// <summary> Removes a specific boolean property. </summary>
        public void RemoveBoolProperty(string key)
        {
            _propBoolColl.Remove(key);
        }

        /// <summary> Removes a specific color property. </summary>
        public void RemoveColorProperty(string key)
        {
            _propColorColl.Remove(key);
        }

        /// <summary> Removes a specific point property. </summary>
        public void RemovePointProperty(string key)
        {
            _propPointColl.Remove(key);
        }

        /// <summary> Gets an identical copy of the EntityWithDynamicProperties instance.</summary>
        public override EntityBase Clone()
        {
            // Same lock as the base clone, so fields are not copied while another thread changes
            // them.
            lock (m_lockObj)
            {
                var aClone = new EntityWithDynamicProperties();
                CopyFields(aClone);
                return aClone;
            }
        }

		/// <summary>Gets or sets all the dynamic properties on this EntityWithDynamicProperties instance.</summary>
        public IEnumerable<KeyValuePair<string, object>> DynamicProperties
        {
            get
            {
                // Keys are unique only within one map, so the same key may come once from each
                // map; the setter puts each pair back into the map of its value's type.
                var properties = new List<KeyValuePair<string, object>>();
                foreach(var key in _propBoolColl.Keys)
                    properties.Add(new KeyValuePair<string, object>(key, _propBoolColl[key]));
                foreach(var key in _propDoubleColl.Keys)
                    properties.Add(new KeyValuePair<string, object>(key, _propDoubleColl[key]));
                foreach(var key in _propColorColl.Keys)
                    properties.Add(new KeyValuePair<string, object>(key, _propColorColl[key]));
                foreach(var key in _propIntColl.Keys)
                    properties.Add(new KeyValuePair<string, object>(key, _propIntColl[key]));
                foreach(var key in _propPointColl.Keys)
                    properties.Add(new KeyValuePair<string, object>(key, _propPointColl[key]));
                foreach(var key in _propStringColl.Keys)
                    properties.Add(new KeyValuePair<string, object>(key, _propStringColl[key]));
				return properties;
            }
            set
            {
                // Setting replaces everything; null leaves all six maps empty rather than
                // unchanged.
                _propBoolColl.Clear();
                _propDoubleColl.Clear();
                _propColorColl.Clear();
                _propIntColl.Clear();
                _propPointColl.Clear();
                _propStringColl.Clear();
                if(value == null)
                    return;
                foreach(var kvp in value)
                {
                    // Values of any type other than the six kinds are dropped without error, so a
                    // float or a long key is lost.
                    if(kvp.Value is bool)
                        _propBoolColl[kvp.Key] = (bool)kvp.Value;
                    else if(kvp.Value is double)
                        _propDoubleColl[kvp.Key] = (double)kvp.Value;
                    else if(kvp.Value is Color)
                        _propColorColl[kvp.Key] = (Color)kvp.Value;
                    else if(kvp.Value is int)
                        _propIntColl[kvp.Key] = (int)kvp.Value;
                    else if(kvp.Value is PointF)
                        _propPointColl[kvp.Key] = (PointF)kvp.Value;
                    else if(kvp.Value is string)
                        _propStringColl[kvp.Key] = (string)kvp.Value;
                }
            }
        }

        /// <summary>
        /// Clones all dynamic properties in this instance into the destination instance.
        /// </summary>
        /// <param name="destinationEntity">The destination.</param>
        public void CloneDynamicProperties(EntityWithDynamicProperties destinationEntity)
        {
            // Uses Add, so it throws if the destination already holds any of the same keys; a null
            // destination is ignored.
            if(destinationEntity != null)
            {
                foreach(var key in _propBoolColl.Keys)
                    destinationEntity._propBoolColl.Add(key, _propBoolColl[key]);
                foreach(var key in _propDoubleColl.Keys)
                    destinationEntity._propDoubleColl.Add(key, _propDoubleColl[key]);
                foreach(var key in _propColorColl.Keys)
                    destinationEntity._propColorColl.Add(key, _propColorColl[key]);
                foreach(var key in _propIntColl.Keys)
                    destinationEntity._propIntColl.Add(key, _propIntColl[key]);
                foreach(var key in _propPointColl.Keys)
                    destinationEntity._propPointColl.Add(key, _propPointColl[key]);
                foreach(var key in _propStringColl.Keys)
                    destinationEntity._propStringColl.Add(key, _propStringColl[key]);
            }
        }
        
        /// <summary> Called to copy all fields from this instance into a destination instance.</summary>
        protected override void CopyFields(EntityBase destination)
        {
        	   base.CopyFields(destination);

        	   var clonedObject = destination as EntityWithDynamicProperties;

        	   if (clonedObject != null)
        	   {
					// Overwrites keys the destination already has and keeps keys it has that this
					// instance lacks, so a copy is a merge, not a replace.
					foreach (string KeyItem in _propBoolColl.Keys)
					{
						if (clonedObject._propBoolColl.ContainsKey(KeyItem))
							clonedObject._propBoolColl[KeyItem] = _propBoolColl[KeyItem];
						else
							clonedObject._propBoolColl.Add(KeyItem, _propBoolColl[KeyItem]);
					}
					foreach (string KeyItem in _propDoubleColl.Keys)
					{
						if (clonedObject._propDoubleColl.ContainsKey(KeyItem))
							clonedObject._propDoubleColl[KeyItem] = _propDoubleColl[KeyItem];
						else
							clonedObject._propDoubleColl.Add(KeyItem, _propDoubleColl[KeyItem]);
					}
					foreach (string KeyItem in _propColorColl.Keys)
					{
						if (clonedObject._propColorColl.ContainsKey(KeyItem))
							clonedObject._propColorColl[KeyItem] = _propColorColl[KeyItem];
						else
							clonedObject._propColorColl.Add(KeyItem, _propColorColl[KeyItem]);
					}
					foreach (string KeyItem in _propIntColl.Keys)
					{
						if (clonedObject._propIntColl.ContainsKey(KeyItem))
							clonedObject._propIntColl[KeyItem] = _propIntColl[KeyItem];
						else
							clonedObject._propIntColl.Add(KeyItem, _propIntColl[KeyItem]);
					}
					foreach (string KeyItem in _propPointColl.Keys)
					{
						if (clonedObject._propPointColl.ContainsKey(KeyItem))
							clonedObject._propPointColl[KeyItem] = _propPointColl[KeyItem];
						else
							clonedObject._propPointColl.Add(KeyItem, _propPointColl[KeyItem]);
					}
					foreach (string KeyItem in _propStringColl.Keys)
					{
						if (clonedObject._propStringColl.ContainsKey(KeyItem))
							clonedObject._propStringColl[KeyItem] = _propStringColl[KeyItem];
						else
							clonedObject._propStringColl.Add(KeyItem, _propStringColl[KeyItem]);
					}
        	   }
        }

        /// <summary> Reads EntityWithDynamicProperties data from the stream.</summary>
        public override void Deserialize(UdfBinaryReader reader, UdfSerializationContext fileContext)
        {
            base.Deserialize(reader, fileContext);
            // Counts are read by ReadCount; the order of the six sections (int, string, double,
            // bool, color, point) must match Serialize exactly or every later field is misread.
            int PropertyCount = ReadCount(reader, fileContext);

            for (int i = 0; i < PropertyCount; i++)
            {
                string key = reader.ReadString();
                int value = reader.ReadInt32();
                // Add throws if the key is already present, so this expects the maps to be empty
                // when reading starts.
                _propIntColl.Add(key, value);
            }
            PropertyCount = ReadCount(reader, fileContext);

            for (int i = 0; i<PropertyCount; i++)
            {
                string key = reader.ReadString();
                string value = reader.ReadString();
                _propStringColl.Add(key, value);
            }
            PropertyCount = ReadCount(reader, fileContext);
            for (int i = 0; i<PropertyCount; i++)
            {
                string key = reader.ReadString();
                double value = reader.ReadDouble();
                _propDoubleColl.Add(key, value);
            }
            PropertyCount = ReadCount(reader, fileContext);
            for (int i = 0; i<PropertyCount; i++)
            {
                string key = reader.ReadString();
                bool value = reader.ReadBoolean();
                _propBoolColl.Add(key, value);
            }
            PropertyCount = ReadCount(reader, fileContext);
            for (int i = 0; i<PropertyCount; i++)
            {
                string key = reader.ReadString();
                Color value = reader.ReadColor();
                _propColorColl.Add(key, value);
            }
            PropertyCount = ReadCount(reader, fileContext);
            for (int i = 0; i<PropertyCount; i++)
            {
                string key = reader.ReadString();
                PointF value = reader.ReadPoint();
                _propPointColl.Add(key, value);
            }
        }

        /// <summary> Writes EntityWithDynamicProperties data to the stream.</summary>
        public override void Serialize(UdfBinaryWriter writer, UdfSerializationContext fileContext)
        {
            base.Serialize(writer, fileContext);
            WriteCount(writer, _propIntColl.Count);
            foreach (string key in _propIntColl.Keys)
            {
                writer.Write(key);
                writer.Write(_propIntColl[key]);
            }
            WriteCount(writer, _propStringColl.Count);
            foreach (string key in _propStringColl.Keys)
            {
                writer.Write(key);
                writer.Write(_propStringColl[key]);
            }
            WriteCount(writer, _propDoubleColl.Count);
            foreach (string key in _propDoubleColl.Keys)
            {
                writer.Write(key);
                writer.Write(_propDoubleColl[key]);
            }
            WriteCount(writer, _propBoolColl.Count);
            foreach (string key in _propBoolColl.Keys)
            {
                writer.Write(key);
                writer.Write(_propBoolColl[key]);
            }
            WriteCount(writer, _propColorColl.Count);
            foreach (string key in _propColorColl.Keys)
            {
                writer.Write(key);
                // Colors and points go through writer overloads specific to the label format;
                // ReadColor and ReadPoint must stay in step with them.
                writer.Write(_propColorColl[key]);
            }
            WriteCount(writer, _propPointColl.Count);
            foreach (string key in _propPointColl.Keys)
            {
                writer.Write(key);
                writer.Write(_propPointColl[key]);
            }
        }

        /// <summary>
        /// Writes a map's entry count: a single byte below 255, else the byte 255 followed by the
        /// count as an Int32, so a map of 255 or more entries keeps its full count.
        /// </summary>
        private static void WriteCount(UdfBinaryWriter writer, int count)
        {
            if (count < byte.MaxValue)
                writer.Write((byte)count);
            else
            {
                writer.Write(byte.MaxValue);
                writer.Write(count);
            }
        }

        /// <summary>
        /// Reads a count written by WriteCount. Files before schema 61 hold the count in the byte
        /// alone, so there the byte 255 means 255 entries.
        /// </summary>
        private static int ReadCount(UdfBinaryReader reader, UdfSerializationContext fileContext)
        {
            byte count = reader.ReadByte();
            return count == byte.MaxValue && fileContext.UdfSchemaVersion >= 61 ? reader.ReadInt32() : count;
        }

        /// <summary> Updates clean mode presentationstate values based on the label number. </summary>
        public override void UpdateEntityState(int currentLabelNbr)
        {
            // Base state is updated first so label-dependent values written afterwards take
            // precedence.
            base.UpdateEntityState(currentLabelNbr);

            // Apply label dependent property values.
            foreach (string property in GetLabelDependentProperties())
            {
                // Throws if the property is listed as label dependent but its type entry was
                // removed.
                string className = GetLabelDependentPropertyClassName(property);
                // Example: property "Font.Size" and label 3 give key "Font.Size_3_Value".
                string propertyValueKey = GetPropertyValueKey(property, currentLabelNbr);
                object value;
                // A label number with no stored value leaves the property at its current value,
                // which may be the one set for an earlier label.
                if (TryGetLabelDependentValue(propertyValueKey, className, out value))
                    SetPropertyPathValue(this, property, value);
            }
        }

        /// <summary> Sets the label dependent value having the provided <paramref name="property"/> for the given <paramref name="labelNumer"/>.</summary>
        public virtual void SetLabelDependentValue(int labelNumer, string property, object value)
        {
            string propertyValueKey = GetPropertyValueKey(property, labelNumer);

            // The class name is recorded on every registration, so a later value of another type
            // is looked up in its own map.
            RegisterLabelDependentProperty(property, value.GetType().Name);
            RegisterPropertyValueKey(property, propertyValueKey);
            SetLabelDependentValue(propertyValueKey, value);
        }

        /// <summary> Clears all label depentend values having the provided <paramref name="property"/>.</summary>
        public virtual void ClearLabelDependentValues(string property)
        {
            // Value keys are read before unregistering, because the type entry is needed to know
            // which map each value sits in.
            List<string> propertyValueKeys = GetPropertyValueKeys(property);
            foreach (string propertyValueKey in propertyValueKeys)
                RemoveLabelDependentValue(propertyValueKey, GetLabelDependentPropertyClassName(property));

            UnRegisterLabelDependentProperty(property);
            RemovePropertyValueKeys(property);
        }

        /// <summary> Registers a new property value key. </summary>
        private void RegisterPropertyValueKey(string property, string valueKey)
        {
            List<string> valueKeys = GetPropertyValueKeys(property);
            // Keeps the comma-joined list free of duplicates.
            if (valueKeys.Contains(valueKey)) return;
            valueKeys.Add(valueKey);
            SetPropertyValueKeys(property, valueKeys);
        }

        /// <summary> Removes the registered property value keys for the given <paramref name="property"/>. </summary>
        private void RemovePropertyValueKeys(string property)
        {
            string propertyKeysKey = GetPropertyKeysKey(property);
            RemoveStringProperty(propertyKeysKey);
        }

        /// <summary> Retrieves all registered label dependent value property keys for the given <paramref name="property"/>.</summary>
        private List<string> GetPropertyValueKeys(string property)
        {
            string propertyKeysKey = GetPropertyKeysKey(property);
            // The list is kept as one comma-joined string, so property names and value keys must
            // not contain commas.
            return ContainsStringPropertyKey(propertyKeysKey)
                       ? GetStringProperty(propertyKeysKey).Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries).ToList()
                       : new List<string>();
        }

        /// <summary>Replaces the registered label dependent value keys by the given <paramref name="valueKeys"/> for the given <paramref name="property"/>.</summary>
        private void SetPropertyValueKeys(string property, List<string> valueKeys)
        {
            string propertyKeysKey = GetPropertyKeysKey(property);
            SetProperty(propertyKeysKey, string.Join(",", valueKeys));
        }

        /// <summary> Registers a new property as containing label dependent values. </summary>
        private void RegisterLabelDependentProperty(string property, string className)
        {
            string propertyClassNameKey = GetPropertyClassNameKey(property);
            SetProperty(propertyClassNameKey, className);

            List<string> properties = GetLabelDependentProperties();
            if (properties.Contains(property)) return;
            properties.Add(property);
            SetLabelDependentProperties(properties);
        }

        /// <summary> Removes a property as containing label dependent values. </summary>
        private void UnRegisterLabelDependentProperty(string property)
        {
            List<string> properties = GetLabelDependentProperties();
            properties.Remove(property);
            SetLabelDependentProperties(properties);

            string propertyClassNameKey = GetPropertyClassNameKey(property);
            RemoveStringProperty(propertyClassNameKey);
        }

        /// <summary> Retrieves the registered class name for the given <paramref name="property"/>.</summary>
        private string GetLabelDependentPropertyClassName(string property)
        {
            string propertyClassNameKey = GetPropertyClassNameKey(property);
            return GetStringProperty(propertyClassNameKey);
        }

        /// <summary> Retrieves a collection of properties that contain label dependent values. </summary>
        private List<string> GetLabelDependentProperties()
        {
            // The registry itself is a string property, so it is written, copied and serialized
            // with the other string values.
            return ContainsStringPropertyKey("LabelDependentProperties")
                       ? GetStringProperty("LabelDependentProperties").Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries).ToList()
                       : new List<string>();
        }

        /// <summary> Registers a collection of registered properties that contain keyed label dependent values. </summary>
        private void SetLabelDependentProperties(List<string> properties)
        {
            SetProperty("LabelDependentProperties", string.Join(",", properties));
        }

        /// <summary> Sets the value of the specified property path in the specified object as a recursive action. </summary>
        private void SetPropertyPathValue(object owner, string propertyPath, object value)
        {
            //build collection
            List<PropertyOwner> propertyOwners =
                (from pn in propertyPath.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries)
                 select new PropertyOwner {PropertyName = pn}).ToList();

            // Each path segment records the object that owns it; a segment that is not found gives
            // a null PropertyInfo, and the next step throws NullReferenceException.
            propertyOwners[0].Owner = owner;
            propertyOwners[0].PropertyInfo = owner.GetType().GetRuntimeProperty(propertyOwners[0].PropertyName);
            for (int i = 1; i < propertyOwners.Count; i++)
            {
                propertyOwners[i].Owner = propertyOwners[i - 1].PropertyInfo.GetValue(propertyOwners[i - 1].Owner, null);
                propertyOwners[i].PropertyInfo =
                    propertyOwners[i].Owner.GetType().GetRuntimeProperty(propertyOwners[i].PropertyName);
            }

            // Writes the leaf value into the innermost owner.
            propertyOwners[propertyOwners.Count - 1].PropertyInfo.SetValue(
                propertyOwners[propertyOwners.Count - 1].Owner, value, null);
            // Struct owners are copies returned by GetValue, so after the leaf is set each struct
            // is written back into its parent, innermost first; class owners were changed in place
            // and are skipped.
            for (int i = propertyOwners.Count - 1; i >= 1; i--)
            {
                Type type = propertyOwners[i].Owner.GetType();
                if (type.GetTypeInfo().IsClass || type.GetTypeInfo().IsPrimitive) continue;
                propertyOwners[i - 1].PropertyInfo.SetValue(propertyOwners[i - 1].Owner, propertyOwners[i].Owner, null);
            }
        }

        /// <summary> Retrieves a label dependent value. </summary>
        private bool TryGetLabelDependentValue(string propertyValueKey, string className, out object value)
        {
            // Type names are compared by short Name only, so the stored class name must match what
            // value.GetType().Name gave when the value was set.
            if (className == typeof(string).Name)
            {
                string result;
                bool returnValue = _propStringColl.TryGetValue(propertyValueKey, out result);
                value = result;
                return returnValue;
            }
            if (className == typeof(double).Name)
            {
                double result;
                bool returnValue = _propDoubleColl.TryGetValue(propertyValueKey, out result);
                value = result;
                return returnValue;
            }
            if (className == typeof(int).Name)
            {
                int result;
                bool returnValue = _propIntColl.TryGetValue(propertyValueKey, out result);
                value = result;
                return returnValue;
            }
            if (className == typeof(bool).Name)
            {
                bool result;
                bool returnValue = _propBoolColl.TryGetValue(propertyValueKey, out result);
                value = result;
                return returnValue;
            }
            if (className == typeof(Color).Name)
            {
                Color result;
                bool returnValue = _propColorColl.TryGetValue(propertyValueKey, out result);
                value = result;
                return returnValue;
            }
            if (className == typeof(PointF).Name)
            {
                PointF result;
                bool returnValue = _propPointColl.TryGetValue(propertyValueKey, out result);
                value = result;
                return returnValue;
            }
            // Reached for a class name outside the six supported kinds.
            throw new NotSupportedException();
        }

        /// <summary> Sets a label dependent value. </summary>
        private void SetLabelDependentValue(string propertyValueKey, object value)
        {
            // Anything other than the six kinds throws, and a null value is not accepted because
            // the type is read before this call.
            if (value is string) SetProperty(propertyValueKey, (string)value);
            else if (value is double) SetProperty(propertyValueKey, (double)value);
            else if (value is int) SetProperty(propertyValueKey, (int)value);
            else if (value is bool) SetProperty(propertyValueKey, (bool)value);
            else if (value is Color) SetProperty(propertyValueKey, (Color)value);
            else if (value is PointF) SetProperty(propertyValueKey, (PointF)value);
            else throw new NotSupportedException();
        }

        /// <summary> Removes a label dependent value. </summary>
        private void RemoveLabelDependentValue(string propertyValueKey, string className)
        {
            if (className == typeof(string).Name) RemoveStringProperty(propertyValueKey);
            else if (className == typeof(double).Name) RemoveDoubleProperty(propertyValueKey);
            else if (className == typeof(int).Name) RemoveIntProperty(propertyValueKey);
            else if (className == typeof(bool).Name) RemoveBoolProperty(propertyValueKey);
            else if (className == typeof(Color).Name) RemoveColorProperty(propertyValueKey);
            else if (className == typeof(PointF).Name) RemovePointProperty(propertyValueKey);
            else throw new NotSupportedException();
        }

        /// <summary> Returns a key under which all label dependent value keys for a specific property are saved.</summary>
        private string GetPropertyKeysKey(string property)
        {
            // Example: property "Text" gives "Text_Keys".
            return string.Format("{0}_Keys", property);
        }

        /// <summary> Returns a key under with a specific label dependent value is saved. </summary>
        private string GetPropertyValueKey(string property, int labelNumer)
        {
            return string.Format("{0}_{1}_Value", property, labelNumer);
        }

        /// <summary> Returns a key under which the class name for a specific property is saved </summary>
        private string GetPropertyClassNameKey(string property)
        {
            // Example: property "Text" gives "Text_Type". These helper keys share the string map
            // with ordinary user keys, so a user key with the same name overwrites them.
            return string.Format("{0}_Type", property);
        }

        #region Reflection help class

        /// <summary>
        /// One step of a dotted property path: the object it is read from, the segment name, and
        /// the resolved property.
        /// </summary>
        private class PropertyOwner
        {
            public object Owner { get; set; }
            public string PropertyName { get; set; }
            public PropertyInfo PropertyInfo { get; set; }
        }

        #endregion
    }
}
