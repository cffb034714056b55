/*
 * Lays out up to four symbol images for an HSID European pipemarker as two framed, optionally
 * titled groups, one against each end, and returns the x positions bounding the space between
 * them. Before layout, one image is padded to two and three to four by duplicating entries in the
 * shared ImagePathCollection, so the groups balance and the list stays changed afterwards. The
 * line layout reuses the base overload with HSID width ratios.
 */
using MultiLanguageDataAccessLayer;
using PE.UDF;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using static Pipemarkers.ClpRollform.PipemarkerBuilderEuroStandard;

namespace Pipemarkers.ClpRollform
{
    public class PipemarkerBuilderHsidStandard : PipemarkerBuilderEuroStandard
    {
        /// <summary>
        /// The left group starts from a point that depends on IncludeLeftArrow, while the right
        /// group is placed from the far end of the marker, so its position does not depend on the
        /// left group's width.
        /// </summary>
        protected override double?[] BuildImages(Region region)
        {
            string[] imageNames = { PipemarkerNamingConvention.FirstImage,
                                   PipemarkerNamingConvention.SecondImage,
                                   PipemarkerNamingConvention.ThirdImage,
                                   PipemarkerNamingConvention.FourthImage};

            var standardLayout = new StandardEuroPipemarkerLayout(PipemarkerWidth, PipemarkerLayoutStandard, IncludeLeftArrow, IncludeRightArrow);

            // PipemarkerLayoutStandard here is EuropeanHSID, so the cap is 4, matching the four
            // imageNames entries.
            var maxImagesToWorkWith = PipemarkerLayoutStandard == PipemarkerStandard.EuropeanCLP ? 6 : 4;
            var realHalfNumberOfImages = Math.Min(ImagePathCollection.Count, maxImagesToWorkWith);
            var imageSize = new SizeF((float) standardLayout.ImageWidth, (float) standardLayout.ImageHeight);
            double yImageTopAlignment = (PipemarkerWidth - standardLayout.ImageHeight) / 2;
            double xImageBottomAlignment = IncludeLeftArrow ? standardLayout.MarginBorderImage : standardLayout.PaddingFrame + standardLayout.MarginArrowFrame;

            bool isNumberOfImagesExtended = false;
            if (realHalfNumberOfImages == 1)
            {
                var image = ImagePathCollection.First();
                ImagePathCollection.Add(image);
                realHalfNumberOfImages++;
                isNumberOfImagesExtended = true;
            }
            // [A, B, C] becomes [A, B, B, C, C]: the left group shows A, B and the right group B,
            // C, while the trailing C lies past the count of four.
            if (realHalfNumberOfImages == 3)
            {
                var secondImage = ImagePathCollection.ElementAt(1);
                var lastImage = ImagePathCollection.Last();
                ImagePathCollection.Insert(2, secondImage);
                ImagePathCollection.Add(lastImage);
                realHalfNumberOfImages++;
                isNumberOfImagesExtended = true;
            }
          
            double lineThickness = standardLayout.LineThickness / 3;
          
            // The left group gets ceil(n/2), so 2 images split 1 and 1, and 4 split 2 and 2.
            int numberOfImagesFromLeft = realHalfNumberOfImages % 2 == 0 ? realHalfNumberOfImages / 2 : realHalfNumberOfImages / 2 + 1;
            for (int i = 0; i < numberOfImagesFromLeft; i++)
            {
                double xImageOffset = i * (standardLayout.ImageWidth + standardLayout.MarginImages);

                RectangleF imageBoundingRect = GetBoundRect(xImageBottomAlignment, yImageTopAlignment, xImageOffset, imageSize);
                // On markers wider than 0.3 the whole cell is framed, and BuildImageTitle returns
                // the rectangle left for the image, which is framed again below.
                if (PipemarkerWidth > 0.3)
                {
                    BuildRect(region, imageBoundingRect.ExpandCentered(lineThickness / 2), lineThickness, PipemarkerNamingConvention.Frame, RibbonColor);
                    imageBoundingRect = BuildImageTitle(region, ImagePathCollection[i], imageBoundingRect);
                }
                BuildRect(region, imageBoundingRect.ExpandCentered(lineThickness / 2), lineThickness, PipemarkerNamingConvention.Frame, RibbonColor);
                var biggerImageBoundingRect = imageBoundingRect;
                CreateImages(ImagePathCollection[i], imageNames[i], biggerImageBoundingRect, region);

            }
            var xImageTopAlignment = xImageBottomAlignment + numberOfImagesFromLeft * (standardLayout.ImageWidth + standardLayout.MarginImages) - standardLayout.MarginImages
                                     + standardLayout.PaddingFrame;

            // The right group is anchored so its last image ends at PipemarkerLength −
            // PaddingFrame − MarginArrowFrame, less ArrowWidth + LeftMargin with a right arrow.
            // For example, length 100, width 10, margin 2, two images, padding 1 and arrow margin
            // 1 give start 76, with the images ending at 98.
            xImageBottomAlignment = PipemarkerLength - (standardLayout.ImageWidth + standardLayout.MarginImages) * (realHalfNumberOfImages - numberOfImagesFromLeft) + standardLayout.MarginImages -
                standardLayout.PaddingFrame - standardLayout.MarginArrowFrame - (IncludeRightArrow ? standardLayout.ArrowWidth + standardLayout.LeftMargin: 0);
            for (int imageIndex = numberOfImagesFromLeft, positionIndex = 0; imageIndex < realHalfNumberOfImages; imageIndex++, positionIndex++)
            {
                double xImageOffset = positionIndex * (standardLayout.ImageWidth + standardLayout.MarginImages);

                RectangleF imageBoundingRect = GetBoundRect(xImageBottomAlignment, yImageTopAlignment, xImageOffset, imageSize);
                if (PipemarkerWidth > 0.3)
                {
                    BuildRect(region, imageBoundingRect.ExpandCentered(lineThickness / 2), lineThickness, PipemarkerNamingConvention.Frame, RibbonColor);
                    imageBoundingRect = BuildImageTitle(region, ImagePathCollection[imageIndex], imageBoundingRect);
                }
                BuildRect(region, imageBoundingRect.ExpandCentered(lineThickness / 2), lineThickness, PipemarkerNamingConvention.Frame, RibbonColor);
                // After padding, the first right-hand image duplicates the last left-hand one and
                // reuses its name: [A, A] gives FirstImage twice, and [A, B, B, C] names the
                // right-hand B SecondImage.
                var imageName= (isNumberOfImagesExtended && positionIndex == 0 && ImagePathCollection[imageIndex] == ImagePathCollection[imageIndex - 1])
                    ? imageNames[imageIndex - 1]
                    : imageNames[imageIndex];

                 CreateImages(ImagePathCollection[imageIndex], imageName, imageBoundingRect, region);
            }
            AlignEntities(region.LabelEntities.OfType<RichTextEntity>().Where(e => e.Name == PipemarkerNamingConvention.Frame).ToList());
            var lastImagePosition = xImageTopAlignment;
            double textBlockOffset = xImageBottomAlignment - standardLayout.PaddingFrame ;

			// These are the end of the left group's padding and the start of the right group's
			// padding, which bound the space between the image groups.
			return new double?[] { lastImagePosition,textBlockOffset };
        }

        protected override IEnumerable<RichTextEntity> BuildAndLayoutFirstOrSecondAndSupplementalLine(RectangleF boundingRect, Region region)
        {
            // Widths of the three line subsections, given as ratios to the base overload.
            double[] subsectionRectWidthRatios = { 0.6, 0.2, 0.25 };
            return BuildAndLayoutFirstOrSecondAndSupplementalLine(boundingRect, region, subsectionRectWidthRatios);
        }

        public override PipemarkerStandard PipemarkerLayoutStandard { get => PipemarkerStandard.EuropeanHSID; }

		public override PipemarkerType PipemarkerType { get => PipemarkerType.Standard; }
	}
}
