/*
 * Represents one laid-out line as a light handle that stores only a formatter, a line index and a
 * version. Each metric or action is forwarded to the formatter for that index. Every such access
 * first has the formatter verify the stored version and throws InvalidOperationException when it
 * is rejected. A line must therefore be read while its formatter still accepts that version.
 * HasCollapsed is fixed at creation and is not verified.
 */
using System;
using System.Drawing;

namespace PE.Renderers
{
	public class TextLine : IDisposable
	{
		#region Private members

		private Guid _version;
		private int _index;
		private IParagraphFormatter _formatter;
		private bool _hasCollapsed;

		#endregion

		#region Constructors

		public static TextLine Create(IParagraphFormatter formatter, int index, Guid version, bool hasCollapsed = false)
		{
			var textLine = new TextLine();

			textLine._version = version;
			textLine._index = index;
			textLine._formatter = formatter;
            textLine._hasCollapsed = hasCollapsed;

			return textLine;
		}

		#endregion

		#region Helpers

		private void Verify()
		{
			if (!_formatter.VerifyVersion(this._version))
			{
				throw new InvalidOperationException();
			}
		}
		#endregion

		#region Public methods

		public bool HasOverflowed
		{
			get
			{
				Verify();

				return _formatter.HasOverflowed(_index);
			}
		}

        public bool HasCollapsed
        {
            get
            {
                return _hasCollapsed;
            }
        }

		/// <summary>
		/// Returns a separate line from the formatter; callers in this code dispose both the
		/// original and the result.
		/// </summary>
		public TextLine Collapse()
		{
			Verify();

			return _formatter.CollapseLine(_index);
		}

		public double Start
		{
			get
			{
				Verify();

				return _formatter.TextStart(_index);
			}
		}

		public double Height
		{
			get
			{
				Verify();

				return _formatter.Height(_index);
			}
		}

		public double Width
		{
			get
			{
				Verify();

				// Also passes the collapsed flag stored at creation.
				return _formatter.Width(_index, _hasCollapsed);
			}
		}

		public double WidthIncludingTrailingWhitespace
		{
			get
			{
				Verify();

				return _formatter.WidthIncludingTrailingWhitespace(_index);
			}
		}

		public int Length
		{
			get
			{
				Verify();

				return _formatter.TextLength(_index);
			}
		}

		public double Baseline
		{
			get
			{
				Verify();

				return _formatter.Baseline(_index);
			}
		}

		public void Draw(DrawingContext drawingContext, PointF location)
		{
			Verify();

			// A collapsed line passes itself to the formatter; an uncollapsed one passes null.
			_formatter.Draw(_index, drawingContext, location, this.HasCollapsed ? this : null);
		}

		public float WhiteSpaceTop
		{
			get
			{
				Verify();

				return _formatter.WhiteSpaceTop(_index);
			}
		}

		public float WhiteSpaceBottom
		{
			get
			{
				Verify();

				return _formatter.WhiteSpaceBottom(_index);
			}
		}

		public float CollapsedWidth
		{
			get
			{
				Verify();

				return _formatter.CollapsedWidth(_index);
			}
		}

		#endregion
        public void Dispose()
        {
        }
    }
}
