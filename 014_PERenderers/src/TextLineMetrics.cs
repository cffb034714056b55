/*
 * Per-line layout sizes; CalculateLines fills Width, Height and BaseLine in inches, plus
 * HasCollapsed.
 */
namespace PE.Renderers
{
	public class TextLineMetrics
	{
		public double Width { get; set; }
		public double Height { get; set; }
		public double BaseLine { get; set; }
		public int Length { get; set; }
		public int Position { get; set; }

		public bool HasCollapsed { get; set; }
	}
}
