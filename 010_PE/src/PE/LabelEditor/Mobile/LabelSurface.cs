/*
 * Lays out one label position of the editor as a grey surface. It draws a dashed frame sized to
 * the label plus an unprintable-margin border, with one Label per design region stacked on top at
 * the same offset. The constructor derives the label size from the part dimensions, swapping width
 * and height for landscape output and letting a per-label override length replace the length, then
 * pads it with the four LabelOffset values. The surface is its own layout manager, so Measure and
 * ArrangeChildren reuse those offsets with the first Label child's measured size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PE.Renderers;
using Microsoft.Maui;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Controls;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Mobile.Shapes;
using Rect = Microsoft.Maui.Graphics.Rect;
using CymeNia.UDF;
using PE.LabelEditor.Mobile.Enums;
using CymeNia.LabelPartsDB;
using Region = CymeNia.UDF.Region;

namespace PE.LabelEditor.Mobile
{
    public class LabelSurface : Layout, ILayoutManager, ILabelSurface
    {
        /// <summary>
        /// Names the surface edge that a suppressed trailer affects; the constructor assigns only
        /// Bottom (portrait) or Right (landscape).
        /// </summary>
        public enum SurfaceSide
        {
            Left,
            Top,
            Right,
            Bottom,
            Both
        }

        private readonly DashingFrame _dashedBox;
        private bool _isSelected;
        /// <summary>
        /// Fallback margin in screen dots, used for an edge when the part gives no positive
        /// unprintable value or when that edge's trailer is suppressed.
        /// </summary>
        private double _labelOffset = DoubleExtensions.InchesToScreenDots(0.0025);
        /// <summary>
        /// Static, so every surface shares one value and each new LabelSurface overwrites it from
        /// its own orientation; the Bottom and Right offset getters read it.
        /// </summary>
        public static SurfaceSide SideAffectedByDontPrintTrailer { get; set; }

        /// <summary>
        /// Portrait takes the top margin from UnPrintableTop, landscape from UnPrintableLeft; part
        /// values are divided by 10000 to give inches before conversion. For example UnPrintableTop
        /// 500 gives InchesToScreenDots(0.05), while 0 gives _labelOffset.
        /// </summary>
        public double LabelOffsetTop
        {
            get
            {
                if (EditorSurfaceProperties.PartInfo.OutputOrientation == LabelOutputOrientation.Portrait)
                {
                    return EditorSurfaceProperties.PartInfo.UnPrintableTop > 0
                        ? (EditorSurfaceProperties.PartInfo.UnPrintableTop / 10000.0).InchesToScreenDots()
                        : _labelOffset;
                }
                else
                {
                    return EditorSurfaceProperties.PartInfo.UnPrintableLeft > 0
                        ? (EditorSurfaceProperties.PartInfo.UnPrintableLeft / 10000.0).InchesToScreenDots()
                        : _labelOffset;
                }
            }
        }

        /// <summary>
        /// Same source as LabelOffsetTop, except that in portrait, when the trailer side is Bottom
        /// and DontPrintTrailer is true, the bottom edge falls back to _labelOffset instead of the
        /// unprintable margin.
        /// </summary>
        public double LabelOffsetBottom
        {
            get
            {
                if (EditorSurfaceProperties.PartInfo.OutputOrientation == LabelOutputOrientation.Portrait)
                {
                    if (SideAffectedByDontPrintTrailer == SurfaceSide.Bottom && EditorSurfaceProperties.PartInfo.DontPrintTrailer is true)
                    {
                        return _labelOffset;
                    }
                    else
                    {
                        return EditorSurfaceProperties.PartInfo.UnPrintableTop > 0
                            ? (EditorSurfaceProperties.PartInfo.UnPrintableTop / 10000.0).InchesToScreenDots()
                            : _labelOffset;
                    }
                }
                else
                {
                    return EditorSurfaceProperties.PartInfo.UnPrintableLeft > 0
                        ? (EditorSurfaceProperties.PartInfo.UnPrintableLeft / 10000.0).InchesToScreenDots()
                        : _labelOffset;
                }
            }
        }

        /// <summary>
        /// Mirrors LabelOffsetTop with the part fields swapped: portrait reads UnPrintableLeft,
        /// landscape reads UnPrintableTop.
        /// </summary>
        public double LabelOffsetLeft
        {
            get
            {
                if (EditorSurfaceProperties.PartInfo.OutputOrientation == LabelOutputOrientation.Portrait)
                {
                    return EditorSurfaceProperties.PartInfo.UnPrintableLeft > 0
                        ? (EditorSurfaceProperties.PartInfo.UnPrintableLeft / 10000.0).InchesToScreenDots()
                        : _labelOffset;
                }
                else
                {
                    return EditorSurfaceProperties.PartInfo.UnPrintableTop > 0
                        ? (EditorSurfaceProperties.PartInfo.UnPrintableTop / 10000.0).InchesToScreenDots()
                        : _labelOffset;
                }

            }
        }

        /// <summary>
        /// Equals LabelOffsetLeft, except that in landscape with the trailer side Right and
        /// DontPrintTrailer true, the right edge uses _labelOffset.
        /// </summary>
        public double LabelOffsetRight
        {
            get
            {
                if (EditorSurfaceProperties.PartInfo.OutputOrientation == LabelOutputOrientation.Portrait)
                {
                    return EditorSurfaceProperties.PartInfo.UnPrintableLeft > 0
                        ? (EditorSurfaceProperties.PartInfo.UnPrintableLeft / 10000.0).InchesToScreenDots()
                        : _labelOffset;
                }
                else
                {
                    if (SideAffectedByDontPrintTrailer == SurfaceSide.Right && EditorSurfaceProperties.PartInfo.DontPrintTrailer is true)
                    {
                        return _labelOffset;
                    }
                    else
                    {
                        return EditorSurfaceProperties.PartInfo.UnPrintableTop > 0
                            ? (EditorSurfaceProperties.PartInfo.UnPrintableTop / 10000.0).InchesToScreenDots()
                            : _labelOffset;
                    }
                }
            }
        }

        /// <summary>
        /// Size from the last Measure call, offsets included; LabelSurfaceView reports this value
        /// instead of re-measuring.
        /// </summary>
        public SizeRequest MeasuredSize { get; private set; }
        public int LabelSurfaceNumber { get; private set; }
        public IList<Label> Labels { get; private set; }
        public IEditorSurface EditorSurfaceProperties { get; set; }
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            // Does nothing when the value is unchanged; otherwise shows or hides the first BoxView
            // child through its opacity, and only the flag changes if no BoxView is present.
            private set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                var selectionBox = Children.OfType<BoxView>().FirstOrDefault();
                if (selectionBox is not null)
                    selectionBox.Opacity = _isSelected ? 1 : 0;
            }
        }

        public Command<PinchGestureUpdatedEventArgs> LabelPinchGestureCommand { get; set; }
        public Command LabelSelectionChangedCommand { get; set; }
        /// <summary>
        /// Order matters: the offset getters read EditorSurfaceProperties, so it is set before any
        /// size is computed, and template items are added for this label number before its Label
        /// children are created.
        /// </summary>
        public LabelSurface(Design design, int labelSurfaceNumber, IEditorSurface editorSurfaceProperties)
        {
            LabelSurfaceNumber = labelSurfaceNumber;



            EditorSurfaceProperties = editorSurfaceProperties;
            double Width;
            double Height;
            var overridableLabelContent = editorSurfaceProperties.ActiveRegion.LabelContents.Find(labelSurfaceNumber);
            editorSurfaceProperties.LabelDesign.AddTemplateItemsToNewLabels(LabelSurfaceNumber, LabelSurfaceNumber, editorSurfaceProperties.IsLineMode);

            if (editorSurfaceProperties.PartInfo.OutputOrientation == LabelOutputOrientation.Portrait)
            {
                SideAffectedByDontPrintTrailer = SurfaceSide.Bottom;
                Width = (editorSurfaceProperties.PartInfo.Width / 10000.0).InchesToScreenDots();
                Height = (editorSurfaceProperties.PartInfo.Height / 10000.0).InchesToScreenDots();

                // A per-label OverrideLabelLength replaces the part length, which is the height in
                // portrait.
                if (overridableLabelContent != null && overridableLabelContent.OverrideLabelLength.HasValue)
                {
					Height = (overridableLabelContent.OverrideLabelLength.Value / 10000.0).InchesToScreenDots();
				}

                // Example: a 2 in wide part with no unprintable values requests
                // InchesToScreenDots(2) plus two _labelOffset margins.
                WidthRequest = Width + LabelOffsetLeft + LabelOffsetRight;
                HeightRequest = Height + LabelOffsetTop + LabelOffsetBottom;
            }
            else
            {
                // Landscape swaps the part dimensions, so the override length replaces the width
                // here.
                SideAffectedByDontPrintTrailer = SurfaceSide.Right;
                Height = (editorSurfaceProperties.PartInfo.Width / 10000.0).InchesToScreenDots();
                Width = (editorSurfaceProperties.PartInfo.Height / 10000.0).InchesToScreenDots();

                if (overridableLabelContent != null && overridableLabelContent.OverrideLabelLength.HasValue)
                {
					Width = (overridableLabelContent.OverrideLabelLength.Value / 10000.0).InchesToScreenDots();
				}

                // Outside print mode the width is padded with the top and bottom offsets and the
                // height with left and right, the reverse of print mode.
                if (editorSurfaceProperties.DrawMode == DrawMode.Print)
                {
                    WidthRequest = Width + LabelOffsetLeft + LabelOffsetRight;
                    HeightRequest = Height + LabelOffsetTop + LabelOffsetBottom;
                }
                else
                {
                    WidthRequest = Width + LabelOffsetTop + LabelOffsetBottom;
                    HeightRequest = Height + LabelOffsetLeft + LabelOffsetRight;
                }
            }

            // The surface ignores touches itself, while CascadeInputTransparent false keeps its
            // children from inheriting that, so the labels still receive input.
            CascadeInputTransparent = false;
            InputTransparent = true;
            BackgroundColor = Color.FromArgb("#BBBBBB");

            // Added first, so it sits under the labels, and sized to the full padded request.
            _dashedBox = new DashingFrame
            {
                DashWidth = 1f,
                DashLength = 16f,
                BorderColor = Color.FromArgb("#818181"),
                IsDashed = true,
                IsHashed = true,
                WidthRequest = WidthRequest,
                HeightRequest = HeightRequest
            };

            Children.Add(_dashedBox);

            Labels = new List<Label>();

            // Creates one Label per design region, using the loop index as its region number; all
            // share the unpadded label size and are later arranged at the same spot.
            if (design.Regions is not null)
            {
                for (int i = 0; i < design.Regions.Count; i++)
                {
                    var label = new Label(i, labelSurfaceNumber, editorSurfaceProperties)
                    {
                        WidthRequest = Width,
                        HeightRequest = Height
                    };

                    Labels.Add(label);
                    Children.Add(label);
                    // Selection changes are forwarded only in single display mode, through
                    // OnLabelSelectionChanged.
                    if (editorSurfaceProperties.CurrentDisplayType == DisplayType.Single)
                    {
                        label.SelectionChangedCommand = new Command(OnLabelSelectionChanged);
                    }
                }
            }
        }

        /// <summary>
        /// Clears this surface's flag and every Label's selection; SelectLabelSurface, by contrast,
        /// sets only the flag.
        /// </summary>
        public void DeselectLabelSurface()
        {
            IsSelected = false;
            foreach (var label in Labels)
            {
                label.DeselectLabel();
            }
        }


        public void SelectLabelSurface()
        {
            IsSelected = true;
        }

        /// <summary>
        /// Passes the shape to the Label that owns it; a null shape or one whose parent is not a
        /// Label is ignored.
        /// </summary>
        public void SelectShape(ShapeBase shape)
        {
            if (shape?.Parent is Label labelSurface)
                labelSurface.SelectShape(shape);
        }


        /// <summary>
        /// Returns the first Label whose Region equals the argument, or null when none does.
        /// </summary>
        public Label GetLabelForRegion(Region? region)
        {
            return Labels.FirstOrDefault(label => label.Region == region);
        }

        /// <summary>
        /// Measures the first Label unconstrained and adds the four offsets; with no Label the size
        /// is zero. The dashed frame is measured to the same size.
        /// </summary>
        public Size Measure(double widthConstraint, double heightConstraint)
        {

            Size mySize = Size.Zero;
            var child = Children.OfType<Label>().FirstOrDefault();
            if (child is not null)
            {
                mySize = child.Measure(double.PositiveInfinity, double.PositiveInfinity);
                mySize = new SizeRequest(new Size(mySize.Width + LabelOffsetLeft + LabelOffsetRight, mySize.Height + LabelOffsetTop + LabelOffsetBottom));
            }

            MeasuredSize = mySize; // cache this, as the label arrange can mess up the final Measure. 

            DesiredSize = mySize;
            _dashedBox.Measure(mySize.Width, mySize.Height);
            return DesiredSize;
        }

        /// <summary>
        /// Places the dashed frame at the origin with the padded size and each Label inside it at
        /// (LabelOffsetLeft, LabelOffsetTop); nothing is arranged when the first Label is missing
        /// or hidden.
        /// </summary>
        public Size ArrangeChildren(Rect bounds)
        {
            var labelSurface = Children.OfType<Label>().FirstOrDefault();
            Size ret = Size.Zero;

            if (labelSurface is null || !labelSurface.IsVisible)
                return ret;

            var labelSizeRequested = labelSurface.Measure(double.PositiveInfinity, double.NegativeInfinity, MeasureFlags.None);
            double height = labelSizeRequested.Request.Height;
            double width = labelSizeRequested.Request.Width;

            // Example: a 200 x 100 label with 10-dot offsets on every edge gives a 220 x 120
            // frame, which is also the returned size.
            ret = ((IView)_dashedBox).Arrange(new Rect(0, 0, width + LabelOffsetLeft + LabelOffsetRight, height + LabelOffsetTop + LabelOffsetBottom));
            if (EditorSurfaceProperties.LabelDesign.Regions is not null)
            {
                for (int i = 0; i < EditorSurfaceProperties.LabelDesign.Regions.Count; i++)
                {
                    // Labels are stacked on the same rectangle, with the height reduced by 3;
                    // ElementAtOrDefault with ?. skips indexes beyond the Labels present.
                    Children.OfType<Label>().ElementAtOrDefault(i)?.Arrange(new Rect(LabelOffsetLeft, LabelOffsetTop, width, height - 3));
                }
            }
            return ret;
        }
        /// <summary>
        /// The base call runs the layout manager, which is this class, so Measure has already set
        /// DesiredSize by the time it is returned.
        /// </summary>
        protected override Size MeasureOverride(double widthConstraint, double heightConstraint)
        {

            base.MeasureOverride(widthConstraint, heightConstraint);
            return DesiredSize;
        }

        private void PinchGestureExecuted(PinchGestureUpdatedEventArgs e)
        {
            if (LabelPinchGestureCommand is not null && LabelPinchGestureCommand.CanExecute(e))

                LabelPinchGestureCommand.Execute(e);
        }

        /// <summary>
        /// Passes this surface, not the label, as the command parameter, so the receiver learns
        /// which surface changed.
        /// </summary>
        private void OnLabelSelectionChanged()
        {
            if (LabelSelectionChangedCommand is not null && LabelSelectionChangedCommand.CanExecute(this))
                LabelSelectionChangedCommand.Execute(this);
        }

        /// <summary>
        /// Each Label added, including those added in the constructor, draws its shapes
        /// immediately.
        /// </summary>
        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            if (child is not Label childLabel)
                return;

            childLabel.RefreshLabelShapes();
        }

        /// <summary>
        /// Returns this, so the Measure and ArrangeChildren methods above drive layout.
        /// </summary>
        protected override ILayoutManager CreateLayoutManager() => this;
    }
}
