using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using PE.UDF.Enumerations;
namespace CymeNia.UDF
{
    public class Wmf2UdfConvertor
    {
        private class ColorsList
        {
            private List<string> _colors = new List<string>();

            public void AddColor(string newColor)
            {
                if (string.IsNullOrEmpty(newColor))
                    return;
                if (string.Compare(newColor, "#ffffffff", StringComparison.CurrentCultureIgnoreCase) != 0)
                {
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

        public static GroupEntity GetUdfEntityFromSVGFile(System.IO.Stream imageData, string imagepath, Color foreGroundColor, RectangleF boundingBox, Color labelColor, bool centerImageInBoundingBox, bool MaintainImageAspectRatioLoadingIntoBoundingBox, bool monochrome = true)
        {
            Wmf2UdfConvertor.ColorsList colors = new Wmf2UdfConvertor.ColorsList();
            GroupEntity groupEntity = new GroupEntity();
            PolyPolyLineEntity polyPolyLineEntity = new PolyPolyLineEntity();
            polyPolyLineEntity.IsInGroup = true;
            if (!monochrome)
                polyPolyLineEntity.SetProperty("PREVENT_RECOLORING", true);
            List<PolyLine> polylines = new List<PolyLine>();
            List<Color> fillColors = new List<Color>();
            List<Color> strokeColors = new List<Color>();
            List<bool> filled = new List<bool>();
            List<double> thicknesses = new List<double>();
            double xMin = 1e+09;
            double yMin = 1e+09;
            double xMax = -1e+09;
            double yMax = -1e+09;
            xMin = 1e+09;
            yMin = 1e+09;
            xMax = -1e+09;
            yMax = -1e+09;
            XDocument xDocument = new XDocument();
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
            IEnumerable<XElement> descendants = xDocument.Descendants().Select(descendant => descendant);
            foreach (XElement item in descendants)
            {
                XName itemName = item.Name;
                string str = itemName.ToString();
                string localName = itemName.LocalName;
                if (localName == "polyline")
                {
                    string fillRule = null;
                    string fill = null;
                    string stroke = null;
                    string strokeWidth = null;
                    string strokeLinecap = null;
                    string strokeMiterlimit = null;
                    string clipRule = null;
                    double thickness = 0;
                    Color fillColor = Color.FromArgb(255, 0, 0, 0);
                    Color fillColorToUse = Color.FromArgb(255, 0, 0, 0);
                    Color strokeColor = Color.FromArgb(255, 0, 0, 0);
                    IEnumerable<XAttribute> attributes = item.Attributes().Select(r => r);
                    foreach (XAttribute item2 in attributes)
                    {
                        if (item2.Name == "fill-rule")
                        {
                            fillRule = item2.Value;
                            continue;
                        }

                        if (item2.Name == "fill")
                        {
                            fill = item2.Value;
                            if (fill == "none")
                            {
                                fillColorToUse = labelColor;
                                continue;
                            }

                            fillColorToUse = ParseSvgColor(fill);
                            continue;
                        }

                        if (item2.Name == "stroke")
                        {
                            stroke = item2.Value;
                            if (stroke == "none")
                                continue;
                            strokeColor = ParseSvgColor(stroke);
                            continue;
                        }

                        if (item2.Name == "stroke-width")
                        {
                            strokeWidth = item2.Value;
                            thickness = Convert.ToDouble(strokeWidth, System.Globalization.CultureInfo.InvariantCulture);
                            continue;
                        }

                        if (item2.Name == "stroke-linecap")
                        {
                            strokeLinecap = item2.Value;
                            continue;
                        }

                        if (item2.Name == "stroke-miterlimit")
                        {
                            strokeMiterlimit = item2.Value;
                            continue;
                        }

                        if (item2.Name == "clip-rule")
                        {
                            clipRule = item2.Value;
                            continue;
                        }

                        if (item2.Name == "points")
                        {
                            string text2 = item2.Value.Trim();
                            string[] array = text2.Split(' ');
                            PolyLine polyLine = null;
                            for (int i = 0; i < array.Count(); i++)
                            {
                                string text3 = null;
                                string text4 = null;
                                string[] array2 = array[i].Split(',');
                                int j = 0;
                                while (j < array2.Count())
                                {
                                    switch (j)
                                    {
                                        case 0:
                                            text3 = array2[j];
                                            break;
                                        case 1:
                                            text4 = array2[j];
                                            break;
                                    }
                                    j++;
                                }
                                if (!(text3 is null) && !(text4 is null))
                                {
                                    if (polyLine is null)
                                        polyLine = new PolyLine();
                                    double x = Convert.ToDouble(text3, System.Globalization.CultureInfo.InvariantCulture);
                                    double num2 = Convert.ToDouble(text4, System.Globalization.CultureInfo.InvariantCulture);
                                    PointF pointF = new PointF((float)x, (float)num2);
                                    if (x < xMin)
                                        xMin = x;
                                    if (x > xMax)
                                        xMax = x;
                                    if (num2 < yMin)
                                        yMin = num2;
                                    if (num2 > yMax)
                                        yMax = num2;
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
                    foreach (XAttribute item3 in attributes)
                    {
                        if (item3.Name == "fill-rule")
                        {
                            fillRule = item3.Value;
                            continue;
                        }

                        if (item3.Name == "fill")
                        {
                            fill = item3.Value;
                            if (fill == "none")
                            {
                                fillColorToUse = labelColor;
                                continue;
                            }

                            fillColorToUse = ParseSvgColor(fill);
                            continue;
                        }

                        if (item3.Name == "stroke")
                        {
                            stroke = item3.Value;
                            if (stroke == "none")
                                continue;
                            strokeColor = ParseSvgColor(stroke);
                            continue;
                        }

                        if (item3.Name == "stroke-width")
                        {
                            strokeWidth = item3.Value;
                            thickness = Convert.ToDouble(strokeWidth, System.Globalization.CultureInfo.InvariantCulture);
                            continue;
                        }

                        if (item3.Name == "stroke-linecap")
                        {
                            strokeLinecap = item3.Value;
                            continue;
                        }

                        if (item3.Name == "stroke-miterlimit")
                        {
                            strokeMiterlimit = item3.Value;
                            continue;
                        }

                        if (item3.Name == "clip-rule")
                        {
                            clipRule = item3.Value;
                            continue;
                        }

                        if (item3.Name == "points")
                        {
                            string text2 = item3.Value;
                            string[] array = text2.Split(' ');
                            PolyLine polyLine = null;
                            for (int i = 0; i < array.Count(); i++)
                            {
                                string text3 = null;
                                string text4 = null;
                                string[] array2 = array[i].Split(',');
                                int j = 0;
                                while (j < array2.Count())
                                {
                                    switch (j)
                                    {
                                        case 0:
                                            text3 = array2[j];
                                            break;
                                        case 1:
                                            text4 = array2[j];
                                            break;
                                    }
                                    j++;
                                }
                                if (!(text3 is null) && !(text4 is null))
                                {
                                    if (polyLine is null)
                                        polyLine = new PolyLine();
                                    double x = Convert.ToDouble(text3, System.Globalization.CultureInfo.InvariantCulture);
                                    double num = Convert.ToDouble(text4, System.Globalization.CultureInfo.InvariantCulture);
                                    PointF pointF = new PointF((float)x, (float)num);
                                    if (x < xMin)
                                        xMin = x;
                                    if (x > xMax)
                                        xMax = x;
                                    if (num < yMin)
                                        yMin = num;
                                    if (num > yMax)
                                        yMax = num;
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

                if (localName != "path")
                    continue;

                Color fillColorToUse2 = Color.FromArgb(255, 0, 0, 0);
                bool hasNewColor = true;
                IEnumerable<XAttribute> attributes2 = item.Attributes().Select(r => r);
                foreach (XAttribute item4 in attributes2)
                {
                    hasNewColor = true;
                    if (item4.Name == "d")
                    {
                        PolyLine polyLine = null;
                        string value = item4.Value;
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
                        while (currentIndex < length)
                        {
                            commandChar = value[currentIndex];
                            var commandPosition = currentIndex;
                            if (commandChar == '-')
                                commandChar = lastCommand;
                            x = 0;
                            y = 0;
                            switch (commandChar)
                            {
                                case 'M':
                                case 'm':
                                case 'L':
                                case 'l':
                                    var numberStart = value[currentIndex] == '-' ? currentIndex : currentIndex + 1;
                                    var numberEnd = numberStart;
                                    while (numberEnd < length && value[numberEnd] != ',' &&
                                           (value[numberEnd] != ' ' || numberEnd == numberStart) &&
                                           (value[numberEnd] != '-' || numberEnd == numberStart))
                                        numberEnd++;
                                    var numberAfterX = value[numberEnd];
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
                                    lastX = y;
                                    break;
                                case 'h':
                                    lastX += y;
                                    break;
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
                            switch (commandChar)
                            {
                                case 'M':
                                case 'm':
                                    if (!(polyLine is null))
                                    {
                                        polyLine.FillColor = fillColorToUse2;
                                        polyLine.StrokeColor = fillColorToUse2;
                                        polyLine.Filled = true;
                                        polyLine.Thickness = 0;
                                        polylines.Add(polyLine);
                                        fillColors.Add(fillColorToUse2);
                                        strokeColors.Add(fillColorToUse2);
                                        filled.Add(hasNewColor);
                                        hasNewColor = false;
                                        thicknesses.Add(1);
                                    }
                                    polyLine = new PolyLine();
                                    PointF nextPointF = new PointF((float)lastX, (float)lastY);
                                    if (lastX < xMin)
                                        xMin = lastX;
                                    if (lastX > xMax)
                                        xMax = lastX;
                                    if (lastY < yMin)
                                        yMin = lastY;
                                    if (lastY > yMax)
                                        yMax = lastY;
                                    polyLine.Points.Add(nextPointF);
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
                                    if (polyLine is null)
                                        polyLine = new PolyLine();
                                    PointF nextPointF2 = new PointF((float)lastX, (float)lastY);
                                    if (lastX < xMin)
                                        xMin = lastX;
                                    if (lastX > xMax)
                                        xMax = lastX;
                                    if (lastY < yMin)
                                        yMin = lastY;
                                    if (lastY > yMax)
                                        yMax = lastY;
                                    polyLine.Points.Add(nextPointF2);
                                    break;
                                case ' ':
                                    break;
                            }
                        }
                        if (!(polyLine is null))
                        {
                            polyLine.FillColor = fillColorToUse2;
                            polyLine.StrokeColor = fillColorToUse2;
                            polyLine.Filled = true;
                            polyLine.Thickness = 0;
                            polylines.Add(polyLine);
                            fillColors.Add(fillColorToUse2);
                            strokeColors.Add(fillColorToUse2);
                            filled.Add(hasNewColor);
                            hasNewColor = false;
                            thicknesses.Add(1);
                            polyLine = null;
                        }
                        continue;
                    }
                    if (item4.Name == "fill")
                    {
                        string fill = item4.Value;
                        if (fill == "none")
                        {
                            fillColorToUse2 = labelColor;
                            continue;
                        }

                        fillColorToUse2 = ParseSvgColor(fill);
                    }
                }
            }
            Color color = Color.FromArgb(255, 0, 0, 0);
            Color color2 = color;
            Color color3 = color;
            int num3 = polylines.Count();
            polyPolyLineEntity.FillRule = FillRule.EvenOdd;
            for (int k = 0; k < num3; k++)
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
                if (!(!xOK || !yOK))
                {
                    polyPolyLineEntity.AddPolyLine(polylines[k]);
                }
            }
            groupEntity.AddEntity(polyPolyLineEntity);
            polyPolyLineEntity.Parent = groupEntity;
            double wmfWidth = xMax - xMin;
            double wmfHeight = yMax - yMin;
            double wmfAR = wmfWidth / wmfHeight;
            double boundingBoxWidth = boundingBox.Width;
            double boundingBoxHeight = boundingBox.Height;
            double boundingBoxAR = boundingBoxWidth / boundingBoxHeight;
            if (boundingBoxAR > wmfAR)
            {
                RectangleF rectangleBack = boundingBox;
                if (MaintainImageAspectRatioLoadingIntoBoundingBox)
                {
                    boundingBox.Width = (float)(boundingBox.Height * wmfAR);
                    if (centerImageInBoundingBox)
                    {
                        boundingBox.Location = new PointF((float)((rectangleBack.Left + rectangleBack.Right) / 2.0 - (double)boundingBox.Width / 2.0), (float)boundingBox.Top);
                    }
                }
            }
            else if (boundingBoxAR < wmfAR)
            {
                RectangleF rectangleBack2 = boundingBox;
                if (MaintainImageAspectRatioLoadingIntoBoundingBox)
                {
                    boundingBox.Height = (float)(boundingBox.Width / wmfAR);
                    if (centerImageInBoundingBox)
                    {
                        boundingBox.Location = new PointF((float)boundingBox.Left, (float)((rectangleBack2.Top + rectangleBack2.Bottom) / 2.0 - (double)boundingBox.Height / 2.0));
                    }
                }
            }
            RectangleF rectangleBack3 = boundingBox;
            InscribeIntoBoundingBox(groupEntity, boundingBox);
            return groupEntity;
        }

        /// <summary>
        /// Reads an SVG colour: #rrggbb is parsed here, while short hex (#rgb) and named colours
        /// go to ColorTranslator.
        /// </summary>
        private static Color ParseSvgColor(string input)
        {
            if (!input.StartsWith("#") || input.Length == 4)
                return ColorTranslator.FromHtml(input);

            string text = input.Substring(1, 2);
            string s = input.Substring(3, 2);
            string s2 = input.Substring(5, 2);
            byte r = byte.Parse(text, System.Globalization.NumberStyles.HexNumber);
            byte g = byte.Parse(s, System.Globalization.NumberStyles.HexNumber);
            byte b = byte.Parse(s2, System.Globalization.NumberStyles.HexNumber);
            return Color.FromArgb(r, g, b);
        }

        private static void InscribeIntoBoundingBox(GroupEntity groupEntity, RectangleF boundingBox)
        {
            RectangleF boundingBoxOfGroupEntity = GetBoundingBoxOfGroupEntity(groupEntity);
            double xScale = boundingBox.Width / boundingBoxOfGroupEntity.Width;
            double yScale = boundingBox.Height / boundingBoxOfGroupEntity.Height;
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
                entity.Position = new PointF((float)boundingBox.X, (float)boundingBox.Y);
            }
        }

        public static RectangleF GetBoundingBoxOfGroupEntity(GroupEntity groupEntity)
        {
            List<RectangleF> list = new List<RectangleF>();
            foreach (PolyPolyLineEntity entity in groupEntity.EntityList)
            {
                list.Add(GetBoundingRect(entity));
            }
            float num = list[0].Left;
            float num2 = list[0].Right;
            float num3 = list[0].Top;
            float num4 = list[0].Bottom;
            foreach (RectangleF item in list)
            {
                if (item.Left < num)
                    num = item.Left;
                if (item.Right > num2)
                    num2 = item.Right;
                if (item.Top < num3)
                    num3 = item.Top;
                if (item.Bottom > num4)
                    num4 = item.Bottom;
            }
            return new RectangleF(num, num3, num2 - num, num4 - num3);
        }

        private static RectangleF GetBoundingRect(PolyPolyLineEntity polyPolyLineEntity)
        {
            RectangleF rectangleF = default(RectangleF);
            List<float> list = new List<float>();
            List<float> list2 = new List<float>();
            foreach (PolyLine polyLine in polyPolyLineEntity.PolyLines)
            {
                for (int i = 0; i < polyLine.Points.Count; i++)
                {
                    list.Add(polyLine.Points[i].X);
                    list2.Add(polyLine.Points[i].Y);
                }
            }
            list.Sort();
            list2.Sort();
            if (list.Count >= 1)
                rectangleF.Width = list[list.Count - 1];
            if (list2.Count >= 1)
                rectangleF.Height = list2[list2.Count - 1];
            return rectangleF;
        }
    }
}
