using System;

namespace CymeNia.UDF
{
	/// <summary>
	/// Interface used to communicate between a <see cref="DataStore"/> and a legacy deserializer layer
	/// to convert the deserialized stores to legacy serializable stores.
	/// </summary>
	public interface IDataStoreLegacyConverter
	{
		/// <summary>
		/// Convert a type of data store (or nested objects) to another format just after deserialization.
		/// </summary>
	    void Convert(StoreBase store, Design design);
	}
}
