/*
 * Drives the mobile label editor through its EditorSurface and checks what each action leaves in
 * the design. The constructor registers the Android editor services, builds a one-region design
 * sized from a fixture part, and shows it in an EditorControl. xUnit makes a new instance for each
 * test, so every test starts from an empty label 0. Most tests create shapes with a tool id, act
 * through selection, nudges, the properties panel, z-order, undo and redo, then read label 0's
 * entities back from the design. The last few reach past the surface: touch events on a label's
 * Android view, a bitmap rotation on the Droid drawing context, and a data scheme applied to the
 * design.
 */
using System.Drawing;
using BelneNor.Tests.LabelPartsDb;
using CymeNia.Common;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;
using CymeNia.UDF.Databinding;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.Shapes;
using Android.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Platform;
using PE.LabelEditor.Mobile.Platforms.Android;
using Xunit;
using Build = CymeNia.BuildUDF.BuildUDF;
using Region = CymeNia.UDF.Region;

namespace BelneNor.Tests.LabelEditor;

/// <summary>
/// Tests in the DI collection do not run in parallel with each other, and the constructor replaces
/// the container that DI.Init installs.
/// </summary>
[Collection(nameof(DI))]
public class EditorTests
{
    /// <summary>
    /// Tool ids passed to CreateNewShapeAndAddToSelectedLabel pick the kind of shape; the first
    /// test shows they yield a RichTextEntity, a BarcodeEntity and a RectangleEntity in that order.
    /// </summary>
    const string TextTool = "CFBE4EB0-037B-11DE-8C30-0800200C9A66";
    const string BarcodeTool = "9CA4BBBE-7CF5-441B-984D-BF378F122262";
    const string RectangleTool = "2B0AA1D3-9929-4DCA-8D3D-278440B6CAD6";

    readonly EditorControl _control;
    readonly EditorSurface _surface;
    readonly Design _design;

    /// <summary>
    /// Services are registered first, so the parts database, device, fonts and renderers are in the
    /// container before the part is read and the control displays the label.
    /// </summary>
    public EditorTests()
    {
        EditorServices.Register();
        LabelPartInfo part = PartsFixture.Load().GetLabelPartByName("M61-FLAG-1");
        Region region = Build.CreateNewRegion();
        // The fixture part sets the new region's size before the design is built around that
        // region.
        part.UpdateRegionFromPartInfo(region);
        _design = Build.CreateNewDesign(region);

        _control = new EditorControl();
        _control.DisplayLabel(_design, part);
        _surface = _control.EditorSurfaceInstance;
    }

    /// <summary>
    /// Label 0's entities in list order; the z-order tests read this order as the drawing order.
    /// </summary>
    EntityCollection LabelEntities => _design.Regions[0].LabelContents.Find(0).LabelEntities;

    [Fact]
    public void TextBarcodeAndRectangleAddedThroughTheEditorStandInTheDesign()
    {
        // Bounds are in inches as left, top, width, height, with an optional value. Each shape is
        // appended to label 0, so the list follows call order.
        ShapeBase text = _surface.CreateNewShapeAndAddToSelectedLabel(TextTool, new RectangleF(0.1f, 0.1f, 0.6f, 0.2f), "CABLE 7");
        ShapeBase barcode = _surface.CreateNewShapeAndAddToSelectedLabel(BarcodeTool, new RectangleF(0.1f, 0.4f, 0.6f, 0.3f), "12345");
        ShapeBase rectangle = _surface.CreateNewShapeAndAddToSelectedLabel(RectangleTool, new RectangleF(0.1f, 0.8f, 0.5f, 0.4f));

        Assert.Equal("CABLE 7", Assert.IsType<RichTextEntity>(text.LabelEntity).Value.Text);
        Assert.IsType<BarcodeEntity>(barcode.LabelEntity);
        Assert.IsType<RectangleEntity>(rectangle.LabelEntity);
        Assert.Equal(new[] { text.LabelEntity, barcode.LabelEntity, rectangle.LabelEntity }, LabelEntities.ToArray());
        // The design returns exactly the given bounds, so creating a rectangle neither snaps nor
        // resizes it.
        Assert.Equal(new RectangleF(0.1f, 0.8f, 0.5f, 0.4f), _design.Find(rectangle.LabelEntity.ID).GetBounds());
    }

    /// <summary>A MicroPDF417, like the other two-dimensional types, takes its height from its rows as its value grows.</summary>
    [Fact]
    public void AMicroPdf417ShapeTakesItsHeightFromItsContent()
    {
        var barcode = (BarcodeShape)_surface.CreateNewShapeAndAddToSelectedLabel(BarcodeTool, new RectangleF(0.1f, 0.4f, 0.6f, 0.3f), "123");
        var entity = (BarcodeEntity)barcode.LabelEntity;
        // The type and ratio are set on the entity after creation, so UpdateLabelEntitySize has to
        // run before the height means anything for MicroPDF417.
        entity.BarcodeType = BarcodeType.MicroPDF417;
        entity.XYRatio = 1;
        barcode.UpdateLabelEntitySize();
        // The height for the three-character value is the baseline the longer value must exceed.
        double rowsOf123 = entity.Height;

        entity.Value = "BELNENOR MICRO-0042 RACK 7";
        // Without this second resize the height would still be the one for "123".
        barcode.UpdateLabelEntitySize();

        Assert.True(entity.Height > rowsOf123, $"{entity.Height} > {rowsOf123}");
    }

    [Fact]
    public void UndoTakesTheNewestShapeOffTheDesignAndRedoPutsItBack()
    {
        ShapeBase text = _surface.CreateNewShapeAndAddToSelectedLabel(TextTool, new RectangleF(0.1f, 0.1f, 0.6f, 0.2f), "CABLE 7");
        ShapeBase rectangle = _surface.CreateNewShapeAndAddToSelectedLabel(RectangleTool, new RectangleF(0.1f, 0.8f, 0.5f, 0.4f));

        // Undo reverses only the latest step, the rectangle's creation. The text stays, the
        // rectangle's ID no longer resolves in the design, and a redo becomes available.
        _surface.Undo();

        Assert.Equal(new[] { text.LabelEntity }, LabelEntities.ToArray());
        Assert.Null(_design.Find(rectangle.LabelEntity.ID));
        Assert.True(_surface.CanRedo());

        _surface.Redo();

        Assert.Equal(new[] { text.LabelEntity, rectangle.LabelEntity }, LabelEntities.ToArray());
        // Redo restores the same entity instance, not a copy of it.
        Assert.Same(rectangle.LabelEntity, _design.Find(rectangle.LabelEntity.ID));
    }

    [Fact]
    public void MoveAndResizeOfTheSelectedShapeAreUndoneAndRedoneInTheDesign()
    {
        ShapeBase rectangle = _surface.CreateNewShapeAndAddToSelectedLabel(RectangleTool, new RectangleF(0.1f, 0.8f, 0.5f, 0.4f));
        EntityBase entity = rectangle.LabelEntity;
        // Selecting the shape makes it the target of MoveObject and of the selection properties
        // edited below.
        _surface.CurrentSelectedLabel.SelectShape(rectangle);

        // A nudge moves the selection one screen dot: 1 / 320 dpi at density 2 is 1/160 inch.
        _surface.MoveObject(MoveObject.Right);
        // With a nudge of 1/160 inch, X is 0.1 + 0.00625 = 0.10625 to four places, and Y is
        // unchanged.
        Assert.Equal(0.1f + 1f / 160, entity.Position.X, 4);
        Assert.Equal(0.8f, entity.Position.Y, 4);

        // The width edit reaches the entity only through ApplyChanges. That makes a second undo
        // step after the nudge.
        _surface.SelectionPropertiesInstance.LabelEntityProperties.Width = 0.9;
        _surface.SelectionPropertiesInstance.ApplyChanges();
        Assert.Equal(0.9, _design.Find(entity.ID).Width, 4);

        _surface.Undo();
        // The first undo reverts only the resize: the width is 0.5 again and the nudge stays.
        Assert.Equal(0.5, entity.Width, 4);
        Assert.Equal(0.1f + 1f / 160, entity.Position.X, 4);

        _surface.Undo();
        // The second undo brings back exactly the created position.
        Assert.Equal(new PointF(0.1f, 0.8f), entity.Position);

        // Both redos replay in their original order, and the entity stays the same instance in the
        // design.
        _surface.Redo();
        _surface.Redo();
        Assert.Equal(0.1f + 1f / 160, entity.Position.X, 4);
        Assert.Equal(0.9, entity.Width, 4);
        Assert.Same(entity, _design.Find(entity.ID));
    }

    [Fact]
    public void BringToFrontIsUndoneToTheShapesOwnPlaceInTheDrawingOrder()
    {
        ShapeBase a = _surface.CreateNewShapeAndAddToSelectedLabel(RectangleTool, new RectangleF(0.1f, 0.1f, 0.5f, 0.4f));
        ShapeBase b = _surface.CreateNewShapeAndAddToSelectedLabel(RectangleTool, new RectangleF(0.2f, 0.2f, 0.5f, 0.4f));
        ShapeBase c = _surface.CreateNewShapeAndAddToSelectedLabel(RectangleTool, new RectangleF(0.3f, 0.3f, 0.5f, 0.4f));
        // Selects the shape, then raises it to the front with SelectionChangeZOrder(true).
        void BringToFront(ShapeBase shape)
        {
            _surface.CurrentSelectedLabel.SelectShape(shape);
            _surface.SelectionChangeZOrder(true);
        }

        // the back one of three new shapes (all of one z-order) to the front, undone
        BringToFront(a);
        Assert.Equal(new[] { b.LabelEntity, c.LabelEntity, a.LabelEntity }, LabelEntities.ToArray());
        _surface.Undo();
        Assert.Equal(new[] { a.LabelEntity, b.LabelEntity, c.LabelEntity }, LabelEntities.ToArray());

        // the middle one of c, a, b to the front, undone
        _surface.Redo();
        // After the redo the order is b, c, a. Raising b gives c, a, b, and raising a then gives
        // c, b, a.
        BringToFront(b);
        BringToFront(a);
        Assert.Equal(new[] { c.LabelEntity, b.LabelEntity, a.LabelEntity }, LabelEntities.ToArray());
        _surface.Undo();
        // Undo puts a back in the middle slot it held just before, not at the back where it
        // started the test.
        Assert.Equal(new[] { c.LabelEntity, a.LabelEntity, b.LabelEntity }, LabelEntities.ToArray());
    }

    [Fact]
    public void AChangeBlockThatChangesNothingLeavesNothingToUndo()
    {
        ShapeBase rectangle = _surface.CreateNewShapeAndAddToSelectedLabel(RectangleTool, new RectangleF(0.1f, 0.8f, 0.5f, 0.4f));
        // The undo count is taken after the creation step, so the empty block is measured on its
        // own.
        int steps = _surface.GetUndoCount();

        using (_surface.DeclareChangeBlock())
        {
        }

        Assert.Equal(steps, _surface.GetUndoCount());
        // The only step left is the creation. Undoing it empties label 0 and leaves nothing
        // further to undo.
        _surface.Undo();
        Assert.Empty(LabelEntities);
        Assert.False(_surface.CanUndo());

        // A further Undo with nothing to undo changes nothing and does not throw.
        _surface.Undo();
        Assert.Empty(LabelEntities);
        Assert.Null(_design.Find(rectangle.LabelEntity.ID));
    }

    [Fact]
    public void ATapOnTheLabelsAndroidViewSelectsTheShapeUnderIt()
    {
        ShapeBase rectangle = _surface.CreateNewShapeAndAddToSelectedLabel(RectangleTool, new RectangleF(0.1f, 0.8f, 0.5f, 0.4f));
        PE.LabelEditor.Mobile.Label label = _surface.CurrentSelectedLabel;
        var handler = new LabelViewHandler();
        // The handler gets a MAUI context over an empty service provider before the label becomes
        // its virtual view; its PlatformView is then the label's Android view.
        handler.SetMauiContext(new MauiContext(new ServiceCollection().BuildServiceProvider()));
        handler.SetVirtualView(label);
        var view = (ContentViewGroup)handler.PlatformView;

        // The rectangle's middle, at 0.35 x 1.0 inches, is 56 x 160 density-independent units; the
        // view reports touches in pixels, twice as many at density 2.
        view.DispatchTouchEvent(MotionEvent.Obtain(MotionEventActions.Down, 0, 0, (112f, 320f)));
        // A down and an up at the same pixel make the tap; the selection then holds only the
        // rectangle's entity.
        view.DispatchTouchEvent(MotionEvent.Obtain(MotionEventActions.Up, 0, 0, (112f, 320f)));

        Assert.Equal(new[] { rectangle.LabelEntity }, _surface.SelectionPropertiesInstance.GetSelectedEntities());
    }

    /// <summary>Of three labels, deleting the middle one leaves the label now in its place selected.</summary>
    [Fact]
    public void TheLabelInTheDeletedOnesPlaceIsSelectedAmongTheShownLabels()
    {
        // Labels 0, 1 and 2 are created in the active region before one is deleted.
        foreach (int number in new[] { 0, 1, 2 })
            _surface.ActiveRegion.CreateLabelContent(number);
        // The labels shown side by side, as ShowLabelsInPrintPreview sets (it needs the main thread).
        typeof(EditorSurface).GetProperty(nameof(EditorSurface.CurrentDisplayType)).SetValue(_surface, DisplayType.PrintPreview);

        // Label 1 is deleted, and the label after it takes that place.
        _surface.DeleteLabel(1);

        // Exactly one shown LabelSurfaceView is selected, and its label number is 1.
        Assert.Equal(new[] { 1 }, _surface.Children.OfType<LabelSurfaceView>()
            .Where(v => v.MainSurface.IsSelected).Select(v => v.MainSurface.LabelSurfaceNumber));
    }

    /// <summary>A quarter turn of a 4 x 2 image comes back taller than wide; the image given keeps its own bitmap.</summary>
    [Fact]
    public void RotateImageReturnsTheTurnedImageAndLeavesTheGivenOne()
    {
        var image = new PE.LabelEditor.Renderers.Droid.BitmapImage();
        // A 4 x 2 pixel ARGB bitmap, wider than tall.
        image.InitializeFromImage(global::Android.Graphics.Bitmap.CreateBitmap(4, 2, global::Android.Graphics.Bitmap.Config.Argb8888));
        // A 1 x 1 context at 96 dpi is enough for RotateImage and is disposed at the end of the
        // test.
        using var context = new PE.LabelEditor.Renderers.Droid.DroidDrawingContext(1, 1, 96, 96);

        IBitmapImage turned = context.RotateImage(image, 90);

        // A quarter turn of 4 x 2 must come back taller than wide.
        Assert.True(turned.PixelHeight > turned.PixelWidth, $"{turned.PixelWidth} x {turned.PixelHeight}");
        // The given image still reports its own 4 x 2 size after the rotation.
        Assert.Equal((4, 2), (image.PixelWidth, image.PixelHeight));
    }

    /// <summary>A data column without formats, with no default prototype set, gets a new bound text for each row on the first side.</summary>
    [Fact]
    public void AColumnWithoutFormatsAndNoDefaultPrototypeGetsABoundTextForEachRow()
    {
        // One string column "Name" in a sheet named "cables". Each of the two rows holds a
        // RichTextDocument in column 0.
        var column = new DataSourceColumnMetadata { Name = "Name", DataType = "System.String" };
        var sheet = new DataSourceTableMetadata("cables", string.Empty, new List<DataSourceColumnMetadata> { column });
        var rows = new UdfDataTable { TableInfo = sheet };
        foreach (var name in new[] { "CABLE 7", "CABLE 8" })
            rows.AddNewRow().SetData(0, new RichTextDocument { Text = name });
        // The scheme binds database data from that sheet and lays entities out through
        // MobileDataLayoutManager.
        var scheme = new UdfDataScheme(BoundDataTypeGuids.DatabaseData) { TableToUse = sheet, LayoutManager = new MobileDataLayoutManager() };
        scheme.AddUdfDataColumnInfo(column);
        scheme.SetResultsTable(rows);
        // The static entities callback is cleared, so no default prototype is set before the
        // scheme is applied.
        MobileDataLayoutManager.GetEntitiesCallback = null;

        // The rows go onto labels 0 and 1 of the design.
        scheme.ApplyDataSchemeToDesign(_design, new[] { 0, 1 });

        // Each of the two labels must hold exactly one RichTextEntity, which carries its row's
        // text and its row index as DataRow.
        var texts = new[] { 0, 1 }.Select(n => Assert.IsType<RichTextEntity>(_design.Regions[0].LabelContents.Find(n).LabelEntities.Single())).ToArray();
        Assert.Equal(new[] { "CABLE 7", "CABLE 8" }, texts.Select(t => t.Value.Text));
        Assert.Equal(new[] { 0, 1 }, texts.Select(t => t.DataRow));
    }
}
