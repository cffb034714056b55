using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using CymeNia.Common.PartsDb;
using CymeNia.UDF;

namespace CymeNia.LabelPartsDB
{
    /// <summary>
    /// A supply a label is printed on: its size, zones, sheet layout, output orientation and the
    /// printers, families and colours it goes with. Lengths are in ten-thousandths of an inch
    /// (<see cref="PrinterUnitsToDots"/> to the inch); Width and the X values run across the web,
    /// Height and the Y values along it. Height is the printable length; a continuous supply adds
    /// its unprintable leader (and trailer) of <see cref="UnPrintableTop"/> each.
    /// </summary>
    public class LabelPartInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Part units to the inch.
        /// </summary>
        public const int PrinterUnitsToDots = 10000;

        private const string RecordId = "LPI-1";

        public LabelPartInfo()
        {
            Name = string.Empty;
            ColumnsPerSheet = 1;
            RowsPerSheet = 1;
            Tags = new List<string>();
            PrinterTypes = new Collection<PrinterTypeInfo>();
            Zones = new Collection<LabelZoneInfo>();
            RelatedParts = new Collection<RelatedPart>();
            PrinterAdjustments = new Collection<PrinterAdjustment>();
        }

        /// <summary>
        /// A part that starts as a copy of <paramref name="from"/>, copied as Clone copies it (the
        /// types built on a part start from the database's part this way).
        /// </summary>
        public LabelPartInfo(LabelPartInfo from) : this()
        {
            LabelPartInfo copy = from.Clone();
            foreach (FieldInfo field in typeof(LabelPartInfo).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!typeof(Delegate).IsAssignableFrom(field.FieldType))
                    field.SetValue(this, field.GetValue(copy));
            }

            foreach (LabelZoneInfo zone in Zones)
                zone.ParentLabelPart = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Properties

        public Guid Id { get; set; }

        private string _name;

        /// <summary>
        /// Tells the views that show the part (the custom supplies list) when it is renamed.
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public string Description { get; set; }

        /// <summary>
        /// The Y number the part is ordered under by default; its related parts list the others.
        /// </summary>
        public string DefaultYNumber { get; set; }

        public LabelFamilyInfo FamilyInfo { get; set; }

        /// <summary>
        /// Free labels that group parts for the applications ("elm-flag", "elm-sleeve", …).
        /// </summary>
        public List<string> Tags { get; private set; }

        public Collection<PrinterTypeInfo> PrinterTypes { get; private set; }

        public Collection<LabelZoneInfo> Zones { get; private set; }

        public Collection<RelatedPart> RelatedParts { get; private set; }

        /// <summary>
        /// Size and layout corrections for single printer drivers, applied by
        /// <see cref="UpdateRegionFromPartInfo"/> when it is given that driver.
        /// </summary>
        public Collection<PrinterAdjustment> PrinterAdjustments { get; private set; }

        public bool IsCustom { get; set; }

        /// <summary>
        /// A custom part whose definition came from the printer itself.
        /// </summary>
        public bool IsFactoryDefined { get; set; }

        public bool IsContinuous { get; set; }

        public bool IsPrePrinted { get; set; }

        public bool IsXYCuttable { get; set; }

        public bool IsDoubleSided { get; set; }

        public bool IsSlitSleeve { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>
        /// Width of the whole web (liner) the labels sit on.
        /// </summary>
        public int WebWidth { get; set; }

        public int MarginLeft { get; set; }

        public int MarginTop { get; set; }

        public int GapHorizontal { get; set; }

        public int GapVertical { get; set; }

        /// <summary>
        /// The strip at the datum edge of the web that the printer cannot print on.
        /// </summary>
        public int UnPrintableLeft { get; set; }

        /// <summary>
        /// The leader of a continuous supply that the printer cannot print on; a printed trailer
        /// takes as much again.
        /// </summary>
        public int UnPrintableTop { get; set; }

        public int ColumnsPerSheet { get; set; }

        public int RowsPerSheet { get; set; }

        /// <summary>
        /// Rotation of the printout in degrees (0 or 180).
        /// </summary>
        public double Rotation { get; set; }

        public PartSensorType SensorType { get; set; }

        public LabelOutputOrientation OutputOrientation { get; set; }

        /// <summary>
        /// Whether the trailer is left off when printing; null means it is printed. Set by the
        /// application for a print, not saved with the part.
        /// </summary>
        public bool? DontPrintTrailer { get; set; }

        /// <summary>
        /// The printer's length limits used in place of the part's; set by the application, not
        /// saved with the part.
        /// </summary>
        public PrinterLengthInfo PrinterLength { get; set; }

        public bool IsMultiColumn
        {
            get { return ColumnsPerSheet > 1; }
        }

        /// <summary>
        /// The width a printer can print on: the part width less the unprintable strip.
        /// </summary>
        public int PrintableWidth
        {
            get { return Width - UnPrintableLeft; }
        }

        /// <summary>
        /// The width of one row of a sheet: every column and the gaps between them. A single
        /// column part gives its Width.
        /// </summary>
        public int MulitColumnDimensionWidth
        {
            get
            {
                int columns = Math.Max(1, ColumnsPerSheet);
                return Width * columns + GapHorizontal * (columns - 1);
            }
        }

        /// <summary>
        /// Page width in inches.
        /// </summary>
        public double LabelPageWidth
        {
            get { return (double)Width / PrinterUnitsToDots; }
        }

        /// <summary>
        /// Page length in inches: the printable length plus the leader, and the trailer unless
        /// it is left off.
        /// </summary>
        public double LabelPageLength
        {
            get { return (double)(Height + UnPrintableTop * LeaderTrailerAreas) / PrinterUnitsToDots; }
        }

        public double LabelPagePrintableWidth
        {
            get { return (double)PrintableWidth / PrinterUnitsToDots; }
        }

        public double LabelPagePrintableLength
        {
            get { return (double)Height / PrinterUnitsToDots; }
        }

        private int LeaderTrailerAreas
        {
            get { return DontPrintTrailer == true ? 1 : 2; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Whether the repeat length may follow the content: only continuous supplies that are not
        /// pre-printed have no fixed length.
        /// </summary>
        public bool CanAutoUpdateRepeatLength()
        {
            return IsContinuous && !IsPrePrinted;
        }

        public bool HasRelatedYNumber(string yNumber)
        {
            return RelatedParts.Any(rp => string.Equals(rp.YNumber, yNumber, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Whether a part name reported by a printer is this part or one of its related parts.
        /// </summary>
        public bool MatchesPrinterPartName(string printerPartName, out string relatedPartName)
        {
            return MatchesPrinterPartName(printerPartName, null, out relatedPartName);
        }

        /// <summary>
        /// Whether a part reported by a printer is this part or one of its related parts, by name
        /// or, when given, by Y number. relatedPartName is the name matched, or null.
        /// </summary>
        public bool MatchesPrinterPartName(string printerPartName, string yNumber, out string relatedPartName)
        {
            relatedPartName = null;
            if (string.IsNullOrEmpty(printerPartName) && string.IsNullOrEmpty(yNumber))
            {
                return false;
            }

            if (string.Equals(Name, printerPartName, StringComparison.OrdinalIgnoreCase))
            {
                relatedPartName = Name;
                return true;
            }

            RelatedPart relatedPart = RelatedParts.FirstOrDefault(rp =>
                (!string.IsNullOrEmpty(printerPartName) && string.Equals(rp.PartName, printerPartName, StringComparison.OrdinalIgnoreCase)) ||
                (!string.IsNullOrEmpty(yNumber) && string.Equals(rp.YNumber, yNumber, StringComparison.OrdinalIgnoreCase)));
            if (relatedPart == null)
            {
                return false;
            }

            relatedPartName = relatedPart.PartName;
            return true;
        }

        /// <summary>
        /// The Y number of the first related part whose tape colour is <paramref name="color"/>
        /// (same ARGB value), or null when none is.
        /// </summary>
        public string GetYNumberFromColor(Color color)
        {
            return RelatedParts.FirstOrDefault(rp => rp.Color != null && rp.Color.Color.ToArgb() == color.ToArgb())?.YNumber;
        }

        /// <summary>
        /// Fits a position into the printable band across the web: it starts no nearer the datum
        /// edge than the unprintable strip and ends no farther than the part's edge, nor wider
        /// than the printer prints when a printer length is set. Along the web it is left as it
        /// is, because lengths there are printable lengths already.
        /// </summary>
        public void AdjustLabelPosition(ref LabelPosition position)
        {
            if (position.offsetX < UnPrintableLeft)
            {
                position.offsetX = UnPrintableLeft;
            }

            position.width = Math.Min(position.width, Width - position.offsetX);

            if (PrinterLength != null && PrinterLength.PrintableWidth > 0)
            {
                position.width = Math.Min(position.width, PrinterLength.PrintableWidth);
            }

            position.width = Math.Max(0, position.width);
            position.height = Math.Max(0, position.height);
        }

        /// <summary>
        /// The printable zones of the part as they lie on a label in the editor, in inches; a
        /// landscape part is turned a quarter clockwise, as the editor shows it. A part without
        /// zones gives its whole printable area. For a continuous part the label content's length
        /// replaces the part length. With considerPreprintedGraphics, the pre-printed images of
        /// the label content are cut out of the zones: a zone an image covers is dropped, and one
        /// it overlaps keeps its largest free strip.
        /// </summary>
        public IEnumerable<ZoneInfo> GetPrintableZoneBoundsInInchesForLabelContent(bool considerPreprintedGraphics = false, LabelContent labelContent = null)
        {
            int height = Height;
            if (IsContinuous && labelContent != null && labelContent.OverrideLabelLength.HasValue)
            {
                height = (int)labelContent.OverrideLabelLength.Value;
            }

            var positions = new List<KeyValuePair<Guid, LabelPosition>>();
            if (Zones.Count == 0)
            {
                positions.Add(new KeyValuePair<Guid, LabelPosition>(Guid.Empty,
                    new LabelPosition { offsetX = 0, offsetY = 0, width = Width, height = height }));
            }
            else
            {
                foreach (LabelZoneInfo zone in Zones.Where(z => z.ZoneType == ZoneType.Printable))
                {
                    // Zones as long as the part follow the label content's length.
                    int zoneHeight = zone.Height == Height ? height : zone.Height;
                    positions.Add(new KeyValuePair<Guid, LabelPosition>(zone.Id,
                        new LabelPosition { offsetX = zone.OffsetX, offsetY = zone.OffsetY, width = zone.Width, height = zoneHeight }));
                }
            }

            var zones = new List<ZoneInfo>();
            foreach (KeyValuePair<Guid, LabelPosition> pair in positions)
            {
                LabelPosition position = pair.Value;
                AdjustLabelPosition(ref position);

                RectangleF bounds = new RectangleF(position.offsetX, position.offsetY, position.width, position.height);
                if (OutputOrientation == LabelOutputOrientation.Landscape)
                {
                    bounds = new RectangleF(height - (position.offsetY + position.height), position.offsetX, position.height, position.width);
                }

                zones.Add(new ZoneInfo
                {
                    ZoneID = pair.Key,
                    Bounds = new RectangleF(bounds.X / PrinterUnitsToDots, bounds.Y / PrinterUnitsToDots,
                        bounds.Width / PrinterUnitsToDots, bounds.Height / PrinterUnitsToDots)
                });
            }

            if (considerPreprintedGraphics && labelContent != null)
            {
                foreach (EntityBase graphic in labelContent.LabelEntities.Where(e => e.IsPreprintedGraphic()))
                {
                    var graphicBounds = new RectangleF(graphic.Position, new SizeF((float)graphic.Width, (float)graphic.Height));
                    foreach (ZoneInfo zone in zones.ToList())
                    {
                        if (!zone.Bounds.IntersectsWith(graphicBounds))
                        {
                            continue;
                        }

                        RectangleF free = LargestStripOutside(zone.Bounds, graphicBounds);
                        if (free.IsEmpty)
                        {
                            zones.Remove(zone);
                        }
                        else
                        {
                            zone.Bounds = free;
                        }
                    }
                }
            }

            return zones;
        }

        public IList<RectangleF> GetPrintableZoneBoundsInInchesForLabelContentRectangleF(bool considerPreprintedGraphics = false, LabelContent labelContent = null)
        {
            return GetPrintableZoneBoundsInInchesForLabelContent(considerPreprintedGraphics, labelContent).Select(z => z.Bounds).ToList();
        }

        /// <summary>
        /// The largest of the four strips of a zone left, right, above and below an area that
        /// overlaps it; empty when the area covers the zone.
        /// </summary>
        private static RectangleF LargestStripOutside(RectangleF zone, RectangleF area)
        {
            var strips = new[]
            {
                RectangleF.FromLTRB(zone.Left, zone.Top, Math.Min(zone.Right, area.Left), zone.Bottom),
                RectangleF.FromLTRB(Math.Max(zone.Left, area.Right), zone.Top, zone.Right, zone.Bottom),
                RectangleF.FromLTRB(zone.Left, zone.Top, zone.Right, Math.Min(zone.Bottom, area.Top)),
                RectangleF.FromLTRB(zone.Left, Math.Max(zone.Top, area.Bottom), zone.Right, zone.Bottom),
            };

            RectangleF largest = RectangleF.Empty;
            foreach (RectangleF strip in strips.Where(s => s.Width > 0 && s.Height > 0))
            {
                if (strip.Width * strip.Height > largest.Width * largest.Height)
                {
                    largest = strip;
                }
            }

            return largest;
        }

        /// <summary>
        /// Creates a region of a design laid out for this part.
        /// </summary>
        public Region CreateRegion(Design parentDesign)
        {
            var region = new Region { OwnerDesign = parentDesign };
            UpdateRegionFromPartInfo(region);
            return region;
        }

        /// <summary>
        /// Lays a region out for this part, in inches: one label's size, the margins, gaps and
        /// the labels across and down a sheet, the page size and its orientation. Given a printer
        /// driver, the part's adjustment for that driver is added to the sizes.
        /// </summary>
        public void UpdateRegionFromPartInfo(Region region, string printerName = null)
        {
            PrinterAdjustment adjustment = null;
            if (printerName != null)
            {
                string key = PartsDbHelpers.GetThePartsDatabaseKeyForThisName(printerName);
                adjustment = PrinterAdjustments.FirstOrDefault(a =>
                    string.Equals(a.Driver, printerName, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(a.Driver, key, StringComparison.OrdinalIgnoreCase));
            }

            if (adjustment == null)
            {
                adjustment = new PrinterAdjustment();
            }

            int width = Width + adjustment.Width;
            int height = Height + adjustment.Height;
            int marginLeft = MarginLeft + adjustment.MarginLeft;
            int marginTop = MarginTop + adjustment.MarginTop;
            int gapHorizontal = GapHorizontal + adjustment.GapHorizontal;
            int gapVertical = GapVertical + adjustment.GapVertical;
            int columns = Math.Max(1, ColumnsPerSheet);
            int rows = Math.Max(1, RowsPerSheet);

            PageProperties page = region.PageProperties;
            page.LeftMargin = (double)marginLeft / PrinterUnitsToDots;
            page.TopMargin = (double)marginTop / PrinterUnitsToDots;
            page.SubLabelWidth = (double)width / PrinterUnitsToDots;
            page.SubLabelHeight = (double)height / PrinterUnitsToDots;
            page.HorizontalQty = columns;
            page.VerticalQty = rows;
            page.HorizontalGap = (double)gapHorizontal / PrinterUnitsToDots;
            page.VerticalGap = (double)gapVertical / PrinterUnitsToDots;
            page.PageOrientation = OutputOrientation == LabelOutputOrientation.Landscape ? PageOrientation.Landscape : PageOrientation.Portrait;

            region.Width = (double)(marginLeft + width * columns + gapHorizontal * (columns - 1)) / PrinterUnitsToDots;
            region.Height = (double)(marginTop + height * rows + gapVertical * (rows - 1)) / PrinterUnitsToDots;
        }

        /// <summary>
        /// Deep copy: zones (set to belong to the copy), related parts, tags and adjustments are
        /// copied; the family, printer types and printer length are shared with this part, as they
        /// belong to the database.
        /// </summary>
        public LabelPartInfo Clone()
        {
            var clone = (LabelPartInfo)MemberwiseClone();
            clone.PropertyChanged = null;
            clone.Tags = new List<string>(Tags);
            clone.PrinterTypes = new Collection<PrinterTypeInfo>(PrinterTypes.ToList());
            clone.Zones = new Collection<LabelZoneInfo>();
            foreach (LabelZoneInfo zone in Zones)
            {
                var zoneClone = (LabelZoneInfo)zone.Clone();
                zoneClone.ParentLabelPart = clone;
                clone.Zones.Add(zoneClone);
            }

            clone.RelatedParts = new Collection<RelatedPart>(RelatedParts.Select(rp => new RelatedPart(rp)).ToList());
            clone.PrinterAdjustments = new Collection<PrinterAdjustment>(PrinterAdjustments.Select(a => new PrinterAdjustment(a)).ToList());
            return clone;
        }

        #endregion Methods

        #region Basic data

        /// <summary>
        /// The part as a small parts database document (the part with its family, printer types
        /// and colours), as label files keep it in their header.
        /// </summary>
        public string GetBasicDataXmlString()
        {
            var database = new PartsDatabase();
            database.Parts.Add(this);
            if (FamilyInfo != null)
            {
                database.Families.Add(FamilyInfo);
            }

            foreach (PrinterTypeInfo printerType in PrinterTypes)
            {
                database.PrinterTypes.Add(printerType);
                foreach (RibbonColor ribbonColor in printerType.RibbonColors.Where(c => c != null && database.GetRibbonColorById(c.Id) == null))
                {
                    database.RibbonColors.Add(ribbonColor);
                }
            }

            IEnumerable<TapeColor> tapeColors = RelatedParts.Select(rp => rp.Color)
                .Concat(RelatedParts.SelectMany(rp => rp.ZoneColors.Values))
                .Concat(PrinterTypes.SelectMany(pt => pt.TapeColors));
            foreach (TapeColor tapeColor in tapeColors.Where(c => c != null && c.Id != Guid.Empty))
            {
                if (database.GetTapeColorById(tapeColor.Id) == null)
                {
                    database.TapeColors.Add(tapeColor);
                }
            }

            using (var stream = new MemoryStream())
            {
                database.SaveToStream(stream);
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Reads a part written by GetBasicDataXmlString; null when the document holds no part.
        /// </summary>
        public static LabelPartInfo CreateFromBasicData(string xml)
        {
            var database = new PartsDatabase(XDocument.Parse(xml));
            database.Load();
            return database.Parts.FirstOrDefault();
        }

        #endregion Basic data

        #region Storage

        public void SaveToXml(XElement partsElement)
        {
            var part = new XElement("Part",
                new XAttribute("ID", Id.ToString("B")),
                new XElement("Name", Name ?? string.Empty));

            if (Description != null)
            {
                part.Add(new XElement("Description", Description));
            }

            if (DefaultYNumber != null)
            {
                part.Add(new XElement("DefaultYNumber", DefaultYNumber));
            }

            if (FamilyInfo != null)
            {
                part.Add(new XElement("Family", FamilyInfo.Id.ToString("B")));
            }

            part.Add(
                new XElement("IsCustom", XmlConvert.ToString(IsCustom)),
                new XElement("IsFactoryDefined", XmlConvert.ToString(IsFactoryDefined)),
                new XElement("IsContinuous", XmlConvert.ToString(IsContinuous)),
                new XElement("IsPrePrinted", XmlConvert.ToString(IsPrePrinted)),
                new XElement("IsXYCuttable", XmlConvert.ToString(IsXYCuttable)),
                new XElement("IsDoubleSided", XmlConvert.ToString(IsDoubleSided)),
                new XElement("IsSlitSleeve", XmlConvert.ToString(IsSlitSleeve)),
                new XElement("Width", XmlConvert.ToString(Width)),
                new XElement("Height", XmlConvert.ToString(Height)),
                new XElement("WebWidth", XmlConvert.ToString(WebWidth)),
                new XElement("MarginLeft", XmlConvert.ToString(MarginLeft)),
                new XElement("MarginTop", XmlConvert.ToString(MarginTop)),
                new XElement("GapHorizontal", XmlConvert.ToString(GapHorizontal)),
                new XElement("GapVertical", XmlConvert.ToString(GapVertical)),
                new XElement("UnPrintableLeft", XmlConvert.ToString(UnPrintableLeft)),
                new XElement("UnPrintableTop", XmlConvert.ToString(UnPrintableTop)),
                new XElement("ColumnsPerSheet", XmlConvert.ToString(ColumnsPerSheet)),
                new XElement("RowsPerSheet", XmlConvert.ToString(RowsPerSheet)),
                new XElement("Rotation", XmlConvert.ToString(Rotation)),
                new XElement("SensorType", SensorType.ToString()),
                new XElement("OutputOrientation", OutputOrientation.ToString()),
                new XElement("Tags", Tags.Select(t => new XElement("Tag", t))),
                new XElement("PrinterTypes", PrinterTypes.Select(pt => new XElement("PrinterType", pt.Id.ToString("B")))));

            var zones = new XElement("Zones");
            foreach (LabelZoneInfo zone in Zones)
            {
                zone.SaveToXml(zones);
            }
            part.Add(zones);

            var relatedParts = new XElement("RelatedParts");
            foreach (RelatedPart relatedPart in RelatedParts)
            {
                relatedPart.SaveToXml(relatedParts);
            }
            part.Add(relatedParts);

            var adjustments = new XElement("PrinterAdjustments");
            foreach (PrinterAdjustment adjustment in PrinterAdjustments)
            {
                adjustment.SaveToXml(adjustments);
            }
            part.Add(adjustments);

            partsElement.Add(part);
        }

        /// <summary>
        /// Reads a Part element. The family, printer types and colours are looked up by id in the
        /// database, which must hold them already; printer types it does not know are skipped, an
        /// unknown family keeps its id only, and unknown colours keep the id-only colour the
        /// related part read.
        /// </summary>
        public void LoadFromXml(PartsDatabase database, XElement partElement)
        {
            Id = XmlConvert.ToGuid(partElement.Attribute("ID").Value);
            Name = partElement.Element("Name").Value;
            Description = partElement.Element("Description")?.Value;
            DefaultYNumber = partElement.Element("DefaultYNumber")?.Value;

            XElement child = partElement.Element("Family");
            if (child != null)
            {
                Guid familyId = XmlConvert.ToGuid(child.Value);
                FamilyInfo = database.GetLabelFamilyInfoById(familyId) ?? new LabelFamilyInfo(familyId, string.Empty);
            }

            IsCustom = ReadBool(partElement, "IsCustom", IsCustom);
            IsFactoryDefined = ReadBool(partElement, "IsFactoryDefined", IsFactoryDefined);
            IsContinuous = ReadBool(partElement, "IsContinuous", IsContinuous);
            IsPrePrinted = ReadBool(partElement, "IsPrePrinted", IsPrePrinted);
            IsXYCuttable = ReadBool(partElement, "IsXYCuttable", IsXYCuttable);
            IsDoubleSided = ReadBool(partElement, "IsDoubleSided", IsDoubleSided);
            IsSlitSleeve = ReadBool(partElement, "IsSlitSleeve", IsSlitSleeve);
            Width = ReadInt(partElement, "Width", Width);
            Height = ReadInt(partElement, "Height", Height);
            WebWidth = ReadInt(partElement, "WebWidth", WebWidth);
            MarginLeft = ReadInt(partElement, "MarginLeft", MarginLeft);
            MarginTop = ReadInt(partElement, "MarginTop", MarginTop);
            GapHorizontal = ReadInt(partElement, "GapHorizontal", GapHorizontal);
            GapVertical = ReadInt(partElement, "GapVertical", GapVertical);
            UnPrintableLeft = ReadInt(partElement, "UnPrintableLeft", UnPrintableLeft);
            UnPrintableTop = ReadInt(partElement, "UnPrintableTop", UnPrintableTop);
            ColumnsPerSheet = ReadInt(partElement, "ColumnsPerSheet", ColumnsPerSheet);
            RowsPerSheet = ReadInt(partElement, "RowsPerSheet", RowsPerSheet);

            child = partElement.Element("Rotation");
            if (child != null) Rotation = XmlConvert.ToDouble(child.Value);

            child = partElement.Element("SensorType");
            if (child != null) SensorType = (PartSensorType)Enum.Parse(typeof(PartSensorType), child.Value);

            child = partElement.Element("OutputOrientation");
            if (child != null) OutputOrientation = (LabelOutputOrientation)Enum.Parse(typeof(LabelOutputOrientation), child.Value);

            Tags.Clear();
            child = partElement.Element("Tags");
            if (child != null)
            {
                Tags.AddRange(child.Elements("Tag").Select(t => t.Value));
            }

            PrinterTypes.Clear();
            child = partElement.Element("PrinterTypes");
            if (child != null)
            {
                foreach (XElement printerTypeElement in child.Elements("PrinterType"))
                {
                    PrinterTypeInfo printerType = database.GetPrinterTypeInfoById(XmlConvert.ToGuid(printerTypeElement.Value));
                    if (printerType != null)
                    {
                        PrinterTypes.Add(printerType);
                    }
                }
            }

            Zones.Clear();
            child = partElement.Element("Zones");
            if (child != null)
            {
                foreach (XElement zoneElement in child.Elements("Zone"))
                {
                    var zone = new LabelZoneInfo { LabelPartId = Id, ParentLabelPart = this };
                    zone.LoadFromXml(zoneElement);
                    Zones.Add(zone);
                }
            }

            RelatedParts.Clear();
            child = partElement.Element("RelatedParts");
            if (child != null)
            {
                foreach (XElement relatedPartElement in child.Elements("RelatedPart"))
                {
                    var relatedPart = new RelatedPart();
                    relatedPart.LoadFromXml(relatedPartElement);
                    relatedPart.Color = database.GetTapeColorById(relatedPart.Color.Id) ?? relatedPart.Color;
                    foreach (Guid zoneId in relatedPart.ZoneColors.Keys.ToList())
                    {
                        relatedPart.ZoneColors[zoneId] = database.GetTapeColorById(relatedPart.ZoneColors[zoneId].Id) ?? relatedPart.ZoneColors[zoneId];
                    }
                    RelatedParts.Add(relatedPart);
                }
            }

            PrinterAdjustments.Clear();
            child = partElement.Element("PrinterAdjustments");
            if (child != null)
            {
                foreach (XElement adjustmentElement in child.Elements("PrinterAdjustment"))
                {
                    var adjustment = new PrinterAdjustment();
                    adjustment.LoadFromXml(adjustmentElement);
                    PrinterAdjustments.Add(adjustment);
                }
            }
        }

        private static bool ReadBool(XElement parent, string name, bool current)
        {
            XElement child = parent.Element(name);
            return child != null ? XmlConvert.ToBoolean(child.Value) : current;
        }

        private static int ReadInt(XElement parent, string name, int current)
        {
            XElement child = parent.Element(name);
            return child != null ? XmlConvert.ToInt32(child.Value) : current;
        }

        /// <summary>
        /// The family, printer types and colours are written as indices into the tables the
        /// database wrote before the parts; the reader resolves them against the same tables.
        /// Field order must match ReadOptimizedPartsDbRecords.
        /// </summary>
        internal void WriteOptimizedPartsDbRecords(BinaryWriter binaryWriter, GuidToIndexMapper tapeColorMapper,
            GuidToIndexMapper printerTypeMapper, GuidToIndexMapper familyMapper)
        {
            binaryWriter.Write(RecordId);
            binaryWriter.Write(Id.ToByteArray());
            binaryWriter.Write(Name ?? string.Empty);
            binaryWriter.Write(Description != null);
            if (Description != null) binaryWriter.Write(Description);
            binaryWriter.Write(DefaultYNumber != null);
            if (DefaultYNumber != null) binaryWriter.Write(DefaultYNumber);
            binaryWriter.Write(FamilyInfo != null ? familyMapper.MapToShortIndex(FamilyInfo.Id) : (short)-1);

            binaryWriter.Write(IsCustom);
            binaryWriter.Write(IsFactoryDefined);
            binaryWriter.Write(IsContinuous);
            binaryWriter.Write(IsPrePrinted);
            binaryWriter.Write(IsXYCuttable);
            binaryWriter.Write(IsDoubleSided);
            binaryWriter.Write(IsSlitSleeve);
            binaryWriter.Write(Width);
            binaryWriter.Write(Height);
            binaryWriter.Write(WebWidth);
            binaryWriter.Write(MarginLeft);
            binaryWriter.Write(MarginTop);
            binaryWriter.Write(GapHorizontal);
            binaryWriter.Write(GapVertical);
            binaryWriter.Write(UnPrintableLeft);
            binaryWriter.Write(UnPrintableTop);
            binaryWriter.Write(ColumnsPerSheet);
            binaryWriter.Write(RowsPerSheet);
            binaryWriter.Write(Rotation);
            binaryWriter.Write((sbyte)SensorType);
            binaryWriter.Write((sbyte)OutputOrientation);

            binaryWriter.Write((short)Tags.Count);
            foreach (string tag in Tags)
            {
                binaryWriter.Write(tag);
            }

            binaryWriter.Write((short)PrinterTypes.Count);
            foreach (PrinterTypeInfo printerType in PrinterTypes)
            {
                binaryWriter.Write(printerTypeMapper.MapToShortIndex(printerType.Id));
            }

            binaryWriter.Write((short)Zones.Count);
            foreach (LabelZoneInfo zone in Zones)
            {
                zone.WriteOptimizedPartsDbRecords(binaryWriter);
            }

            binaryWriter.Write((short)RelatedParts.Count);
            foreach (RelatedPart relatedPart in RelatedParts)
            {
                relatedPart.WriteOptimizedPartsDbRecords(binaryWriter, tapeColorMapper);
            }

            binaryWriter.Write((short)PrinterAdjustments.Count);
            foreach (PrinterAdjustment adjustment in PrinterAdjustments)
            {
                adjustment.WriteOptimizedPartsDbRecords(binaryWriter);
            }
        }

        /// <summary>
        /// Reads what WriteOptimizedPartsDbRecords wrote; an index of -1 (not in the table) leaves
        /// that reference out.
        /// </summary>
        internal void ReadOptimizedPartsDbRecords(BinaryReader binaryReader, TapeColor[] tapeColors,
            PrinterTypeInfo[] printerTypes, LabelFamilyInfo[] families)
        {
            // The record id is read to advance the stream but is not checked.
            string recordId = binaryReader.ReadString();
            Id = new Guid(binaryReader.ReadBytes(16));
            Name = binaryReader.ReadString();
            Description = binaryReader.ReadBoolean() ? binaryReader.ReadString() : null;
            DefaultYNumber = binaryReader.ReadBoolean() ? binaryReader.ReadString() : null;
            short index = binaryReader.ReadInt16();
            FamilyInfo = index != -1 ? families[index] : null;

            IsCustom = binaryReader.ReadBoolean();
            IsFactoryDefined = binaryReader.ReadBoolean();
            IsContinuous = binaryReader.ReadBoolean();
            IsPrePrinted = binaryReader.ReadBoolean();
            IsXYCuttable = binaryReader.ReadBoolean();
            IsDoubleSided = binaryReader.ReadBoolean();
            IsSlitSleeve = binaryReader.ReadBoolean();
            Width = binaryReader.ReadInt32();
            Height = binaryReader.ReadInt32();
            WebWidth = binaryReader.ReadInt32();
            MarginLeft = binaryReader.ReadInt32();
            MarginTop = binaryReader.ReadInt32();
            GapHorizontal = binaryReader.ReadInt32();
            GapVertical = binaryReader.ReadInt32();
            UnPrintableLeft = binaryReader.ReadInt32();
            UnPrintableTop = binaryReader.ReadInt32();
            ColumnsPerSheet = binaryReader.ReadInt32();
            RowsPerSheet = binaryReader.ReadInt32();
            Rotation = binaryReader.ReadDouble();
            SensorType = (PartSensorType)binaryReader.ReadSByte();
            OutputOrientation = (LabelOutputOrientation)binaryReader.ReadSByte();

            Tags.Clear();
            int count = binaryReader.ReadInt16();
            for (int i = 0; i < count; i++)
            {
                Tags.Add(binaryReader.ReadString());
            }

            PrinterTypes.Clear();
            count = binaryReader.ReadInt16();
            for (int i = 0; i < count; i++)
            {
                index = binaryReader.ReadInt16();
                if (index != -1)
                {
                    PrinterTypes.Add(printerTypes[index]);
                }
            }

            Zones.Clear();
            count = binaryReader.ReadInt16();
            for (int i = 0; i < count; i++)
            {
                var zone = new LabelZoneInfo { LabelPartId = Id, ParentLabelPart = this };
                zone.ReadOptimizedPartsDbRecords(binaryReader);
                Zones.Add(zone);
            }

            RelatedParts.Clear();
            count = binaryReader.ReadInt16();
            for (int i = 0; i < count; i++)
            {
                var relatedPart = new RelatedPart();
                relatedPart.ReadOptimizedPartsDbRecords(binaryReader, tapeColors);
                RelatedParts.Add(relatedPart);
            }

            PrinterAdjustments.Clear();
            count = binaryReader.ReadInt16();
            for (int i = 0; i < count; i++)
            {
                var adjustment = new PrinterAdjustment();
                adjustment.ReadOptimizedPartsDbRecords(binaryReader);
                if (adjustment.Driver != null)
                {
                    PrinterAdjustments.Add(adjustment);
                }
            }
        }

        #endregion Storage
    }
}
