/*
 * Turns an SVG document into a group entity. The document is read from a stream or a path, and its
 * polyline, polygon and path elements are parsed into PolyLine point lists with fill and stroke
 * colours. The code tracks one shared minimum and maximum over every parsed coordinate. Only the
 * polylines whose points vary in both X and Y are put into one even-odd PolyPolyLineEntity inside
 * a GroupEntity. The target box can be narrowed to the image's aspect ratio and centred.
 * InscribeIntoBoundingBox then scales the points using the rectangles from
 * GetBoundingBoxOfGroupEntity and GetBoundingRect.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using PE.UDF.Enumerations;
namespace CymeNia.UDF
{
    /// <summary>
    /// Has no fields of its own; all conversion work runs in static methods, and the nested
    /// ColorsList is the only type that holds state.
    /// </summary>
    public class Wmf2UdfConvertor
    {
        /// <summary>
        /// Gathers distinct colour strings and reports how many it holds.
        /// </summary>
        private class ColorsList
        {
            private List<string> _colors = new List<string>();

            public void AddColor(string newColor)
            {
                // Null or empty input adds nothing.
                if (string.IsNullOrEmpty(newColor))
                    return;
                // The eight-digit white value is skipped in any letter case, because the
                // comparison ignores case.
                if (string.Compare(newColor, "#ffffffff", StringComparison.CurrentCultureIgnoreCase) != 0)
                {
                    // Duplicates are matched by exact string, so "#FF0000" and "#ff0000" are both
                    // kept.
                    if (!_colors.Contains(newColor))
                        _colors.Add(newColor);
                }
            }

            public int Count
            {
                get
                {
                    return _colors.Count;
                }
            }
        }

        /// <summary>
        /// Reads from imageData when it is not null, and from imagepath otherwise. An SVG fill of
        /// "none" becomes labelColor. When monochrome is false, the entity is marked with
        /// PREVENT_RECOLORING. The returned group holds one PolyPolyLineEntity whose points have
        /// been scaled to the box and whose Position is set to the box's top-left corner.
        /// </summary>
        public static GroupEntity GetUdfEntityFromSVGFile(System.IO.Stream imageData, string imagepath, Color foreGroundColor, RectangleF boundingBox, Color labelColor, bool centerImageInBoundingBox, bool MaintainImageAspectRatioLoadingIntoBoundingBox, bool monochrome = true)
        {
            Wmf2UdfConvertor.ColorsList colors = new Wmf2UdfConvertor.ColorsList();
            GroupEntity groupEntity = new GroupEntity();
            PolyPolyLineEntity polyPolyLineEntity = new PolyPolyLineEntity();
            // Marked as grouped because it is added to groupEntity as that group's only child.
            polyPolyLineEntity.IsInGroup = true;
            if (!monochrome)
                polyPolyLineEntity.SetProperty("PREVENT_RECOLORING", true);
            List<PolyLine> polylines = new List<PolyLine>();
            List<Color> fillColors = new List<Color>();
            List<Color> strokeColors = new List<Color>();
            List<bool> filled = new List<bool>();
            List<double> thicknesses = new List<double>();
            // The minimums start very high and the maximums very low, so the first parsed point
            // replaces all four values.
            double xMin = 1e+09;
            double yMin = 1e+09;
            double xMax = -1e+09;
            double yMax = -1e+09;
            xMin = 1e+09;
            yMin = 1e+09;
            xMax = -1e+09;
            yMax = -1e+09;
            XDocument xDocument = new XDocument();
            // DTDs are parsed, but with no resolver, so external resources named in the DTD are
            // not loaded.
            XmlReaderSettings settings = new XmlReaderSettings() { DtdProcessing = DtdProcessing.Parse, XmlResolver = null };
            XmlReader xmlReader;
            if (imageData != null)
            {
                xmlReader = XmlReader.Create(imageData, settings);
                xDocument = XDocument.Load(xmlReader);
            }
            else
            {
                xmlReader = XmlReader.Create(imagepath, settings);
                xDocument = XDocument.Load(xmlReader);
            }
            XNamespace ns = xDocument.Root.Name.Namespace;
            // Visits elements at every depth in document order, so shapes nested inside groups are
            // also converted.
            IEnumerable<XElement> descendants = xDocument.Descendants().Select(descendant => descendant);
            foreach (XElement item in descendants)
            {
                XName itemName = item.Name;
                string localName = itemName.LocalName;
                // Matches on the local name only, so the element is found whatever namespace or
                // prefix it carries.
                if (localName == "polyline")
                {
                    string fillRule = null;
                    string fill = null;
                    string stroke = null;
                    string strokeWidth = null;
                    string strokeLinecap = null;
                    string strokeMiterlimit = null;
                    string clipRule = null;
                    // Until an attribute sets them, the thickness is 0 and both fill and stroke
                    // are opaque black.
                    double thickness = 0;
                    Color fillColor = Color.FromArgb(255, 0, 0, 0);
                    Color fillColorToUse = Color.FromArgb(255, 0, 0, 0);
                    Color strokeColor = Color.FromArgb(255, 0, 0, 0);
                    IEnumerable<XAttribute> attributes = item.Attributes().Select(r => r);
                    foreach (XAttribute attribute in attributes)
                    {
                        // Attributes are handled in document order, and the polyline is built when
                        // "points" is reached. So only fill, stroke and stroke-width attributes
                        // written before "points" affect it: with points="…" fill="red", the
                        // polyline stays black.
                        if (attribute.Name == "fill-rule")
                        {
                            fillRule = attribute.Value;
                            continue;
                        }

                        if (attribute.Name == "fill")
                        {
                            fill = attribute.Value;
                            // An unfilled shape takes the caller's label colour.
                            if (fill == "none")
                            {
                                fillColorToUse = labelColor;
                                continue;
                            }

                            fillColorToUse = ParseSvgColor(fill);
                            continue;
                        }

                        if (attribute.Name == "stroke")
                        {
                            stroke = attribute.Value;
                            // A stroke of "none" leaves the stroke at its default of black.
                            if (stroke == "none")
                                continue;
                            strokeColor = ParseSvgColor(stroke);
                            continue;
                        }

                        if (attribute.Name == "stroke-width")
                        {
                            strokeWidth = attribute.Value;
                            thickness = Convert.ToDouble(strokeWidth, System.Globalization.CultureInfo.InvariantCulture);
                            continue;
                        }

                        if (attribute.Name == "stroke-linecap")
                        {
                            strokeLinecap = attribute.Value;
                            continue;
                        }

                        if (attribute.Name == "stroke-miterlimit")
                        {
                            strokeMiterlimit = attribute.Value;
                            continue;
                        }

                        if (attribute.Name == "clip-rule")
                        {
                            clipRule = attribute.Value;
                            continue;
                        }

                        if (attribute.Name == "points")
                        {
                            // The list is trimmed and then split on single spaces, and each token
                            // is split on commas: "10,20 30,40" gives (10,20) and (30,40). A token
                            // with no comma, as in "10 20", has no y value and is skipped.
                            string pointsText = attribute.Value.Trim();
                            string[] pointTexts = pointsText.Split(' ');
                            PolyLine polyLine = null;
                            for (int i = 0; i < pointTexts.Count(); i++)
                            {
                                string xText = null;
                                string yText = null;
                                string[] coordinates = pointTexts[i].Split(',');
                                int j = 0;
                                // Only the first two comma-separated parts are kept; any further
                                // parts are ignored.
                                while (j < coordinates.Count())
                                {
                                    switch (j)
                                    {
                                        case 0:
                                            xText = coordinates[j];
                                            break;
                                        case 1:
                                            yText = coordinates[j];
                                            break;
                                    }
                                    j++;
                                }
                                // A point is added only when both coordinates were found, and the
                                // polyline is created on the first such point, so every stored
                                // polyline has at least one point.
                                if (!(xText is null) && !(yText is null))
                                {
                                    if (polyLine is null)
                                        polyLine = new PolyLine();
                                    double x = Convert.ToDouble(xText, System.Globalization.CultureInfo.InvariantCulture);
                                    double y = Convert.ToDouble(yText, System.Globalization.CultureInfo.InvariantCulture);
                                    PointF pointF = new PointF((float)x, (float)y);
                                    // Every parsed point widens the shared extents, even if its
                                    // polyline is dropped later by the variation filter.
                                    if (x < xMin)
                                        xMin = x;
                                    if (x > xMax)
                                        xMax = x;
                                    if (y < yMin)
                                        yMin = y;
                                    if (y > yMax)
                                        yMax = y;
                                    polyLine.Points.Add(pointF);
                                }
                            }
                            // If no valid pair was found, the element adds nothing.
                            if (polyLine is null)
                                continue;
                            polyLine.FillColor = fillColorToUse;
                            polyLine.StrokeColor = strokeColor;
                            polyLine.Filled = true;
                            polyLine.Thickness = thickness;
                            polylines.Add(polyLine);
                            // These lists receive one entry per stored polyline, at the same index
                            // as in polylines.
                            fillColors.Add(fillColorToUse);
                            strokeColors.Add(strokeColor);
                            filled.Add(true);
                            thicknesses.Add(thickness);
                            polyLine = null;
                        }
                    }
                    continue;
                }

                // Polygons are read exactly like polylines and are not explicitly closed; the
                // shared Filled flag is true for both.
                if (localName == "polygon")
                {
                    string fillRule = null;
                    string fill = null;
                    string stroke = null;
                    string strokeWidth = null;
                    string strokeLinecap = null;
                    string strokeMiterlimit = null;
                    string clipRule = null;
                    double thickness = 0;
                    Color fillColorToUse = Color.FromArgb(255, 0, 0, 0);
                    Color strokeColor = Color.FromArgb(255, 0, 0, 0);
                    IEnumerable<XAttribute> attributes = item.Attributes().Select(r => r);
                    foreach (XAttribute attribute in attributes)
                    {
                        if (attribute.Name == "fill-rule")
                        {
                            fillRule = attribute.Value;
                            continue;
                        }

                        if (attribute.Name == "fill")
                        {
                            fill = attribute.Value;
                            if (fill == "none")
                            {
                                fillColorToUse = labelColor;
                                continue;
                            }

                            fillColorToUse = ParseSvgColor(fill);
                            continue;
                        }

                        if (attribute.Name == "stroke")
                        {
                            stroke = attribute.Value;
                            if (stroke == "none")
                                continue;
                            strokeColor = ParseSvgColor(stroke);
                            continue;
                        }

                        if (attribute.Name == "stroke-width")
                        {
                            strokeWidth = attribute.Value;
                            thickness = Convert.ToDouble(strokeWidth, System.Globalization.CultureInfo.InvariantCulture);
                            continue;
                        }

                        if (attribute.Name == "stroke-linecap")
                        {
                            strokeLinecap = attribute.Value;
                            continue;
                        }

                        if (attribute.Name == "stroke-miterlimit")
                        {
                            strokeMiterlimit = attribute.Value;
                            continue;
                        }

                        if (attribute.Name == "clip-rule")
                        {
                            clipRule = attribute.Value;
                            continue;
                        }

                        if (attribute.Name == "points")
                        {
                            // Unlike the polyline branch, the value is not trimmed. A leading or
                            // trailing space gives an empty token, which has no y value and is
                            // skipped, as in " 1,2".
                            string pointsText = attribute.Value;
                            string[] pointTexts = pointsText.Split(' ');
                            PolyLine polyLine = null;
                            for (int i = 0; i < pointTexts.Count(); i++)
                            {
                                string xText = null;
                                string yText = null;
                                string[] coordinates = pointTexts[i].Split(',');
                                int j = 0;
                                while (j < coordinates.Count())
                                {
                                    switch (j)
                                    {
                                        case 0:
                                            xText = coordinates[j];
                                            break;
                                        case 1:
                                            yText = coordinates[j];
                                            break;
                                    }
                                    j++;
                                }
                                if (!(xText is null) && !(yText is null))
                                {
                                    if (polyLine is null)
                                        polyLine = new PolyLine();
                                    double x = Convert.ToDouble(xText, System.Globalization.CultureInfo.InvariantCulture);
                                    double y = Convert.ToDouble(yText, System.Globalization.CultureInfo.InvariantCulture);
                                    PointF pointF = new PointF((float)x, (float)y);
                                    if (x < xMin)
                                        xMin = x;
                                    if (x > xMax)
                                        xMax = x;
                                    if (y < yMin)
                                        yMin = y;
                                    if (y > yMax)
                                        yMax = y;
                                    polyLine.Points.Add(pointF);
                                }
                            }
                            if (polyLine is null)
                                continue;
                            polyLine.FillColor = fillColorToUse;
                            polyLine.StrokeColor = strokeColor;
                            polyLine.Filled = true;
                            polyLine.Thickness = thickness;
                            polylines.Add(polyLine);
                            fillColors.Add(fillColorToUse);
                            strokeColors.Add(strokeColor);
                            filled.Add(true);
                            thicknesses.Add(thickness);
                            polyLine = null;
                        }
                    }
                    continue;
                }

                // Any other element, including rect, circle and text, is ignored.
                if (localName != "path")
                    continue;

                // As with polylines, a fill attribute affects only the subpaths of a "d" attribute
                // that comes after it in the element.
                Color pathFillColor = Color.FromArgb(255, 0, 0, 0);
                // Reset for every attribute, so within one "d" the first saved subpath records
                // true and each later one records false.
                bool hasNewColor = true;
                IEnumerable<XAttribute> pathAttributes = item.Attributes().Select(r => r);
                foreach (XAttribute pathAttribute in pathAttributes)
                {
                    hasNewColor = true;
                    if (pathAttribute.Name == "d")
                    {
                        // The parser state is the current point (lastX, lastY), the current
                        // subpath's start point for closing, and the last M/m/L/l command, which
                        // is reused when a minus sign appears where a command letter was expected.
                        PolyLine polyLine = null;
                        string value = pathAttribute.Value;
                        int length = value.Length;
                        int currentIndex = 0;
                        char lastCommand = ' ';
                        double lastX = 0;
                        double lastY = 0;
                        double previousX = 0;
                        double previousY = 0;
                        double x = 0;
                        double y = 0;
                        double lastStartX = 0, lastStartY = 0;
                        char commandChar = ' ';
                        // Each pass reads one character at currentIndex. The first switch parses
                        // numbers, the second moves the current point, and the third emits points.
                        while (currentIndex < length)
                        {
                            commandChar = value[currentIndex];
                            var commandPosition = currentIndex;
                            // A minus sign here starts an implicit repeat of the last M, m, L or
                            // l. For example, "L10,10-5,5" yields the points (10,10) and (-5,5).
                            if (commandChar == '-')
                                commandChar = lastCommand;
                            // Cleared so that a command which parses no numbers does not reuse
                            // stale values.
                            x = 0;
                            y = 0;
                            switch (commandChar)
                            {
                                case 'M':
                                case 'm':
                                case 'L':
                                case 'l':
                                    // When the command was inferred from a minus sign, that sign
                                    // belongs to the number; otherwise the command letter is
                                    // skipped.
                                    var numberStart = value[currentIndex] == '-' ? currentIndex : currentIndex + 1;
                                    var numberEnd = numberStart;
                                    // The x value ends at a comma, or at a space or minus sign
                                    // that is not its first character. So "M10,20", "M10 20" and
                                    // "M10-20" each split into 10 and 20 or -20.
                                    while (numberEnd < length && value[numberEnd] != ',' &&
                                           (value[numberEnd] != ' ' || numberEnd == numberStart) &&
                                           (value[numberEnd] != '-' || numberEnd == numberStart))
                                        numberEnd++;
                                    // The separator is saved so that, if it is a minus sign, y
                                    // begins on it; any other separator is skipped by one
                                    // character.
                                    var numberAfterX = value[numberEnd];
                                    // numberEnd is moved back onto the last digit because the
                                    // Substring length is inclusive. For "M10,20": the x digits
                                    // are at positions 1–2 and give 10; y is read from position 4
                                    // to 5 and gives 20; the next command starts at 6.
                                    if (numberEnd > numberStart)
                                        numberEnd--;
                                    var tempString = value.Substring(numberStart, numberEnd - numberStart + 1);
                                    x = Convert.ToDouble(tempString, System.Globalization.CultureInfo.InvariantCulture);
                                    var yStart = numberEnd + 2;
                                    if (numberAfterX == '-')
                                    {
                                        yStart = numberEnd + 1;
                                    }
                                    else
                                    {
                                        yStart = numberEnd + 2;
                                    }

                                    var yEnd = yStart;
                                    // The y value takes digits, dots and a leading minus sign. If
                                    // yStart is already past the end of the string, the last
                                    // character is read instead.
                                    if (yEnd < length)
                                        while (yEnd < length && (value[yEnd] >= '0' && value[yEnd] <= '9' ||
                                                                 value[yEnd] == '.' ||
                                                                 (value[yEnd] == '-' && yStart == yEnd)))
                                            yEnd++;
                                    else
                                    {
                                        yStart = length - 1;
                                        yEnd = yStart;
                                    }

                                    if (yEnd > yStart)
                                        yEnd--;
                                    tempString = value.Substring(yStart, yEnd - yStart + 1);
                                    y = Convert.ToDouble(tempString, System.Globalization.CultureInfo.InvariantCulture);
                                    currentIndex = yEnd + 1;
                                    lastCommand = commandChar;
                                    break;
                                case 'H':
                                case 'V':
                                case 'h':
                                case 'v':
                                    // H and V carry one number, which is stored in y for both; the
                                    // next switch turns it into X for H.
                                    numberStart = currentIndex + 1;
                                    numberEnd = numberStart;
                                    while (numberEnd < length &&
                                           (value[numberEnd] >= '0' && value[numberEnd] <= '9' ||
                                            value[numberEnd] == '.' ||
                                            (value[numberEnd] == '-' && numberStart == numberEnd))) numberEnd++;
                                    if (numberEnd > numberStart)
                                        numberEnd--;
                                    tempString = value.Substring(numberStart, numberEnd - numberStart + 1);
                                    y = Convert.ToDouble(tempString, System.Globalization.CultureInfo.InvariantCulture);
                                    currentIndex = numberEnd + 1;
                                    break;
                                case 'Z':
                                case 'z':
                                    break;
                                // Curves, arcs and other letters add no points. The scan skips the
                                // letter and the run of digits, dots, minus signs, commas and
                                // repeats of the same letter after it; the second switch then
                                // skips one more character.
                                default:
                                    if (commandChar != ' ')
                                    {
                                        while (currentIndex < length && (value[currentIndex] <= '9'
                                                                         && value[currentIndex] >= '0' ||
                                                                         value[currentIndex] == '.' ||
                                                                         value[currentIndex] == '-' ||
                                                                         value[currentIndex] == ',' ||
                                                                         value[currentIndex] == commandChar))
                                            currentIndex++;
                                    }

                                    break;
                            }
                            previousX = lastX;
                            previousY = lastY;
                            // Uppercase commands set the current point and lowercase ones add to
                            // it. For example, "M10,20 l5,0" leaves the point at (15,20).
                            switch (commandChar)
                            {
                                case 'M':
                                    lastX = x;
                                    lastY = y;
                                    break;
                                case 'm':
                                    lastX += x;
                                    lastY += y;
                                    break;
                                case 'L':
                                    lastX = x;
                                    lastY = y;
                                    break;
                                case 'l':
                                    lastX += x;
                                    lastY += y;
                                    break;
                                case 'V':
                                    lastY = y;
                                    break;
                                case 'v':
                                    lastY += y;
                                    break;
                                case 'H':
                                    // H parsed its value into y, so that value becomes the new X
                                    // here.
                                    lastX = y;
                                    break;
                                case 'h':
                                    lastX += y;
                                    break;
                                // Closing returns the current point to the subpath start, and this
                                // step also moves past the Z letter, which the first switch did
                                // not consume.
                                case 'Z':
                                case 'z':
                                    lastX = lastStartX;
                                    lastY = lastStartY;
                                    currentIndex++;
                                    break;
                                case ' ':
                                    currentIndex++;
                                    break;
                                default:
                                    currentIndex++;
                                    break;
                            }
                            // A move finishes the open polyline, coloured with pathFillColor for
                            // both fill and stroke, and starts a new one at the current point.
                            // Line and close commands append the current point, so Z repeats the
                            // start point and closes the ring.
                            switch (commandChar)
                            {
                                case 'M':
                                case 'm':
                                    if (!(polyLine is null))
                                    {
                                        polyLine.FillColor = pathFillColor;
                                        polyLine.StrokeColor = pathFillColor;
                                        polyLine.Filled = true;
                                        polyLine.Thickness = 0;
                                        polylines.Add(polyLine);
                                        fillColors.Add(pathFillColor);
                                        strokeColors.Add(pathFillColor);
                                        filled.Add(hasNewColor);
                                        hasNewColor = false;
                                        thicknesses.Add(1);
                                    }
                                    polyLine = new PolyLine();
                                    PointF moveToPoint = new PointF((float)lastX, (float)lastY);
                                    if (lastX < xMin)
                                        xMin = lastX;
                                    if (lastX > xMax)
                                        xMax = lastX;
                                    if (lastY < yMin)
                                        yMin = lastY;
                                    if (lastY > yMax)
                                        yMax = lastY;
                                    polyLine.Points.Add(moveToPoint);
                                    // Records where this subpath began, for a later Z.
                                    lastStartX = lastX;
                                    lastStartY = lastY;
                                    break;
                                case 'H':
                                case 'L':
                                case 'V':
                                case 'Z':
                                case 'h':
                                case 'l':
                                case 'v':
                                case 'z':
                                    // A path that draws before any M still gets a polyline.
                                    if (polyLine is null)
                                        polyLine = new PolyLine();
                                    PointF lineToPoint = new PointF((float)lastX, (float)lastY);
                                    if (lastX < xMin)
                                        xMin = lastX;
                                    if (lastX > xMax)
                                        xMax = lastX;
                                    if (lastY < yMin)
                                        yMin = lastY;
                                    if (lastY > yMax)
                                        yMax = lastY;
                                    polyLine.Points.Add(lineToPoint);
                                    break;
                                case ' ':
                                    break;
                            }
                        }
                        // Saves the last subpath, since a save is otherwise triggered only by the
                        // next M or m.
                        if (!(polyLine is null))
                        {
                            polyLine.FillColor = pathFillColor;
                            polyLine.StrokeColor = pathFillColor;
                            polyLine.Filled = true;
                            polyLine.Thickness = 0;
                            polylines.Add(polyLine);
                            fillColors.Add(pathFillColor);
                            strokeColors.Add(pathFillColor);
                            filled.Add(hasNewColor);
                            hasNewColor = false;
                            thicknesses.Add(1);
                            polyLine = null;
                        }
                        continue;
                    }
                    // Sets the colour for subpaths of any "d" attribute that comes later in this
                    // element.
                    if (pathAttribute.Name == "fill")
                    {
                        string fill = pathAttribute.Value;
                        if (fill == "none")
                        {
                            pathFillColor = labelColor;
                            continue;
                        }

                        pathFillColor = ParseSvgColor(fill);
                    }
                }
            }
            int polylineCount = polylines.Count();
            // Even-odd filling turns overlapping subpaths, such as an outline and an inner ring,
            // into holes.
            polyPolyLineEntity.FillRule = FillRule.EvenOdd;
            // Keeps a polyline only if some point differs from its first point in X and some point
            // differs in Y. A flat line such as (0,5),(10,5) or a single point is dropped.
            // Points[0] exists because every stored polyline has at least one point.
            for (int k = 0; k < polylineCount; k++)
            {
                double firstX = polylines[k].Points[0].X;
                double firstY = polylines[k].Points[0].Y;
                bool xOK = false;
                bool yOK = false;
                for (int l = 1; l < polylines[k].Points.Count; l++)
                {
                    if (polylines[k].Points[l].X != firstX)
                    {
                        xOK = true;
                        if (yOK)
                            break;
                    }

                    if (polylines[k].Points[l].Y != firstY)
                    {
                        yOK = true;
                        if (xOK)
                            break;
                    }
                }
                // Equivalent to xOK && yOK.
                if (!(!xOK || !yOK))
                {
                    polyPolyLineEntity.AddPolyLine(polylines[k]);
                }
            }
            groupEntity.AddEntity(polyPolyLineEntity);
            polyPolyLineEntity.Parent = groupEntity;
            // The image extents come from every parsed point, including the points of polylines
            // that were filtered out.
            double wmfWidth = xMax - xMin;
            double wmfHeight = yMax - yMin;
            // The ratio is width over height. A zero height makes it infinite, and a zero width
            // and height make it NaN, which matches neither branch below and leaves the box
            // unchanged.
            double wmfAR = wmfWidth / wmfHeight;
            double boundingBoxWidth = boundingBox.Width;
            double boundingBoxHeight = boundingBox.Height;
            double boundingBoxAR = boundingBoxWidth / boundingBoxHeight;
            // When the box is wider than the image, the box width shrinks to height × ratio. For a
            // 200×100 box at x=0 and a square image, the width becomes 100, and centring moves the
            // left edge to 200/2 − 100/2 = 50.
            if (boundingBoxAR > wmfAR)
            {
                RectangleF rectangleBack = boundingBox;
                // Without this flag the box keeps its shape, and the image is stretched to fill
                // it.
                if (MaintainImageAspectRatioLoadingIntoBoundingBox)
                {
                    boundingBox.Width = (float)(boundingBox.Height * wmfAR);
                    if (centerImageInBoundingBox)
                    {
                        boundingBox.Location = new PointF((float)((rectangleBack.Left + rectangleBack.Right) / 2.0 - boundingBox.Width / 2.0), boundingBox.Top);
                    }
                }
            }
            else if (boundingBoxAR < wmfAR)
            {
                RectangleF rectangleBack = boundingBox;
                if (MaintainImageAspectRatioLoadingIntoBoundingBox)
                {
                    boundingBox.Height = (float)(boundingBox.Width / wmfAR);
                    if (centerImageInBoundingBox)
                    {
                        boundingBox.Location = new PointF(boundingBox.Left, (float)((rectangleBack.Top + rectangleBack.Bottom) / 2.0 - boundingBox.Height / 2.0));
                    }
                }
            }
            // The box location is used only as the entity Position, because the scaling below does
            // not shift the points.
            InscribeIntoBoundingBox(groupEntity, boundingBox);
            return groupEntity;
        }

        /// <summary>
        /// Reads an SVG colour: #rrggbb is parsed here, while short hex (#rgb) and named colours
        /// go to ColorTranslator.
        /// </summary>
        private static Color ParseSvgColor(string input)
        {
            // A four-character value such as "#f80", or any value without a leading '#', goes to
            // ColorTranslator.FromHtml.
            if (!input.StartsWith("#") || input.Length == 4)
                return ColorTranslator.FromHtml(input);

            // Reads the six hex digits after '#' with alpha 255, so "#ff8000" gives (255,128,0). A
            // longer value is read from its first six digits, and a value with fewer than six
            // digits makes Substring throw.
            string redHex = input.Substring(1, 2);
            string greenHex = input.Substring(3, 2);
            string blueHex = input.Substring(5, 2);
            byte r = byte.Parse(redHex, System.Globalization.NumberStyles.HexNumber);
            byte g = byte.Parse(greenHex, System.Globalization.NumberStyles.HexNumber);
            byte b = byte.Parse(blueHex, System.Globalization.NumberStyles.HexNumber);
            return Color.FromArgb(r, g, b);
        }

        /// <summary>
        /// Scales every point by the target box size divided by the group's bounding size, then
        /// sets each entity's Width and Height from its scaled extents and its Position to the
        /// box's top-left corner. Because those extents run from the origin, a largest X of 60 in a
        /// box 100 wide gives a scale of 100/60, and that X becomes 100.
        /// </summary>
        private static void InscribeIntoBoundingBox(GroupEntity groupEntity, RectangleF boundingBox)
        {
            RectangleF boundingBoxOfGroupEntity = GetBoundingBoxOfGroupEntity(groupEntity);
            double xScale = boundingBox.Width / boundingBoxOfGroupEntity.Width;
            double yScale = boundingBox.Height / boundingBoxOfGroupEntity.Height;
            // The foreach casts each child to PolyPolyLineEntity, so a group holding any other
            // entity type throws InvalidCastException.
            foreach (PolyPolyLineEntity entity in groupEntity.EntityList)
            {
                foreach (PolyLine polyLine in entity.PolyLines)
                {
                    for (int i = 0; i < polyLine.Points.Count; i++)
                    {
                        polyLine.Points[i] = new PointF((float)(polyLine.Points[i].X * xScale), (float)(polyLine.Points[i].Y * yScale));
                    }
                }
                RectangleF boundingRect = GetBoundingRect(entity);
                entity.Width = boundingRect.Width;
                entity.Height = boundingRect.Height;
                entity.Position = new PointF(boundingBox.X, boundingBox.Y);
            }
        }

        /// <summary>
        /// Combines the rectangles of all children into one. list[0] needs at least one child, so
        /// an empty group throws ArgumentOutOfRangeException. Because GetBoundingRect places every
        /// rectangle at (0,0), the result starts at the origin and extends to the largest right and
        /// bottom edges.
        /// </summary>
        public static RectangleF GetBoundingBoxOfGroupEntity(GroupEntity groupEntity)
        {
            List<RectangleF> list = new List<RectangleF>();
            foreach (PolyPolyLineEntity entity in groupEntity.EntityList)
            {
                list.Add(GetBoundingRect(entity));
            }
            float left = list[0].Left;
            float right = list[0].Right;
            float top = list[0].Top;
            float bottom = list[0].Bottom;
            foreach (RectangleF item in list)
            {
                if (item.Left < left)
                    left = item.Left;
                if (item.Right > right)
                    right = item.Right;
                if (item.Top < top)
                    top = item.Top;
                if (item.Bottom > bottom)
                    bottom = item.Bottom;
            }
            return new RectangleF(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// Returns a rectangle at (0,0) whose width is the largest X and whose height is the
        /// largest Y over all points, so points (10,5) and (40,25) give 40×25. An entity with no
        /// points gives an empty rectangle.
        /// </summary>
        private static RectangleF GetBoundingRect(PolyPolyLineEntity polyPolyLineEntity)
        {
            RectangleF rectangleF = default(RectangleF);
            List<float> xValues = new List<float>();
            List<float> yValues = new List<float>();
            foreach (PolyLine polyLine in polyPolyLineEntity.PolyLines)
            {
                for (int i = 0; i < polyLine.Points.Count; i++)
                {
                    xValues.Add(polyLine.Points[i].X);
                    yValues.Add(polyLine.Points[i].Y);
                }
            }
            // Sorting is used only to read the maximum from the last element.
            xValues.Sort();
            yValues.Sort();
            if (xValues.Count >= 1)
                rectangleF.Width = xValues[xValues.Count - 1];
            if (yValues.Count >= 1)
                rectangleF.Height = yValues[yValues.Count - 1];
            return rectangleF;
        }
    }
}
