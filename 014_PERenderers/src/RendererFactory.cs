/*
 * Maps tool-type GUIDs to renderer instances. Each renderer is created on first request and cached
 * per GUID in a static dictionary, so every caller shares the same instance for an id. Barcode
 * renderers are the exception: each request builds a new one, wires it to an
 * ICommonBarcodeRenderer from the DI container, and never caches it.
 */
using System;
using System.Collections.Generic;
using static CymeNia.Common.DI;

namespace PE.Renderers
{
    public static class RendererFactory
    {
        private static readonly object _locker = new object();
        private static readonly Dictionary<Guid, IRenderer> _rendererCache = new Dictionary<Guid, IRenderer>();

        public static IRenderer GetRenderer(string toolTypeId)
        {
            // Guid.Parse throws FormatException for text that is not a GUID, before any lookup.
            return GetRenderer(System.Guid.Parse(toolTypeId));
        }

        public static IRenderer GetRenderer(System.Guid toolTypeId)
        {

            // One lock covers both the cache check and construction, so two threads asking for a
            // new id cannot create two instances.
            lock (_locker)
            {
                IRenderer renderer;

           

                if (_rendererCache.ContainsKey(toolTypeId))
                {
                    renderer = _rendererCache[toolTypeId];
                }
                else
                {
                    // Guid.ToString() yields lowercase hex, so it is uppercased to match the case
                    // labels. Ids that share one label still get separate instances and cache
                    // entries.
                    switch (toolTypeId.ToString().ToUpper())
                    {
                        //bar code
                        case "9CA4BBBE-7CF5-441B-984D-BF378F122262":
                            var commonBarcodeRenderer = Container.GetInstance<ICommonBarcodeRenderer>();
                            renderer = new BarcodeRenderer();
                            ((BarcodeRenderer)renderer).CommonBarcodeRenderer = commonBarcodeRenderer;
                            break;

                        //group entity
                        case "71240D61-B38D-4DC4-92BB-25AA34E9F5ED":
                            renderer = new GroupEntityRenderer();
                            break;

                        //image
                        case "006A4243-C44E-47D3-86E4-690ADD99A87E":
                        case "A01C2EE7-92DC-4E37-B440-D677516414B1":
                            renderer = new ImageRenderer();
                            break;

                        //line
                        case "013E87E5-604E-4E45-A7A4-F12DCC08DCA3":
                            renderer = new LineRenderer();
                            break;

                        //path
                        case "494F4483-C461-42DB-8E0E-29FAEB8DF3E9":
                        case "3ED3AD31-8011-4D20-B127-51BC56A0BED3":
                        case "B12C7FD5-363B-4FFB-88FC-DA3EBA36F919":
                            renderer = new PolyPolyLineRenderer();
                            break;

                        //rectangle
                        case "2B0AA1D3-9929-4DCA-8D3D-278440B6CAD6":
                            renderer = new RectangleRenderer();
                            break;

                        //regular text
                        case "CFBE4EB0-037B-11DE-8C30-0800200C9A66":
                            renderer = new RichTextRenderer();
                            break;

                        //dynamic text
                        case "F69D13A3-48FB-4ABB-97D5-64414CC15B2B":
                            renderer = new RichTextRenderer();
                            break;

                        //text area old
                        case "B120EE7A-3CEC-47B7-922E-52B5E7366534":
                            renderer = new StackedTextRenderer();
                            break;

                        //text area new
                        case "43186070-E858-4A40-AFBC-25245C4823F6":
                            renderer = new StackedTextRenderer();
                            break;

                        //invalid renderer
                        default:
                            // An unknown id yields null, and that null is cached as well, so later
                            // requests for the same id return null straight from the cache.
                            renderer = null;
                            break;
                    }

                    // We cannot cache barcode renderer because it is unique per object.
                    // The UDF object needs the barcode renderer
                    if (toolTypeId.ToString().ToUpper() != "9CA4BBBE-7CF5-441B-984D-BF378F122262")
                    {
                        // Add would throw on a duplicate key, but the ContainsKey check under the
                        // same lock rules that out.
                        _rendererCache.Add(toolTypeId, renderer);
                    }
                }

                return renderer;
            }
        }
    }
}
