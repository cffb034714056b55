/*
 * Creates a rich-text object from a dragged box and optional starting text. It fits the text to
 * the box from a large starting font, resizes the entity to the rendered text, and sets its
 * wrapping mode.
 */
using PE.LabelEditor.Mobile.Object_Creation_Helper_Classes;
using PE.LabelEditor.Mobile.Shapes;
using PE.Renderers;
using PE.Renderers.AutoFit;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;
using System.Drawing;
using IShape = PE.LabelEditor.Mobile.Shapes.IShape;
using SizeF = System.Drawing.SizeF;

namespace PE.LabelEditor.Mobile.Tools
{
	public class FreeFormRichTextTool : ToolBase
	{

		public override IShape CreateShapeFromRect(Label label, RectangleF boundsInInches, string defaultText = null)
		{
			SizeF fitBoundsDots;
			bool fitForContinuous = label.EditorSurfaceProperties.CanFitToContentForContinuous && !label.EditorSurfaceProperties.IsLineMode;
			var defaultProps = label.EditorSurfaceProperties.GetDefaultProperties().Clone();
			defaultProps.FontProperties!.FontSize = 9999; //large font size
			RichTextEntity te = UdfObjectCreationHelper.CreateTextEntity(label.EditorSurfaceProperties.ActiveRegion, defaultProps, boundsInInches, defaultText);
			RectangleF boundsInDots = boundsInInches.InchesToDots();

			// Continuous mode gives a fit box 10000 dots wide with the box's height, so only the
			// height limits the single line. Otherwise the dragged width and height both do.
			if (fitForContinuous)
				fitBoundsDots = new SizeF(10000, (float)boundsInDots.Height);
			else
				fitBoundsDots = new SizeF((float)boundsInDots.Width, (float)boundsInDots.Height);

			AutoFitEngine.Instance.SingleLineAutoFitTextToBounds(te, te.Value, fitBoundsDots, false, false);

			var renderer = RendererFactory.GetRenderer(te.ShapeTypeId);
			var bounds = renderer.CalculateBounds(te); //in dots
			// The renderer measures in dots. After conversion, these inches replace the dragged
			// box, so the object ends up sized to its text.
			boundsInInches = bounds.DotsToInches();

			te.SetBounds(boundsInInches);

			if (fitForContinuous)
				te.AutoFit = false;//continuous 1 liners don't use this or isWrapText
			else
			{
				te.AutoFit = true;
				te.IsWrapText = true;
			}

			return ShapeFactory.GetShape(te.ShapeTypeId, te, label.LabelNumber);
		}

	}
}
