/*
 * Shows label previews in a horizontally scrolling ribbon. The constructor points the base class's
 * ScrlMain and PagesControl at the horizontal XAML controls and subscribes to scrolling.
 * Initialize, both Refresh overloads and every scroll event pass the current horizontal offset and
 * viewport width to RealizeLabels. The Refresh overloads first remove all previews or one preview,
 * so RealizeLabels can rebuild them. The scroll width is set from the main display once the
 * control gets a parent.
 */
using System;
using BelneNor.Converters;
using PE.LabelEditor.Mobile;
using System.Linq;
using System.Threading.Tasks;
using BelneNor.Services;
using DisplayInfo = Microsoft.Maui.Devices.DisplayInfo;
using DeviceDisplay = Microsoft.Maui.Devices.DeviceDisplay;
using ScrolledEventArgs = Microsoft.Maui.Controls.ScrolledEventArgs;
using Image = Microsoft.Maui.Controls.Image;

namespace BelneNor.Controls
{
    public partial class LabelRibbonViewHorizontal : LabelRibbonViewBase
    {
        public override ScrollView ScrlMain { get; set; }
        public override PageSelectControl PagesControl { get; set; }

        public LabelRibbonViewHorizontal()
        {
            InitializeComponent();
            BindingContext = this;
            ScrlMain = ScrlMainHoriz;
            PagesControl = PagesControlHoriz;
            ScrlMain.Scrolled += ScrlMain_Scrolled;
        }

        public override void Initialize(EditorSurface editorSurfaceProperties)
        {
            PagesControl.Initialize(editorSurfaceProperties);
            // Clears previews after Initialize, so RealizeLabels starts from an empty ribbon.
            PagesControl.Children.Clear();
            // PagesControl's selected number is the editor's number plus one, so editor label 0
            // becomes 1. It is assigned only when the two differ.
            if (PagesControl.CurrentSelectedLabelNumber !=
                editorSurfaceProperties.CurrentSelectedLabelNumber + 1)
                PagesControl.CurrentSelectedLabelNumber = editorSurfaceProperties.CurrentSelectedLabelNumber + 1;
            PagesControl.RealizeLabels(ScrlMain.ScrollX, ScrlMain.Width);
        }

        public override void Refresh()
        {
            PagesControl.Children.Clear();
            PagesControl.RealizeLabels(ScrlMain.ScrollX, ScrlMain.Width);
        }

        public override void Refresh(int labelNumber)
        {
            var currentLabel = PagesControl.Children.OfType<PreviewLabelView>()
                .FirstOrDefault(labelPreview => labelPreview.LabelNumber == labelNumber);
            if (currentLabel != null) PagesControl.Children.Remove(currentLabel);
            PagesControl.RealizeLabels(ScrlMain.ScrollX, ScrlMain.Width);
        }

        public override async Task ScrollToChildLocation(int labelNumber, bool animateScroll = true)
        {
            // Scrolls only if previews exist, the measured content is wider than the viewport, and
            // labelNumber does not exceed the active region's label count.
            if (PagesControl.Children.Count > 0)
                if (PagesControl.Measure(double.PositiveInfinity, double.PositiveInfinity).Width >
                    ScrlMain.Width &&
                    labelNumber <= PagesControl.EditorSurfaceProperties.ActiveRegion.LabelContents.Count)
                {
                    var childLocation = PagesControl.GetChildLocation(labelNumber);
                    // Scrolls horizontally only; the vertical offset stays at 0.
                    await ScrlMain.ScrollToAsync(childLocation, 0, animateScroll);
                }
        }

        public void UpdateScrollView()
        {
            var mainDisplayInfo = DeviceDisplay.Current.MainDisplayInfo;

            // Converts pixels to device-independent units and leaves a 48-unit margin. For
            // example, 1080 pixels at density 2.5 gives 432, minus 48 is 384.
            ScrlMain.WidthRequest = mainDisplayInfo.Width / mainDisplayInfo.Density - 48;
        }

        protected override void ScrlMain_Scrolled(object sender, ScrolledEventArgs e)
        {
            PagesControl.RealizeLabels(ScrlMain.ScrollX, ScrlMain.Width);
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            UpdateScrollView();
        }
    }
}
