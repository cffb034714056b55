/*
 * Builds label part definitions (LabelPartInfo) from what a printer reports about its loaded
 * media, and finds printer length data for a part. CreateLabelPartInfo picks the source. A
 * PICL-enabled printer is queried through the shared PICL service for substrate properties;
 * otherwise a BMP status block carried in the BiDi data is converted directly. Both builders
 * multiply each reported dimension by ten, create one zone with a new Guid per reported area,
 * attach the printer type found by name in the parts database, and list the part itself as its own
 * related part. When key data is missing they return null instead of a partial part.
 */
using System.Globalization;
using System.Threading.Tasks;
using PE.MonitoringEngine;
using PE.MonitoringEngine.Protocol.BMP;
using PE.MonitoringEngine.Protocol.PICL;
using PE.PrinterServices;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;

namespace BelneNor.Helpers
{
    using Constants = PE.MonitoringEngine.Protocol.PICL.Constants;
    using ZoneShape = CymeNia.LabelPartsDB.ZoneShape;

    /// <summary>
    /// Stateless extension helpers. The only shared state they touch is the PICL service singleton,
    /// the selected printer in AppSettings and the databases returned by Common.
    /// </summary>
    public static class PartDefinitionHelper
    {
        /// <summary>
        /// When the printer is PICL-enabled, the BiDi argument is ignored and the part is read live
        /// from the printer by its driver name. Otherwise only BMP data inside the BiDi payload is
        /// understood. A null payload, or any other payload type, gives null.
        /// </summary>
        public static async Task<LabelPartInfo> CreateLabelPartInfo(this PrinterInformation printerInfo, BiDiPartInfo bidiPartInfo)
        {
            // This check comes first, so a PICL printer never falls back to BiDi data, even when
            // the PICL query itself returns null.
            if (printerInfo.IsPiclEnabled) 
            {
                return await CreatePICLPartInfo(printerInfo, printerInfo.DriverName);
            }
            if (bidiPartInfo == null)
            {
                return null;
            }
            // The pattern match both tests the payload type and casts it. A BiDi payload that
            // holds some other data type falls through to the final null.
            if (bidiPartInfo.BiDiData is BmpData data)
            {
                return CreateBMP61PartInfo(data);
            }

            return null;
        }

        /// <summary>
        /// Returns the length entry for the part's printer, or null when printer lengths are not
        /// wanted. In ELM Lite mode a lookup happens even when usePrinterLength is false.
        /// </summary>
        public static PrinterLengthInfo GetPrinterLength(this LabelPartInfo partInfo, bool usePrinterLength)
        {
            // Both conditions must fail to skip the lookup. For example, usePrinterLength false
            // with IsELMLite true still proceeds.
            if (!usePrinterLength && !Common.IsELMLite)
            {
                return null;
            }
            
            // The name starts from the selected printer's length-info name. It is null when no
            // printer is selected.
            var driverName = AppSettings.SelectedPrinterInformation?.PrinterLengthInfoName;
            // A part whose name starts with the mode's prefix forces the matching length entry.
            // For example, outside ELM Lite a part "M21-xxx" uses "M211" whatever printer is
            // selected.
            if (partInfo.Name.StartsWith(Common.IsELMLite ? "MM" : "M21"))
            {
                driverName = Common.IsELMLite ? "MM100BT" : "M211";
            }
            else if (driverName == "M211" || driverName == "MM100BT")
            {
                // A selected printer that carries one of those two special names is not reused for
                // parts without the prefix. The name is cleared, so the lookup below searches for
                // an entry whose Name is null.
                driverName = null;
            }

            // Matches the length table by exact, case-sensitive name equality.
            return Common.GetLabelLengthsDb().PrinterLengths.Find(p => p.Name == driverName);
        }

        /// <summary>
        /// Converts a BMP status block into a single-row part. All lengths are multiplied by ten.
        /// Zones are shifted so the smallest zone offset becomes the origin, and the part size is
        /// trimmed to match.
        /// </summary>
        private static LabelPartInfo CreateBMP61PartInfo(BmpData data)
        {
            LabelPartInfo partInfo = new LabelPartInfo()
            {
                Name = data.GetPartNumberStringWithoutMaterial()
            };

            // A blank part number means no usable media, so nothing is built.
            if (string.IsNullOrWhiteSpace(partInfo.Name))
            {
                return null;
            }

            partInfo.DefaultYNumber = data.PartYNumber.ToString(CultureInfo.InvariantCulture);
            partInfo.IsFactoryDefined = true;
            partInfo.IsCustom = true;

            partInfo.IsPrePrinted = data.IsPrePrinted;
            // Height, width, horizontal gap and margins all get the same times-ten scaling as the
            // zones below. The later comparisons between part and zone sizes rely on this shared
            // scale.
            partInfo.Height = data.LabelHeight * 10;
            partInfo.Width = data.LabelWidth * 10;
            // BMP data describes one row of labels. Only the labels per row become columns; rows
            // and vertical gap are fixed at 1 and 0.
            partInfo.ColumnsPerSheet = (int)data.LabelsPerRow;
            partInfo.RowsPerSheet = 1;
            partInfo.GapHorizontal = data.XGap * 10;
            partInfo.GapVertical = 0;
            partInfo.MarginLeft = data.XOffset * 10;
            partInfo.MarginTop = data.YOffset * 10;
            // Die-cut is the default family. Only the two continuous sensor cases below replace
            // it.
            partInfo.FamilyInfo = new LabelFamilyInfo { Id = LabelFamilyInfo.DieCutPartFamilyId };
            switch (data.SensorType)
            {
                case SensorType.Continuous:
                case SensorType.ContinuousNotched:
                    // Both continuous variants share the continuous family. Plain continuous has
                    // no sensing, while notched continuous is sensed as a gap.
                    partInfo.SensorType = data.SensorType == SensorType.Continuous ? PartSensorType.None : PartSensorType.Gap;
                    partInfo.FamilyInfo = new LabelFamilyInfo { Id = LabelFamilyInfo.ContinuousPartFamilyId };
                    partInfo.IsContinuous = true;
                    break;
                case SensorType.DieCutNotched:
                    partInfo.SensorType = PartSensorType.Notch;
                    break;
                case SensorType.DieCutGapped:
                    partInfo.SensorType = PartSensorType.Gap;
                    break;
                // Any sensor type not listed here leaves the part marked Invalid but still builds
                // it.
                default:
                    partInfo.SensorType = PartSensorType.Invalid;
                    break;
            }

            // Running minimum and maximum of the zone edges, in scaled units, used to find the
            // zones' bounding box. The minimums start at int.MaxValue, so the first zone always
            // sets them. The maximums start at 0, so a maximum object stays null unless some zone
            // extends past 0.
            int minZoneOffsetX = int.MaxValue;
            BmpZoneInfo minZoneOffsetXObject = null;

            int maxZoneOffsetX = 0;
            BmpZoneInfo maxZoneOffsetXObject = null;

            int minZoneOffsetY = int.MaxValue;
            BmpZoneInfo minZoneOffsetYObject = null;

            int maxZoneOffsetY = 0;
            BmpZoneInfo maxZoneOffsetYObject = null;

            // This first pass counts every zone, Code128 zones included, even though the second
            // pass does not turn them into zones.
            for (int i = 0; i < data.ZoneCount; i++)
            {
                var zoneData = data.Zones[i];
                if (zoneData.XOffset * 10 < minZoneOffsetX)
                {
                    minZoneOffsetXObject = zoneData;
                    minZoneOffsetX = zoneData.XOffset * 10;
                }

                // The maximum tracks the far edge (offset plus size), not the offset. For example,
                // zones at XOffset 5 width 10 and XOffset 20 width 10 give minX 50 and maxX 300.
                if ((zoneData.XOffset * 10 + zoneData.Width * 10) > maxZoneOffsetX)
                {
                    maxZoneOffsetXObject = zoneData;
                    maxZoneOffsetX = zoneData.XOffset * 10 + zoneData.Width * 10;
                }

                if (zoneData.YOffset * 10 < minZoneOffsetY)
                {
                    minZoneOffsetYObject = zoneData;
                    minZoneOffsetY = zoneData.YOffset * 10;
                }

                if ((zoneData.YOffset * 10 + zoneData.Height * 10) > maxZoneOffsetY)
                {
                    maxZoneOffsetYObject = zoneData;
                    maxZoneOffsetY = zoneData.YOffset * 10 + zoneData.Height * 10;
                }
            }

            // The second pass builds the part zones. Zones are named by their index in the BMP
            // data, so skipped Code128 zones leave gaps in the numbering.
            for (int i = 0; i < data.ZoneCount; i++)
            {
                var zoneData = data.Zones[i];
                // Code128 zones still shaped the bounding box above, but they get no zone of their
                // own.
                if (zoneData.BmpZoneType == BMPZoneType.Code128)
                {
                    continue;
                }
                // A single portrait-rotated zone is enough to switch the whole part's output
                // orientation to landscape. Otherwise the orientation is left as the new
                // LabelPartInfo set it.
                if (zoneData.Rotation == Rotation.Portrait)
                {
                    partInfo.OutputOrientation = LabelOutputOrientation.Landscape;
                }
                // for UDF for sheets that may not be lined up to the top left corner of the sheet, we adjust the
                //  label definition so that the zones are relative to the top left corner of the sheet
                LabelZoneInfo zone = new LabelZoneInfo
                {
                    Id = System.Guid.NewGuid(),
                    Name = string.Format(CultureInfo.InvariantCulture, "Zone{0}", i+1)
                };
                zone.Height = zoneData.Height * 10;
                zone.Width = zoneData.Width * 10;
                zone.OffsetX = zoneData.XOffset * 10;
                zone.OffsetY = zoneData.YOffset * 10;

                // Rebases each zone on the bounding box corner. With the earlier example, offsets
                // 50 and 200 become 0 and 150. The minimum objects are set whenever at least one
                // zone exists.
                if (minZoneOffsetXObject != null && minZoneOffsetYObject != null)
                {
                    zone.OffsetX -= minZoneOffsetX;
                    zone.OffsetY -= minZoneOffsetY;
                }

                // Printable is the fallback. Only Cutout and FbInitCue zones become non-printable,
                // and any other BMP zone type stays printable.
                zone.ZoneType = ZoneType.Printable;
                switch (zoneData.BmpZoneType)
                {
                    case BMPZoneType.Cutout:
                        zone.ZoneType = ZoneType.Nonprintable;
                        break;
                    case BMPZoneType.Printable:
                        zone.ZoneType = ZoneType.Printable;
                        break;
                    case BMPZoneType.FbInitCue:
                        zone.ZoneType = ZoneType.Nonprintable;
                        break;
                }

                zone.ParentLabelPart = partInfo;
                zone.Shape = ZoneShape.Rectangle;
                partInfo.Zones.Add(zone);
            }

            // WebWidth is computed from the width before the bounding-box trim below. Moving this
            // block after the trim would change the result.
            if (partInfo.OutputOrientation == LabelOutputOrientation.Portrait)
            {
                // Portrait adds the left margin, horizontal gap and a fixed 100. For example,
                // Width 500, MarginLeft 30 and GapHorizontal 20 give 650.
                partInfo.WebWidth = partInfo.Width + partInfo.MarginLeft + partInfo.GapHorizontal + 100;
            }
            else if (partInfo.OutputOrientation == LabelOutputOrientation.Landscape)
            {
                // Landscape uses the top margin in place of the left margin. For any other
                // orientation value, WebWidth is left unset.
                partInfo.WebWidth = partInfo.Width + partInfo.MarginTop + partInfo.GapHorizontal + 100;
            }

            // All four extreme zones must exist. This needs at least one zone, and at least one
            // zone whose far edges are past 0.
            if (minZoneOffsetXObject != null && minZoneOffsetYObject != null &&
                maxZoneOffsetXObject != null && maxZoneOffsetYObject != null)
            {
                int calculatedXSize = maxZoneOffsetX - minZoneOffsetX;
                int calculatedYsize = maxZoneOffsetY - minZoneOffsetY;
                // The width becomes the larger of the space left after the minimum offset and the
                // zones' span. For example, Width 500, minX 50 and span 250 give 450; Width 200,
                // minX 50 and span 250 give 250.
                if ((partInfo.Width - minZoneOffsetX) < calculatedXSize)
                {
                    partInfo.Width = calculatedXSize;
                }
                else
                {
                    partInfo.Width = partInfo.Width - minZoneOffsetX;
                }

                // The same rule applies vertically, using the Y minimum and span.
                if ((partInfo.Height - minZoneOffsetY) < calculatedYsize)
                {
                    partInfo.Height = calculatedYsize;
                }
                else
                {
                    partInfo.Height = partInfo.Height - minZoneOffsetY;
                }
            }

            string printerPartInfoName;
            // Maps the reported machine type code to a printer type name in the parts database.
            // Unlisted codes fall back to "BMP61".
            switch (data.MachineType)
            {
                case 10:
                case 11:
                    printerPartInfoName = "BMP51(53)";
                    break;
                case 14:
                    printerPartInfoName = "M610";
                    break;
                case 15:
                    printerPartInfoName = "M710";
                    break;
                default:
                    printerPartInfoName = "BMP61";
                    break;
            }

            // The printer type is attached only when the parts database knows that name. An
            // unknown name leaves PrinterTypes unchanged.
            var printerType = Common.GetPartsDb().GetPrinterTypeInfoByName(printerPartInfoName);
            if (printerType != null)
            {
                partInfo.PrinterTypes.Add(printerType);
            }

            // Each built part lists itself, by Y number and name, as a related part.
            partInfo.RelatedParts.Add(new RelatedPart { YNumber = partInfo.DefaultYNumber, PartName = partInfo.Name });
            return partInfo;
        }

        /// <summary>
        /// Reads the loaded substrate from a PICL printer as property responses, keeps the
        /// recognised ones, and checks that the required ones were present. It then builds the part
        /// and its zones (up to four). On the "i5300" driver it also sets rotation and can mirror
        /// the zones. Returns null if the connection, firmware check or validation fails.
        /// </summary>
        private static async Task<LabelPartInfo> CreatePICLPartInfo(PrinterInformation printerInformation, string printerTypeInfoName)
        {
            var service = PrinterConnectionHelper.PiclBmpServiceInstance;
            // The connection and firmware checks are skipped for the dummy service. The part
            // request below still goes to it.
            if (!service.DummyService)
            {
                // Connects on demand when this printer's context is not already connected.
                if (!service.IsAlreadyConnected(printerInformation.PiclConnectionContext))
                {
                    ProxyLogger.Instance.Info(typeof(PiclBmpBasePrinter), "PICL service not connected to printer before getting part info. Connecting now");
                    bool connected = false;
                    // Any exception from StartService is swallowed, so a thrown failure is handled
                    // exactly like a false result: logged, then null.
                    try
                    {
                        connected = await service.StartService(printerInformation.PiclConnectionContext, printerInformation.IsPiclEnabled, true, printerInformation.DriverName);
                    }
                    catch
                    {
                    }

                    if (!connected)
                    {
                        ProxyLogger.Instance.Info(typeof(PiclBmpBasePrinter), "PICL service could not connect");
                        return null;
                    }
                }

                // Firmware builds that are unknown or below the given build number are not queried
                // for part information.
                var piclFirmwareBuildNumber = PrinterConnectionHelper.GetPiclFirmwareBuildNumber(printerInformation);
                if (!piclFirmwareBuildNumber.HasValue || piclFirmwareBuildNumber.Value < 105136)
                {
                    return null;
                }
            }

            // Each response is matched to a PICL property by EqualTo. Responses that match nothing
            // are ignored. Repeated properties overwrite earlier values.
            PropertyGetResponse[] map = await service.RequestPartInformation();

            // Nullable locals record whether a property was reported. Values that fail to parse
            // stay null, so they count as missing in the validation below.
            string substratePartNumber = null;
            string substrateYNumber = null;
            int? webWidth = null;
            int? horizontalGap = null;
            // Columns, rows, side margin and factory-defined start with defaults. The printer can
            // override only the column count; rows, side margin and factory-defined keep these
            // values.
            int? numberOfColumns = 1;
            int? numberOfRows = 1;
            int? webHeight = null;
            int? linerWidth = null;
            int? length = null;
            int? sideMargin = 0;
            bool? isDieCut = null;
            bool? isContinuous = null;
            bool? factoryDefined = true;
            bool? prePrinted = null;
            bool? gapSensed = null;
            bool? notchedEdge = null;
            int? areaCount = null;
            // Up to four areas are collected. Because SubstrateArea is a struct, areas[n].Width
            // assigns straight into the array element, and fields not reported stay null.
            SubstrateArea[] areas = new SubstrateArea[4];
            foreach (var response in map)
            {
                if (response.EqualTo(Constants.PICLProperties.SubstratePartNumber))
                {
                    substratePartNumber = response.Value;
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateYNumber))
                {
                    substrateYNumber = response.Value;
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateIsPrePrinted))
                {
                    if (bool.TryParse(response.Value, out bool b))
                    {
                        prePrinted = b;
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateHeight))
                {
                    // The substrate height is stored as the part length, which becomes the part
                    // Height.
                    if (int.TryParse(response.Value, out int i))
                    {
                        length = i;
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateWidth))
                {
                    if (int.TryParse(response.Value, out int i))
                    {
                        webWidth = i;
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstratePartsAcross))
                {
                    if (int.TryParse(response.Value, out int i))
                    {
                        numberOfColumns = i;
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateVerticalGap))
                {
                    // The vertical gap value is kept in webHeight and ends up as GapVertical.
                    if (int.TryParse(response.Value, out int i))
                    {
                        webHeight = i;
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateHorizontalGap))
                {
                    if (int.TryParse(response.Value, out int i))
                    {
                        horizontalGap = i;
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateLinerWidth))
                {
                    if (int.TryParse(response.Value, out int i))
                    {
                        linerWidth = i;
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateIsDieCut))
                {
                    if (bool.TryParse(response.Value, out bool b))
                    {
                        isDieCut = b;
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateIsContinuous))
                {
                    if (bool.TryParse(response.Value, out bool b))
                    {
                        isContinuous = b;
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateIsGapSensed))
                {
                    if (bool.TryParse(response.Value, out bool b))
                    {
                        gapSensed = b;
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateIsEdgeNotched))
                {
                    if (bool.TryParse(response.Value, out bool b))
                    {
                        notchedEdge = b;
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateNumberOfAreas))
                {
                    // The area count is capped at four to match the fixed areas array. Without the
                    // cap, the zone loop would index past it.
                    if (int.TryParse(response.Value, out int i))
                    {
                        areaCount = i;
                        if (areaCount > 4)
                        {
                            areaCount = 4;
                        }
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateIsInvalid))
                {
                    // An explicit true on the invalid flag stops processing at once, even if more
                    // responses remain. False or unparsable values are ignored.
                    if (bool.TryParse(response.Value, out bool b))
                    {
                        if (b)
                        {
                            return null;
                        }
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateArea0Width))
                {
                    // The per-area blocks repeat the same pattern for areas 0 to 3. An area beyond
                    // the reported count is filled in but never read.
                    if (int.TryParse(response.Value, out int i))
                    {
                        areas[0].Width = i;
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateArea0Height))
                {
                    if (int.TryParse(response.Value, out int i))
                    {
                        areas[0].Height = i;
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateArea0HorizontalOffset))
                {
                    if (int.TryParse(response.Value, out int i))
                    {
                        areas[0].HorizontalOffset = i;
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateArea0VerticalOffset))
                {
                    if (int.TryParse(response.Value, out int i))
                    {
                        areas[0].VerticalOffset = i;
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateArea0Shape))
                {
                    // Shape is stored as raw text and interpreted case-insensitively when the
                    // zones are built.
                    areas[0].Shape = response.Value;
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateArea0Rotation))
                {
                    if (int.TryParse(response.Value, out int i))
                    {
                        areas[0].Rotation = i;
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateArea0IsPrintable))
                {
                    if (bool.TryParse(response.Value, out bool b))
                    {
                        areas[0].IsPrintable = b;
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateArea1Width))
                {
                    if (int.TryParse(response.Value, out int i))
                    {
                        areas[1].Width = i;
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateArea1Height))
                {
                    if (int.TryParse(response.Value, out int i))
                    {
                        areas[1].Height = i;
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateArea1HorizontalOffset))
                {
                    if (int.TryParse(response.Value, out int i))
                    {
                        areas[1].HorizontalOffset = i;
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateArea1VerticalOffset))
                {
                    if (int.TryParse(response.Value, out int i))
                    {
                        areas[1].VerticalOffset = i;
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateArea1Shape))
                {
                    areas[1].Shape = response.Value;
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateArea1Rotation))
                {
                    if (int.TryParse(response.Value, out int i))
                    {
                        areas[1].Rotation = i;
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateArea1IsPrintable))
                {
                    if (bool.TryParse(response.Value, out bool b))
                    {
                        areas[1].IsPrintable = b;
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateArea2Width))
                {
                    if (int.TryParse(response.Value, out int i))
                    {
                        areas[2].Width = i;
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateArea2Height))
                {
                    if (int.TryParse(response.Value, out int i))
                    {
                        areas[2].Height = i;
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateArea2HorizontalOffset))
                {
                    if (int.TryParse(response.Value, out int i))
                    {
                        areas[2].HorizontalOffset = i;
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateArea2VerticalOffset))
                {
                    if (int.TryParse(response.Value, out int i))
                    {
                        areas[2].VerticalOffset = i;
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateArea2Shape))
                {
                    areas[2].Shape = response.Value;
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateArea2Rotation))
                {
                    if (int.TryParse(response.Value, out int i))
                    {
                        areas[2].Rotation = i;
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateArea2IsPrintable))
                {
                    if (bool.TryParse(response.Value, out bool b))
                    {
                        areas[2].IsPrintable = b;
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateArea3Width))
                {
                    if (int.TryParse(response.Value, out int i))
                    {
                        areas[3].Width = i;
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateArea3Height))
                {
                    if (int.TryParse(response.Value, out int i))
                    {
                        areas[3].Height = i;
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateArea3HorizontalOffset))
                {
                    if (int.TryParse(response.Value, out int i))
                    {
                        areas[3].HorizontalOffset = i;
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateArea3VerticalOffset))
                {
                    if (int.TryParse(response.Value, out int i))
                    {
                        areas[3].VerticalOffset = i;
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateArea3Shape))
                {
                    areas[3].Shape = response.Value;
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateArea3Rotation))
                {
                    if (int.TryParse(response.Value, out int i))
                    {
                        areas[3].Rotation = i;
                    }
                }
                else if (response.EqualTo(Constants.PICLProperties.SubstrateArea3IsPrintable))
                {
                    if (bool.TryParse(response.Value, out bool b))
                    {
                        areas[3].IsPrintable = b;
                    }
                }
            }

            // At least one of the die-cut and continuous flags must have been reported, whatever
            // its value.
            if (isDieCut == null && isContinuous == null)
            {
                return null;
            }

            // Both the part number and the Y number are required, because they become the part's
            // name and default Y number.
            if (string.IsNullOrWhiteSpace(substratePartNumber) || string.IsNullOrWhiteSpace(substrateYNumber))
            {
                return null;
            }

            // Width, length and liner width are required because they feed Width, Height and
            // WebWidth.
            if (webWidth == null || length == null || linerWidth == null)
            {
                return null;
            }

            // If the die-cut flag was reported at all, even as false, both gaps must also be
            // present.
            if (isDieCut != null)
            {
                if (horizontalGap == null || webHeight == null)
                {
                    return null;
                }
            }

            // The part is built before the area count is checked, so a missing count still
            // discards this work and returns null. Missing gaps fall back to 0. For example,
            // horizontalGap 3 gives GapHorizontal 30.
            LabelPartInfo partInfo = new LabelPartInfo()
            {
                Name = substratePartNumber,
                DefaultYNumber = substrateYNumber,
                IsFactoryDefined = factoryDefined ?? true,
                IsCustom = true,
                IsPrePrinted = prePrinted ?? false,
                Height = length.Value * 10,
                Width = webWidth.Value * 10,
                ColumnsPerSheet = numberOfColumns.Value,
                RowsPerSheet = numberOfRows.Value,
                GapHorizontal = horizontalGap != null ? horizontalGap.Value * 10 : 0,
                GapVertical = webHeight != null ? webHeight.Value * 10 : 0,
                MarginLeft = sideMargin != null ? sideMargin.Value * 10 : 0,
                MarginTop = 0,
                UnPrintableLeft = 0,
                UnPrintableTop = 0,
                Rotation = 0,
            };
            // The sensor type is chosen in priority order: continuous, then gap-sensed, then
            // notched edge, then Invalid. A gap-sensed part maps to Notch and a notched edge
            // maps to Gap.
            if (isContinuous != null && isContinuous.Value)
            {
                partInfo.SensorType = PartSensorType.None;
            }
            else if (gapSensed != null && gapSensed.Value)
            {
                partInfo.SensorType = PartSensorType.Notch;
            }
            else if (notchedEdge != null && notchedEdge.Value)
            {
                partInfo.SensorType = PartSensorType.Gap;
            }
            else
            {
                partInfo.SensorType = PartSensorType.Invalid;
            }

            // Only an explicit true makes the part continuous. A missing or false flag gives a
            // die-cut part.
            if (isContinuous != null && isContinuous.Value)
            {
                partInfo.IsContinuous = true;
            }
            else
            {
                partInfo.IsContinuous = false;
            }

            // Continuity picks both the default orientation and the family. Rotation handling
            // further down may still change the orientation.
            if (partInfo.IsContinuous)
            {
                partInfo.OutputOrientation = LabelOutputOrientation.Landscape;
                partInfo.FamilyInfo = new LabelFamilyInfo { Id = LabelFamilyInfo.ContinuousPartFamilyId };
            }
            else
            {
                partInfo.OutputOrientation = LabelOutputOrientation.Portrait;
                partInfo.FamilyInfo = new LabelFamilyInfo { Id = LabelFamilyInfo.DieCutPartFamilyId };
            }

            // WebWidth comes straight from the reported liner width, unlike the BMP path, which
            // derives it from width and margins.
            partInfo.WebWidth = linerWidth.Value * 10;

            // Without an area count the part is rejected, even when every other property was
            // valid.
            if (areaCount == null)
            {
                return null;
            }

            // A negative count means no zones are built, and maxRotation stays 0.
            int zonesUsed = areaCount.Value;
            int maxRotation = 0;
            for (int i = 0; i < zonesUsed; i++)
            {
                LabelZoneInfo zone = new LabelZoneInfo
                {
                    Id = System.Guid.NewGuid(),
                    Name = string.Format(CultureInfo.InvariantCulture, "Zone{0}", i + 1)
                }; ;
                // Missing area fields become 0. For example, an area with only Width 12 gives a
                // zone 120 wide at offset 0,0 with height 0.
                zone.Height = areas[i].Height != null ? areas[i].Height.Value * 10 : 0;
                zone.Width = areas[i].Width != null ? areas[i].Width.Value * 10 : 0;
                zone.OffsetX = areas[i].HorizontalOffset != null ? areas[i].HorizontalOffset.Value * 10 : 0;
                zone.OffsetY = areas[i].VerticalOffset != null ? areas[i].VerticalOffset.Value * 10 : 0;
                // A zone is printable only when the printer reported true. A missing flag makes it
                // non-printable.
                if (areas[i].IsPrintable != null && areas[i].IsPrintable.Value)
                {
                    zone.ZoneType = ZoneType.Printable;
                }
                else
                {
                    zone.ZoneType = ZoneType.Nonprintable;
                }

                // A blank shape leaves the zone's shape as constructed. "Oval" becomes Circle, and
                // any other text, including "Rectangle", becomes Rectangle.
                if (!string.IsNullOrWhiteSpace(areas[i].Shape))
                {
                    if (string.Compare(areas[i].Shape, "Rectangle", true) == 0)
                    {
                        zone.Shape = ZoneShape.Rectangle;
                    }
                    else if (string.Compare(areas[i].Shape, "Oval", true) == 0)
                    {
                        zone.Shape = ZoneShape.Circle;
                    }
                    else
                    {
                        zone.Shape = ZoneShape.Rectangle;
                    }
                }

                // The part takes the largest area rotation. Because this starts at 0, negative
                // rotations never win, and areas with no rotation are skipped.
                if (areas[i].Rotation != null)
                {
                    maxRotation = System.Math.Max(maxRotation, areas[i].Rotation.Value);
                }

                zone.ParentLabelPart = partInfo;
                partInfo.Zones.Add(zone);
            }

            // For this driver the largest area rotation decides the part rotation and orientation,
            // and may mirror every zone. This overrides the orientation set from continuity.
            if (printerInformation.DriverName == "i5300")
            {
                // Rotation alignment needed
                bool isReverseAlignmentNeeded = false;
                // Only 90 and 180 need mirroring. 270 changes orientation only, and 0 or any other
                // value resets to rotation 0 and landscape.
                switch (maxRotation)
                {
                    case 90:
                        partInfo.Rotation = 0;
                        partInfo.OutputOrientation = LabelOutputOrientation.Portrait; ;
                        isReverseAlignmentNeeded = true;
                        break;
                    case 180:
                        partInfo.Rotation = 180;
                        partInfo.OutputOrientation = LabelOutputOrientation.Landscape;
                        isReverseAlignmentNeeded = true;
                        break;
                    case 270:
                        // At 270 a continuous part is turned 180 while a die-cut part stays at 0.
                        // Neither is mirrored.
                        partInfo.Rotation = partInfo.IsContinuous ? 180 : 0;
                        partInfo.OutputOrientation = LabelOutputOrientation.Portrait;
                        break;
                    case 0:
                    default:
                        partInfo.Rotation = 0;
                        partInfo.OutputOrientation = LabelOutputOrientation.Landscape;
                        break;
                }

                // Mirroring reflects each zone within the scaled part size, flipping both axes.
                if (isReverseAlignmentNeeded)
                {
                    foreach (var zone in partInfo.Zones)
                    {
                        // The zone's far edge becomes its new offset. For example, Width 500 and a
                        // zone at 50, width 100, gives 500 - 150 = 350.
                        zone.OffsetX = partInfo.Width - (zone.OffsetX + zone.Width);
                        zone.OffsetY = partInfo.Height - (zone.OffsetY + zone.Height);
                    }
                }
            }
            else if (maxRotation == 90)
            {
                // On other drivers only a 90-degree area changes anything, forcing landscape.
                // Other rotations keep the orientation chosen from continuity.
                partInfo.OutputOrientation = LabelOutputOrientation.Landscape;
            }

            // The printer type is looked up by the driver name passed in by CreateLabelPartInfo.
            // An unknown name leaves PrinterTypes unchanged.
            var printerType = Common.GetPartsDb().GetPrinterTypeInfoByName(printerTypeInfoName);
            if (printerType != null)
            {
                partInfo.PrinterTypes.Add(printerType);
            }

            // As in the BMP path, the part lists itself as its own related part.
            partInfo.RelatedParts.Add(new RelatedPart { YNumber = partInfo.DefaultYNumber, PartName = partInfo.Name });
            return partInfo;
        }

        /// <summary>
        /// Holds one substrate area as reported by PICL. Nullable fields tell "not reported" apart
        /// from zero, so zone building can default each one to 0 or non-printable.
        /// </summary>
        private struct SubstrateArea
        {
            /// <summary>
            /// Offsets, sizes and rotation are kept unscaled here. They are multiplied by ten only
            /// when copied into a zone.
            /// </summary>
            public int? HorizontalOffset;
            public int? VerticalOffset;
            public int? Height;
            public int? Width;
            public int? Rotation;
            public string Shape;
            public bool? IsPrintable;
        }
    }
}
