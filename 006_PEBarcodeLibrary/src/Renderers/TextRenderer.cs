/*
 * Builds, measures and draws the human-readable text under or beside a barcode. A text mask
 * decides the output: any-character markers take the next input character, check-digit markers
 * take the check digit, and other mask characters are copied literally, either as one string or
 * split into fields at the mask separator. Drawing aligns the masked text horizontally inside a
 * given rectangle according to TextPosition and hands it, wrapped in a rich text entity with a
 * clone of TextFont, to a renderer fetched from RendererFactory by a fixed id. Measuring goes
 * through the same factory renderer, so measured and drawn sizes come from one source.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using PE.BarcodeLibrary.Encoders.Barcodemodel;
using PE.Renderers;
using CymeNia.UDF;
using Sharpen;

namespace PE.BarcodeLibrary.Renderers;

public class TextRenderer
{
    public UdfFont TextFont { get; set; }
    public PositionPoint TextPosition { get; set; }
    public double TextOffset { get; set; }
    public double FontSize { get; set; }
    public string TextMask { get; set; }

    /// <summary>
    /// Drawing divides the pixel origin by this to set the entity Position and multiplies it back
    /// for the PositionOffset.
    /// </summary>
    private const int _wpfDpi = 96;

    public TextRenderer(string textMask, UdfFont textFont, PositionPoint textPosition, double textOffset,
        double fontSize)
    {
        TextFont = textFont;
        TextPosition = textPosition;
        TextOffset = textOffset;
        FontSize = fontSize;
        TextMask = textMask;
    }

    /// <summary>
    /// measure the text which will be rendered by this text render based on properties TextFont and TextMask
    /// </summary>
    /// <param name="barcodeModel"></param>
    /// <returns></returns>
    public SizeF MeasureSize(BarcodeModel barcodeModel)
    {
        // Masks with an empty check digit, so check-digit markers are measured as the empty-mask
        // character.
        var text = MaskText(barcodeModel.GetHumanReadableText(), string.Empty);

        // check if the text is empty
        if (string.Empty.Equals(text))
        {
            // An empty result is replaced by a single space so the measurement is taken on one
            // character rather than an empty string.
            text = " ";
        }

        var measuredSize = MeasureTextSize(text);

        return new SizeF((float)measuredSize.Width, (float)measuredSize.Height);
    }

    public string MaskText(string text, string checkDigit)
    {
        // An empty mask returns the text unchanged.
        if ("".Equals(TextMask))
        {
            return text;
        }

        var maskedText = new StringBuilder();

        bool multipleCheckDigit = false;
        int checkDigitCount = 0;

        // dermine wheter there is a multiple check digit
        foreach (var maskChar in TextMask)
        {
            if (maskChar.ToString().Equals(TextMaskCollection.MASK_CHECK_DIGIT))
            {
                checkDigitCount++;
            }

            if (checkDigitCount > 1)
            {
                multipleCheckDigit = true;
                break;
            }
        }

        // Reused as the index of the next check-digit character to emit.
        checkDigitCount = 0;

        int j = 0;

        // apply masking
        for (int i = 0; (i < TextMask.Length); i++)
        {
            if (TextMask[i].ToString().Equals(TextMaskCollection.MASK_ANY_CHAR))
            {
                // Each any-character marker consumes one input character in order; when the text
                // runs out the empty-mask character is emitted, and text beyond the last marker is
                // dropped, so three markers with text "12345" yield "123".
                if (j < text.Length)
                {
                    maskedText.Append(text[j]);
                    j++;
                }
                else
                {
                    maskedText.Append(TextMaskCollection.MASK_EMPTY_CHAR);
                }
            }
            else
            {
                if (TextMask[i].ToString().Equals(TextMaskCollection.MASK_CHECK_DIGIT))
                {
                    if (checkDigit == string.Empty)
                    {
                        maskedText.Append(TextMaskCollection.MASK_EMPTY_CHAR);
                    }
                    else
                    {
                        // With several markers, each takes the next check-digit character and,
                        // once they run out, the last one is repeated; with a single marker the
                        // whole check digit is inserted there.
                        if (multipleCheckDigit)
                        {
                            if (checkDigit.Length > checkDigitCount)
                            {
                                maskedText.Append(checkDigit[checkDigitCount++]);
                            }
                            else
                            {
                                maskedText.Append(checkDigit[checkDigit.Length - 1]);
                            }
                        }
                        else
                        {
                            maskedText.Append(checkDigit);
                        }
                    }
                }
                else
                {
                    maskedText.Append(TextMask[i]);
                }
            }
        }

        return maskedText.ToString();
    }

    /// <summary>
    /// draw unsplitted text aligned according to the TextPosition.
    /// draw masked text. 
    /// </summary>
    /// <param name="drawingContext"></param>
    /// <param name="brush"></param>
    /// <param name="pen"></param>
    /// <param name="text"></param>
    /// <param name="checkDigit"></param>
    /// <param name="availableSpace"></param>
    public void DrawText(DrawingContext drawingContext, Brush brush, Pen pen,
        string text, string checkDigit, RectangleF availableSpace)
    {
        var maskedText = MaskText(text, checkDigit);

        DrawMaskedText(drawingContext, brush, pen, maskedText, availableSpace);
    }

    /// <summary>
    /// mask and draw the splitted text. such as EAN. Each part of the text is
    /// rendered independently in its own available space.
    /// </summary>
    /// <param name="drawingContext"></param>
    /// <param name="brush"></param>
    /// <param name="pen"></param>
    /// <param name="text"></param>
    /// <param name="checkDigit"></param>
    /// <param name="availableSpace"></param>
    public void DrawSplittedText(DrawingContext drawingContext, Brush brush, Pen pen,
        string text, string checkDigit, RectangleF[] availableSpace)
    {
        // Each masked field is drawn into the rectangle at the same index; extra fields or
        // rectangles are ignored and empty fields are skipped.
        var maskedTexts = MaskAndSplitText(text, checkDigit);

        for (int i = 0; (i < Math.Min(maskedTexts.Length, availableSpace.Length)); i++)
        {

            if (!string.IsNullOrEmpty(maskedTexts[i]))
                DrawMaskedText(drawingContext, brush, pen, maskedTexts[i], availableSpace[i]);
        }
    }

    /// <summary>
    /// draw masked text. drawing origin will be calculated according
    /// to the TextPosition.
    /// </summary>
    /// <param name="drawingContext"></param>
    /// <param name="brush"></param>
    /// <param name="pen"></param>
    /// <param name="text"></param>
    /// <param name="availableSpace"></param>
    public void DrawMaskedText(DrawingContext drawingContext, Brush brush, Pen pen,
        string text, RectangleF availableSpace)
    {
        // The measured width drives the alignment below; height is not used for the vertical
        // position, which is always the space's top.
        var measuredTextSize = MeasureTextSize(text);

        PointF drawingOrigin = new PointF();

        // A position not listed here leaves X at 0, whatever the space's left edge.
        switch (TextPosition)
        {
            case PositionPoint.TopMiddle:
            case PositionPoint.BottomMiddle:
            case PositionPoint.Center:
            case PositionPoint.MiddleLeft:
            case PositionPoint.AutoText:
            case PositionPoint.AutoTextTop:
                // Centred positions split the leftover width evenly; for a space at left 10 and
                // width 100 with text 40 wide, X is 10 + 30 = 40.
                drawingOrigin.X = (float)(availableSpace.Left + ((availableSpace.Width - measuredTextSize.Width) / 2.0));
                break;
            case PositionPoint.TopRight:
            case PositionPoint.BottomRight:
            case PositionPoint.None:
                // Right-aligned positions put the text's right edge on the space's right edge.
                drawingOrigin.X = (float)(availableSpace.Left + availableSpace.Width - measuredTextSize.Width);
                break;
            case PositionPoint.TopLeft:
            case PositionPoint.BottomLeft:
                drawingOrigin.X = availableSpace.Left;
                break;
        }

        var richTextEntity = CreateRichTextEntity(text);
        // Only a solid brush passes its colour to the text; other brush types leave the entity's
        // default colour.
        if (brush is SolidColorBrush brsh) richTextEntity.ForeColor = brsh.Color;
        var renderer = RendererFactory.GetRenderer(new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"));
        // MeasureTextSize always returns a rectangle at the origin, so subtracting Left leaves X
        // unchanged; the division by _wpfDpi is undone when the offset is built, so the
        // PositionOffset equals the pixel origin computed above.
        richTextEntity.Position =
                new PointF((float)((drawingOrigin.X - measuredTextSize.Left) / _wpfDpi),
                (float)(availableSpace.Top / _wpfDpi));

        renderer.Render(drawingContext, richTextEntity, DrawMode.Design, new RenderOverride()
        {
            PositionOffset =
            new PointF(richTextEntity.Position.X * _wpfDpi, richTextEntity.Position.Y * _wpfDpi)
        });
    }

    public string[] MaskAndSplitText(string text, string checkDigit)
    {
        // Fields are split on the first character of the separator constant, keeping empty fields
        // so their positions still line up with the available spaces.
        string[] maskedFields = TextMask.Split(TextMaskCollection.MASK_SEPARATOR[0], StringSplitOptions.None);
        IList<string> maskedTexts = new AList<string>(maskedFields.Length);

        string[] textFields;

        // j runs across all fields, so the text flows continuously from one field into the next;
        // it advances even when padding with the empty-mask character.
        for (int i = 0, j = 0; i < maskedFields.Length; i++)
        {
            var maskedText = new StringBuilder();
            var maskedField = maskedFields[i];

            for (int k = 0; k < maskedField.Length; k++)
            {
                var maskChar = maskedField[k];

                if (maskChar.ToString().Equals(TextMaskCollection.MASK_ANY_CHAR))
                {
                    if (j < text.Length)
                    {
                        maskedText.Append(text[j]);
                    }
                    else
                    {
                        maskedText.Append(TextMaskCollection.MASK_EMPTY_CHAR);
                    }
                    j++;
                }
                else
                {
                    if (maskChar.ToString().Equals(TextMaskCollection.MASK_CHECK_DIGIT))
                    {
                        // Unlike MaskText, every check-digit marker here receives the whole check
                        // digit.
                        maskedText.Append(checkDigit);
                    }
                    else
                    {
                        maskedText.Append(maskChar);
                    }
                }
            }

            maskedTexts.AddItem(maskedText.ToString());
        }

        textFields = new string[maskedTexts.Count];
        maskedTexts.ToArray(textFields);

        return textFields;
    }

    /// <summary>
    /// calculate the height of the masked human readable text of the barcode
    /// as it will be rendered with the current TextFont.
    /// </summary>
    /// <param name="barcodeModel"></param>
    /// <returns></returns>
    public double MeasureHeight(BarcodeModel barcodeModel)
    {
        // Uses the same masking and space substitution as MeasureSize so both agree on height.
        string text = MaskText(barcodeModel.GetHumanReadableText(), string.Empty);

        // check if the text is empty
        if (string.Empty.Equals(text))
        {
            text = " ";
        }

        var measuredSize = MeasureTextSize(text);

        return measuredSize.Height;
    }

    private RectangleF MeasureTextSize(string text)
    {
        var richTextEntity = CreateRichTextEntity(text);
        // Fetches the same renderer by the same fixed id that DrawMaskedText uses, keeping
        // measurement consistent with drawing.
        var renderer = RendererFactory.GetRenderer(new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"));

        var measuredSize = renderer.Measure(richTextEntity);

        return new RectangleF(new PointF(0, 0), measuredSize);
    }


    private RichTextEntity CreateRichTextEntity(string text)
    {
        // The entity gets a Clone() of TextFont instead of TextFont itself; the text is always
        // left-aligned because horizontal placement is computed by DrawMaskedText.
        var richText = new RichTextDocument
        {
            Font = (UdfFont)TextFont.Clone(),
            Text = text,
            TextAlignment = PE.UDF.Enumerations.TextAlignment.Left
        };
        return new RichTextEntity()
        {
            Value = richText
        };
    }
}
