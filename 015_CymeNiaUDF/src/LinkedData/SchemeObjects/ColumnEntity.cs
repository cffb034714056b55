/*
 * Keeps the layout data of one column entity as plain settable properties: element type, side and
 * label indexes, an optional line number, zone id and rectangle, a template id and a property
 * storage. Clone copies them into a new instance for callers that go through ICloneable.
 */
using System;
using System.Drawing;

namespace CymeNia.UDF.LinkedData.SchemeObjects
{
	/// <summary>
	/// It is the object to store all the information about the visual
	/// </summary>
	[Obsolete("Class obsolete - do not use. Class is saved for the deserialization of older design files.")]
    public class ColumnEntity : IColumnEntity, ICloneable
    {
		#region Constructors

		public ColumnEntity()
		{
		}

		#endregion

		#region IColumnEntity properties

		public VisualElementType ElementType { get; set; }

		public int SideIndex { get; set; }

		public int? LineNumber { get; set; }

		public int LabelIndex {get; set;}

		public Guid? ZoneId { get; set; }

		public IPropertiesStorage LabelEntityProperties { get; set; }

        public Guid TemplateObjectId { get; set; }

        public RectangleF? ShapeRectangle { get; set; }

		#endregion

		#region ICloneable Members

		/// <summary>
		/// Copies ElementType, LabelIndex, LineNumber, ShapeRectangle, SideIndex, TemplateObjectId
		/// and ZoneId; the struct and nullable struct values are copied by value.
		/// </summary>
		public object Clone()
		{
			return new ColumnEntity
			{
				ElementType = this.ElementType,
				LabelIndex = this.LabelIndex,
				LineNumber = this.LineNumber,
			    ShapeRectangle = this.ShapeRectangle,
				SideIndex = this.SideIndex,
                TemplateObjectId = this.TemplateObjectId,
				ZoneId = this.ZoneId
			};
		}

		#endregion
	}
}
