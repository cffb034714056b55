/*
 * Builds the border groups for a label region. CreateNewBorderAndAddToRegion maps a FrameTypes
 * value to one of the private builders. Each builder asks the EditorSurface for one or two frame
 * rectangles and draws rectangles or top-and-bottom line pairs into PolyPolyLineEntity objects. It
 * then collects those in a GroupEntity whose ParentRegion is the target region. Every builder ends
 * in SetProperties, which applies the surface's default colour and frame settings and only then
 * attaches the group to the region. Line thicknesses and offsets are multiples of the shared
 * _frameWidthInInches, and the dash-style and scale values come from the static fields at the end
 * of the class.
 */
using CymeNia.LabelEditor.Mobile.ELMLiteBordersHelperClasses;
using PE.LabelEditor.Mobile.Enums;
using CymeNia.UDF;
using CymeNia.Common.ExtensionMethods;
using Region = CymeNia.UDF.Region;

namespace PE.LabelEditor.Mobile.ELMLiteBordersHelperClasses;
/// <summary>
/// Holds no per-call state; every builder reads the same static constants, so changing
/// _frameWidthInInches rescales every border style at once.
/// </summary>
public static class BordersViewFactory
{
    /// <summary>
    /// Returns the built group already added to r. Border7, Border9 and Border11 share one builder,
    /// and Border8 and Border10 share another; both branch on frameType again inside. A null or
    /// unlisted frameType falls to default and yields an empty GroupEntity that is neither
    /// initialized nor added to the region, so the caller gets no border and no error.
    /// </summary>
    public static GroupEntity CreateNewBorderAndAddToRegion(EditorSurface editorSurface, FrameTypes? frameType, Region r)
    {
        switch (frameType)
        {
            case FrameTypes.Border1:
                return CreateBorder1(editorSurface, frameType, r);
            case FrameTypes.Border2:
                return CreateBorder2(editorSurface, frameType, r);
            case FrameTypes.Border3:
                return CreateBorder3(editorSurface, frameType, r);
            case FrameTypes.Border4:
                return CreateBorder4(editorSurface, frameType, r);
            case FrameTypes.Border5:
                return CreateBorder5(editorSurface, frameType, r);
            case FrameTypes.Border6:
                return CreateBorder6(editorSurface, frameType, r);
            case FrameTypes.Border7:
            case FrameTypes.Border9:
            case FrameTypes.Border11:
                return CreateBorder7911(editorSurface, frameType, r);
            case FrameTypes.Border8:
            case FrameTypes.Border10:
                return CreateBorder810(editorSurface, frameType, r);
            case FrameTypes.Border12:
                return CreateBorder12(editorSurface, frameType, r);
            default:
                return new GroupEntity();
        }
    }
    /// <summary>
    /// Two concentric solid rectangles. The inner frame rectangle uses the full frame width and is
    /// stroked at one width; the outer one is requested with .075 less and stroked at double width.
    /// Each is tagged InnerRectKey or OuterRectKey so later code can tell the two apart.
    /// </summary>
    private static GroupEntity CreateBorder1(EditorSurface editorSurface, FrameTypes? frameType, Region r)
    {
        ///Create new border
        ///External and internal gasket with line between
        var rect1GasketInner = (PolyPolyLineEntity)EntityFactory.GetLabelObject(new Guid("{3ED3AD31-8011-4D20-B127-51BC56A0BED3}"));
        // Both line entities are requested with the same id, and the cast requires the result to
        // be a PolyPolyLineEntity; any other type would throw InvalidCastException here.
        var rect1GasketOuter = (PolyPolyLineEntity)EntityFactory.GetLabelObject(new Guid("{3ED3AD31-8011-4D20-B127-51BC56A0BED3}"));

        var innerRect1FrameRect = editorSurface.CreateNewFrameRect(_frameWidthInInches);

        // The only difference from the inner request is the .075 subtracted from the width
        // argument, which is what separates the two outlines.
        var outerRect1FrameRect = editorSurface.CreateNewFrameRect(_frameWidthInInches - .075d);

        //			Create GroupEntity for Control Border Box.
        var _Group1 = (GroupEntity)EntityFactory.GetLabelObject(new Guid("{71240D61-B38D-4DC4-92BB-25AA34E9F5ED}"));
        // Initialize runs before ParentRegion is set and before any child is added, the same order
        // used for every group in this file.
        _Group1.Initialize();
        _Group1.ParentRegion = r;


        rect1GasketInner.Initialize();
        rect1GasketInner.ParentRegion = r;
        // Both trailing arguments are zero here and in every other MakeRectangle call in this
        // file.
        rect1GasketInner.AddPolyLine(BorderPolyLineHelper.MakeRectangle(innerRect1FrameRect, 0, 0));

        rect1GasketInner.LineThickness = _frameWidthInInches;
        rect1GasketInner.SetProperty("iOSScale", iOSScale);
        rect1GasketInner.SetProperty("InnerRectKey", true);
        _Group1.AddEntity(rect1GasketInner);

        rect1GasketOuter.Initialize();
        rect1GasketOuter.ParentRegion = r;
        rect1GasketOuter.AddPolyLine(BorderPolyLineHelper.MakeRectangle(outerRect1FrameRect, 0, 0));

        // Double the inner thickness, so the outer outline is the heavier of the two.
        rect1GasketOuter.LineThickness = _frameWidthInInches * 2;
        _Group1.AddEntity(rect1GasketOuter);
        rect1GasketOuter.SetProperty("iOSScale", iOSScale);
        rect1GasketOuter.SetProperty("OuterRectKey", true);
        // SetProperties runs last in every builder; it applies colour and frame settings and then
        // hands the finished group to the region.
        SetProperties(editorSurface, r, frameType, _Group1);

        return _Group1;
    }
    /// <summary>
    /// Two pairs of horizontal lines and no vertical sides. A single-width pair lies on the frame
    /// rectangle's Top and Bottom, and a double-width pair is moved .05 from them (Top minus .05,
    /// Bottom plus .05). Both entities carry LineKey rather than a rectangle flag.
    /// </summary>
    private static GroupEntity CreateBorder2(EditorSurface editorSurface, FrameTypes? frameType, Region r)
    {
        ///Create new border
        ///Two line Borders
        var line2GasketInner = (PolyPolyLineEntity)EntityFactory.GetLabelObject(new Guid("{3ED3AD31-8011-4D20-B127-51BC56A0BED3}"));
        var rect2 = (PolyPolyLineEntity)EntityFactory.GetLabelObject(new Guid("{3ED3AD31-8011-4D20-B127-51BC56A0BED3}"));

        var gasket2_Rect12FrameRect = editorSurface.CreateNewFrameRect(_frameWidthInInches);

        //			Create GroupEntity for Control Border Box.
        var _Group2 = (GroupEntity)EntityFactory.GetLabelObject(new Guid("{71240D61-B38D-4DC4-92BB-25AA34E9F5ED}"));
        _Group2.Initialize();
        _Group2.ParentRegion = r;

        // Each line starts at the rectangle's Left and is given its Width, at the Top edge here
        // and the Bottom edge next.
        var line1 = BorderPolyLineHelper.MakeLine(gasket2_Rect12FrameRect.Left, gasket2_Rect12FrameRect.Top, gasket2_Rect12FrameRect.Width);
        line2GasketInner.AddPolyLine(line1);
        var line2 = BorderPolyLineHelper.MakeLine(gasket2_Rect12FrameRect.Left, gasket2_Rect12FrameRect.Bottom, gasket2_Rect12FrameRect.Width);
        line2GasketInner.AddPolyLine(line2);

        line2GasketInner.LineThickness = _frameWidthInInches;
        line2GasketInner.SetProperty("iOSScale", iOSScale);
        line2GasketInner.SetProperty("LineKey", true);
        _Group2.AddEntity(line2GasketInner);

        // Example: with Top at 1.0 and Bottom at 2.0, this pair sits at 0.95 and 2.05, each .05
        // past the first pair.
        var line3 = BorderPolyLineHelper.MakeLine(gasket2_Rect12FrameRect.Left, gasket2_Rect12FrameRect.Top - .05f, gasket2_Rect12FrameRect.Width);
        rect2.AddPolyLine(line3);
        var line4 = BorderPolyLineHelper.MakeLine(gasket2_Rect12FrameRect.Left, gasket2_Rect12FrameRect.Bottom + .05f, gasket2_Rect12FrameRect.Width);
        rect2.AddPolyLine(line4);

        rect2.LineThickness = _frameWidthInInches * 2;
        rect2.SetProperty("iOSScale", iOSScale);
        rect2.SetProperty("LineKey", true);
        _Group2.AddEntity(rect2);
        SetProperties(editorSurface, r, frameType, _Group2);
        return _Group2;
    }
    /// <summary>
    /// The outer rectangle comes from a frame rectangle requested with .05 less width and is solid
    /// at one width. The inner rectangle is dotted through ELMLiteDotKey at double width. The outer
    /// entity is added first, so it precedes the inner one among the group's children.
    /// </summary>
    private static GroupEntity CreateBorder3(EditorSurface editorSurface, FrameTypes? frameType, Region r)
    {
        ///Create new border
        ///External(large dot) and internal(small dot) gasket
        var rect3GasketInner = (PolyPolyLineEntity)EntityFactory.GetLabelObject(new Guid("{3ED3AD31-8011-4D20-B127-51BC56A0BED3}"));
        var rect3GasketOuter = (PolyPolyLineEntity)EntityFactory.GetLabelObject(new Guid("{3ED3AD31-8011-4D20-B127-51BC56A0BED3}"));

        var innerRect3FrameRect = editorSurface.CreateNewFrameRect(_frameWidthInInches);

        var outerRect3FrameRect = editorSurface.CreateNewFrameRect(_frameWidthInInches - .05d);

        //			Create GroupEntity for Control Border Box.
        var _Group3 = (GroupEntity)EntityFactory.GetLabelObject(new Guid("{71240D61-B38D-4DC4-92BB-25AA34E9F5ED}"));
        _Group3.Initialize();
        _Group3.ParentRegion = r;

        rect3GasketOuter.Initialize();
        rect3GasketOuter.ParentRegion = r;
        rect3GasketOuter.AddPolyLine(BorderPolyLineHelper.MakeRectangle(outerRect3FrameRect, 0, 0));
        rect3GasketOuter.LineThickness = _frameWidthInInches;
        _Group3.AddEntity(rect3GasketOuter);


        rect3GasketInner.Initialize();
        rect3GasketInner.ParentRegion = r;
        rect3GasketInner.AddPolyLine(BorderPolyLineHelper.MakeRectangle(innerRect3FrameRect, 0, 0));
        // Only the inner entity gets the dot style; the outer keeps the default style and also
        // gets no iOSScale.
        rect3GasketInner.SetProperty("PolyPolyLineDashStyleKey", ELMLiteDotKey);
        rect3GasketInner.SetProperty("iOSScale", iOSScale);
        rect3GasketInner.SetProperty("InnerRectKey", true);
        rect3GasketInner.LineThickness = _frameWidthInInches * 2;
        _Group3.AddEntity(rect3GasketInner);

        SetProperties(editorSurface, r, frameType, _Group3);

        return _Group3;
    }
    /// <summary>
    /// A single rectangle on the frame rectangle, stroked at three times the frame width and tagged
    /// InnerRectKey.
    /// </summary>
    private static GroupEntity CreateBorder4(EditorSurface editorSurface, FrameTypes? frameType, Region r)
    {
        ///Create new border
        ///X3(b) Media
        var rect4myEntity21 = (PolyPolyLineEntity)EntityFactory.GetLabelObject(new Guid("{3ED3AD31-8011-4D20-B127-51BC56A0BED3}"));

        var textCoverRect4FrameRect = editorSurface.CreateNewFrameRect(_frameWidthInInches);

        //			Create GroupEntity for Control Border Box.
        var _Group4 = (GroupEntity)EntityFactory.GetLabelObject(new Guid("{71240D61-B38D-4DC4-92BB-25AA34E9F5ED}"));
        _Group4.Initialize();
        _Group4.ParentRegion = r;

        rect4myEntity21.AddPolyLine(BorderPolyLineHelper.MakeRectangle(textCoverRect4FrameRect, 0, 0));

        rect4myEntity21.LineThickness = _frameWidthInInches * 3;
        _Group4.AddEntity(rect4myEntity21);
        rect4myEntity21.SetProperty("iOSScale", iOSScale);
        rect4myEntity21.SetProperty("InnerRectKey", true);
        SetProperties(editorSurface, r, frameType, _Group4);
        return _Group4;
    }
    /// <summary>
    /// Three pairs of horizontal lines at offsets 0, .025 and .05 from the frame rectangle's Top
    /// and Bottom. The first two pairs are half the frame width thick and the last is full width.
    /// With Top at 1.0, the three top lines sit at 1.0, 0.975 and 0.95.
    /// </summary>
    private static GroupEntity CreateBorder5(EditorSurface editorSurface, FrameTypes? frameType, Region r)
    {
        ///Create new border
        ///External and internal gasket with line between
        var rect5GasketInner = (PolyPolyLineEntity)EntityFactory.GetLabelObject(new Guid("{3ED3AD31-8011-4D20-B127-51BC56A0BED3}"));
        var rect5GasketOuter = (PolyPolyLineEntity)EntityFactory.GetLabelObject(new Guid("{3ED3AD31-8011-4D20-B127-51BC56A0BED3}"));
        var rect5 = (PolyPolyLineEntity)EntityFactory.GetLabelObject(new Guid("{3ED3AD31-8011-4D20-B127-51BC56A0BED3}"));

        var frameRect = editorSurface.CreateNewFrameRect(_frameWidthInInches);

        //			Create GroupEntity for Control Border Box.
        var _Group5 = (GroupEntity)EntityFactory.GetLabelObject(new Guid("{71240D61-B38D-4DC4-92BB-25AA34E9F5ED}"));
        _Group5.Initialize();
        _Group5.ParentRegion = r;

        var line1 = BorderPolyLineHelper.MakeLine(frameRect.Left, frameRect.Top, frameRect.Width);
        rect5GasketInner.AddPolyLine(line1);
        var line2 = BorderPolyLineHelper.MakeLine(frameRect.Left, frameRect.Bottom, frameRect.Width);
        rect5GasketInner.AddPolyLine(line2);

        // Dividing the double by the integer 2 keeps the fraction, giving exactly half the frame
        // width.
        rect5GasketInner.LineThickness = _frameWidthInInches / 2;
        rect5GasketInner.SetProperty("iOSScale", iOSScale);
        rect5GasketInner.SetProperty("LineKey", true);
        _Group5.AddEntity(rect5GasketInner);

        var line3 = BorderPolyLineHelper.MakeLine(frameRect.Left, frameRect.Top - .025f, frameRect.Width);
        rect5GasketOuter.AddPolyLine(line3);
        var line4 = BorderPolyLineHelper.MakeLine(frameRect.Left, frameRect.Bottom + .025f, frameRect.Width);
        rect5GasketOuter.AddPolyLine(line4);

        rect5GasketOuter.LineThickness = _frameWidthInInches / 2;
        rect5GasketOuter.SetProperty("iOSScale", iOSScale);
        rect5GasketOuter.SetProperty("LineKey", true);
        _Group5.AddEntity(rect5GasketOuter);

        var line5 = BorderPolyLineHelper.MakeLine(frameRect.Left, frameRect.Top - .05f, frameRect.Width);
        rect5.AddPolyLine(line5);
        var line6 = BorderPolyLineHelper.MakeLine(frameRect.Left, frameRect.Bottom + .05f, frameRect.Width);
        rect5.AddPolyLine(line6);

        rect5.LineThickness = _frameWidthInInches;
        rect5.SetProperty("iOSScale", iOSScale);
        rect5.SetProperty("LineKey", true);
        _Group5.AddEntity(rect5);

        SetProperties(editorSurface, r, frameType, _Group5);
        return _Group5;
    }
    /// <summary>
    /// One entity holds both the Top and Bottom lines of the frame rectangle, drawn in the dot
    /// style at double width; unlike most entities here it sets no iOSScale.
    /// </summary>
    private static GroupEntity CreateBorder6(EditorSurface editorSurface, FrameTypes? frameType, Region r)
    {
        ///Create new border
        ///Two dot Borders
        var rect6 = (PolyPolyLineEntity)EntityFactory.GetLabelObject(new Guid("{3ED3AD31-8011-4D20-B127-51BC56A0BED3}"));

        var gasket6_Rect12FrameRect = editorSurface.CreateNewFrameRect(_frameWidthInInches);

        //			Create GroupEntity for Control Border Box.
        var _Group6 = (GroupEntity)EntityFactory.GetLabelObject(new Guid("{71240D61-B38D-4DC4-92BB-25AA34E9F5ED}"));
        _Group6.Initialize();
        _Group6.ParentRegion = r;

        var line1 = BorderPolyLineHelper.MakeLine(gasket6_Rect12FrameRect.Left, gasket6_Rect12FrameRect.Top, gasket6_Rect12FrameRect.Width);
        rect6.AddPolyLine(line1);
        var line2 = BorderPolyLineHelper.MakeLine(gasket6_Rect12FrameRect.Left, gasket6_Rect12FrameRect.Bottom, gasket6_Rect12FrameRect.Width);
        rect6.AddPolyLine(line2);

        rect6.LineThickness = _frameWidthInInches * 2;
        rect6.SetProperty("PolyPolyLineDashStyleKey", ELMLiteDotKey);
        rect6.SetProperty("LineKey", true);
        _Group6.AddEntity(rect6);

        SetProperties(editorSurface, r, frameType, _Group6);
        return _Group6;
    }
    /// <summary>
    /// Used for Border7, Border9 and Border11: one rectangle at single width whose style depends on
    /// frameType. Border9 uses ThinDashKey and Border11 uses ThickDashKey. Border7 takes the else
    /// branch, where no dash style is set and only iOSScale is applied.
    /// </summary>
    private static GroupEntity CreateBorder7911(EditorSurface editorSurface, FrameTypes? frameType, Region r)
    {
        ///Create new border
        ///External dot-dash or large dot-dash
        var rectGasket7911Outer = (PolyPolyLineEntity)EntityFactory.GetLabelObject(new Guid("{3ED3AD31-8011-4D20-B127-51BC56A0BED3}"));

        var gasket7911_Rect12FrameRect = editorSurface.CreateNewFrameRect(_frameWidthInInches);

        //			Create GroupEntity for Control Border Box.
        var _Group7 = (GroupEntity)EntityFactory.GetLabelObject(new Guid("{71240D61-B38D-4DC4-92BB-25AA34E9F5ED}"));
        _Group7.Initialize();
        _Group7.ParentRegion = r;

        rectGasket7911Outer.AddPolyLine(BorderPolyLineHelper.MakeRectangle(gasket7911_Rect12FrameRect, 0, 0));
        // The switch routes only these three values here, so the else branch is reached only for
        // Border7.
        if (frameType == FrameTypes.Border9)
        {
            rectGasket7911Outer.SetProperty("PolyPolyLineDashStyleKey", ThinDashKey); //Thin Dash
        }
        else if (frameType == FrameTypes.Border11)
        {
            rectGasket7911Outer.SetProperty("PolyPolyLineDashStyleKey", ThickDashKey); //Thick dash
        }
        else
        {
            rectGasket7911Outer.SetProperty("iOSScale", iOSScale);//Large dot
        }
        rectGasket7911Outer.LineThickness = _frameWidthInInches;
        rectGasket7911Outer.SetProperty("LineKey", true);
        _Group7.AddEntity(rectGasket7911Outer);

        SetProperties(editorSurface, r, frameType, _Group7);
        return _Group7;
    }
    /// <summary>
    /// Used for Border8 and Border10: two rectangles from frame rectangles whose width arguments
    /// differ by .05, both at single width. Border10 applies ThinDashKey to both, while Border8
    /// leaves both solid. Only the inner entity is tagged InnerRectKey.
    /// </summary>
    private static GroupEntity CreateBorder810(EditorSurface editorSurface, FrameTypes? frameType, Region r)
    {
        ///Create new border
        ///External and internal gasket or thin dash and large dot gasket
        var rect8GasketInner = (PolyPolyLineEntity)EntityFactory.GetLabelObject(new Guid("{3ED3AD31-8011-4D20-B127-51BC56A0BED3}"));

        var innerRequiredFrameRect = editorSurface.CreateNewFrameRect(_frameWidthInInches);

        var outerRequiredFrameRect = editorSurface.CreateNewFrameRect(_frameWidthInInches - .05d);

        //			Create GroupEntity for Control Border Box.
        var _Group8 = (GroupEntity)EntityFactory.GetLabelObject(new Guid("{71240D61-B38D-4DC4-92BB-25AA34E9F5ED}"));
        _Group8.Initialize();
        _Group8.ParentRegion = r;

        rect8GasketInner.AddPolyLine(BorderPolyLineHelper.MakeRectangle(innerRequiredFrameRect, 0, 0));
        rect8GasketInner.LineThickness = _frameWidthInInches;
        // The same frameType test is repeated for the outer entity below, so both outlines always
        // share one style.
        if (frameType == FrameTypes.Border10)
        {
            rect8GasketInner.SetProperty("PolyPolyLineDashStyleKey", ThinDashKey);
        }
        rect8GasketInner.SetProperty("iOSScale", iOSScale);
        rect8GasketInner.SetProperty("InnerRectKey", true);
        _Group8.AddEntity(rect8GasketInner);

        // Fetched after the inner entity is already in the group, so the children end up ordered
        // inner then outer.
        var rect8GasketOuter = (PolyPolyLineEntity)EntityFactory.GetLabelObject(new Guid("{3ED3AD31-8011-4D20-B127-51BC56A0BED3}"));
        rect8GasketOuter.AddPolyLine(BorderPolyLineHelper.MakeRectangle(outerRequiredFrameRect, 0, 0));
        rect8GasketOuter.LineThickness = _frameWidthInInches;
        if (frameType == FrameTypes.Border10)
        {
            rect8GasketOuter.SetProperty("PolyPolyLineDashStyleKey", ThinDashKey);//Thin Dash
        }
        rect8GasketOuter.SetProperty("iOSScale", iOSScale);
        _Group8.AddEntity(rect8GasketOuter);

        SetProperties(editorSurface, r, frameType, _Group8);
        return _Group8;
    }
    /// <summary>
    /// Both entities come from one frame rectangle, one shaped by MakeBorderInnerRectangle and the
    /// other by MakeBorderOuterRectangle, each at single width.
    /// </summary>
    private static GroupEntity CreateBorder12(EditorSurface editorSurface, FrameTypes? frameType, Region r)
    {
        ///Create new border
        ///External and internal gasket or thin dash and large dot gasket
        var rect12GasketInner = (PolyPolyLineEntity)EntityFactory.GetLabelObject(new Guid("{3ED3AD31-8011-4D20-B127-51BC56A0BED3}"));

        var innerRequiredFrameRect = editorSurface.CreateNewFrameRect(_frameWidthInInches);

        //			Create GroupEntity for Control Border Box.
        var _Group12 = (GroupEntity)EntityFactory.GetLabelObject(new Guid("{71240D61-B38D-4DC4-92BB-25AA34E9F5ED}"));
        _Group12.Initialize();
        _Group12.ParentRegion = r;

        rect12GasketInner.AddPolyLine(BorderPolyLineHelper.MakeBorderInnerRectangle(innerRequiredFrameRect));
        rect12GasketInner.LineThickness = _frameWidthInInches;
        rect12GasketInner.SetProperty("iOSScale", iOSScale);
        _Group12.AddEntity(rect12GasketInner);

        var rect12GasketOuter = (PolyPolyLineEntity)EntityFactory.GetLabelObject(new Guid("{3ED3AD31-8011-4D20-B127-51BC56A0BED3}"));
        rect12GasketOuter.AddPolyLine(BorderPolyLineHelper.MakeBorderOuterRectangle(innerRequiredFrameRect));
        rect12GasketOuter.LineThickness = _frameWidthInInches;
        rect12GasketOuter.SetProperty("iOSScale", iOSScale);
        // The InnerRectKey flag goes on the entity built by MakeBorderOuterRectangle.
        rect12GasketOuter.SetProperty("InnerRectKey", true);
        _Group12.AddEntity(rect12GasketOuter);

        SetProperties(editorSurface, r, frameType, _Group12);
        return _Group12;
    }
    /// <summary>
    /// Reads the surface's default properties. When they include a ForeColor, that one value is
    /// copied into both the group's ForeColor and BackColor; when the defaults or the colour are
    /// null, the group keeps the colours it already had.
    /// </summary>
    static private void SetProperties(EditorSurface editorSurface, Region r, FrameTypes? frameType, GroupEntity groupEntity)
    {
        var newProperties = editorSurface.GetDefaultProperties();
        if (newProperties?.LabelEntityProperties.ForeColor != null)
            groupEntity.ForeColor = groupEntity.BackColor = newProperties.LabelEntityProperties.ForeColor.Value;

        // Applied after the colour step, so any colour this call sets on the group wins over the
        // defaults.
        editorSurface.SetFrameEntityProperties(frameType, groupEntity);

        // Adding to the region is the last step, so the region receives the group with its
        // children, colours and frame settings already in place.
        MakeCoreEntities.AddEntityToRegion(groupEntity, r);
    }
    /// <summary>
    /// These three strings are the values stored under PolyPolyLineDashStyleKey; the builders never
    /// compare them, they only pass them on.
    /// </summary>
    private static string ThinDashKey = "ThinDash";
    private static string ThickDashKey = "ThickDash";
    private static string ELMLiteDotKey = "ELMLiteDot";
    /// <summary>
    /// Stored unchanged under the iOSScale property on most line entities.
    /// </summary>
    private static readonly double iOSScale = .97;

    private static double _oneWidth = 1.00;
    /// <summary>
    /// Static initializers run in textual order, so _oneWidth must stay declared above this line;
    /// otherwise it would still be 0 here and every border thickness and frame request would use
    /// zero. The value is one point passed through PointsToDots and then DotsToInches.
    /// </summary>
    private static double _frameWidthInInches = _oneWidth.PointsToDots().DotsToInches();
}
