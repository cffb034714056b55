/*
 * Converts human-readable GS1 Application Identifier text such as "(01)12345678901231(10)ABC" into
 * one string for an encoder. That string is a leading ！ marker, then each AI number followed
 * directly by its data, with ！ placed after variable-length elements that are not last.
 * ConvertToCode128FNC1SeparatedString drives the work: BreakDownToAIDataPairs splits the text at
 * parenthesized numbers, GetAiElementInfo looks each number up in the static definition table, and
 * ParseAIElementInfo turns the matching comma-separated line into an AIElementInfo carrying the
 * Yes/No separator flag. The table is the only shared state; it is built once and only read here.
 * Input already starting with the marker passes through unchanged, and input with no known AI
 * comes back after the marker with a logged warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CymeNia.Logging;

namespace PE.BarcodeLibrary.TwoDimensional.GS1DataMatrix
{
    /// <summary>
    /// Holds only static members and no per-instance state, so every call works purely from its
    /// argument and the shared definition table below; creating an instance gives access to nothing
    /// extra. The public entry point is ConvertToCode128FNC1SeparatedString. Code in the same
    /// assembly can also call GetAiElementInfo directly with a dictionary that is already split
    /// into AI number and data, skipping the parenthesis parsing.
    /// </summary>
    public class AIElementHelper
    {
        /// <summary>
        /// Splits human-readable text into pairs of AI number and data. Each parenthesized group of
        /// two to four digits starts an element, and its data runs up to the next such group or the
        /// end of the string. Example: "(01)12345678901231(10)ABC" gives {"01": "12345678901231",
        /// "10": "ABC"}. Any text before the first group is dropped, text with no group yields an
        /// empty dictionary, and a group followed directly by another yields an empty data string
        /// for the first one.
        /// </summary>
        private static Dictionary<string, string> BreakDownToAIDataPairs(string hrText)
        {
            // Keyed by the AI digits without parentheses. A repeated AI overwrites the earlier
            // value through the indexer below instead of throwing, so "(10)A(10)B" keeps only "B",
            // and the key keeps its original position in the enumeration.
            Dictionary<string, string> elements = new Dictionary<string, string>();
            // The escaped parentheses are literal brackets, and \d{2,4} limits AI numbers to two,
            // three or four digits. "(1)" or "(12345)" are not treated as element starts, so they
            // stay inside the data of the element before them.
            string pattern = "\\(\\d{2,4}\\)";
            // Matches come back in left-to-right order, and the loop depends on that to find where
            // each element's data ends. The pattern has no ^ or $ anchors, so the Multiline option
            // has no effect on what is found. A null hrText never gets this far, because the
            // public caller throws on StartsWith first.
            MatchCollection matches = Regex.Matches(hrText, pattern, RegexOptions.Multiline);
            // Despite its name, this holds the index just past the current match, which is where
            // that element's data begins.
            int length;
            // One pass per AI group. With zero matches the body never runs and the empty
            // dictionary is returned, which leads the caller into its fallback path.
            for (int i = 0; i < matches.Count; i++)
            {
                // Data start = match index + match length. For "(10)" found at index 18 that is 18
                // + 4 = 22.
                length = matches[i].Index + matches[i].Length;
                // Default end for the last element: its data extends to the end of the text, so
                // every trailing character, including stray text, belongs to the final AI.
                int next = hrText.Length;
                // Only a following match can cut the data short; checking i + 1 against Count
                // keeps the lookahead inside the collection on the last iteration.
                if (i + 1 < matches.Count)
                {
                    // The next group's opening parenthesis marks where this element's data stops.
                    next = matches[i + 1].Index;
                }
                // Strips both parentheses to form the key, then takes next - length characters.
                // For "(01)12345678901231(10)ABC", i = 0 gives Substring(4, 18 - 4) =
                // "12345678901231" and i = 1 gives Substring(22, 25 - 22) = "ABC". The count is
                // never negative, because regex matches don't overlap and so next is always at or
                // after length.
                elements[matches[i].Value.Replace("(", "").Replace(")", "")] = hrText.Substring(length, next - length);
            }
            // The enumeration order of this dictionary sets the order of GetAiElementInfo's list,
            // and through it the element order in the encoded string.
            return elements;
        }

        /// <summary>
        /// Builds the encoder input from human-readable text: the ！ marker first, then each
        /// recognized AI number with its data, and ！ after each variable-length element that is not
        /// last. Example: "(01)12345678901231(10)ABC(21)XYZ" becomes
        /// "！011234567890123110ABC！21XYZ". The 01 line is flagged No, 10 is flagged Yes and not
        /// last, and 21 is last. A null argument throws NullReferenceException at the StartsWith
        /// check.
        /// </summary>
        public static string ConvertToCode128FNC1SeparatedString(string hrText)
        {
            // Text that already starts with the marker counts as already converted and is returned
            // untouched, so running the conversion twice does not add a second marker or re-split
            // the data. StartsWith(string) uses a culture-sensitive comparison.
            if (hrText.StartsWith("！"))
                return hrText;

            // Unknown numbers are filtered out only in the next step; this split keys on any
            // parenthesized two-to-four-digit group, so AIs missing from the table still appear
            // here.
            var aiResults = BreakDownToAIDataPairs(hrText);
            // Keeps only the AIs found in the definition table, each with its padded number,
            // separator flag and extracted data. AIs missing from the table are dropped without
            // logging, along with their data: in "(01)12345678901231(19)X" the "(19)X" part
            // disappears from the output, because no table line has that number.
            var aiInfoResults = GetAiElementInfo(aiResults);

            // Output accumulates here in element order; nothing is written to it before the
            // marker.
            StringBuilder sb = new StringBuilder();
            // The marker leads the result on both the parsed path and the fallback path. That is
            // what lets the early return at the top recognize this method's own output.
            sb.Append("！");

            // Zero infos happens when the text has no parenthesized group at all, or when none of
            // its numbers is in the table. In both cases the raw text is kept, so the result is
            // not just the bare marker.
            if (aiInfoResults.Count == 0)
            {
                // The original text is copied verbatim, parentheses included, so "ABC" becomes
                // "！ABC" and "(19)X" becomes "！(19)X".
                sb.Append(hrText);
                // Logs the rejected input at warning level through the shared logger instance,
                // tagged with this class's type. The method still returns a string instead of
                // throwing, so this log entry is the only sign to callers that parsing found
                // nothing.
                ProxyLogger
                    .Instance
                    .Warn(typeof(AIElementHelper), $"'{hrText}' AiData parse error.");
            }
            else
            {
                // 1-based position of the element being written, compared with Count to recognize
                // the last element.
                int indexAi = 0;
                // Walks the elements in the order GetAiElementInfo produced them, which follows
                // the split dictionary's key enumeration, not any fixed order from the table.
                foreach (var aiInfo in aiInfoResults)
                {
                    // Incremented before the separator check, so on the final element indexAi
                    // equals aiInfoResults.Count.
                    ++indexAi;
                    // AINumber comes from the table line, not the user text. Single-digit table
                    // numbers are padded to two digits, so "(01)" is written as "01" and "(00)" as
                    // "00".
                    sb.Append(aiInfo.AINumber);
                    // Data is written exactly as split from the input, whatever its length or
                    // characters; the stored pattern plays no part in this step.
                    sb.Append(aiInfo.AIData);

                    // A separator goes only after elements whose table flag is Yes, and only
                    // between elements: a lone element never gets one, and the last element never
                    // does. With 01 (No), 10 (Yes), 21 (Yes) the separator follows 10 only. In the
                    // order 01, 21, 10 it follows 21 only, because 10 is then last.
                    if (aiInfoResults.Count > 1 && (aiInfo.IsFNC1Needed && indexAi != aiInfoResults.Count)) // last FNC1 don't need
                    {
                        // The same ！ marker that opens the string, used here to end the preceding
                        // variable-length data so the next AI number follows it. Elements flagged
                        // No are written back to back with the next AI.
                        sb.Append("！");
                    }
                }
            }

            // The result is never empty. An empty hrText has no matches, so the fallback appends
            // nothing and the result is the marker alone, with a warning logged.
            return sb.ToString();
        }

        /// <summary>
        /// Definition table with one line per AI. Its fields are number, description, format, data
        /// title, Yes/No flag and a regular expression, separated by commas. Any field that itself
        /// contains a comma, whether in text or in a {min,max} quantifier, is wrapped in double
        /// quotes, which ParseAIElementInfo reassembles. Lookup searches for the text "^number(" in
        /// the line, so each pattern must begin with that exact prefix. The list is static and
        /// never modified in this class, so all calls share it; an AI is recognized only if it has
        /// a line here.
        /// </summary>
        private static List<string> _aiDefinitionSourceDocument = new List<string>
        {
            "0,Serial Shipping Container Code (SSCC),N2+N18,SSCC,No,^00(\\d{18})$",
            "1,Global Trade Item Number (GTIN),N2+N14,GTIN,No,^01(\\d{14})$",
            "2,Global Trade Item Number (GTIN) of contained trade items,N2+N14,CONTENT,No,^02(\\d{14})$",
            "10,Batch or lot number,N2+X..20,BATCH/LOT,Yes,\"^10([!-\"%-/0-9:-?A-Z_a-z]{0,20})$\"",
            "11,Production date (YYMMDD),N2+N6,PROD DATE,No,^11(\\d{6})$",
            "12,Due date (YYMMDD),N2+N6,DUE DATE,No,^12(\\d{6})$",
            "13,Packaging date (YYMMDD),N2+N6,PACK DATE,No,^13(\\d{6})$",
            "15,Best before date (YYMMDD),N2+N6,BEST BEFORE or BEST BY,No,^15(\\d{6})$",
            "16,Sell by date (YYMMDD),N2+N6,SELL BY,No,^16(\\d{6})$",
            "17,Expiration date (YYMMDD),N2+N6,USE BY OR EXPIRY,No,^17(\\d{6})$",
            "20,Internal product variant,N2+N2,VARIANT,No,^20(\\d{2})$",
            "21,Serial number,N2+X..20,SERIAL,Yes,\"^21([!-\"%-/0-9:-?A-Z_a-z]{0,20})$\"",
            "22,Consumer product variant,N2+X..20,CPV,Yes,\"^22([!-\"%-/0-9:-?A-Z_a-z]{0,20})$\"",
            "235,\"Third Party Controlled, Serialised Extension of GTIN (TPX)\",N3+X..28,TPX,Yes,\"^235([!-\"%-/0-9:-?A-Z_a-z]{0,28})$\"",
            "240,Additional product identification assigned by the manufacturer,N3+X..30,ADDITIONAL ID,Yes,\"^240([!-\"%-/0-9:-?A-Z_a-z]{0,30})$\"",
            "241,Customer part number,N3+X..30,CUST. PART NO.,Yes,\"^241([!-\"%-/0-9:-?A-Z_a-z]{0,30})$\"",
            "242,Made-to-Order variation number,N3+N..6,MTO VARIANT,Yes,\"^242(\\d{0,6})$\"",
            "243,Packaging component number,N3+X..20,PCN,Yes,\"^243([!-\"%-/0-9:-?A-Z_a-z]{0,20})$\"",
            "250,Secondary serial number,N3+X..30,SECONDARY SERIAL,Yes,\"^250([!-\"%-/0-9:-?A-Z_a-z]{0,30})$\"",
            "251,Reference to source entity,N3+X..30,REF. TO SOURCE,Yes,\"^251([!-\"%-/0-9:-?A-Z_a-z]{0,30})$\"",
            "253,Global Document Type Identifier (GDTI),N3+N13+X..17,GDTI,Yes,\"^253(\\d{13})([!-\"%-/0-9:-?A-Z_a-z]{0,17})$\"",
            "254,Global Location Number (GLN) extension component,N3+X..20,GLN EXTENSION COMPONENT,Yes,\"^254([!-\"%-/0-9:-?A-Z_a-z]{0,20})$\"",
            "255,Global Coupon Number (GCN),N3+N13+N..12,GCN,Yes,\"^255(\\d{13})(\\d{0,12})$\"",
            "30,Variable count of items (variable measure trade item),N2+N..8,VAR. COUNT,Yes,\"^30(\\d{0,8})$\"",
            "3100,\"Net weight, kilograms (variable measure trade item)\",N4+N6,NET WEIGHT (kg),No,^3100(\\d{6})$",
            "3101,\"Net weight, kilograms (variable measure trade item)\",N4+N6,NET WEIGHT (kg),No,^3101(\\d{6})$",
            "3102,\"Net weight, kilograms (variable measure trade item)\",N4+N6,NET WEIGHT (kg),No,^3102(\\d{6})$",
            "3103,\"Net weight, kilograms (variable measure trade item)\",N4+N6,NET WEIGHT (kg),No,^3103(\\d{6})$",
            "3104,\"Net weight, kilograms (variable measure trade item)\",N4+N6,NET WEIGHT (kg),No,^3104(\\d{6})$",
            "3105,\"Net weight, kilograms (variable measure trade item)\",N4+N6,NET WEIGHT (kg),No,^3105(\\d{6})$",
            "3110,\"Length or first dimension, metres (variable measure trade item)\",N4+N6,LENGTH (m),No,^3110(\\d{6})$",
            "3111,\"Length or first dimension, metres (variable measure trade item)\",N4+N6,LENGTH (m),No,^3111(\\d{6})$",
            "3112,\"Length or first dimension, metres (variable measure trade item)\",N4+N6,LENGTH (m),No,^3112(\\d{6})$",
            "3113,\"Length or first dimension, metres (variable measure trade item)\",N4+N6,LENGTH (m),No,^3113(\\d{6})$",
            "3114,\"Length or first dimension, metres (variable measure trade item)\",N4+N6,LENGTH (m),No,^3114(\\d{6})$",
            "3115,\"Length or first dimension, metres (variable measure trade item)\",N4+N6,LENGTH (m),No,^3115(\\d{6})$",
            "3120,\"Width, diameter, or second dimension, metres (variable measure trade item)\",N4+N6,WIDTH (m),No,^3120(\\d{6})$",
            "3121,\"Width, diameter, or second dimension, metres (variable measure trade item)\",N4+N6,WIDTH (m),No,^3121(\\d{6})$",
            "3122,\"Width, diameter, or second dimension, metres (variable measure trade item)\",N4+N6,WIDTH (m),No,^3122(\\d{6})$",
            "3123,\"Width, diameter, or second dimension, metres (variable measure trade item)\",N4+N6,WIDTH (m),No,^3123(\\d{6})$",
            "3124,\"Width, diameter, or second dimension, metres (variable measure trade item)\",N4+N6,WIDTH (m),No,^3124(\\d{6})$",
            "3125,\"Width, diameter, or second dimension, metres (variable measure trade item)\",N4+N6,WIDTH (m),No,^3125(\\d{6})$",
            "3130,\"Depth, thickness, height, or third dimension, metres (variable measure trade item)\",N4+N6,HEIGHT (m),No,^3130(\\d{6})$",
            "3131,\"Depth, thickness, height, or third dimension, metres (variable measure trade item)\",N4+N6,HEIGHT (m),No,^3131(\\d{6})$",
            "3132,\"Depth, thickness, height, or third dimension, metres (variable measure trade item)\",N4+N6,HEIGHT (m),No,^3132(\\d{6})$",
            "3133,\"Depth, thickness, height, or third dimension, metres (variable measure trade item)\",N4+N6,HEIGHT (m),No,^3133(\\d{6})$",
            "3134,\"Depth, thickness, height, or third dimension, metres (variable measure trade item)\",N4+N6,HEIGHT (m),No,^3134(\\d{6})$",
            "3135,\"Depth, thickness, height, or third dimension, metres (variable measure trade item)\",N4+N6,HEIGHT (m),No,^3135(\\d{6})$",
            "3140,\"Area, square metres (variable measure trade item)\",N4+N6,AREA (m<sup>2</sup>),No,^3140(\\d{6})$",
            "3141,\"Area, square metres (variable measure trade item)\",N4+N6,AREA (m<sup>2</sup>),No,^3141(\\d{6})$",
            "3142,\"Area, square metres (variable measure trade item)\",N4+N6,AREA (m<sup>2</sup>),No,^3142(\\d{6})$",
            "3143,\"Area, square metres (variable measure trade item)\",N4+N6,AREA (m<sup>2</sup>),No,^3143(\\d{6})$",
            "3144,\"Area, square metres (variable measure trade item)\",N4+N6,AREA (m<sup>2</sup>),No,^3144(\\d{6})$",
            "3145,\"Area, square metres (variable measure trade item)\",N4+N6,AREA (m<sup>2</sup>),No,^3145(\\d{6})$",
            "3150,\"Net volume, litres (variable measure trade item)\",N4+N6,NET VOLUME (l),No,^3150(\\d{6})$",
            "3151,\"Net volume, litres (variable measure trade item)\",N4+N6,NET VOLUME (l),No,^3151(\\d{6})$",
            "3152,\"Net volume, litres (variable measure trade item)\",N4+N6,NET VOLUME (l),No,^3152(\\d{6})$",
            "3153,\"Net volume, litres (variable measure trade item)\",N4+N6,NET VOLUME (l),No,^3153(\\d{6})$",
            "3154,\"Net volume, litres (variable measure trade item)\",N4+N6,NET VOLUME (l),No,^3154(\\d{6})$",
            "3155,\"Net volume, litres (variable measure trade item)\",N4+N6,NET VOLUME (l),No,^3155(\\d{6})$",
            "3160,\"Net volume, cubic metres (variable measure trade item)\",N4+N6,NET VOLUME (m<sup>3</sup>),No,^3160(\\d{6})$",
            "3161,\"Net volume, cubic metres (variable measure trade item)\",N4+N6,NET VOLUME (m<sup>3</sup>),No,^3161(\\d{6})$",
            "3162,\"Net volume, cubic metres (variable measure trade item)\",N4+N6,NET VOLUME (m<sup>3</sup>),No,^3162(\\d{6})$",
            "3163,\"Net volume, cubic metres (variable measure trade item)\",N4+N6,NET VOLUME (m<sup>3</sup>),No,^3163(\\d{6})$",
            "3164,\"Net volume, cubic metres (variable measure trade item)\",N4+N6,NET VOLUME (m<sup>3</sup>),No,^3164(\\d{6})$",
            "3165,\"Net volume, cubic metres (variable measure trade item)\",N4+N6,NET VOLUME (m<sup>3</sup>),No,^3165(\\d{6})$",
            "3200,\"Net weight, pounds (variable measure trade item)\",N4+N6,NET WEIGHT (lb),No,^3200(\\d{6})$",
            "3201,\"Net weight, pounds (variable measure trade item)\",N4+N6,NET WEIGHT (lb),No,^3201(\\d{6})$",
            "3202,\"Net weight, pounds (variable measure trade item)\",N4+N6,NET WEIGHT (lb),No,^3202(\\d{6})$",
            "3203,\"Net weight, pounds (variable measure trade item)\",N4+N6,NET WEIGHT (lb),No,^3203(\\d{6})$",
            "3204,\"Net weight, pounds (variable measure trade item)\",N4+N6,NET WEIGHT (lb),No,^3204(\\d{6})$",
            "3205,\"Net weight, pounds (variable measure trade item)\",N4+N6,NET WEIGHT (lb),No,^3205(\\d{6})$",
            "3210,\"Length or first dimension, inches (variable measure trade item)\",N4+N6,LENGTH (in),No,^3210(\\d{6})$",
            "3211,\"Length or first dimension, inches (variable measure trade item)\",N4+N6,LENGTH (in),No,^3211(\\d{6})$",
            "3212,\"Length or first dimension, inches (variable measure trade item)\",N4+N6,LENGTH (in),No,^3212(\\d{6})$",
            "3213,\"Length or first dimension, inches (variable measure trade item)\",N4+N6,LENGTH (in),No,^3213(\\d{6})$",
            "3214,\"Length or first dimension, inches (variable measure trade item)\",N4+N6,LENGTH (in),No,^3214(\\d{6})$",
            "3215,\"Length or first dimension, inches (variable measure trade item)\",N4+N6,LENGTH (in),No,^3215(\\d{6})$",
            "3220,\"Length or first dimension, feet (variable measure trade item)\",N4+N6,LENGTH (ft),No,^3220(\\d{6})$",
            "3221,\"Length or first dimension, feet (variable measure trade item)\",N4+N6,LENGTH (ft),No,^3221(\\d{6})$",
            "3222,\"Length or first dimension, feet (variable measure trade item)\",N4+N6,LENGTH (ft),No,^3222(\\d{6})$",
            "3223,\"Length or first dimension, feet (variable measure trade item)\",N4+N6,LENGTH (ft),No,^3223(\\d{6})$",
            "3224,\"Length or first dimension, feet (variable measure trade item)\",N4+N6,LENGTH (ft),No,^3224(\\d{6})$",
            "3225,\"Length or first dimension, feet (variable measure trade item)\",N4+N6,LENGTH (ft),No,^3225(\\d{6})$",
            "3230,\"Length or first dimension, yards (variable measure trade item)\",N4+N6,LENGTH (yd),No,^3230(\\d{6})$",
            "3231,\"Length or first dimension, yards (variable measure trade item)\",N4+N6,LENGTH (yd),No,^3231(\\d{6})$",
            "3232,\"Length or first dimension, yards (variable measure trade item)\",N4+N6,LENGTH (yd),No,^3232(\\d{6})$",
            "3233,\"Length or first dimension, yards (variable measure trade item)\",N4+N6,LENGTH (yd),No,^3233(\\d{6})$",
            "3234,\"Length or first dimension, yards (variable measure trade item)\",N4+N6,LENGTH (yd),No,^3234(\\d{6})$",
            "3235,\"Length or first dimension, yards (variable measure trade item)\",N4+N6,LENGTH (yd),No,^3235(\\d{6})$",
            "3240,\"Width, diameter, or second dimension, inches (variable measure trade item)\",N4+N6,WIDTH (in),No,^3240(\\d{6})$",
            "3241,\"Width, diameter, or second dimension, inches (variable measure trade item)\",N4+N6,WIDTH (in),No,^3241(\\d{6})$",
            "3242,\"Width, diameter, or second dimension, inches (variable measure trade item)\",N4+N6,WIDTH (in),No,^3242(\\d{6})$",
            "3243,\"Width, diameter, or second dimension, inches (variable measure trade item)\",N4+N6,WIDTH (in),No,^3243(\\d{6})$",
            "3244,\"Width, diameter, or second dimension, inches (variable measure trade item)\",N4+N6,WIDTH (in),No,^3244(\\d{6})$",
            "3245,\"Width, diameter, or second dimension, inches (variable measure trade item)\",N4+N6,WIDTH (in),No,^3245(\\d{6})$",
            "3250,\"Width, diameter, or second dimension, feet (variable measure trade item)\",N4+N6,WIDTH (ft),No,^3250(\\d{6})$",
            "3251,\"Width, diameter, or second dimension, feet (variable measure trade item)\",N4+N6,WIDTH (ft),No,^3251(\\d{6})$",
            "3252,\"Width, diameter, or second dimension, feet (variable measure trade item)\",N4+N6,WIDTH (ft),No,^3252(\\d{6})$",
            "3253,\"Width, diameter, or second dimension, feet (variable measure trade item)\",N4+N6,WIDTH (ft),No,^3253(\\d{6})$",
            "3254,\"Width, diameter, or second dimension, feet (variable measure trade item)\",N4+N6,WIDTH (ft),No,^3254(\\d{6})$",
            "3255,\"Width, diameter, or second dimension, feet (variable measure trade item)\",N4+N6,WIDTH (ft),No,^3255(\\d{6})$",
            "3260,\"Width, diameter, or second dimension, yards (variable measure trade item)\",N4+N6,WIDTH (yd),No,^3260(\\d{6})$",
            "3261,\"Width, diameter, or second dimension, yards (variable measure trade item)\",N4+N6,WIDTH (yd),No,^3261(\\d{6})$",
            "3262,\"Width, diameter, or second dimension, yards (variable measure trade item)\",N4+N6,WIDTH (yd),No,^3262(\\d{6})$",
            "3263,\"Width, diameter, or second dimension, yards (variable measure trade item)\",N4+N6,WIDTH (yd),No,^3263(\\d{6})$",
            "3264,\"Width, diameter, or second dimension, yards (variable measure trade item)\",N4+N6,WIDTH (yd),No,^3264(\\d{6})$",
            "3265,\"Width, diameter, or second dimension, yards (variable measure trade item)\",N4+N6,WIDTH (yd),No,^3265(\\d{6})$",
            "3270,\"Depth, thickness, height, or third dimension, inches (variable measure trade item)\",N4+N6,HEIGHT (in),No,^3270(\\d{6})$",
            "3271,\"Depth, thickness, height, or third dimension, inches (variable measure trade item)\",N4+N6,HEIGHT (in),No,^3271(\\d{6})$",
            "3272,\"Depth, thickness, height, or third dimension, inches (variable measure trade item)\",N4+N6,HEIGHT (in),No,^3272(\\d{6})$",
            "3273,\"Depth, thickness, height, or third dimension, inches (variable measure trade item)\",N4+N6,HEIGHT (in),No,^3273(\\d{6})$",
            "3274,\"Depth, thickness, height, or third dimension, inches (variable measure trade item)\",N4+N6,HEIGHT (in),No,^3274(\\d{6})$",
            "3275,\"Depth, thickness, height, or third dimension, inches (variable measure trade item)\",N4+N6,HEIGHT (in),No,^3275(\\d{6})$",
            "3280,\"Depth, thickness, height, or third dimension, feet (variable measure trade item)\",N4+N6,HEIGHT (ft),No,^3280(\\d{6})$",
            "3281,\"Depth, thickness, height, or third dimension, feet (variable measure trade item)\",N4+N6,HEIGHT (ft),No,^3281(\\d{6})$",
            "3282,\"Depth, thickness, height, or third dimension, feet (variable measure trade item)\",N4+N6,HEIGHT (ft),No,^3282(\\d{6})$",
            "3283,\"Depth, thickness, height, or third dimension, feet (variable measure trade item)\",N4+N6,HEIGHT (ft),No,^3283(\\d{6})$",
            "3284,\"Depth, thickness, height, or third dimension, feet (variable measure trade item)\",N4+N6,HEIGHT (ft),No,^3284(\\d{6})$",
            "3285,\"Depth, thickness, height, or third dimension, feet (variable measure trade item)\",N4+N6,HEIGHT (ft),No,^3285(\\d{6})$",
            "3290,\"Depth, thickness, height, or third dimension, yards (variable measure trade item)\",N4+N6,HEIGHT (yd),No,^3290(\\d{6})$",
            "3291,\"Depth, thickness, height, or third dimension, yards (variable measure trade item)\",N4+N6,HEIGHT (yd),No,^3291(\\d{6})$",
            "3292,\"Depth, thickness, height, or third dimension, yards (variable measure trade item)\",N4+N6,HEIGHT (yd),No,^3292(\\d{6})$",
            "3293,\"Depth, thickness, height, or third dimension, yards (variable measure trade item)\",N4+N6,HEIGHT (yd),No,^3293(\\d{6})$",
            "3294,\"Depth, thickness, height, or third dimension, yards (variable measure trade item)\",N4+N6,HEIGHT (yd),No,^3294(\\d{6})$",
            "3295,\"Depth, thickness, height, or third dimension, yards (variable measure trade item)\",N4+N6,HEIGHT (yd),No,^3295(\\d{6})$",
            "3300,\"Logistic weight, kilograms\",N4+N6,GROSS WEIGHT (kg),No,^3300(\\d{6})$",
            "3301,\"Logistic weight, kilograms\",N4+N6,GROSS WEIGHT (kg),No,^3301(\\d{6})$",
            "3302,\"Logistic weight, kilograms\",N4+N6,GROSS WEIGHT (kg),No,^3302(\\d{6})$",
            "3303,\"Logistic weight, kilograms\",N4+N6,GROSS WEIGHT (kg),No,^3303(\\d{6})$",
            "3304,\"Logistic weight, kilograms\",N4+N6,GROSS WEIGHT (kg),No,^3304(\\d{6})$",
            "3305,\"Logistic weight, kilograms\",N4+N6,GROSS WEIGHT (kg),No,^3305(\\d{6})$",
            "3310,\"Length or first dimension, metres\",N4+N6,\"LENGTH (m), log\",No,^3310(\\d{6})$",
            "3311,\"Length or first dimension, metres\",N4+N6,\"LENGTH (m), log\",No,^3311(\\d{6})$",
            "3312,\"Length or first dimension, metres\",N4+N6,\"LENGTH (m), log\",No,^3312(\\d{6})$",
            "3313,\"Length or first dimension, metres\",N4+N6,\"LENGTH (m), log\",No,^3313(\\d{6})$",
            "3314,\"Length or first dimension, metres\",N4+N6,\"LENGTH (m), log\",No,^3314(\\d{6})$",
            "3315,\"Length or first dimension, metres\",N4+N6,\"LENGTH (m), log\",No,^3315(\\d{6})$",
            "3320,\"Width, diameter, or second dimension, metres\",N4+N6,\"WIDTH (m), log\",No,^3320(\\d{6})$",
            "3321,\"Width, diameter, or second dimension, metres\",N4+N6,\"WIDTH (m), log\",No,^3321(\\d{6})$",
            "3322,\"Width, diameter, or second dimension, metres\",N4+N6,\"WIDTH (m), log\",No,^3322(\\d{6})$",
            "3323,\"Width, diameter, or second dimension, metres\",N4+N6,\"WIDTH (m), log\",No,^3323(\\d{6})$",
            "3324,\"Width, diameter, or second dimension, metres\",N4+N6,\"WIDTH (m), log\",No,^3324(\\d{6})$",
            "3325,\"Width, diameter, or second dimension, metres\",N4+N6,\"WIDTH (m), log\",No,^3325(\\d{6})$",
            "3330,\"Depth, thickness, height, or third dimension, metres\",N4+N6,\"HEIGHT (m), log\",No,^3330(\\d{6})$",
            "3331,\"Depth, thickness, height, or third dimension, metres\",N4+N6,\"HEIGHT (m), log\",No,^3331(\\d{6})$",
            "3332,\"Depth, thickness, height, or third dimension, metres\",N4+N6,\"HEIGHT (m), log\",No,^3332(\\d{6})$",
            "3333,\"Depth, thickness, height, or third dimension, metres\",N4+N6,\"HEIGHT (m), log\",No,^3333(\\d{6})$",
            "3334,\"Depth, thickness, height, or third dimension, metres\",N4+N6,\"HEIGHT (m), log\",No,^3334(\\d{6})$",
            "3335,\"Depth, thickness, height, or third dimension, metres\",N4+N6,\"HEIGHT (m), log\",No,^3335(\\d{6})$",
            "3340,\"Area, square metres\",N4+N6,\"AREA (m<sup>2</sup>), log\",No,^3340(\\d{6})$",
            "3341,\"Area, square metres\",N4+N6,\"AREA (m<sup>2</sup>), log\",No,^3341(\\d{6})$",
            "3342,\"Area, square metres\",N4+N6,\"AREA (m<sup>2</sup>), log\",No,^3342(\\d{6})$",
            "3343,\"Area, square metres\",N4+N6,\"AREA (m<sup>2</sup>), log\",No,^3343(\\d{6})$",
            "3344,\"Area, square metres\",N4+N6,\"AREA (m<sup>2</sup>), log\",No,^3344(\\d{6})$",
            "3345,\"Area, square metres\",N4+N6,\"AREA (m<sup>2</sup>), log\",No,^3345(\\d{6})$",
            "3350,\"Logistic volume, litres\",N4+N6,\"VOLUME (l), log\",No,^3350(\\d{6})$",
            "3351,\"Logistic volume, litres\",N4+N6,\"VOLUME (l), log\",No,^3351(\\d{6})$",
            "3352,\"Logistic volume, litres\",N4+N6,\"VOLUME (l), log\",No,^3352(\\d{6})$",
            "3353,\"Logistic volume, litres\",N4+N6,\"VOLUME (l), log\",No,^3353(\\d{6})$",
            "3354,\"Logistic volume, litres\",N4+N6,\"VOLUME (l), log\",No,^3354(\\d{6})$",
            "3355,\"Logistic volume, litres\",N4+N6,\"VOLUME (l), log\",No,^3355(\\d{6})$",
            "3360,\"Logistic volume, cubic metres\",N4+N6,\"VOLUME (m<sup>3</sup>), log\",No,^3360(\\d{6})$",
            "3361,\"Logistic volume, cubic metres\",N4+N6,\"VOLUME (m<sup>3</sup>), log\",No,^3361(\\d{6})$",
            "3362,\"Logistic volume, cubic metres\",N4+N6,\"VOLUME (m<sup>3</sup>), log\",No,^3362(\\d{6})$",
            "3363,\"Logistic volume, cubic metres\",N4+N6,\"VOLUME (m<sup>3</sup>), log\",No,^3363(\\d{6})$",
            "3364,\"Logistic volume, cubic metres\",N4+N6,\"VOLUME (m<sup>3</sup>), log\",No,^3364(\\d{6})$",
            "3365,\"Logistic volume, cubic metres\",N4+N6,\"VOLUME (m<sup>3</sup>), log\",No,^3365(\\d{6})$",
            "3370,Kilograms per square metre,N4+N6,KG PER m<sup>2</sup>,No,^3370(\\d{6})$",
            "3371,Kilograms per square metre,N4+N6,KG PER m<sup>2</sup>,No,^3371(\\d{6})$",
            "3372,Kilograms per square metre,N4+N6,KG PER m<sup>2</sup>,No,^3372(\\d{6})$",
            "3373,Kilograms per square metre,N4+N6,KG PER m<sup>2</sup>,No,^3373(\\d{6})$",
            "3374,Kilograms per square metre,N4+N6,KG PER m<sup>2</sup>,No,^3374(\\d{6})$",
            "3375,Kilograms per square metre,N4+N6,KG PER m<sup>2</sup>,No,^3375(\\d{6})$",
            "3400,\"Logistic weight, pounds\",N4+N6,GROSS WEIGHT (lb),No,^3400(\\d{6})$",
            "3401,\"Logistic weight, pounds\",N4+N6,GROSS WEIGHT (lb),No,^3401(\\d{6})$",
            "3402,\"Logistic weight, pounds\",N4+N6,GROSS WEIGHT (lb),No,^3402(\\d{6})$",
            "3403,\"Logistic weight, pounds\",N4+N6,GROSS WEIGHT (lb),No,^3403(\\d{6})$",
            "3404,\"Logistic weight, pounds\",N4+N6,GROSS WEIGHT (lb),No,^3404(\\d{6})$",
            "3405,\"Logistic weight, pounds\",N4+N6,GROSS WEIGHT (lb),No,^3405(\\d{6})$",
            "3410,\"Length or first dimension, inches\",N4+N6,\"LENGTH (in), log\",No,^3410(\\d{6})$",
            "3411,\"Length or first dimension, inches\",N4+N6,\"LENGTH (in), log\",No,^3411(\\d{6})$",
            "3412,\"Length or first dimension, inches\",N4+N6,\"LENGTH (in), log\",No,^3412(\\d{6})$",
            "3413,\"Length or first dimension, inches\",N4+N6,\"LENGTH (in), log\",No,^3413(\\d{6})$",
            "3414,\"Length or first dimension, inches\",N4+N6,\"LENGTH (in), log\",No,^3414(\\d{6})$",
            "3415,\"Length or first dimension, inches\",N4+N6,\"LENGTH (in), log\",No,^3415(\\d{6})$",
            "3420,\"Length or first dimension, feet\",N4+N6,\"LENGTH (ft), log\",No,^3420(\\d{6})$",
            "3421,\"Length or first dimension, feet\",N4+N6,\"LENGTH (ft), log\",No,^3421(\\d{6})$",
            "3422,\"Length or first dimension, feet\",N4+N6,\"LENGTH (ft), log\",No,^3422(\\d{6})$",
            "3423,\"Length or first dimension, feet\",N4+N6,\"LENGTH (ft), log\",No,^3423(\\d{6})$",
            "3424,\"Length or first dimension, feet\",N4+N6,\"LENGTH (ft), log\",No,^3424(\\d{6})$",
            "3425,\"Length or first dimension, feet\",N4+N6,\"LENGTH (ft), log\",No,^3425(\\d{6})$",
            "3430,\"Length or first dimension, yards\",N4+N6,\"LENGTH (yd), log\",No,^3430(\\d{6})$",
            "3431,\"Length or first dimension, yards\",N4+N6,\"LENGTH (yd), log\",No,^3431(\\d{6})$",
            "3432,\"Length or first dimension, yards\",N4+N6,\"LENGTH (yd), log\",No,^3432(\\d{6})$",
            "3433,\"Length or first dimension, yards\",N4+N6,\"LENGTH (yd), log\",No,^3433(\\d{6})$",
            "3434,\"Length or first dimension, yards\",N4+N6,\"LENGTH (yd), log\",No,^3434(\\d{6})$",
            "3435,\"Length or first dimension, yards\",N4+N6,\"LENGTH (yd), log\",No,^3435(\\d{6})$",
            "3440,\"Width, diameter, or second dimension, inches\",N4+N6,\"WIDTH (in), log\",No,^3440(\\d{6})$",
            "3441,\"Width, diameter, or second dimension, inches\",N4+N6,\"WIDTH (in), log\",No,^3441(\\d{6})$",
            "3442,\"Width, diameter, or second dimension, inches\",N4+N6,\"WIDTH (in), log\",No,^3442(\\d{6})$",
            "3443,\"Width, diameter, or second dimension, inches\",N4+N6,\"WIDTH (in), log\",No,^3443(\\d{6})$",
            "3444,\"Width, diameter, or second dimension, inches\",N4+N6,\"WIDTH (in), log\",No,^3444(\\d{6})$",
            "3445,\"Width, diameter, or second dimension, inches\",N4+N6,\"WIDTH (in), log\",No,^3445(\\d{6})$",
            "3450,\"Width, diameter, or second dimension, feet\",N4+N6,\"WIDTH (ft), log\",No,^3450(\\d{6})$",
            "3451,\"Width, diameter, or second dimension, feet\",N4+N6,\"WIDTH (ft), log\",No,^3451(\\d{6})$",
            "3452,\"Width, diameter, or second dimension, feet\",N4+N6,\"WIDTH (ft), log\",No,^3452(\\d{6})$",
            "3453,\"Width, diameter, or second dimension, feet\",N4+N6,\"WIDTH (ft), log\",No,^3453(\\d{6})$",
            "3454,\"Width, diameter, or second dimension, feet\",N4+N6,\"WIDTH (ft), log\",No,^3454(\\d{6})$",
            "3455,\"Width, diameter, or second dimension, feet\",N4+N6,\"WIDTH (ft), log\",No,^3455(\\d{6})$",
            "3460,\"Width, diameter, or second dimension, yard\",N4+N6,\"WIDTH (yd), log\",No,^3460(\\d{6})$",
            "3461,\"Width, diameter, or second dimension, yard\",N4+N6,\"WIDTH (yd), log\",No,^3461(\\d{6})$",
            "3462,\"Width, diameter, or second dimension, yard\",N4+N6,\"WIDTH (yd), log\",No,^3462(\\d{6})$",
            "3463,\"Width, diameter, or second dimension, yard\",N4+N6,\"WIDTH (yd), log\",No,^3463(\\d{6})$",
            "3464,\"Width, diameter, or second dimension, yard\",N4+N6,\"WIDTH (yd), log\",No,^3464(\\d{6})$",
            "3465,\"Width, diameter, or second dimension, yard\",N4+N6,\"WIDTH (yd), log\",No,^3465(\\d{6})$",
            "3470,\"Depth, thickness, height, or third dimension, inches\",N4+N6,\"HEIGHT (in), log\",No,^3470(\\d{6})$",
            "3471,\"Depth, thickness, height, or third dimension, inches\",N4+N6,\"HEIGHT (in), log\",No,^3471(\\d{6})$",
            "3472,\"Depth, thickness, height, or third dimension, inches\",N4+N6,\"HEIGHT (in), log\",No,^3472(\\d{6})$",
            "3473,\"Depth, thickness, height, or third dimension, inches\",N4+N6,\"HEIGHT (in), log\",No,^3473(\\d{6})$",
            "3474,\"Depth, thickness, height, or third dimension, inches\",N4+N6,\"HEIGHT (in), log\",No,^3474(\\d{6})$",
            "3475,\"Depth, thickness, height, or third dimension, inches\",N4+N6,\"HEIGHT (in), log\",No,^3475(\\d{6})$",
            "3480,\"Depth, thickness, height, or third dimension, feet\",N4+N6,\"HEIGHT (ft), log\",No,^3480(\\d{6})$",
            "3481,\"Depth, thickness, height, or third dimension, feet\",N4+N6,\"HEIGHT (ft), log\",No,^3481(\\d{6})$",
            "3482,\"Depth, thickness, height, or third dimension, feet\",N4+N6,\"HEIGHT (ft), log\",No,^3482(\\d{6})$",
            "3483,\"Depth, thickness, height, or third dimension, feet\",N4+N6,\"HEIGHT (ft), log\",No,^3483(\\d{6})$",
            "3484,\"Depth, thickness, height, or third dimension, feet\",N4+N6,\"HEIGHT (ft), log\",No,^3484(\\d{6})$",
            "3485,\"Depth, thickness, height, or third dimension, feet\",N4+N6,\"HEIGHT (ft), log\",No,^3485(\\d{6})$",
            "3490,\"Depth, thickness, height, or third dimension, yards\",N4+N6,\"HEIGHT (yd), log\",No,^3490(\\d{6})$",
            "3491,\"Depth, thickness, height, or third dimension, yards\",N4+N6,\"HEIGHT (yd), log\",No,^3491(\\d{6})$",
            "3492,\"Depth, thickness, height, or third dimension, yards\",N4+N6,\"HEIGHT (yd), log\",No,^3492(\\d{6})$",
            "3493,\"Depth, thickness, height, or third dimension, yards\",N4+N6,\"HEIGHT (yd), log\",No,^3493(\\d{6})$",
            "3494,\"Depth, thickness, height, or third dimension, yards\",N4+N6,\"HEIGHT (yd), log\",No,^3494(\\d{6})$",
            "3495,\"Depth, thickness, height, or third dimension, yards\",N4+N6,\"HEIGHT (yd), log\",No,^3495(\\d{6})$",
            "3500,\"Area, square inches (variable measure trade item)\",N4+N6,AREA (in<sup>2</sup>),No,^3500(\\d{6})$",
            "3501,\"Area, square inches (variable measure trade item)\",N4+N6,AREA (in<sup>2</sup>),No,^3501(\\d{6})$",
            "3502,\"Area, square inches (variable measure trade item)\",N4+N6,AREA (in<sup>2</sup>),No,^3502(\\d{6})$",
            "3503,\"Area, square inches (variable measure trade item)\",N4+N6,AREA (in<sup>2</sup>),No,^3503(\\d{6})$",
            "3504,\"Area, square inches (variable measure trade item)\",N4+N6,AREA (in<sup>2</sup>),No,^3504(\\d{6})$",
            "3505,\"Area, square inches (variable measure trade item)\",N4+N6,AREA (in<sup>2</sup>),No,^3505(\\d{6})$",
            "3510,\"Area, square feet (variable measure trade item)\",N4+N6,AREA (ft<sup>2</sup>),No,^3510(\\d{6})$",
            "3511,\"Area, square feet (variable measure trade item)\",N4+N6,AREA (ft<sup>2</sup>),No,^3511(\\d{6})$",
            "3512,\"Area, square feet (variable measure trade item)\",N4+N6,AREA (ft<sup>2</sup>),No,^3512(\\d{6})$",
            "3513,\"Area, square feet (variable measure trade item)\",N4+N6,AREA (ft<sup>2</sup>),No,^3513(\\d{6})$",
            "3514,\"Area, square feet (variable measure trade item)\",N4+N6,AREA (ft<sup>2</sup>),No,^3514(\\d{6})$",
            "3515,\"Area, square feet (variable measure trade item)\",N4+N6,AREA (ft<sup>2</sup>),No,^3515(\\d{6})$",
            "3520,\"Area, square yards (variable measure trade item)\",N4+N6,AREA (yd<sup>2</sup>),No,^3520(\\d{6})$",
            "3521,\"Area, square yards (variable measure trade item)\",N4+N6,AREA (yd<sup>2</sup>),No,^3521(\\d{6})$",
            "3522,\"Area, square yards (variable measure trade item)\",N4+N6,AREA (yd<sup>2</sup>),No,^3522(\\d{6})$",
            "3523,\"Area, square yards (variable measure trade item)\",N4+N6,AREA (yd<sup>2</sup>),No,^3523(\\d{6})$",
            "3524,\"Area, square yards (variable measure trade item)\",N4+N6,AREA (yd<sup>2</sup>),No,^3524(\\d{6})$",
            "3525,\"Area, square yards (variable measure trade item)\",N4+N6,AREA (yd<sup>2</sup>),No,^3525(\\d{6})$",
            "3530,\"Area, square inches\",N4+N6,\"AREA (in<sup>2</sup>), log\",No,^3530(\\d{6})$",
            "3531,\"Area, square inches\",N4+N6,\"AREA (in<sup>2</sup>), log\",No,^3531(\\d{6})$",
            "3532,\"Area, square inches\",N4+N6,\"AREA (in<sup>2</sup>), log\",No,^3532(\\d{6})$",
            "3533,\"Area, square inches\",N4+N6,\"AREA (in<sup>2</sup>), log\",No,^3533(\\d{6})$",
            "3534,\"Area, square inches\",N4+N6,\"AREA (in<sup>2</sup>), log\",No,^3534(\\d{6})$",
            "3535,\"Area, square inches\",N4+N6,\"AREA (in<sup>2</sup>), log\",No,^3535(\\d{6})$",
            "3540,\"Area, square feet\",N4+N6,\"AREA (ft<sup>2</sup>), log\",No,^3540(\\d{6})$",
            "3541,\"Area, square feet\",N4+N6,\"AREA (ft<sup>2</sup>), log\",No,^3541(\\d{6})$",
            "3542,\"Area, square feet\",N4+N6,\"AREA (ft<sup>2</sup>), log\",No,^3542(\\d{6})$",
            "3543,\"Area, square feet\",N4+N6,\"AREA (ft<sup>2</sup>), log\",No,^3543(\\d{6})$",
            "3544,\"Area, square feet\",N4+N6,\"AREA (ft<sup>2</sup>), log\",No,^3544(\\d{6})$",
            "3545,\"Area, square feet\",N4+N6,\"AREA (ft<sup>2</sup>), log\",No,^3545(\\d{6})$",
            "3550,\"Area, square yards\",N4+N6,\"AREA (yd<sup>2</sup>), log\",No,^3550(\\d{6})$",
            "3551,\"Area, square yards\",N4+N6,\"AREA (yd<sup>2</sup>), log\",No,^3551(\\d{6})$",
            "3552,\"Area, square yards\",N4+N6,\"AREA (yd<sup>2</sup>), log\",No,^3552(\\d{6})$",
            "3553,\"Area, square yards\",N4+N6,\"AREA (yd<sup>2</sup>), log\",No,^3553(\\d{6})$",
            "3554,\"Area, square yards\",N4+N6,\"AREA (yd<sup>2</sup>), log\",No,^3554(\\d{6})$",
            "3555,\"Area, square yards\",N4+N6,\"AREA (yd<sup>2</sup>), log\",No,^3555(\\d{6})$",
            "3560,\"Net weight, troy ounces (variable measure trade item)\",N4+N6,NET WEIGHT (t oz),No,^3560(\\d{6})$",
            "3561,\"Net weight, troy ounces (variable measure trade item)\",N4+N6,NET WEIGHT (t oz),No,^3561(\\d{6})$",
            "3562,\"Net weight, troy ounces (variable measure trade item)\",N4+N6,NET WEIGHT (t oz),No,^3562(\\d{6})$",
            "3563,\"Net weight, troy ounces (variable measure trade item)\",N4+N6,NET WEIGHT (t oz),No,^3563(\\d{6})$",
            "3564,\"Net weight, troy ounces (variable measure trade item)\",N4+N6,NET WEIGHT (t oz),No,^3564(\\d{6})$",
            "3565,\"Net weight, troy ounces (variable measure trade item)\",N4+N6,NET WEIGHT (t oz),No,^3565(\\d{6})$",
            "3570,\"Net weight (or volume), ounces (variable measure trade item)\",N4+N6,NET VOLUME (oz),No,^3570(\\d{6})$",
            "3571,\"Net weight (or volume), ounces (variable measure trade item)\",N4+N6,NET VOLUME (oz),No,^3571(\\d{6})$",
            "3572,\"Net weight (or volume), ounces (variable measure trade item)\",N4+N6,NET VOLUME (oz),No,^3572(\\d{6})$",
            "3573,\"Net weight (or volume), ounces (variable measure trade item)\",N4+N6,NET VOLUME (oz),No,^3573(\\d{6})$",
            "3574,\"Net weight (or volume), ounces (variable measure trade item)\",N4+N6,NET VOLUME (oz),No,^3574(\\d{6})$",
            "3575,\"Net weight (or volume), ounces (variable measure trade item)\",N4+N6,NET VOLUME (oz),No,^3575(\\d{6})$",
            "3600,\"Net volume, quarts (variable measure trade item)\",N4+N6,NET VOLUME (qt),No,^3600(\\d{6})$",
            "3601,\"Net volume, quarts (variable measure trade item)\",N4+N6,NET VOLUME (qt),No,^3601(\\d{6})$",
            "3602,\"Net volume, quarts (variable measure trade item)\",N4+N6,NET VOLUME (qt),No,^3602(\\d{6})$",
            "3603,\"Net volume, quarts (variable measure trade item)\",N4+N6,NET VOLUME (qt),No,^3603(\\d{6})$",
            "3604,\"Net volume, quarts (variable measure trade item)\",N4+N6,NET VOLUME (qt),No,^3604(\\d{6})$",
            "3605,\"Net volume, quarts (variable measure trade item)\",N4+N6,NET VOLUME (qt),No,^3605(\\d{6})$",
            "3610,\"Net volume, gallons U.S. (variable measure trade item)\",N4+N6,NET VOLUME (gal.),No,^3610(\\d{6})$",
            "3611,\"Net volume, gallons U.S. (variable measure trade item)\",N4+N6,NET VOLUME (gal.),No,^3611(\\d{6})$",
            "3612,\"Net volume, gallons U.S. (variable measure trade item)\",N4+N6,NET VOLUME (gal.),No,^3612(\\d{6})$",
            "3613,\"Net volume, gallons U.S. (variable measure trade item)\",N4+N6,NET VOLUME (gal.),No,^3613(\\d{6})$",
            "3614,\"Net volume, gallons U.S. (variable measure trade item)\",N4+N6,NET VOLUME (gal.),No,^3614(\\d{6})$",
            "3615,\"Net volume, gallons U.S. (variable measure trade item)\",N4+N6,NET VOLUME (gal.),No,^3615(\\d{6})$",
            "3620,\"Logistic volume, quarts\",N4+N6,\"VOLUME (qt), log\",No,^3620(\\d{6})$",
            "3621,\"Logistic volume, quarts\",N4+N6,\"VOLUME (qt), log\",No,^3621(\\d{6})$",
            "3622,\"Logistic volume, quarts\",N4+N6,\"VOLUME (qt), log\",No,^3622(\\d{6})$",
            "3623,\"Logistic volume, quarts\",N4+N6,\"VOLUME (qt), log\",No,^3623(\\d{6})$",
            "3624,\"Logistic volume, quarts\",N4+N6,\"VOLUME (qt), log\",No,^3624(\\d{6})$",
            "3625,\"Logistic volume, quarts\",N4+N6,\"VOLUME (qt), log\",No,^3625(\\d{6})$",
            "3630,\"Logistic volume, gallons U.S.\",N4+N6,\"VOLUME (gal.), log\",No,^3630(\\d{6})$",
            "3631,\"Logistic volume, gallons U.S.\",N4+N6,\"VOLUME (gal.), log\",No,^3631(\\d{6})$",
            "3632,\"Logistic volume, gallons U.S.\",N4+N6,\"VOLUME (gal.), log\",No,^3632(\\d{6})$",
            "3633,\"Logistic volume, gallons U.S.\",N4+N6,\"VOLUME (gal.), log\",No,^3633(\\d{6})$",
            "3634,\"Logistic volume, gallons U.S.\",N4+N6,\"VOLUME (gal.), log\",No,^3634(\\d{6})$",
            "3635,\"Logistic volume, gallons U.S.\",N4+N6,\"VOLUME (gal.), log\",No,^3635(\\d{6})$",
            "3640,\"Net volume, cubic inches (variable measure trade item)\",N4+N6,VOLUME (in<sup>3</sup>),No,^3640(\\d{6})$",
            "3641,\"Net volume, cubic inches (variable measure trade item)\",N4+N6,VOLUME (in<sup>3</sup>),No,^3641(\\d{6})$",
            "3642,\"Net volume, cubic inches (variable measure trade item)\",N4+N6,VOLUME (in<sup>3</sup>),No,^3642(\\d{6})$",
            "3643,\"Net volume, cubic inches (variable measure trade item)\",N4+N6,VOLUME (in<sup>3</sup>),No,^3643(\\d{6})$",
            "3644,\"Net volume, cubic inches (variable measure trade item)\",N4+N6,VOLUME (in<sup>3</sup>),No,^3644(\\d{6})$",
            "3645,\"Net volume, cubic inches (variable measure trade item)\",N4+N6,VOLUME (in<sup>3</sup>),No,^3645(\\d{6})$",
            "3650,\"Net volume, cubic feet (variable measure trade item)\",N4+N6,VOLUME (ft<sup>3</sup>),No,^3650(\\d{6})$",
            "3651,\"Net volume, cubic feet (variable measure trade item)\",N4+N6,VOLUME (ft<sup>3</sup>),No,^3651(\\d{6})$",
            "3652,\"Net volume, cubic feet (variable measure trade item)\",N4+N6,VOLUME (ft<sup>3</sup>),No,^3652(\\d{6})$",
            "3653,\"Net volume, cubic feet (variable measure trade item)\",N4+N6,VOLUME (ft<sup>3</sup>),No,^3653(\\d{6})$",
            "3654,\"Net volume, cubic feet (variable measure trade item)\",N4+N6,VOLUME (ft<sup>3</sup>),No,^3654(\\d{6})$",
            "3655,\"Net volume, cubic feet (variable measure trade item)\",N4+N6,VOLUME (ft<sup>3</sup>),No,^3655(\\d{6})$",
            "3660,\"Net volume, cubic yards (variable measure trade item)\",N4+N6,VOLUME (yd<sup>3</sup>),No,^3660(\\d{6})$",
            "3661,\"Net volume, cubic yards (variable measure trade item)\",N4+N6,VOLUME (yd<sup>3</sup>),No,^3661(\\d{6})$",
            "3662,\"Net volume, cubic yards (variable measure trade item)\",N4+N6,VOLUME (yd<sup>3</sup>),No,^3662(\\d{6})$",
            "3663,\"Net volume, cubic yards (variable measure trade item)\",N4+N6,VOLUME (yd<sup>3</sup>),No,^3663(\\d{6})$",
            "3664,\"Net volume, cubic yards (variable measure trade item)\",N4+N6,VOLUME (yd<sup>3</sup>),No,^3664(\\d{6})$",
            "3665,\"Net volume, cubic yards (variable measure trade item)\",N4+N6,VOLUME (yd<sup>3</sup>),No,^3665(\\d{6})$",
            "3670,\"Logistic volume, cubic inches\",N4+N6,\"VOLUME (in<sup>3</sup>), log\",No,^3670(\\d{6})$",
            "3671,\"Logistic volume, cubic inches\",N4+N6,\"VOLUME (in<sup>3</sup>), log\",No,^3671(\\d{6})$",
            "3672,\"Logistic volume, cubic inches\",N4+N6,\"VOLUME (in<sup>3</sup>), log\",No,^3672(\\d{6})$",
            "3673,\"Logistic volume, cubic inches\",N4+N6,\"VOLUME (in<sup>3</sup>), log\",No,^3673(\\d{6})$",
            "3674,\"Logistic volume, cubic inches\",N4+N6,\"VOLUME (in<sup>3</sup>), log\",No,^3674(\\d{6})$",
            "3675,\"Logistic volume, cubic inches\",N4+N6,\"VOLUME (in<sup>3</sup>), log\",No,^3675(\\d{6})$",
            "3680,\"Logistic volume, cubic feet\",N4+N6,\"VOLUME (ft<sup>3</sup>), log\",No,^3680(\\d{6})$",
            "3681,\"Logistic volume, cubic feet\",N4+N6,\"VOLUME (ft<sup>3</sup>), log\",No,^3681(\\d{6})$",
            "3682,\"Logistic volume, cubic feet\",N4+N6,\"VOLUME (ft<sup>3</sup>), log\",No,^3682(\\d{6})$",
            "3683,\"Logistic volume, cubic feet\",N4+N6,\"VOLUME (ft<sup>3</sup>), log\",No,^3683(\\d{6})$",
            "3684,\"Logistic volume, cubic feet\",N4+N6,\"VOLUME (ft<sup>3</sup>), log\",No,^3684(\\d{6})$",
            "3685,\"Logistic volume, cubic feet\",N4+N6,\"VOLUME (ft<sup>3</sup>), log\",No,^3685(\\d{6})$",
            "3690,\"Logistic volume, cubic yards\",N4+N6,\"VOLUME (yd<sup>3</sup>), log\",No,^3690(\\d{6})$",
            "3691,\"Logistic volume, cubic yards\",N4+N6,\"VOLUME (yd<sup>3</sup>), log\",No,^3691(\\d{6})$",
            "3692,\"Logistic volume, cubic yards\",N4+N6,\"VOLUME (yd<sup>3</sup>), log\",No,^3692(\\d{6})$",
            "3693,\"Logistic volume, cubic yards\",N4+N6,\"VOLUME (yd<sup>3</sup>), log\",No,^3693(\\d{6})$",
            "3694,\"Logistic volume, cubic yards\",N4+N6,\"VOLUME (yd<sup>3</sup>), log\",No,^3694(\\d{6})$",
            "3695,\"Logistic volume, cubic yards\",N4+N6,\"VOLUME (yd<sup>3</sup>), log\",No,^3695(\\d{6})$",
            "37,Count of trade items or trade item pieces contained in a logistic unit,N2+N..8,COUNT,Yes,\"^37(\\d{0,8})$\"",
            "3900,\"Applicable amount payable or Coupon value, local currency\",N4+N..15,AMOUNT,Yes,\"^3900(\\d{0,15})$\"",
            "3901,\"Applicable amount payable or Coupon value, local currency\",N4+N..15,AMOUNT,Yes,\"^3901(\\d{0,15})$\"",
            "3902,\"Applicable amount payable or Coupon value, local currency\",N4+N..15,AMOUNT,Yes,\"^3902(\\d{0,15})$\"",
            "3903,\"Applicable amount payable or Coupon value, local currency\",N4+N..15,AMOUNT,Yes,\"^3903(\\d{0,15})$\"",
            "3904,\"Applicable amount payable or Coupon value, local currency\",N4+N..15,AMOUNT,Yes,\"^3904(\\d{0,15})$\"",
            "3905,\"Applicable amount payable or Coupon value, local currency\",N4+N..15,AMOUNT,Yes,\"^3905(\\d{0,15})$\"",
            "3906,\"Applicable amount payable or Coupon value, local currency\",N4+N..15,AMOUNT,Yes,\"^3906(\\d{0,15})$\"",
            "3907,\"Applicable amount payable or Coupon value, local currency\",N4+N..15,AMOUNT,Yes,\"^3907(\\d{0,15})$\"",
            "3908,\"Applicable amount payable or Coupon value, local currency\",N4+N..15,AMOUNT,Yes,\"^3908(\\d{0,15})$\"",
            "3909,\"Applicable amount payable or Coupon value, local currency\",N4+N..15,AMOUNT,Yes,\"^3909(\\d{0,15})$\"",
            "3910,Applicable amount payable with ISO currency code,N4+N3+N..15,AMOUNT,Yes,\"^3910(\\d{3})(\\d{0,15})$\"",
            "3911,Applicable amount payable with ISO currency code,N4+N3+N..15,AMOUNT,Yes,\"^3911(\\d{3})(\\d{0,15})$\"",
            "3912,Applicable amount payable with ISO currency code,N4+N3+N..15,AMOUNT,Yes,\"^3912(\\d{3})(\\d{0,15})$\"",
            "3913,Applicable amount payable with ISO currency code,N4+N3+N..15,AMOUNT,Yes,\"^3913(\\d{3})(\\d{0,15})$\"",
            "3914,Applicable amount payable with ISO currency code,N4+N3+N..15,AMOUNT,Yes,\"^3914(\\d{3})(\\d{0,15})$\"",
            "3915,Applicable amount payable with ISO currency code,N4+N3+N..15,AMOUNT,Yes,\"^3915(\\d{3})(\\d{0,15})$\"",
            "3916,Applicable amount payable with ISO currency code,N4+N3+N..15,AMOUNT,Yes,\"^3916(\\d{3})(\\d{0,15})$\"",
            "3917,Applicable amount payable with ISO currency code,N4+N3+N..15,AMOUNT,Yes,\"^3917(\\d{3})(\\d{0,15})$\"",
            "3918,Applicable amount payable with ISO currency code,N4+N3+N..15,AMOUNT,Yes,\"^3918(\\d{3})(\\d{0,15})$\"",
            "3919,Applicable amount payable with ISO currency code,N4+N3+N..15,AMOUNT,Yes,\"^3919(\\d{3})(\\d{0,15})$\"",
            "3920,\"Applicable amount payable, single monetary area (variable measure trade item)\",N4+N..15,PRICE,Yes,\"^3920(\\d{0,15})$\"",
            "3921,\"Applicable amount payable, single monetary area (variable measure trade item)\",N4+N..15,PRICE,Yes,\"^3921(\\d{0,15})$\"",
            "3922,\"Applicable amount payable, single monetary area (variable measure trade item)\",N4+N..15,PRICE,Yes,\"^3922(\\d{0,15})$\"",
            "3923,\"Applicable amount payable, single monetary area (variable measure trade item)\",N4+N..15,PRICE,Yes,\"^3923(\\d{0,15})$\"",
            "3924,\"Applicable amount payable, single monetary area (variable measure trade item)\",N4+N..15,PRICE,Yes,\"^3924(\\d{0,15})$\"",
            "3925,\"Applicable amount payable, single monetary area (variable measure trade item)\",N4+N..15,PRICE,Yes,\"^3925(\\d{0,15})$\"",
            "3926,\"Applicable amount payable, single monetary area (variable measure trade item)\",N4+N..15,PRICE,Yes,\"^3926(\\d{0,15})$\"",
            "3927,\"Applicable amount payable, single monetary area (variable measure trade item)\",N4+N..15,PRICE,Yes,\"^3927(\\d{0,15})$\"",
            "3928,\"Applicable amount payable, single monetary area (variable measure trade item)\",N4+N..15,PRICE,Yes,\"^3928(\\d{0,15})$\"",
            "3929,\"Applicable amount payable, single monetary area (variable measure trade item)\",N4+N..15,PRICE,Yes,\"^3929(\\d{0,15})$\"",
            "3930,Applicable amount payable with ISO currency code (variable measure trade item),N4+N3+N..15,PRICE,Yes,\"^3930(\\d{3})(\\d{0,15})$\"",
            "3931,Applicable amount payable with ISO currency code (variable measure trade item),N4+N3+N..15,PRICE,Yes,\"^3931(\\d{3})(\\d{0,15})$\"",
            "3932,Applicable amount payable with ISO currency code (variable measure trade item),N4+N3+N..15,PRICE,Yes,\"^3932(\\d{3})(\\d{0,15})$\"",
            "3933,Applicable amount payable with ISO currency code (variable measure trade item),N4+N3+N..15,PRICE,Yes,\"^3933(\\d{3})(\\d{0,15})$\"",
            "3934,Applicable amount payable with ISO currency code (variable measure trade item),N4+N3+N..15,PRICE,Yes,\"^3934(\\d{3})(\\d{0,15})$\"",
            "3935,Applicable amount payable with ISO currency code (variable measure trade item),N4+N3+N..15,PRICE,Yes,\"^3935(\\d{3})(\\d{0,15})$\"",
            "3936,Applicable amount payable with ISO currency code (variable measure trade item),N4+N3+N..15,PRICE,Yes,\"^3936(\\d{3})(\\d{0,15})$\"",
            "3937,Applicable amount payable with ISO currency code (variable measure trade item),N4+N3+N..15,PRICE,Yes,\"^3937(\\d{3})(\\d{0,15})$\"",
            "3938,Applicable amount payable with ISO currency code (variable measure trade item),N4+N3+N..15,PRICE,Yes,\"^3938(\\d{3})(\\d{0,15})$\"",
            "3939,Applicable amount payable with ISO currency code (variable measure trade item),N4+N3+N..15,PRICE,Yes,\"^3939(\\d{3})(\\d{0,15})$\"",
            "3940,Percentage discount of a coupon,N4+N4,PRCNT OFF,Yes,^3940(\\d{4})$",
            "3941,Percentage discount of a coupon,N4+N4,PRCNT OFF,Yes,^3941(\\d{4})$",
            "3942,Percentage discount of a coupon,N4+N4,PRCNT OFF,Yes,^3942(\\d{4})$",
            "3943,Percentage discount of a coupon,N4+N4,PRCNT OFF,Yes,^3943(\\d{4})$",
            "3950,Amount Payable per unit of measure single monetary area (variable measure trade item),N4+N6,PRICE/UoM,Yes,\"^3950(\\d{0,6})$\"",
            "3951,Amount Payable per unit of measure single monetary area (variable measure trade item),N4+N6,PRICE/UoM,Yes,\"^3951(\\d{0,6})$\"",
            "3952,Amount Payable per unit of measure single monetary area (variable measure trade item),N4+N6,PRICE/UoM,Yes,\"^3952(\\d{0,6})$\"",
            "3953,Amount Payable per unit of measure single monetary area (variable measure trade item),N4+N6,PRICE/UoM,Yes,\"^3953(\\d{0,6})$\"",
            "3954,Amount Payable per unit of measure single monetary area (variable measure trade item),N4+N6,PRICE/UoM,Yes,\"^3954(\\d{0,6})$\"",
            "3955,Amount Payable per unit of measure single monetary area (variable measure trade item),N4+N6,PRICE/UoM,Yes,\"^3955(\\d{0,6})$\"",
            "3956,Amount Payable per unit of measure single monetary area (variable measure trade item),N4+N6,PRICE/UoM,Yes,\"^3956(\\d{0,6})$\"",
            "3957,Amount Payable per unit of measure single monetary area (variable measure trade item),N4+N6,PRICE/UoM,Yes,\"^3957(\\d{0,6})$\"",
            "3958,Amount Payable per unit of measure single monetary area (variable measure trade item),N4+N6,PRICE/UoM,Yes,\"^3958(\\d{0,6})$\"",
            "3959,Amount Payable per unit of measure single monetary area (variable measure trade item),N4+N6,PRICE/UoM,Yes,\"^3959(\\d{0,6})$\"",
            "400,Customers purchase order number,N3+X..30,ORDER NUMBER,Yes,\"^400([!-\"%-/0-9:-?A-Z_a-z]{0,30})$\"",
            "401,Global Identification Number for Consignment (GINC),N3+X..30,GINC,Yes,\"^401([!-\"%-/0-9:-?A-Z_a-z]{0,30})$\"",
            "402,Global Shipment Identification Number (GSIN),N3+N17,GSIN,Yes,^402(\\d{17})$",
            "403,Routing code,N3+X..30,ROUTE,Yes,\"^403([!-\"%-/0-9:-?A-Z_a-z]{0,30})$\"",
            "410,Ship to / Deliver to Global Location Number (GLN),N3+N13,SHIP TO LOC,No,^410(\\d{13})$",
            "411,Bill to / Invoice to Global Location Number (GLN),N3+N13,BILL TO,No,^411(\\d{13})$",
            "412,Purchased from Global Location Number (GLN),N3+N13,PURCHASE FROM,No,^412(\\d{13})$",
            "413,Ship for / Deliver for - Forward to Global Location Number (GLN),N3+N13,SHIP FOR LOC,No,^413(\\d{13})$",
            "414,Identification of a physical location - Global Location Number (GLN),N3+N13,LOC No,No,^414(\\d{13})$",
            "415,Global Location Number (GLN) of the invoicing party,N3+N13,PAY TO,No,^415(\\d{13})$",
            "416,Global Location Number (GLN) of the production or service location,N3+N13,PROD/SERV LOC,No,^416(\\d{13})$",
            "417,Party Global Location Number (GLN),N3+N13,PARTY,No,^417(\\d{13})$",
            "420,Ship to / Deliver to postal code within a single postal authority,N3+X..20,SHIP TO POST,Yes,\"^420([!-\"%-/0-9:-?A-Z_a-z]{0,20})$\"",
            "421,Ship to / Deliver to postal code with ISO country code,N3+N3+X..9,SHIP TO POST,Yes,\"^421(\\d{3})([!-\"%-/0-9:-?A-Z_a-z]{0,9})$\"",
            "422,Country of origin of a trade item,N3+N3,ORIGIN,Yes,^422(\\d{3})$",
            "423,Country of initial processing,N3+N3+N..12,COUNTRY - INITIAL PROCESS.,Yes,\"^423(\\d{3})(\\d{0,12})$\"",
            "424,Country of processing,N3+N3,COUNTRY - PROCESS.,Yes,^424(\\d{3})$",
            "425,Country of disassembly,N3+N3+N..12,COUNTRY - DISASSEMBLY,Yes,\"^425(\\d{3})(\\d{0,12})$\"",
            "426,Country covering full process chain,N3+N3,COUNTRY - FULL PROCESS,Yes,^426(\\d{3})$",
            "427,Country subdivision Of origin,N3+X..3,ORIGIN SUBDIVISION,Yes,\"^427([!-\"%-/0-9:-?A-Z_a-z]{0,3})$\"",
            "4300,Ship-to / Deliver-to company name,N4+X..35,SHIP TO COMP,Yes,\"^4300([!-\"%-/0-9:-?A-Z_a-z]{0,35})$\"",
            "4301,Ship-to / Deliver-to contact,N4+X..35,SHIP TO NAME,Yes,\"^4301([!-\"%-/0-9:-?A-Z_a-z]{0,35})$\"",
            "4302,Ship-to / Deliver-to address line 1,N4+X..70,SHIP TO ADD1,Yes,\"^4302([!-\"%-/0-9:-?A-Z_a-z]{0,70})$\"",
            "4303,Ship-to / Deliver-to address line 2,N4+X..70,SHIP TO ADD2,Yes,\"^4303([!-\"%-/0-9:-?A-Z_a-z]{0,70})$\"",
            "4304,Ship-to / Deliver-to suburb,N4+X..70,SHIP TO SUB,Yes,\"^4304([!-\"%-/0-9:-?A-Z_a-z]{0,70})$\"",
            "4305,Ship-to / Deliver-to locality,N4+X..70,SHIP TO LOC,Yes,\"^4305([!-\"%-/0-9:-?A-Z_a-z]{0,70})$\"",
            "4306,Ship-to / Deliver-to region,N4+X..70,SHIP TO REG,Yes,\"^4306([!-\"%-/0-9:-?A-Z_a-z]{0,70})$\"",
            "4307,Ship-to / Deliver-to country code,N4+X2,SHIP TO COUNTRY,Yes,^4307([A-Z]{2})$",
            "4308,Ship-to / Deliver-to telephone number,N4+X..30,SHIP TO PHONE,Yes,\"^4308([!-\"%-/0-9:-?A-Z_a-z]{0,30})$\"",
            "4310,Return-to company name,N4+X..35,RTN TO COMP,Yes,\"^4310([!-\"%-/0-9:-?A-Z_a-z]{0,35})$\"",
            "4311,Return-to contact,N4+X..35,RTN TO NAME,Yes,\"^4311([!-\"%-/0-9:-?A-Z_a-z]{0,35})$\"",
            "4312,Return-to address line 1,N4+X..70,RTN TO ADD1,Yes,\"^4312([!-\"%-/0-9:-?A-Z_a-z]{0,70})$\"",
            "4313,Return-to address line 2,N4+X..70,RTN TO ADD2,Yes,\"^4313([!-\"%-/0-9:-?A-Z_a-z]{0,70})$\"",
            "4314,Return-to suburb,N4+X..70,RTN TO SUB,Yes,\"^4314([!-\"%-/0-9:-?A-Z_a-z]{0,70})$\"",
            "4315,Return-to locality,N4+X..70,RTN TO LOC,Yes,\"^4315([!-\"%-/0-9:-?A-Z_a-z]{0,70})$\"",
            "4316,Return-to region,N4+X..70,RTN TO REG,Yes,\"^4316([!-\"%-/0-9:-?A-Z_a-z]{0,70})$\"",
            "4317,Return-to country code,N4+X2,RTN TO COUNTRY,Yes,^4317([A-Z]{2})$",
            "4318,Return-to postal code,N4+X..20,RTN TO POST,Yes,\"^4318([!-\"%-/0-9:-?A-Z_a-z]{0,20})$\"",
            "4319,Return-to telephone number,N4+X..30,RTN TO PHONE,Yes,\"^4319([!-\"%-/0-9:-?A-Z_a-z]{0,30})$\"",
            "4320,Service code description,N4+X..35,SRV DESCRIPTION,Yes,\"^4320([!-\"%-/0-9:-?A-Z_a-z]{0,35})$\"",
            "4321,Dangerous goods flag,N4+N1,DANGEROUS GOODS,Yes,^4321([01])$",
            "4322,Authority to leave,N4+N1,AUTH TO LEAVE,Yes,^4322([01])$",
            "4323,Signature required flag,N4+N1,SIG REQUIRED,Yes,^4323([01])$",
            "4324,Not before delivery date time,N4+N10,NOT BEF DEL DT,Yes,^4324(\\d{10})$",
            "4325,Not after delivery date time,N4+N10,NOT AFT DEL DT,Yes,^4325(\\d{10})$",
            "4326,Release date,N4+N6,REL DATE,Yes,^4326(\\d{6})$",
            "7001,NATO Stock Number (NSN),N4+N13,NSN,Yes,^7001(\\d{13})$",
            "7002,UN/ECE meat carcasses and cuts classification,N4+X..30,MEAT CUT,Yes,\"^7002([!-\"%-/0-9:-?A-Z_a-z]{0,30})$\"",
            "7003,Expiration date and time,N4+N10,EXPIRY TIME,Yes,^7003(\\d{10})$",
            "7004,Active potency,N4+N..4,ACTIVE POTENCY,Yes,\"^7004(\\d{0,4})$\"",
            "7005,Catch area,N4+X..12,CATCH AREA,Yes,\"^7005([!-\"%-/0-9:-?A-Z_a-z]{0,12})$\"",
            "7006,First freeze date,N4+N6,FIRST FREEZE DATE,Yes,^7006(\\d{6})$",
            "7007,Harvest date,N4+N6..12,HARVEST DATE,Yes,\"^7007(\\d{6,12})$\"",
            "7008,Species for fishery purposes,N4+X..3,AQUATIC SPECIES,Yes,\"^7008([!-\"%-/0-9:-?A-Z_a-z]{0,3})$\"",
            "7009,Fishing gear type,N4+X..10,FISHING GEAR TYPE,Yes,\"^7009([!-\"%-/0-9:-?A-Z_a-z]{0,10})$\"",
            "7010,Production method,N4+X..2,PROD METHOD,Yes,\"^7010([!-\"%-/0-9:-?A-Z_a-z]{0,2})$\"",
            "7020,Refurbishment lot ID,N4+X..20,REFURB LOT,Yes,\"^7020([!-\"%-/0-9:-?A-Z_a-z]{0,20})$\"",
            "7021,Functional status,N4+X..20,FUNC STAT,Yes,\"^7021([!-\"%-/0-9:-?A-Z_a-z]{0,20})$\"",
            "7022,Revision status,N4+X..20,REV STAT,Yes,\"^7022([!-\"%-/0-9:-?A-Z_a-z]{0,20})$\"",
            "7023,Global Individual Asset Identifier (GIAI) of an assembly,N4+X..30,GIAI - ASSEMBLY,Yes,\"^7023([!-\"%-/0-9:-?A-Z_a-z]{0,30})$\"",
            "7030,Number of processor with ISO Country Code,N4+N3+X..27,PROCESSOR # 0,Yes,\"^7030(\\d{3})([!-\"%-/0-9:-?A-Z_a-z]{0,27})$\"",
            "7031,Number of processor with ISO Country Code,N4+N3+X..27,PROCESSOR # 1,Yes,\"^7031(\\d{3})([!-\"%-/0-9:-?A-Z_a-z]{0,27})$\"",
            "7032,Number of processor with ISO Country Code,N4+N3+X..27,PROCESSOR # 2,Yes,\"^7032(\\d{3})([!-\"%-/0-9:-?A-Z_a-z]{0,27})$\"",
            "7033,Number of processor with ISO Country Code,N4+N3+X..27,PROCESSOR # 3,Yes,\"^7033(\\d{3})([!-\"%-/0-9:-?A-Z_a-z]{0,27})$\"",
            "7034,Number of processor with ISO Country Code,N4+N3+X..27,PROCESSOR # 4,Yes,\"^7034(\\d{3})([!-\"%-/0-9:-?A-Z_a-z]{0,27})$\"",
            "7035,Number of processor with ISO Country Code,N4+N3+X..27,PROCESSOR # 5,Yes,\"^7035(\\d{3})([!-\"%-/0-9:-?A-Z_a-z]{0,27})$\"",
            "7036,Number of processor with ISO Country Code,N4+N3+X..27,PROCESSOR # 6,Yes,\"^7036(\\d{3})([!-\"%-/0-9:-?A-Z_a-z]{0,27})$\"",
            "7037,Number of processor with ISO Country Code,N4+N3+X..27,PROCESSOR # 7,Yes,\"^7037(\\d{3})([!-\"%-/0-9:-?A-Z_a-z]{0,27})$\"",
            "7038,Number of processor with ISO Country Code,N4+N3+X..27,PROCESSOR # 8,Yes,\"^7038(\\d{3})([!-\"%-/0-9:-?A-Z_a-z]{0,27})$\"",
            "7039,Number of processor with ISO Country Code,N4+N3+X..27,PROCESSOR # 9,Yes,\"^7039(\\d{3})([!-\"%-/0-9:-?A-Z_a-z]{0,27})$\"",
            "7040,GS1 UIC with Extension 1 and Importer index,N4+N1+X3,UIC+EXT,Yes,^7040(\\d[!-\"%-/0-9A-Z_a-z]{3})$",
            "710,National Healthcare Reimbursement Number (NHRN) - Germany PZN,N3+X..20,NHRN PZN,Yes,\"^710([!-\"%-/0-9:-?A-Z_a-z]{0,20})$\"",
            "711,National Healthcare Reimbursement Number (NHRN) - France CIP,N3+X..20,NHRN CIP,Yes,\"^711([!-\"%-/0-9:-?A-Z_a-z]{0,20})$\"",
            "712,National Healthcare Reimbursement Number (NHRN) - Spain CN,N3+X..20,NHRN CN,Yes,\"^712([!-\"%-/0-9:-?A-Z_a-z]{0,20})$\"",
            "713,National Healthcare Reimbursement Number (NHRN) - Brasil DRN,N3+X..20,NHRN DRN,Yes,\"^713([!-\"%-/0-9:-?A-Z_a-z]{0,20})$\"",
            "714,National Healthcare Reimbursement Number (NHRN) - Portugal AIM,N3+X..20,NHRN AIM,Yes,\"^714([!-\"%-/0-9:-?A-Z_a-z]{0,20})$\"",
            "7230,Certification reference,N4+X2+X..28,CERT #1,Yes,\"^7230([!-\"%-/0-9:-?A-Z_a-z]{2,30})$\"",
            "7231,Certification reference,N4+X2+X..28,CERT #2,Yes,\"^7231([!-\"%-/0-9:-?A-Z_a-z]{2,30})$\"",
            "7232,Certification reference,N4+X2+X..28,CERT #3,Yes,\"^7232([!-\"%-/0-9:-?A-Z_a-z]{2,30})$\"",
            "7233,Certification reference,N4+X2+X..28,CERT #4,Yes,\"^7233([!-\"%-/0-9:-?A-Z_a-z]{2,30})$\"",
            "7234,Certification reference,N4+X2+X..28,CERT #5,Yes,\"^7234([!-\"%-/0-9:-?A-Z_a-z]{2,30})$\"",
            "7235,Certification reference,N4+X2+X..28,CERT #6,Yes,\"^7235([!-\"%-/0-9:-?A-Z_a-z]{2,30})$\"",
            "7236,Certification reference,N4+X2+X..28,CERT #7,Yes,\"^7236([!-\"%-/0-9:-?A-Z_a-z]{2,30})$\"",
            "7237,Certification reference,N4+X2+X..28,CERT #8,Yes,\"^7237([!-\"%-/0-9:-?A-Z_a-z]{2,30})$\"",
            "7238,Certification reference,N4+X2+X..28,CERT #9,Yes,\"^7238([!-\"%-/0-9:-?A-Z_a-z]{2,30})$\"",
            "7239,Certification reference,N4+X2+X..28,CERT #10,Yes,\"^7239([!-\"%-/0-9:-?A-Z_a-z]{2,30})$\"",
            "7240,Protocol ID,N4+X..20,PROTOCOL,Yes,\"^7240([!-\"%-/0-9A-Z_a-z]{0,20})$\"",
            "8001,\"Roll products (width, length, core diameter, direction, splices)\",N4+N14,DIMENSIONS,Yes,^8001(\\d{14})$",
            "8002,Cellular mobile telephone identifier,N4+X..20,CMT No,Yes,\"^8002([!-\"%-/0-9:-?A-Z_a-z]{0,20})$\"",
            "8003,Global Returnable Asset Identifier (GRAI),N4+N14+X..16,GRAI,Yes,\"^8003(\\d{14})([!-\"%-/0-9:-?A-Z_a-z]{0,16})$\"",
            "8004,Global Individual Asset Identifier (GIAI),N4+X..30,GIAI,Yes,\"^8004([!-\"%-/0-9:-?A-Z_a-z]{0,30})$\"",
            "8005,Price per unit of measure,N4+N6,PRICE PER UNIT,Yes,^8005(\\d{6})$",
            "8006,Identification of an individual trade item piece (ITIP),N4+N14+N2+N2,ITIP,Yes,^8006(\\d{14})(\\d{2})(\\d{2})$",
            "8007,International Bank Account Number (IBAN),N4+X..34,IBAN,Yes,\"^8007([!-\"%-/0-9:-?A-Z_a-z]{0,34})$\"",
            "8008,Date and time of production,N4+N8+N..4,PROD TIME,Yes,\"^8008(\\d{8})(\\d{0,4})$\"",
            "8009,Optically Readable Sensor Indicator,N4+X..50,OPTSEN,Yes,\"^8009([!-\"%-/0-9:-?A-Z_a-z]{0,50})$\"",
            "8010,Component/Part Identifier (CPID),N4+X..30,CPID,Yes,\"^8010([x23x2Dx2Fx30-x39x41-x5A]{0,30})$\"",
            "8011,Component/Part Identifier serial number (CPID SERIAL),N4+N..12,CPID SERIAL,Yes,\"^8011(\\d{0,12})$\"",
            "8012,Software version,N4+X..20,VERSION,Yes,\"^8012([!-\"%-/0-9:-?A-Z_a-z]{0,20})$\"",
            "8013,Global Model Number (GMN),N4+X..25,\"GMN (for medical devices, the default, global data title is BUDI-DI)\",Yes,\"^8013([!-\"%-/0-9:-?A-Z_a-z]{0,25})$\"",
            "8017,Global Service Relation Number (GSRN) to identify the relationship between an organisation offering services and the provider of services,N4+N18,GSRN - PROVIDER,Yes,^8017(\\d{18})$",
            "8018,Global Service Relation Number (GSRN) to identify the relationship between an organisation offering services and the recipient of services,N4+N18,GSRN - RECIPIENT,Yes,^8018(\\d{18})$",
            "8019,Service Relation Instance Number (SRIN),N4+N..10,SRIN,Yes,\"^8019(\\d{0,10})$\"",
            "8020,Payment slip reference number,N4+X..25,REF No,Yes,\"^8020([!-\"%-/0-9:-?A-Z_a-z]{0,25})$\"",
            "8026,Identification of pieces of a trade item (ITIP) contained in a logistic unit,N4+N14+N2+N2,ITIP CONTENT,Yes,^8026(\\d{14})(\\d{2})(\\d{2})$",
            "8110,Coupon code identification for use in North America,N4+X..70,,Yes,\"^8110([!-\"%-/0-9:-?A-Z_a-z]{0,70})$\"",
            "8111,Loyalty points of a coupon,N4+N4,POINTS,Yes,^8111(\\d{4})$",
            "8112,Paperless coupon code identification for use in North America,N4+X..70,,Yes,\"^8112([!-\"%-/0-9:-?A-Z_a-z]{0,70})$\"",
            "8200,Extended Packaging URL,N4+X..70,PRODUCT URL,Yes,\"^8200([!-\"%-/0-9:-?A-Z_a-z]{0,70})$\"",
            "90,Information mutually agreed between trading partners,N2+X..30,INTERNAL,Yes,\"^90([!-\"%-/0-9:-?A-Z_a-z]{0,30})$\"",
            "91,Company internal information,N2+X..90,INTERNAL,Yes,\"^91([!-\"%-/0-9:-?A-Z_a-z]{0,90})$\"",
            "92,Company internal information,N2+X..90,INTERNAL,Yes,\"^92([!-\"%-/0-9:-?A-Z_a-z]{0,90})$\"",
            "93,Company internal information,N2+X..90,INTERNAL,Yes,\"^93([!-\"%-/0-9:-?A-Z_a-z]{0,90})$\"",
            "94,Company internal information,N2+X..90,INTERNAL,Yes,\"^94([!-\"%-/0-9:-?A-Z_a-z]{0,90})$\"",
            "95,Company internal information,N2+X..90,INTERNAL,Yes,\"^95([!-\"%-/0-9:-?A-Z_a-z]{0,90})$\"",
            "96,Company internal information,N2+X..90,INTERNAL,Yes,\"^96([!-\"%-/0-9:-?A-Z_a-z]{0,90})$\"",
            "97,Company internal information,N2+X..90,INTERNAL,Yes,\"^97([!-\"%-/0-9:-?A-Z_a-z]{0,90})$\"",
            "98,Company internal information,N2+X..90,INTERNAL,Yes,\"^98([!-\"%-/0-9:-?A-Z_a-z]{0,90})$\"",
            "99,Company internal information,N2+X..90,INTERNAL,Yes,\"^99([!-\"%-/0-9:-?A-Z_a-z]{0,90})$\""
        };

        /// <summary>
        /// Maps each split AI to its parsed definition and attaches its data. For key "01" the
        /// lookup builds "^01(" and takes the first table line containing that text. The table is
        /// scanned linearly for every key, and a hit is parsed again on every call. Keys not found,
        /// such as "19" or a three-digit "310", are skipped, so the list can be shorter than the
        /// dictionary or empty.
        /// </summary>
        internal static List<AIElementInfo> GetAiElementInfo(Dictionary<string, string> aiData)
        {
            // Filled in dictionary enumeration order. Its Count drives the fallback and separator
            // decisions in ConvertToCode128FNC1SeparatedString.
            List<AIElementInfo> infos = new List<AIElementInfo>();
            // Each key is handled on its own; a key whose data string is empty is still looked up
            // and kept if the table knows it.
            foreach (var key in aiData.Keys)
            {
                // The caret and the opening parenthesis frame the number exactly. Without the
                // caret, key "10" would also hit "^3910(". Without the parenthesis, key "24" would
                // hit "^240(".
                string aiString = $"^{key}(";
                // FirstOrDefault returns the earliest line in list order that contains the text,
                // or null if none does. So if two lines ever share a prefix, their position in the
                // list decides which one wins.
                string aiDefinition = _aiDefinitionSourceDocument.FirstOrDefault(a => a.Contains(aiString));
                // Null means the AI is not in the table; such a key produces no element and no log
                // entry here.
                if (aiDefinition != null)
                {
                    // A new AIElementInfo is built for each key on each call, so setting its data
                    // below affects nothing shared.
                    var ai = ParseAIElementInfo(aiDefinition);
                    // Data comes from the split dictionary; the table line supplies the number,
                    // flag and other fields.
                    ai.AIData = aiData[key];
                    infos.Add(ai);
                }
            }

            // Empty when aiData is empty or when none of its keys has a table line.
            return infos;
        }

        /// <summary>
        /// Turns one table line into an AIElementInfo. It splits on commas, then rejoins quoted
        /// fields so that descriptions like "Net weight, kilograms ..." and patterns containing
        /// {0,20} come back whole. After rejoining, slots 0–5 hold number, description, format,
        /// data title, Yes/No flag and pattern. A line without quoted fields splits into exactly
        /// six pieces, and the repair loop then leaves it as it is.
        /// </summary>
        private static AIElementInfo ParseAIElementInfo(string aiDefinition)
        {
            // Put back at the end of a quoted field's opening piece, replacing the comma Split
            // consumed there.
            string comma = ",";
            // A piece starting with this character opens a quoted run; the run closes on the first
            // piece after which the accumulated text ends with it.
            string quot = "\"";
            string[] jsonFileds = aiDefinition.Split(',');
            AIElementInfo info = new AIElementInfo();
            // Every table line has at least six pieces, so repair always runs. A line with five or
            // fewer would skip it and then throw IndexOutOfRangeException when slot 5 is read.
            if (jsonFileds.Length > 5)
            {
                // Text of the quoted run collected so far; empty means no run is open.
                string tmp = string.Empty;
                // Scanning starts at piece 1 because the AI number in piece 0 is never quoted and
                // never moves.
                int xstart = 1;
                // Write position for compaction. It stays 0 until the first quoted field appears,
                // so earlier pieces stay where they are. After that each finished field or plain
                // piece is written at this index, which then advances, shifting later pieces left
                // over the gaps that merged pieces leave behind.
                int xfiledidx = 0;
                // Each piece is read once. Pieces past the final write position stay in the array
                // as leftovers and are ignored, because only slots 0–5 are read afterwards.
                while (xstart < jsonFileds.Length)
                {
                    // Opening piece of a quoted field, recognized only when no run is open. A
                    // piece starting with a quote while a run is open is treated as a continuation
                    // instead.
                    if (jsonFileds[xstart].StartsWith(quot) && tmp.Length == 0)
                    {
                        tmp = jsonFileds[xstart].Substring(1) + comma;
                        // The first quoted field sets where compaction starts; later quoted fields
                        // reuse the write position, which is already advancing.
                        if (xfiledidx == 0) xfiledidx = xstart;
                    }
                    else if (tmp.Length > 0)
                    {
                        tmp = tmp + jsonFileds[xstart];
                        // This is the ending sysmbol of regex string, for example "^240([!-\"%-/0-9:-?A-Z_a-z]{0,30})$",
                        if (tmp.EndsWith(quot))
                        {
                            jsonFileds[xfiledidx] = tmp.Substring(0, tmp.Length - 1);
                            // Clearing the run text marks it closed, so the next piece is checked
                            // again as a possible opening or plain piece.
                            tmp = string.Empty;
                            xfiledidx++;
                        }
                    }
                    else if (xfiledidx > 0) jsonFileds[xfiledidx++] = jsonFileds[xstart];
                    // The read position advances by one whichever branch ran, so the loop always
                    // ends after the last piece. A run that never closes is simply never written
                    // back.
                    xstart++;
                }
            }

            // Single-digit table numbers (0, 1, 2) are padded to "00", "01" and "02", the same
            // form the split step produces from "(01)"; longer numbers are used as written.
            info.AINumber = jsonFileds[0].Length == 1 ? "0" + jsonFileds[0] : jsonFileds[0];
            info.Description = jsonFileds[1];
            // Format text such as N2+X..20 or N4+N6 is copied as written; nothing here interprets
            // it.
            info.Format = jsonFileds[2];
            info.DataTitle = jsonFileds[3];
            // Exact, case-sensitive comparison: only "Yes" sets the flag, and any other text in
            // that slot leaves it false. ConvertToCode128FNC1SeparatedString reads this flag to
            // decide where the ！ separator goes.
            info.IsFNC1Needed = jsonFileds[4] == "Yes" ? true : false;
            // Pattern text, with its surrounding quotes removed if the line quoted it, e.g.
            // ^10([...]{0,20})$. For unquoted lines such as 00 it is ^00(\d{18})$ as written.
            info.RegExpression = jsonFileds[5];
            // Returned without AIData; GetAiElementInfo sets that right after this call.
            return info;
        }
    }
}
