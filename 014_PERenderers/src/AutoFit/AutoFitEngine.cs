/*
 * Defines the contract for fitting rich text into given bounds, exposed through one process-wide
 * instance that can be replaced. Reading Instance builds a DefaultAutoFitEngine on first use, and
 * setting it swaps in another engine for every later caller. Assigning null makes the next read
 * build a fresh default. ZoneItem pairs a rectangle with a zone type, so region-based sizing can
 * take a list of areas. The cache dictionaries let implementations reuse fit data keyed by string.
 */
using CymeNia.Common;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;
using System.Collections.Generic;
using System.Drawing;

namespace PE.Renderers.AutoFit
{
    public abstract class AutoFitEngine
    {
        public class ZoneItem{
            public RectangleF BoundsRect { get; set; }
            public ZoneType Type { get; set; }

            public ZoneItem(RectangleF rect, ZoneType type) {
                BoundsRect = rect;
                Type = type;
            } 
        }

        private static AutoFitEngine autoFitEngine = null;

        public static AutoFitEngine Instance {
            get {
                if (autoFitEngine == null)
                {
                    autoFitEngine = new DefaultAutoFitEngine();
                }
                return autoFitEngine;
            }
            set {
                if (autoFitEngine != value)
                {
                    autoFitEngine = value;
                }
            }
        }

        public abstract AutoFitResult AutoSizeFixedRichTextEntity(Region region, EntityBase labelObject, int labelNumber, IDictionary<string, IList<AutoFitData>> cache);
        public abstract AutoFitResult AutoSizeRichTextEntity(Region region, EntityBase labelObject, int labelNumber, List<ZoneItem> zones, IDictionary<string, IList<AutoFitData>> cache);
        public abstract AutoFitResult MultiLineAutoFitTextToBounds(RichTextEntity textObject, RichTextDocument doc, SizeF bounds);
        public abstract AutoFitResult SingleLineAutoFitTextToBounds(RichTextEntity textObject, RichTextDocument doc, SizeF bounds, bool autoFitToSingleLine = false, bool onlyAutosizeVertically = false);
    }
}
