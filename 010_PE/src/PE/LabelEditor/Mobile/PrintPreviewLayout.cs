/*
 * Lays out an editor surface's label views and serves as its own layout manager. Measure sizes the
 * content according to the editor's display type, centres it horizontally through TranslationX and
 * pushes the height to an enclosing EditorControl. ArrangeChildren then places each label at
 * per-label offsets from the editor, swapping width and height in landscape print preview.
 */
using System.Diagnostics;
using Microsoft.Maui.Layouts;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.Renderers;
using CymeNia.Common.ExtensionMethods;
using CymeNia.UDF;
using CymeNia.LabelPartsDB;

namespace PE.LabelEditor.Mobile;

public class PrintPreviewLayout : Layout, ILayoutManager {
    private const int LabelMargin = 6;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly EditorSurface pb;

    public PrintPreviewLayout(EditorSurface editorSurface) => pb = editorSurface;

    public Size ArrangeChildren(Rect bounds) {
        // All is true on an empty sequence, so having no label views also returns zero.
        if (Children.OfType<LabelSurfaceView>().All(ls => !ls.IsVisible)) return Size.Zero;
        double currWidth = 0;
        double currHeight = 0;
        foreach (LabelSurfaceView label in Children.OfType<LabelSurfaceView>()) {
            double top = 0;
            double left = 0;
            label.Measure(bounds.Width, bounds.Height);
            SizeRequest size = label.MeasuredSize;
            double width = size.Request.Width;
            double height = size.Request.Height;
            // Swaps width and height and adds the margin to the new width, e.g. a measured 200x100
            // becomes 106 wide and 200 high.
            if (pb is {IsPrintPreview: true, PartInfo.OutputOrientation: LabelOutputOrientation.Landscape}) {
                double temp = height + LabelMargin;
                height = width;
                width = temp;
            }
            // Single display leaves every label at the origin; other modes look up offsets by
            // label surface number.
            if (pb.CurrentDisplayType != DisplayType.Single) {
                top = pb.GetChildTopLocation(label.MainSurface.LabelSurfaceNumber);
                left = pb.GetChildLeftLocation(label.MainSurface.LabelSurfaceNumber);
            }
            label.Arrange(new Rect(left, top, width, height));
            currWidth = Math.Max(currWidth, width);
            // The result spans the widest label and the lowest bottom edge.
            currHeight = Math.Max(currHeight, top + height);
        }
        return new Size(currWidth, currHeight);
    }

    public Size Measure(double widthConstraint, double heightConstraint) {
        // The 80 is kept only in print preview, where it is the base that label heights accumulate
        // onto.
        var newSize = new Size(0, 80);
        if (pb.LabelDesign != null) {
            var labelSurfaces = Children.OfType<LabelSurfaceView>().ToList();
            // The fallback view for label 0 is only measured from the local list and is never
            // added to Children.
            if (labelSurfaces.Count == 0) labelSurfaces.Add(new LabelSurfaceView(pb.LabelDesign, 0, pb, pb.IsPrintPreview));
            if (pb.CurrentDisplayType == DisplayType.PrintPreview) {
                foreach (var label in labelSurfaces) {
                    var labelSize = label.Measure(widthConstraint, heightConstraint, MeasureFlags.None);
                    // Width ends as the last label's width, not the widest; two 100-high labels
                    // give a height of 80+106+106 = 292.
                    newSize = new Size(labelSize.Request.Width, newSize.Height + labelSize.Request.Height + LabelMargin);
                }
            } else {
                // Only the view whose surface number matches the selected label is measured,
                // falling back to the first view.
                var surface = labelSurfaces.FirstOrDefault(ls => ((LabelSurface) ls?.Content)?.LabelSurfaceNumber == pb.CurrentSelectedLabelNumber);
                if (surface == null) newSize = ((IView) labelSurfaces.First()).Measure(widthConstraint, heightConstraint);
                else {
                    ((IView) surface).Measure(widthConstraint, heightConstraint);
                    newSize = surface.MeasuredSize;
                }
            }
            var multiplier = 1;
            var parentWidth = (pb.Parent as AbsoluteLayout)?.Width;
            if (pb.PartInfo?.IsMultiColumn == true) {
                multiplier = (int) pb.PartInfo.ColumnsPerSheet;
                // For multi-column parts, the whole row of columns is centred within the column
                // dimension converted to screen dots.
                parentWidth = pb.PartInfo.MulitColumnDimensionWidth.PartDimensionInInches().InchesToScreenDots(true);
            }
            if (parentWidth != null) {
                // E.g. a width of 500 with three 100-wide columns leaves 200, shifting right by
                // 100; a negative remainder shifts left.
                var remainder = parentWidth.Value - newSize.Width * multiplier;
                var halfRemainder = remainder / 2;
                TranslationX = halfRemainder;
            }
            if (pb.PartInfo != null) {
                if (
                    pb.DrawMode
                    == DrawMode.Design && pb.PartInfo.OutputOrientation == LabelOutputOrientation.Landscape) {
                    // Offsets the vertical shrink caused by Scale, e.g. height 200 at scale 0.5
                    // gives -50.
                    TranslationY = (newSize.Height - (newSize.Height * Scale)) / -2;
                }
            }
        } else {
            newSize = Size.Zero;
        }
        // The enclosing control gets the measured height, which is zero when there is no design.
        if (pb.Parent?.Parent is EditorControl ec) {
            ec.HeightRequest = newSize.Height;
        }
        return newSize;
    }

    protected override ILayoutManager CreateLayoutManager() => this;
}
