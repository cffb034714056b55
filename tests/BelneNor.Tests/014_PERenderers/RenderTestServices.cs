using System.Drawing;
using CymeNia.Common;
using CymeNia.UDF;
using PE.Renderers;
using SharedCommonUtilities;
using SimpleInjector;
using SkiaSharp;

namespace BelneNor.Tests.Renderers;

/// <summary>
/// The services the renderers resolve, over the SkiaSharp test surface, and helpers to render a
/// region's entities to a bitmap and find the ink on it.
/// </summary>
internal static class RenderTestServices
{
    public const double Dpi = 203;

    public static void Register()
    {
        var container = new Container();
        container.Options.EnableAutoVerification = false;
        container.Register<ITextFormatterFactory, SkiaTextFormatterFactory>();
        container.Register<IDrawingContextFactory, SkiaDrawingContextFactory>();
        container.RegisterInstance<IDevice>(new TestDevice());
        container.Register<ICommonBarcodeRenderer, PE.BarcodeLibrary.Phase2Renderers.CommonBarcodeRenderer>();
        DI.Init(container);
    }

    public static Region NewRegion()
    {
        var design = new Design();
        Region region = MakeCoreEntities.CreateNewRegion();
        MakeCoreEntities.SetupDefaultRegion(4, 2, region);
        region.OwnerDesign = design;
        design.Regions.Add(region);
        return region;
    }

    /// <summary>
    /// Renders the entities in print mode, as printing does, onto a white label of the size (in
    /// inches) and returns the bitmap.
    /// </summary>
    public static SKBitmap Render(IEnumerable<EntityBase> entities, double widthInches, double heightInches)
    {
        var factory = DI.Container.GetInstance<IDrawingContextFactory>();
        var target = (SkiaRenderTargetBitmap)factory.CreateRenderTargetBitmap(widthInches * Dpi, heightInches * Dpi, Dpi, Dpi);
        using (DrawingContext context = factory.CreateDrawingContext(target))
        {
            context.FillBackgroundWithColor(Color.White);
            foreach (EntityBase entity in entities)
                RendererFactory.GetRenderer(entity.TypeId).Render(context, entity, DrawMode.Print, new RenderOverride());
        }

        return target.Bitmap;
    }

    /// <summary>
    /// The bounds of the dark pixels in the part of the bitmap given in dots (96 to the inch), or
    /// an empty rectangle where there are none.
    /// </summary>
    public static Rectangle InkBounds(SKBitmap bitmap, RectangleF areaInDots)
    {
        double scale = Dpi / 96;
        int left = Math.Max(0, (int)Math.Floor(areaInDots.Left * scale));
        int top = Math.Max(0, (int)Math.Floor(areaInDots.Top * scale));
        int right = Math.Min(bitmap.Width, (int)Math.Ceiling(areaInDots.Right * scale));
        int bottom = Math.Min(bitmap.Height, (int)Math.Ceiling(areaInDots.Bottom * scale));
        int minX = int.MaxValue, minY = int.MaxValue, maxX = -1, maxY = -1;
        for (int y = top; y < bottom; y++)
            for (int x = left; x < right; x++)
            {
                SKColor c = bitmap.GetPixel(x, y);
                if (c.Red + c.Green + c.Blue < 384)
                {
                    minX = Math.Min(minX, x);
                    minY = Math.Min(minY, y);
                    maxX = Math.Max(maxX, x);
                    maxY = Math.Max(maxY, y);
                }
            }

        return maxX < 0 ? Rectangle.Empty : Rectangle.FromLTRB(minX, minY, maxX + 1, maxY + 1);
    }

    /// <summary>
    /// How many dark pixels lie outside all the areas (in dots).
    /// </summary>
    public static int InkOutside(SKBitmap bitmap, params RectangleF[] areasInDots)
    {
        double scale = Dpi / 96;
        int count = 0;
        for (int y = 0; y < bitmap.Height; y++)
            for (int x = 0; x < bitmap.Width; x++)
            {
                SKColor c = bitmap.GetPixel(x, y);
                if (c.Red + c.Green + c.Blue >= 384)
                    continue;
                var dot = new PointF((float)((x + 0.5) / scale), (float)((y + 0.5) / scale));
                if (!areasInDots.Any(a => RectangleF.Inflate(a, 1, 1).Contains(dot)))
                    count++;
            }

        return count;
    }

    private sealed class TestDevice : IDevice, IDisplay
    {
        public IDisplay Display => this;
        public double Xdpi => Dpi;
        public double Ydpi => Dpi;
        public double Scale => 1;
        public double Height => 0;
        public double Width => 0;
        public double WidthRequestInInches(double inches) => inches * Xdpi;
        public bool IsPortraitOrientation => true;
        public bool IsDroid() => true;
        public bool IsiOS() => false;
    }
}
