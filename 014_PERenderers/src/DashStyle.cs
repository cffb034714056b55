using System.Collections.Generic;

namespace PE.Renderers
{
	/// <summary>
	///    Defines the pattern of dashes and gaps that is used to outline shapes.
	/// </summary>
	public class DashStyle
	{
		/// <summary>
		/// Determines properties needed for the render/print engines.
		/// </summary>
		public IList<double> Dashes {get;set;}


		/// <summary>
		///     Default constructor.
		/// </summary>
		public DashStyle()
		{
		}

		/// <summary>
		///     Constructor with an IEnumerable.
		/// </summary>
		/// <param name="dashes">Point across the dash style.</param>
		public DashStyle(IEnumerable<double> dashes)
		{
			// The input is copied into a new list, so later changes to the caller's sequence do
			// not affect this style; a null sequence throws.
			this.Dashes = new List<double>(dashes);
		}
	}
}
