/*
 * Mask strings and their symbols: '*' marks any character, 'C' the check digit, '%' a separator
 * and '#' an empty place. UPCA has 11 '*' plus 'C', twelve places in all. Each Ext variant adds a
 * 2- or 5-place group after its base mask.
 */
using System;
using PE.BarcodeLibrary.Encoders;
using CymeNia.UDF;

namespace PE.BarcodeLibrary
{
    using Renderers;

    public class TextMaskCollection
    {
        public static readonly String UPCA = "*%*****%*****%C";

        public static readonly String UPCE = "*%******%C";

        public static readonly String EAN13 = "*%******%*****C%";
        public static readonly String EAN13Ext2 = "*%******%*****C%%**%";
        public static readonly String EAN13Ext5 = "*%******%*****C%%*****%";

        public static readonly String EAN8 = "%****%***C%";
        public static readonly String EAN8Ext2 = "%****%***C%%**%";
        public static readonly String EAN8Ext5 = "%****%***C%%*****%";

        public static readonly String MASK_ANY_CHAR = "*";
        public static readonly String MASK_CHECK_DIGIT = "C";
        public static readonly String MASK_EMPTY_CHAR = "#";
        public static readonly String MASK_SEPARATOR = "%";
    }
}
