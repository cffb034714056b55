/*
 * Draws the HSID symbol-and-arrow tape as frames repeated along SymbolClpRollformLength, each
 * holding the image zone twice (one pass reflected and rotated 180 degrees) followed by a gap with
 * one arrow. Sizes derive from PipemarkerWidth; LayoutImageZone computes the cells and BuildImage
 * draws them titled or framed. Three images are padded to four by appending the last one to
 * ImagePathCollection.
 */
using CymeNia.UDF;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using CymeNia.BuildUDF;
using CymeNia.Common.ExtensionMethods;
using MultiLanguageDataAccessLayer;

namespace Pipemarkers.ClpRollform
{
	public class PipemarkerBuilderHsidSymbolArrow : PipemarkerBuilderSymbolArrow
    {
		private const int MaxNumberOfImages = 4;

		protected override void BuildSymbolArrowTapeImage(Region region)
		{
			var numberOfImages = Math.Min(MaxNumberOfImages, ImagePathCollection.Count);
			var arrowData = FormArrowData(PipemarkerWidth);
			// Section = StemWidth + 2·HeadWidth = width/4, and the gap is three sections.
			var imageSectionLength = arrowData.StemWidth + 2 * arrowData.HeadWidth;
			var gapLength = 3 * imageSectionLength;
			var imageZone = new SizeF((float)PipemarkerWidth, numberOfImages == 2 ? (float)(2 * PipemarkerWidth) : (float)PipemarkerWidth);
			// Width 0.2 with one image gives zone height 0.2, gap 0.15 and frame 0.55, so a roll
			// of 1.0 needs ceil(1.82) = 2 frames; two stacked images double the height.
			var frameLength = 2 * imageZone.Height + gapLength;
			var frameRepeat = Convert.ToInt32(Math.Ceiling(SymbolClpRollformLength / frameLength));
			// Any non-empty en-US title, looked up by file name without extension, switches every
			// image to titled drawing.
			var isThereATitledImage = ImagePathCollection.ToList().Any(imagePath =>
			{
				var title = ImageTitleAccessLayer.GetTitleForImage(Path.GetFileNameWithoutExtension(imagePath), TitleLocalization.EnUs);
				if (string.IsNullOrEmpty(title))
					return false;
				return true;
			});


			if (numberOfImages == 3)
				ImagePathCollection.Add(ImagePathCollection.Last());

			for (var i = 0; i < frameRepeat; i++)
			{
				// Equals i·frameLength + 2·zone height + one section, so each arrow sits one
				// section into its frame's gap.
				var yPosition = (i + 1) * (2 * imageZone.Height) + i * gapLength + imageSectionLength;
				BuildArrow(region, arrowData, new PointF(0, (float)yPosition));

				2.Times(imageSection =>
				{
					var imageZoneCopy = new SizeF(imageZone.Width, imageZone.Height);
					var imageBounds = LayoutImageZone(imageZoneCopy, numberOfImages, 0, /*xOffset*/
						frameLength * i, /*yOffset*/
						imageSection % 2 == 0);
					for (var j = 0; j < imageBounds.Count; j++)
						BuildImage(region, imageBounds[j], ImagePathCollection[j],isThereATitledImage, imageSection % 2 == 0);
				});
			}
		}

		private void BuildImage(Region region, RectangleF imageBounds, string imagePath,bool isTitledImage, bool isRotated)
		{
			// Titled images get the title at the bottom; the others get a frame of
			// width·BorderThicknessRatio and an unselectable image, rotated on reflected passes.
			if (isTitledImage)
			{
				BuildTitledImage(region, imagePath, imageBounds, PE.UDF.Enumerations.VerticalAlignment.Bottom, isRotated);
			}
			else
			{
			var frameWidth = PipemarkerWidth * BorderThicknessRatio;
			BuildRect(region, imageBounds.ExpandCentered(frameWidth / 2), frameWidth, PipemarkerNamingConvention.Frame, RibbonColor);
			var image = MakeCoreEntities.CreatePolyLineOrImage(region, imageBounds, imagePath, true, RibbonColor, TapeColor);

			image.CanSelect = false;
			image.Rotation = isRotated ? 180 : 0;
			MakeCoreEntities.AddEntityToRegion(image, region);
			}
		}

		/// <summary>
		/// Tape = width/20, with one tape of margin per side, total 0.9·width, head two tapes and
		/// stem 0.8·width; width 1 gives 0.05, 0.9, 0.1 and 0.8.
		/// </summary>
		private static ArrowData FormArrowData(double pipemarkerWidth)
		{
			var tapeWidth = pipemarkerWidth / 20;
			var leftMargin = tapeWidth;
			var totalLength = pipemarkerWidth - 2 * leftMargin;
			var headWidth = tapeWidth * 2;
			var stemLength = totalLength - headWidth;
			var stemWidth = tapeWidth;
			var stemDepth = headWidth;
			return new ArrowData(totalLength, tapeWidth, stemLength, headWidth, stemWidth, leftMargin, 0);
		}

		private void BuildArrow(Region region, ArrowData arrowData, PointF position)
		{
			var entity = CreateArrowEntity(arrowData);
			entity.Position = new PointF((float)(position.X + arrowData.LeftMargin), position.Y);
			entity.BackColor = RibbonColor;
			entity.ForeColor = RibbonColor;
			entity.ParentRegion = region;
			entity.CanSelect = false;
			MakeCoreEntities.AddEntityToRegion(entity, region);
		}

		private IList<System.Drawing.RectangleF> LayoutImageZone(SizeF room, int numberOfImages, double xOffset, double yOffset, bool isReflected)
		{
			IList<System.Drawing.RectangleF> imageZones = new List<RectangleF>();

			double imageEdge = 0;
			var imageLocation = new PointF(0, 0);
			numberOfImages += numberOfImages == 3 ? 1 : 0;
			// positionIndex alternates 0,1 as the column and i/2 is the row, giving a 2×2 grid of
			// half-width squares; one image fills the zone and two stack vertically.
			for (int i = 0, positionIndex = 0; i < numberOfImages; i++, positionIndex = i % 2 == 0 ? 0 : 1)
			{
				switch (numberOfImages)
				{
					case 1:
						imageEdge = room.Width;
						imageLocation = new PointF(0, 0);
						break;
					case 2:
						imageEdge = room.Width;
						imageLocation = new PointF(0, (float)(imageEdge * i));
						break;
					case 4:
						imageEdge = room.Width / 2;
						imageLocation = new PointF((float)(imageEdge * positionIndex), (float)(imageEdge * (i / 2)));
						break;
					default:
						// Only counts above four reach this; zero skips the loop entirely.
						throw new System.ArgumentOutOfRangeException("numberOfImages", "Number of images should be greater than 0 and less than 5");
				}

				imageZones.Add(new RectangleF(imageLocation, new System.Drawing.SizeF((float)imageEdge, (float)imageEdge)));
			}

			imageZones = ApplyPadding(imageZones, imageEdge / 16).ToList();

			// ReflectPosition gets only a size, so cells are reflected in zone-local coordinates
			// before ApplyOffset moves them into the frame.
			if (isReflected)
				imageZones = ReflectPosition(imageZones, new System.Drawing.SizeF(room.Width, 2 * room.Height)).ToList();

			imageZones = ApplyOffset(imageZones, xOffset, yOffset).ToList();

			return imageZones;
		}

		public override PipemarkerStandard PipemarkerLayoutStandard { get => PipemarkerStandard.EuropeanHSID; }

		public override PipemarkerType PipemarkerType { get => PipemarkerType.SymbolAndArrowTape; }
	}
}
