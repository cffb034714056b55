/*
 * Base for paragraph layout engines. A caller formats one paragraph, then reads the line count and
 * the lines by index from the same object, so the formatter holds the last layout. Create resolves
 * ITextFormatterFactory from the DI container on first call, caches it statically, and returns
 * what the factory creates each time.
 */
using System;
using CymeNia.UDF;
using PE.UDF.Enumerations;
using static CymeNia.Common.DI;

namespace PE.Renderers
{
    public abstract class TextFormatter : IDisposable
    {
        private static ITextFormatterFactory _textFormatterFactory;

        public static TextFormatter Create()
        {
            if (_textFormatterFactory == null)
            {
                _textFormatterFactory = Container.GetInstance<ITextFormatterFactory>();
            }
            return _textFormatterFactory.Create();
        }
        
        #region Abstract Methods
        /// <summary>
        /// Subclasses implement the layout here; FormatRichTextParagraph forwards its arguments
        /// unchanged.
        /// </summary>
        protected abstract void DoFormatRichTextParagraph(RichTextParagraph richTextParagraph, double width, TextWrapping wrapping, TextAlignment alignment);
        public abstract int GetNumberOfLines();
        public abstract TextLine GetLine(int index);
        #endregion

        #region Non-Abstract Methods
        public void FormatRichTextParagraph(RichTextParagraph paragraph, double width, TextWrapping wrapping, TextAlignment alignment)
        {
            DoFormatRichTextParagraph(paragraph, width, wrapping, alignment);
        }
        #endregion

        // Track whether Dispose has been called.
		private bool disposed = false;

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Called with true from Dispose and with false from the finalizer; it suppresses
		/// finalization of this object.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			// Check to see if Dispose has already been called.
			if (!this.disposed)
			{
				GC.SuppressFinalize(this);
			}
		}

		#region IDisposable implementation
		~TextFormatter()
		{
			Dispose(false);
		}
		#endregion
	}
}
