/*
 * Describes a data-source table by name, schema and an ordered list of column metadata. Clone
 * deep-copies the columns, and Serialize writes the name, the schema, the column count and each
 * column in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CymeNia.UDF.Databinding
{
	public class DataSourceTableMetadata : ICloneable, IUdfSerializable
	{
		/// <summary>
		/// Chains with null columns and then installs an empty list, so Clone and Deserialize can
		/// add to it.
		/// </summary>
		public DataSourceTableMetadata(string name, string schema)
			: this(name, schema, null)
		{
			Columns = new List<DataSourceColumnMetadata>();
		}

		/// <summary>
		/// Keeps the caller's list itself rather than a copy, so changes made through either are
		/// shared.
		/// </summary>
		public DataSourceTableMetadata(string name, string schema, IList<DataSourceColumnMetadata> columns)
		{
			Name = name;
			Schema = schema;
			Columns = columns;
		}

		public IList<DataSourceColumnMetadata> Columns { get; private set; }
		public IEnumerable<string> ColumnNames { get { return Columns.Select(col => col.Name); } }
		public string Name { get; set; }
		public string Schema { get; set; }

		/// <summary>
		/// Does nothing on an empty list.
		/// </summary>
		public void RemoveFirstColumn()
		{
			if (Columns.Count > 0)
				Columns.RemoveAt(0);
		}

		object ICloneable.Clone()
		{
			return Clone();
		}

		public DataSourceTableMetadata Clone()
		{
			DataSourceTableMetadata instance = new DataSourceTableMetadata(Name, Schema);
			foreach (DataSourceColumnMetadata metadata in Columns)
			{
				instance.Columns.Add(metadata.Clone());
			}

			return instance;
		}

		public void Deserialize(UdfBinaryReader reader, UdfSerializationContext context)
		{
			Name = reader.ReadString();
			Schema = reader.ReadString();

			// Clearing first makes loaded columns replace the existing ones.
			Columns.Clear();
			int columnCount = reader.ReadInt32();
			for (int i = 0; i < columnCount; i++)
			{
				DataSourceColumnMetadata columnMetadata = new DataSourceColumnMetadata();
				columnMetadata.Deserialize(reader, context);
				Columns.Add(columnMetadata);
			}
		}

		public void Serialize(UdfBinaryWriter writer, UdfSerializationContext context)
		{
			writer.Write(Name);
			writer.Write(Schema);

			writer.Write(Columns.Count);
			foreach (DataSourceColumnMetadata metadata in Columns)
			{
				metadata.Serialize(writer, context);
			}
		}
	}
}
