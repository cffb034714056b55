/*
 * Supplies Android text formatters through a factory that returns a new DroidTextFormatter on each
 * Create call. Each formatter creates one DroidFormattedParagraphContext on its first format call
 * and reuses it for later paragraphs. Line queries read from that context.
 */
using System;
using PE.Droid.TextLayoutEngine;
using PE.Renderers;
using CymeNia.UDF;

namespace PE.Droid.TextLayoutEngine
{
    public class DroidTextFormatterFactory : ITextFormatterFactory
    {
        TextFormatter ITextFormatterFactory.Create()
        {
            return new DroidTextFormatter();
        }
    }

    public class DroidTextFormatter : PE.Renderers.TextFormatter
    {
        private DroidFormattedParagraphContext _formattedParagraphContext;

        /// <summary>
        /// The base class is disposed first. The context is then disposed and nulled, even if its
        /// Dispose throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if(_formattedParagraphContext != null)
            {
                try
                {
                    _formattedParagraphContext.Dispose();
                }
                finally
                {
                    _formattedParagraphContext = null;
                }
            }
        }

        public override int GetNumberOfLines()
        {
            // Before any paragraph is formatted, or after Dispose, there is no context, so line
            // queries throw.
            if (_formattedParagraphContext == null)
            {
                throw new InvalidOperationException();
            }

            return _formattedParagraphContext.GetLineCount();
        }

        public override TextLine GetLine(int index)
        {
            if (_formattedParagraphContext == null)
            {
                throw new InvalidOperationException();
            }

            return _formattedParagraphContext.GetLine(index);
        }

        protected override void DoFormatRichTextParagraph(RichTextParagraph richTextParagraph, double width, PE.UDF.Enumerations.TextWrapping wrapping, PE.UDF.Enumerations.TextAlignment alignment)
        {
            // The context is created lazily and kept, so each later call lays out the new
            // paragraph in the same context.
            if(_formattedParagraphContext == null)
            {
                _formattedParagraphContext = new DroidFormattedParagraphContext();
            }

            _formattedParagraphContext.LayoutParagraph(richTextParagraph, (float)width, wrapping, alignment);
        }
    }
}
