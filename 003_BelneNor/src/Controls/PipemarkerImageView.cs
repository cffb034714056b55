/*
 * Shows a pipemarker picture whose measured size follows the marker's width-to-length ratio, and
 * reloads that picture from a caller-supplied stream factory when its allocated size changes.
 * Measuring fits one side to the constraint and derives the other from the ratio. Allocation
 * triggers a refresh only for a new positive size. GetThumbnailFunc must be set before the first
 * such allocation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.Graphics;

namespace BelneNor.Controls
{
	public class PipemarkerImageView : Image, IView
	{
		public bool IsDisplayingPipemarker { get; set; } = true;

		public double PipeWidthInInches { get; set; }

		public double PipeLengthInInches { get; set; }

		public Func<Stream> GetThumbnailFunc { get; set; }

		public PipemarkerImageView()
		{
			Margin = new Thickness(0);
			Aspect = Aspect.AspectFit;
		}

		public void RefreshThumbnail()
		{
			// Each call assigns a new source so the image reloads; GetThumbnailFunc runs when the
			// stream is requested, and the cancellation token is ignored.
			Source = new StreamImageSource { Stream = (CancellationToken cancel) => Task.FromResult(GetThumbnailFunc()) };
		}

		#region Overrides

		/// <summary>
		/// Starts at zero, so the first positive allocation always refreshes.
		/// </summary>
		private Size _lastRequestedSize = Size.Zero;

		Size IView.Measure(double widthConstraint, double heightConstraint)
		{
			DesiredSize = MeasureOverride(widthConstraint, heightConstraint);

			var widthByHeightRatio = PipeWidthInInches / PipeLengthInInches;
			var heightByWidthRatio = 1 / widthByHeightRatio;
			var _ = OnMeasure(widthConstraint, heightConstraint);

			// With no bound on either side the base measurement is returned unchanged.
			if (double.IsPositiveInfinity(widthConstraint) && double.IsPositiveInfinity(heightConstraint))
			{
				return _;
			}

			if ((IsDisplayingPipemarker && !double.IsPositiveInfinity(widthConstraint)) || double.IsPositiveInfinity(heightConstraint))
			{
				// Markers, and views given an unbounded height, fill the available width and take
				// their height from the ratio, e.g. 300 wide with a 2 by 8 inch marker gives 300 by 75.
				var suitableDesiredSize = new Size(widthConstraint, widthConstraint * widthByHeightRatio);
				DesiredSize = suitableDesiredSize;
				return new SizeRequest(suitableDesiredSize);
			}
			else
			{
				// Height-bound case: 200 high with a 2 by 8 inch marker gives a ratio of 4, so 800
				// by 200.
				var suitableDesiredSize = new Size(heightConstraint * heightByWidthRatio, heightConstraint);
				DesiredSize = suitableDesiredSize;
				return new SizeRequest(suitableDesiredSize);
			}
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			if (width <= 0 || height <= 0)
			{
				return;
			}

			// Repeated layout passes at the same size skip the reload.
			if (_lastRequestedSize.Width == width && _lastRequestedSize.Height == height)
			{
				return;
			}

			RefreshThumbnail();
			_lastRequestedSize = new Size(width, height);
		}
		#endregion
	}
}
