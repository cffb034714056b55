/*
 * Sets up an arrow-tape preview from pipe dimensions: the constructor gives the ArrowTapeView its
 * size, a thumbnail stream factory and no pipe marker, then draws it through UpdatePreview, which
 * later calls reuse to resize and redraw.
 */
using System;
using System.IO;

namespace BelneNor.Controls;

public partial class ArrowTapePreviewControl : ArrowAndPipePreviewControlBase
{
   public ArrowTapePreviewControl(double previewScale, double pipeWidthInInches, double pipeLengthInInches, Guid pipeModelId, Func<Stream> getThumbnailFunc) : base(pipeModelId)
   {
      InitializeComponent();
      IsClippedToBounds = true;

      ArrowTapeView.PipeWidthInInches = pipeWidthInInches;
      ArrowTapeView.PipeLengthInInches = pipeLengthInInches;
      ArrowTapeView.GetThumbnailFunc = getThumbnailFunc;
      ArrowTapeView.IsDisplayingPipemarker = false;

      // Runs only after GetThumbnailFunc is assigned, so the first refresh has its stream source.
      UpdatePreview(pipeWidthInInches, pipeLengthInInches);

      BindingContext = this;
   }

   public override void UpdatePreview(double pipeWidthInInches, double pipeLengthInInches)
   {
      ArrowTapeView.PipeWidthInInches = pipeWidthInInches;
      ArrowTapeView.PipeLengthInInches = pipeLengthInInches;
      // Refreshes after both dimensions are set, so the thumbnail uses the new size.
      ArrowTapeView.RefreshThumbnail();
   }
}
