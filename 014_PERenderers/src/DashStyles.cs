namespace PE.Renderers
{
	/// <summary>
	///     Standard <seealso cref="DashStyle"/> of lines.
	/// </summary>
	public static class DashStyles
	{
		#region Public Properties

		/// <summary>
		///     Get the solid dash style.
		/// </summary>
		public static DashStyle Solid
		{
			// The shared style is created lazily and is not synchronized, so concurrent first
			// access may create more than one instance. Because the instance is shared, changing
			// its Dashes list affects every user.
			get
			{
				// With Dashes left null, the style is meant to draw a solid line.
				return _solid ?? (_solid = new DashStyle());
			}
		}

		/// <summary>
		///     Get the dash dash style.
		/// </summary>
		public static DashStyle Dash
		{
			get
			{
				return _dash ?? (_dash = new DashStyle(new double[] { 2, 2 }));
			}
		}

		/// <summary>
		///     Get the dot dash style.
		/// </summary>
		public static DashStyle Dot
		{
			get
			{
				// Zero-length dashes separated by gaps of 2 produce dots when the pen has round or
				// square caps.
				return _dot ?? (_dot = new DashStyle(new double[] { 0, 2 }));
			}
		}

		/// <summary>
		///     Get the dot dash style.
		/// </summary>
		public static DashStyle ELMLiteDot
		{
			get
			{
				return _elmLiteDot ?? (_elmLiteDot = new DashStyle(new double[] { 2, 8 }));
			}
		}

		/// <summary>
		///     Get the thin dash style.
		/// </summary>
		public static DashStyle ThinDash
		{
			get
			{
				return _thinDash ?? (_thinDash = new DashStyle(new double[] { 16, 8 }));
			}
		}

		/// <summary>
		///     Get the thick dash style.
		/// </summary>
		public static DashStyle ThickDash
		{
			get
			{
				return _thickDash ?? (_thickDash = new DashStyle(new double[] { 4, 4 }));
			}
		}

		#endregion

		#region Private Fields

		/// <summary>
		///     The internal cache of the solid dash style object.
		/// </summary>
		private static DashStyle _solid;

		/// <summary>
		///     The internal cache of the dash dash style object.
		/// </summary>
		private static DashStyle _dash;

		/// <summary>
		///     The internal cache of the dot dash style object.
		/// </summary>
		private static DashStyle _dot;

		private static DashStyle _elmLiteDot;

		private static DashStyle _thinDash;

		private static DashStyle _thickDash;

		#endregion
	}
}
