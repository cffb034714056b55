using BelneNor.BaseClasses;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.ExtensionMethods;

namespace BelneNor.Controls;

/// <summary>
/// Control that can display a vertical ribbon of label previews.
/// </summary>
public partial class LabelRibbonViewVertical : LabelRibbonViewBase
{
  /// <summary>
  /// Initializes a new instance of the <see cref="LabelRibbonViewVertical"/> class.
  /// </summary>
  public LabelRibbonViewVertical()
  {
    InitializeComponent();

    // The XAML bindings for ShowAddButton and AddLabelTappedCommand resolve against this control
    // itself, not against a page view model.
    BindingContext = this;
    ScrlMain = ScrlMainVert;
    PagesControl = PagesControlVert;
    // Subscribe only after ScrlMain is assigned; each scroll realizes the previews that fall
    // inside the new visible window.
    ScrlMain.Scrolled += ScrlMain_Scrolled;
  }

  /// <summary>
  ///   Gets or sets the scroll view.
  /// </summary>
  public override ScrollView? ScrlMain { get; set; }

  /// <summary>
  ///   Gets or sets the control that holds all the labels.
  /// </summary>
  public override PageSelectControl? PagesControl { get; set; }

  /// <summary>
  ///   Initializes the label ribbon.
  /// </summary>
  public override void Initialize(EditorSurface editorSurfaceProperties)
  {
    PagesControl?.Initialize(editorSurfaceProperties);
    // Clearing the children forces every preview to be rebuilt by RealizeLabels rather than reused
    // from a previous surface.
    PagesControl?.Children.Clear();
    // The surface's label number is stored on the strip plus one, so surface label 0 is strip
    // label 1.
    if (PagesControl.CurrentSelectedLabelNumber != editorSurfaceProperties.CurrentSelectedLabelNumber + 1)
    {
      PagesControl.CurrentSelectedLabelNumber = editorSurfaceProperties.CurrentSelectedLabelNumber + 1;
    }

    PagesControl?.RealizeLabels(ScrlMain!.ScrollY, ScrlMain.Height);
  }

  /// <summary>
  /// Refreshes the items.
  /// </summary>
  public override void Refresh()
  {
    PagesControl?.Children.Clear();
    PagesControl?.RealizeLabels(ScrlMain!.ScrollY, ScrlMain.Height);
  }

  /// <summary>
  /// Refreshes the items in the specified label number.
  /// </summary>
  /// <param name="labelNumber">Number of the label to refresh.</param>
  public override void Refresh(int labelNumber)
  {
    PreviewLabelView? labelPreview = PagesControl?.Children.OfType<PreviewLabelView>().FirstOrDefault(labelPreview => labelPreview.LabelNumber == labelNumber);
    if (labelPreview != null)
    {
      // Removing only this preview lets RealizeLabels rebuild it if it is still inside the visible
      // window, while the other previews stay untouched.
      PagesControl?.Children.Remove(labelPreview);
    }

    PagesControl?.RealizeLabels(ScrlMain!.ScrollY, ScrlMain.Height);
  }

  /// <summary>
  /// Scrolls to the specified label.
  /// </summary>
  /// <param name="labelNumber">Number of label to scroll to.</param>
  /// <param name="animateScroll">An indication that the scroll should be animated.</param>
  public override async Task ScrollToChildLocation(int labelNumber, bool animateScroll = true)
  {
    if (PagesControl is { } control && control.Children.Count > 0)
    {
      double totalChildHeight = control.Measure(double.PositiveInfinity, double.PositiveInfinity).Height;
      // Scrolling happens only when the content is taller than the viewport; otherwise every label
      // is already visible.
      if (totalChildHeight > ScrlMain!.Height)
      {
        // A label number above the active region's label count is ignored instead of scrolled to.
        if (labelNumber <= control.EditorSurfaceProperties!.ActiveRegion!.LabelContents.Count)
        {
          double labelLocation = control.GetChildLocation(labelNumber);
          await ScrlMain.ScrollToAsync(0, labelLocation, animateScroll);
        }
      }
    }
  }

  /// <summary>
  /// Updates the scrollview.
  /// </summary>
  public void UpdateScrollView()
  {
    double parentHeight = 0;

    parentHeight = this.ParentOfType<BaseContentPage>()?.Height ?? 0;

    // The strip is given the page height minus 96, and iOS loses a further 24, so a 700-high page
    // gives 604, or 580 on iOS.
    ScrlMain!.HeightRequest = parentHeight - 96;

    if (DeviceInfo.Platform == DevicePlatform.iOS)
    {
      ScrlMain!.HeightRequest -= 24;
    }
  }

  /// <summary>
  /// Method that is called when the scroll view is scrolled.
  /// </summary>
  /// <param name="sender">Sender of the method.</param>
  /// <param name="e">Event argument.</param>
  protected override void ScrlMain_Scrolled(object? sender, ScrolledEventArgs e)
  {
    PagesControl!.RealizeLabels(ScrlMain!.ScrollY, ScrlMain.Height);
  }

  /// <summary>
  ///   Handles the OnParentSet by resizing
  /// </summary>
  protected override void OnParentSet()
  {
    base.OnParentSet();
    UpdateScrollView();
  }
}
