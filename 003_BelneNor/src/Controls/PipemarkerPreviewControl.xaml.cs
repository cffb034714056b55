/*
 * Configures the contained PipeView with a pipemarker's width, length and thumbnail source in
 * inches, then redraws it; UpdatePreview can be called again later to apply new dimensions and
 * refresh.
 */
namespace BelneNor.Controls;

public partial class PipemarkerPreviewControl : ArrowAndPipePreviewControlBase
{
    public PipemarkerPreviewControl(double pipeWidthInInches, double pipeLengthInInches, Guid pipeModelId, Func<Stream> getThumbnailFunc)
        : base(pipeModelId)
    {
        InitializeComponent();

        PipeView.PipeWidthInInches = pipeWidthInInches;
        PipeView.PipeLengthInInches = pipeLengthInInches;
        PipeView.GetThumbnailFunc = getThumbnailFunc;
        PipeView.IsDisplayingPipemarker = true;
        
        // Runs only after every PipeView setting above is assigned, so the first RefreshThumbnail
        // call sees them all.
        UpdatePreview(pipeWidthInInches, pipeLengthInInches);
        
        BindingContext = this;
    }

    public override void UpdatePreview(double pipeWidthInInches, double pipeLengthInInches)
    {
        //this refers to the preview control, CONTAINED BY the other control container
        PipeView.PipeWidthInInches = pipeWidthInInches;
        PipeView.PipeLengthInInches = pipeLengthInInches;
        PipeView.RefreshThumbnail();
    }

}
