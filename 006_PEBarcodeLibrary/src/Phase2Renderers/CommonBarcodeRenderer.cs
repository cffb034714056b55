/*
 * Draws, measures and validates a barcode entity on a label by encoding its value into a barcode
 * model and passing that model to the library's renderer. Each entry point reads the entity's
 * template, check digit algorithm and value, runs them through BarcodeProperties.AdjustData, then
 * puts a brace-wrapped option prefix in front for PDF417, Interleaved 2 of 5, Data Matrix and QR.
 * UpdateBarcodeModel keeps the last encoded model on the instance and encodes again only when the
 * value, check digit algorithm, type or density changed, so Render, CalculateBounds and the UPC
 * font fitting all share that state. Sizes are worked out at 96 per entity unit, and
 * CalculateBounds divides its result by 96 again.
 */
using System;
using System.Drawing;
using PE.BarcodeLibrary.Encoders;
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using PE.BarcodeLibrary.TwoDimensional;
using PE.BarcodeLibrary.Renderers;
using PE.BarcodeLibrary.Renderers.Interfaces;
using PE.Renderers;
using CymeNia.Common.ExtensionMethods;
using CymeNia.Logging;
using CymeNia.UDF;
using ZXing.Common;

namespace PE.BarcodeLibrary.Phase2Renderers
{
    /// <summary>
    /// All calls on one instance share the cached model, so switching between entities with
    /// different values encodes again on each switch.
    /// </summary>
    public class CommonBarcodeRenderer : ICommonBarcodeRenderer
    {
        /// <summary>
        /// Pixels per entity unit. Density, entity height and bounds are multiplied by it on the
        /// way in, and CalculateBounds divides by it on the way out.
        /// </summary>
        private const int _wpfDpi = 96;
        /// <summary>
        /// When true and human readable text is drawn, the text's measured height is taken out of
        /// the entity height, so the bars and the text together fill the entity.
        /// </summary>
        private bool _heightIncludesHr = true;
        /// <summary>
        /// Lowest bar height in entity units. At 96 per unit, 0.01 becomes 0.96 pixels.
        /// </summary>
        private double _minimumBarHeight = 0.01;
        /// <summary>
        /// This field and the three below form the key for m_barcodeModel. UpdateBarcodeModel skips
        /// encoding when all four match and the model is not null.
        /// </summary>
        private string _lastValue = string.Empty;

        internal CymeNia.UDF.CheckDigitAlgorithm _lastCheckDigitAlgorithm = CheckDigitAlgorithm.None;
        internal CymeNia.UDF.BarcodeType _lastBarcodeType = BarcodeType.None;
        private double _lastDensity = 0;
        private BarcodeModel m_barcodeModel;

        public virtual bool IsHeightIncludesHr() => _heightIncludesHr;
        public virtual void SetHeightIncludesHr(bool heightIncludesHr) => _heightIncludesHr = heightIncludesHr;
        public virtual double GetMinimumBarHeight() => _minimumBarHeight;
        public virtual void SetMinimumBarHeight(double minimumBarHeight) => _minimumBarHeight = minimumBarHeight;

        /// <summary>
        /// Pushes a translate and a rotate transform, then draws the background, an optional error
        /// border, the bars with their text and an optional border. Every transform that was pushed
        /// is popped in finally. Errors inside the try are logged and not thrown, but encoding or
        /// validation errors raised before it reach the caller.
        /// </summary>
        public void Render(EntityBase labelEntity, DrawingContext drawingContext, PointF location, Color foreColor, double opacity, DrawMode drawMode, IRenderOverrides? renderOverrides = null)
        {
            if (labelEntity == null)
                throw new ArgumentException("LabelEntity cannot be null.");
            if (drawingContext == null)
                throw new ArgumentException("DrawingContext cannot be null.");

            var barcodeObject = (BarcodeEntity)labelEntity;

            // Brings the cached model up to date. It throws on data the encoder rejects, and that
            // happens before anything is pushed on the context.
            UpdateBarcodeModel(barcodeObject);
            var checkDigitAlgorithm = barcodeObject.CheckDigitAlgorithm;
            var hriLocation = HumanReadableLocationToDraw(barcodeObject);
            var data = barcodeObject.Value;

            var maskString = barcodeObject.Template;
            // An empty template falls back to the type's default mask. AdjustData can change the
            // mask again through ref.
            if (string.Empty.Equals(maskString))
                maskString = BarcodeProperties.GetDefaultMask(barcodeObject.BarcodeType, hriLocation, data);

            var barcodeValue = BarcodeProperties.AdjustData(barcodeObject.BarcodeType, checkDigitAlgorithm, data, ref maskString);
            barcodeValue = GetPrefixedBarcodeValueForEncoding(barcodeObject, barcodeValue);

            if (!BarcodeEncoder.IsValid(barcodeObject.BarcodeType, barcodeValue))
                throw new Exception("'strBarcode' is not valid data for 'bcType'");

            var density = barcodeObject.Density;
            var ratio = barcodeObject.Ratio;
            var xyRatio = barcodeObject.XYRatio;

            // Narrow bar width in pixels. For example, density 0.01 gives 0.96, and with ratio 2.5
            // the fixed-width bar is 2.4.
            var bar = density * _wpfDpi;
            var fixedWidthBar = ratio * bar;

            var translateX = (double)location.X;
            var translateY = (double)location.Y;

            // The horizontal shift from BarcodeProperties is multiplied by 100 before it is added
            // to the X location.
            var translate = BarcodeProperties.HorzPositionAdjustment(barcodeObject.BarcodeType, hriLocation, density) * 100;
            translateX += translate;

            var hriFont = barcodeObject.Font;

            var fontSize = AdjustFontSize(barcodeObject);
            var hriX = 0;

            // Upper-casing comes after validation and after the model was encoded, so it only
            // changes the text measured for the height below.
            if (hriFont.AllCaps)
                barcodeValue = barcodeValue.ToUpper();

            // The font is cloned before it is resized, so the entity's own font keeps its size.
            hriFont = (UdfFont)hriFont.Clone();
            hriFont.Size = fontSize;

            // CalculateBounds returns a rectangle with its origin at 0,0 in entity units. Scaled
            // to pixels, it covers the area from the translated location.
            var bounds = CalculateBounds(labelEntity);
            var renderBounds = new RectangleF(bounds.Left * _wpfDpi, bounds.Top * _wpfDpi, bounds.Width * _wpfDpi, bounds.Height * _wpfDpi);

            double height;
            // Example: an entity height of 1 with text measured at 14 pixels gives 96 − 14 = 82
            // pixels for the bars.
            if (_heightIncludesHr && hriLocation != PositionPoint.None)
            {
                var labelHeight = labelEntity.Height;
                var textEntity = CreateRichTextParagraph(barcodeValue, hriFont);
                var textRenderer = RendererFactory.GetRenderer(textEntity.TypeId);
                var textSize = textRenderer.Measure(textEntity);
                height = (labelHeight * _wpfDpi) - textSize.Height;
            }
            else
            {
                height = labelEntity.Height * _wpfDpi;
            }

            // This raises a negative or tiny result from the subtraction above to the floor, so a
            // large font on a short entity still gets bars.
            if (height < (_minimumBarHeight * _wpfDpi))
                height = _minimumBarHeight * _wpfDpi;

            // BarcodeProperties can change the height again for the type, using the bar width and
            // the XY ratio.
            height = BarcodeProperties.AdjustHeight(barcodeObject.BarcodeType, height, bar, xyRatio);

            var quietZoneSize = BarcodeProperties.GetQuietZoneSize(barcodeObject.BarcodeType, hriLocation, density);

            // Counts the pushed transforms so finally pops exactly that many, even if a later push
            // throws.
            int savedCount = 0;
            try
            {
                var barcodeRenderer = BarcodeLibraryRenderer.GetRenderer(m_barcodeModel, bar, height, quietZoneSize, fixedWidthBar);

                drawingContext.PushTransform(new TranslateTransform(translateX, translateY));
                savedCount++;

                // The rotation pivot is the centre of the bounds, or their top-left corner when
                // the anchor is TopLeft.
                var center = renderBounds.GetCenter();
                if (labelEntity.RotationAnchor == PositionPoint.TopLeft)
                {
                    center = renderBounds.Location;
                }
                drawingContext.PushTransform(new RotateTransform(labelEntity.Rotation, center.X, center.Y));
                savedCount++;
                drawingContext.DrawRectangle(new SolidColorBrush(labelEntity.BackColor), null, new RectangleF(renderBounds.Left, renderBounds.Top, renderBounds.Width, renderBounds.Height));

                if (labelEntity.HasError)
                {
                    if (renderOverrides != null)
                    {
                        // The error border is only drawn when overrides are given; without them,
                        // an entity with an error looks like any other.
                        drawingContext.DrawRectangle(null, new Pen(new SolidColorBrush(renderOverrides.OverrideErrorBorderColor!.Value), renderOverrides.OverrideErrorBorderWidth!.Value), new RectangleF(renderBounds.Left, renderBounds.Top, renderBounds.Width, renderBounds.Height));
                    }
                }

                var textRenderer = new TextRenderer(maskString, hriFont, hriLocation, hriX, fontSize);
                // Alpha is 255 only when opacity is exactly 1.0. Any other value, such as 0.3 or
                // 0.9, draws at 128.
                var barcodeBrush = new SolidColorBrush(Color.FromArgb(opacity == 1.0 ? 255 : 128, foreColor.R, foreColor.G, foreColor.B));
                BarcodeLibraryRenderer.Draw(drawingContext, barcodeBrush, null, m_barcodeModel, barcodeRenderer, textRenderer);

                if (labelEntity.DrawBorder)
                {
                    drawingContext.DrawRectangle(null, new Pen(new SolidColorBrush(labelEntity.BorderColor), labelEntity.BorderWidth), renderBounds);
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex);
            }
            finally
            {
                for (int i = 0; i < savedCount; i++) drawingContext.Pop();
            }
        }

        /// <summary>
        /// Measures the bars together with their text and returns a rectangle at the origin, sized
        /// in entity units. A failure in UpdateBarcodeModel is only logged here, and that failure
        /// leaves the model null; invalid data then throws at the validity check further down.
        /// </summary>
        public virtual RectangleF CalculateBounds(EntityBase labelEntity)
        {
            var barcodeObject = (BarcodeEntity)labelEntity;
            try
            {
                UpdateBarcodeModel(barcodeObject);
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex);
            }

            var checkDigitAlgorithm = barcodeObject.CheckDigitAlgorithm;
            var hriLocation = HumanReadableLocationToDraw(barcodeObject);
            var data = barcodeObject.Value;
            var maskString = barcodeObject.Template;
            if (maskString == string.Empty)
                maskString = BarcodeProperties.GetDefaultMask(barcodeObject.BarcodeType, hriLocation, data);
            var hriFont = barcodeObject.GetFont();

            var bar = barcodeObject.Density * _wpfDpi;
            var ratio = barcodeObject.Ratio;
            var xyRatio = barcodeObject.XYRatio;

            var bwRatio = bar;
            var fixedWidthBar = ratio * bwRatio;

            var barcodeValue = BarcodeProperties.AdjustData(barcodeObject.BarcodeType, checkDigitAlgorithm, data, ref maskString);
            barcodeValue = GetPrefixedBarcodeValueForEncoding(barcodeObject, barcodeValue);
            var hriX = 0;

            var fontSize = AdjustFontSize(barcodeObject);
            hriFont = (UdfFont)hriFont.Clone();
            hriFont.Size = fontSize;

            double height;
            if (_heightIncludesHr && hriLocation != PositionPoint.None)
            {
                var labelHeight = labelEntity.Height;
                var textEntity = CreateRichTextParagraph(barcodeValue, hriFont);
                var renderer = RendererFactory.GetRenderer(textEntity.TypeId);
                var textSize = renderer.Measure(textEntity);
                height = (labelHeight * _wpfDpi) - textSize.Height;
            }
            else
            {
                height = labelEntity.Height * _wpfDpi;
            }

            if (height < (_minimumBarHeight * _wpfDpi))
                height = _minimumBarHeight * _wpfDpi;

            height = BarcodeProperties.AdjustHeight(barcodeObject.BarcodeType, height, bar, xyRatio);

            // Validation comes after the height work here, so a text measuring failure surfaces
            // before a data error.
            if (!BarcodeEncoder.IsValid(barcodeObject.BarcodeType, barcodeValue))
                throw new Exception($"'{barcodeValue}' is not valid data for '{"bcValue"}'");

            var quietZoneSize = BarcodeProperties.GetQuietZoneSize(barcodeObject.BarcodeType, hriLocation, bar);

            var barcodeRenderer = BarcodeLibraryRenderer.GetRenderer(m_barcodeModel, bwRatio, height, quietZoneSize, fixedWidthBar);

            var textRenderer = new TextRenderer(maskString, hriFont, hriLocation, hriX, fontSize);

            // The size comes back in pixels. For example, 192 by 96 becomes 2 by 1 entity units
            // below.
            var size = BarcodeLibraryRenderer.MeasureSize(m_barcodeModel, barcodeRenderer, textRenderer);

            var bounds = new RectangleF(0, 0, size.Width / _wpfDpi, size.Height / _wpfDpi);
            return bounds;
        }

        /// <summary>
        /// Reports validity in a status object instead of throwing for bad data. It uses
        /// HumanReadableLocation as set, not the filtered one, and it never touches the cached
        /// model.
        /// </summary>
        public virtual BarcodeStatus IsBarcodeValid(EntityBase labelEntity)
        {
            var barcodeStatus = new BarcodeStatus();

            var barcodeObject = (BarcodeEntity)labelEntity;

            var checkDigitAlgorithm = barcodeObject.CheckDigitAlgorithm;

            var hriLocation = barcodeObject.HumanReadableLocation;
            var data = barcodeObject.Value;

            var maskString = barcodeObject.Template;
            if ("".Equals(maskString))
                maskString = BarcodeProperties.GetDefaultMask(barcodeObject.BarcodeType, hriLocation, data);

            string barcodeValue = string.Empty;
            try
            {
                barcodeValue = BarcodeProperties.AdjustData(barcodeObject.BarcodeType, checkDigitAlgorithm, data, ref maskString);
                barcodeValue = GetPrefixedBarcodeValueForEncoding(barcodeObject, barcodeValue);
            }
            catch (Exception ex)
            {
                // After an exception, barcodeValue stays empty for the IsValid check below.
                barcodeStatus.SetException(ex);
                barcodeStatus.SetIsValidBarcode(false);
            }

            // This check sets the returned flag in both branches. On failure it also clears any
            // exception stored above.
            if (!BarcodeEncoder.IsValid(barcodeObject.BarcodeType, barcodeValue))
            {
                barcodeStatus.SetException(null);
                barcodeStatus.SetIsValidBarcode(false);
            }
            else
            {
                barcodeStatus.SetIsValidBarcode(true);
            }

            return barcodeStatus;
        }

        /// <summary>
        /// Encodes the prefixed value into m_barcodeModel unless the cache key matches. When the
        /// encoder fails, the model is cleared and the error is thrown again with the value and
        /// type in the message. The key fields keep their old values, and because the model is now
        /// null, the next call encodes again.
        /// </summary>
        public void UpdateBarcodeModel(BarcodeEntity barcodeObject)
        {
            var maskString = barcodeObject.Template;
            var checkDigitAlgorithm = barcodeObject.CheckDigitAlgorithm;

            if ("".Equals(maskString))
                maskString = BarcodeProperties.GetDefaultMask(barcodeObject.BarcodeType, barcodeObject.HumanReadableLocation, barcodeObject.Value);

            var barcodeValue = BarcodeProperties.AdjustData(barcodeObject.BarcodeType, checkDigitAlgorithm, barcodeObject.Value, ref maskString);
            barcodeValue = GetPrefixedBarcodeValueForEncoding(barcodeObject, barcodeValue);

            // Options such as PDF417 rows or QR error correction reach the key through the prefix
            // in barcodeValue, so changing them also misses the cache.
            if (m_barcodeModel != null &&
                _lastValue == barcodeValue &&
                _lastCheckDigitAlgorithm == checkDigitAlgorithm &&
                _lastBarcodeType == barcodeObject.BarcodeType &&
                _lastDensity == barcodeObject.Density)
            {
                return;
            }

            try
            {
                var encoder = BarcodeEncoder.GetEncoder(barcodeObject.BarcodeType);
                encoder.SetDensity(barcodeObject.Density);
                // The encoder gets the entity's check digit algorithm again, together with the
                // value AdjustData already prepared for it.
                m_barcodeModel = encoder.Encode(barcodeValue, barcodeObject.CheckDigitAlgorithm);

                _lastValue = barcodeValue;
                _lastCheckDigitAlgorithm = checkDigitAlgorithm;
                _lastBarcodeType = barcodeObject.BarcodeType;
                _lastDensity = barcodeObject.Density;
            }
            catch (Exception ex)
            {
                m_barcodeModel = null;

                var strMsgEx = $"Invalid data (\"{barcodeValue}\") for barcode type of {barcodeObject.BarcodeType}";
                throw new Exception(strMsgEx, ex);
            }
        }

        /// <summary>
        /// Puts type-specific options in front of the value as space-separated words inside braces.
        /// Other types, and QR at level M, get the value back unchanged. Example: Interleaved 2 of
        /// 5 with a bearer box and value 1234 gives {BOX}1234.
        /// </summary>
        public virtual string GetPrefixedBarcodeValueForEncoding(BarcodeEntity barcodeObject, string barcodeValue)
        {
            var retVal = barcodeValue;

            var rows = barcodeObject.Rows;
            var columns = barcodeObject.Columns;
            var truncated = barcodeObject.Truncated;

            var prefix = string.Empty;
            if (barcodeObject.BarcodeType == BarcodeType.PDF417)
            {
                var security = barcodeObject.PdfSecurity;
                // A zero column count or row count adds no word. The ECC word is always added, so
                // a PDF417 value always gets a prefix.
                if (columns != 0)
                    prefix = AddPrefix(prefix, $"ROWLEN={columns}");
                prefix = AddPrefix(prefix, $"ECC{security}");
                if (truncated)
                    prefix = AddPrefix(prefix, "TRUNCATED");
                if (rows != 0)
                    prefix = AddPrefix(prefix, $"ROWCOUNT={rows}");
            }
            else if (barcodeObject.BarcodeType == BarcodeType.Interleaved2of5)
            {
                if( barcodeObject.IsBearerBox)
                { 
                    prefix = AddPrefix(prefix, "BOX"); 
                }
                else 
                { 
                    prefix = AddPrefix(prefix, "BARS"); 
                }
            }
            else if (barcodeObject.BarcodeType == BarcodeType.DataMatrix || barcodeObject.BarcodeType == BarcodeType.GS1DataMatrix)
            {
                var ecc = barcodeObject.DmxErrorCorrection;
                // ECC200 adds no word, and neither does any value the switch doesn't list. The
                // shape name is added in every case, so Data Matrix values always get a prefix.
                if (ecc != DmxErrorCorrection.ECC200)
                {
                    switch (ecc)
                    {
                        case DmxErrorCorrection.ECC000: prefix = AddPrefix(prefix, "ECC000"); break;
                        case DmxErrorCorrection.ECC050: prefix = AddPrefix(prefix, "ECC050"); break;
                        case DmxErrorCorrection.ECC080: prefix = AddPrefix(prefix, "ECC080"); break;
                        case DmxErrorCorrection.ECC100: prefix = AddPrefix(prefix, "ECC100"); break;
                        case DmxErrorCorrection.ECC140: prefix = AddPrefix(prefix, "ECC140"); break;
                    }
                }

                var shape = barcodeObject.DmxShape;
                prefix = AddPrefix(prefix, shape.ToString());
            }
            else if (barcodeObject.BarcodeType == BarcodeType.QR)
            {
                var qrErr = barcodeObject.QRErrorCorrection;
                // Level M adds nothing. Any other level adds its enum name as the word.
                if (qrErr != QRErrorCorrection.M)
                    prefix = AddPrefix(prefix, qrErr.ToString());
            }

            if (prefix != string.Empty)
            {
                retVal = "{" + prefix + "}" + retVal;
            }
            return retVal;
        }

        public bool ValidateInput(BarcodeType barcodeType, string input)
        {
            return InputValidator.IsValid(barcodeType, input);
        }

        /// <summary>
        /// Appends a word, with a space only when the string so far isn't empty. An empty string
        /// plus BOX gives BOX; ROWLEN=5 plus TRUNCATED gives ROWLEN=5 TRUNCATED.
        /// </summary>
        public string AddPrefix(string dataString, string stringToAdd)
        {
            var retVal = dataString;
            if( retVal != string.Empty)
            {
                retVal += " ";
            }
            return retVal + stringToAdd;
        }

        /// <summary>Types drawn without human readable text (BarcodeTypesInfo: QR, Data Matrix) are laid out without it.</summary>
        private static PositionPoint HumanReadableLocationToDraw(BarcodeEntity barcodeObject)
            => barcodeObject.BarcodeType.IsRenderHumanReadableText() ? barcodeObject.HumanReadableLocation : PositionPoint.None;

        /// <summary>
        /// For UPC-A and UPC-E the size is shrunk until the text parts fit the gaps the bar
        /// renderer leaves; every other type keeps the entity's font size.
        /// </summary>
        private double AdjustFontSize(BarcodeEntity barcodeObject)
        {
            if (barcodeObject.BarcodeType == BarcodeType.UPCA || barcodeObject.BarcodeType == BarcodeType.UPCE)
            {
                return AdjustFontSizeForUPC(barcodeObject);
            }
            else return barcodeObject.Font.Size;
        }

        /// <summary>
        /// Builds a one-paragraph rich text entity so a renderer from RendererFactory can measure
        /// it. It expects a new document to have a first paragraph and a first run once Text is
        /// set.
        /// </summary>
        public RichTextEntity CreateRichTextParagraph(string text, UdfFont font)
        {
            var entity = new RichTextEntity { Value = new RichTextDocument() }; 
            entity.Value.Text = text;
            entity.Value.Paragraphs[0].Runs[0].Font = font;
            return entity;
        }

        /// <summary>
        /// Starts at the entity's font size. For each text part that has a nonzero gap, it steps
        /// the size down until that part fits. The size only shrinks and carries over from part to
        /// part, so the result fits the tightest gap. If the renderer can't be built or has no text
        /// spaces, the start size comes back. It reads the cached model, which Render and
        /// CalculateBounds update before calling it.
        /// </summary>
        private double AdjustFontSizeForUPC(BarcodeEntity barcodeObject)
        {
            var start = barcodeObject.Font.Size;
            var barCodeModel = m_barcodeModel;
            var hriLocation = barcodeObject.HumanReadableLocation;
            var maskString = barcodeObject.Template;
            if (maskString == string.Empty) maskString = BarcodeProperties.GetDefaultMask(barcodeObject.BarcodeType, hriLocation, barcodeObject.Value);
            // If the type has no default mask either, the mask is taken from the encoded model.
            if (maskString == string.Empty) maskString = BarcodeLibraryRenderer.GetDefaultMask(barCodeModel);

            var bar = barcodeObject.Density * _wpfDpi;
            var fixedWidthBar = barcodeObject.Ratio * bar;
            // Zero height goes to both the bar renderer and the text renderer, because only the
            // horizontal gaps are used here.
            var height = 0;

            var quietZoneSize = BarcodeProperties.GetQuietZoneSize(barcodeObject.BarcodeType, hriLocation, barcodeObject.Density);
            ISupportSpaceForText renderer;
            try
            {
                renderer = BarcodeLibraryRenderer.GetRenderer(m_barcodeModel, bar, height, quietZoneSize, fixedWidthBar) as ISupportSpaceForText;
                if (renderer == null)
                {
                    return start;
                }
            }
            catch (Exception)
            {
                return start;
            }

            var tr = new TextRenderer(maskString, barcodeObject.Font, hriLocation, height, start);

            var spaces = renderer.MeasureSpaceForText(barCodeModel, tr.TextOffset, height, tr.TextPosition);

            var splittedText = tr.MaskAndSplitText(barCodeModel.HumanReadableText, barCodeModel.CheckDigit);

            var hriFont = (UdfFont)barcodeObject.Font.Clone();

            var textEntity = CreateRichTextParagraph(splittedText[0], hriFont);

            var textRenderer = RendererFactory.GetRenderer(textEntity.TypeId);

            // Parts and gaps are paired by index, and extra entries on either side are ignored.
            for (int i = 0; i < Math.Min(splittedText.Length, spaces.Length); i++)
            {
                if (spaces[i].Width == 0)
                    continue;

                textEntity.Value.Paragraphs[0].Text = splittedText[i];
                // Setting the text gives the run a copy of the font, so the run is pointed at
                // hriFont again for each step below to measure the smaller size.
                textEntity.Value.Paragraphs[0].Runs[0].Font = hriFont;

                var size = textRenderer.Measure(textEntity);

                // Steps down by 2/3 point per try. It stops before the size would reach zero.
                while (size.Width > spaces[i].Width && hriFont.Size - 2.0 / 3.0 > 0)
                {
                    hriFont.Size -= 2.0 / 3.0;
                    size = textRenderer.Measure(textEntity);
                }
            }
            // Example: a 10-point start that only fits at 8 goes through 9.33 and 8.67, then
            // returns 8, give or take floating-point rounding.
            return hriFont.Size;
        }
    }
}
