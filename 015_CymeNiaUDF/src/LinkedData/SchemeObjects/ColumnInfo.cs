/*
 * Describes one data column: a name, a data type name, an optional date-time format expression, a
 * hidden flag, a list of date-time format choices and a list of column entities. The entity list
 * is private and changes only through AddEntity, Remove and ClearEntities. Clone builds a copy
 * that clones the format expression and each entity. DateTimeColumnFormat pairs a caption with a
 * format expression.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CymeNia.UDF.Databinding.DateTimeData;

namespace CymeNia.UDF.LinkedData.SchemeObjects
{
	/// <summary>
	/// It is used to store the information associated with the column.
	/// </summary>
    [Obsolete("Class obsolete - do not use. Class is saved for the deserialization of older design files.")]
    public class ColumnInfo
	{
		#region Fields

		/// <summary>
		/// Exposed only as IEnumerable through Entities, so callers add and remove entities through
		/// the methods below.
		/// </summary>
		private readonly ObservableCollection<IColumnEntity> _entities = new ObservableCollection<IColumnEntity>();

		#endregion

		#region Constructors

		public ColumnInfo()
		{
			// A new column starts with the type name "System.String" and is visible.
			ColumnDataType = typeof(string).FullName;
			IsHidden = false;
		}

		#endregion

		#region Public Properties

		public string ColumnName { get; set; }

        public string ColumnDataType { get; set; }

        public DateTimeExpression ColumnDataFormatExpression { get; set; }

        public IEnumerable<IColumnEntity> Entities
		{
			get { return _entities; }
		}

		public bool IsHidden { get; set; }

        public ObservableCollection<DateTimeColumnFormat> DateTimeFormats { get; set; }
		#endregion

		#region Methods

		public void AddEntity(IColumnEntity columnEntity)
		{
			_entities.Add(columnEntity);
		}

		public void Remove(IColumnEntity columnEntity)
		{
			if (_entities.Contains(columnEntity))
			{
				_entities.Remove(columnEntity);
			}
		}

		/// <summary>
		/// Each entity is copied through its own Clone and cast back to IColumnEntity. The cast
		/// throws InvalidCastException if that Clone returns some other type.
		/// </summary>
		internal ColumnInfo Clone()
		{
			var result = new ColumnInfo();
			// The copy keeps a null expression when the source has none.
			if (ColumnDataFormatExpression != null)
			{
                result.ColumnDataFormatExpression = ColumnDataFormatExpression.Clone();
			}
			result.ColumnDataType = this.ColumnDataType;
			result.ColumnName = this.ColumnName;
			result.IsHidden = this.IsHidden;
			foreach (IColumnEntity entity in this.Entities)
			{
				result.AddEntity((IColumnEntity) entity.Clone());
			}
			return result;
		}

		public void ClearEntities()
		{
			_entities.Clear();
		}
		#endregion
	}

    [Obsolete("Class obsolete - do not use. Class is saved for the deserialization of older design files.")]
    public class DateTimeColumnFormat
    {
        public DateTimeColumnFormat (string caption, DateTimeExpression format)
        {
            Caption = caption;
            Format = format;
        }

        public string Caption { get; set; }

        public DateTimeExpression Format { get; set; }
    }
}
