/*
 * Holds a text geometry with the brush that fills it; Clone copies both references, so the copy
 * shares the same geometry and brush objects.
 */
using System;

namespace PE.Renderers
{
	public class TextGeometryVars : ICloneable
	{
		#region Class Variables
		public Microsoft.Maui.Controls.Shapes.Geometry textGeometry;
		public Brush foreGroundBrush;

		#endregion

		#region IClonableImplementation
		object ICloneable.Clone()
		{
			return Clone();
		}

		public TextGeometryVars Clone()
		{
			TextGeometryVars tgv = new TextGeometryVars();
			tgv.textGeometry = this.textGeometry;
			tgv.foreGroundBrush = this.foreGroundBrush;
			return tgv;
		}
		#endregion
	}
}
