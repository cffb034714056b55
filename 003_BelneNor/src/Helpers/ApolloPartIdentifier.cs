using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using BelneNor.Models;
using Newtonsoft.Json;
using PE.Ble;
using CymeNia.LabelPartsDB;
using Color = System.Drawing.Color;

namespace BelneNor.Helpers
{
    // We are identifying the apollo tape and apollo ribbon by Y number. All apollo media part can have two Y numbers, one for the media and 
    // one for the ribbon (6,9,12mm). The Y length number for these are obvious only for the 12mm labels. As for the 6 and 9mm the length alone
    // is not enough i would have to know if this is Mighty Mate or machine Y numbers to determine which exact media we are talking about. 
    // Because of that i created a Chip ID mapping JSON file that has the unique Chip ID that is coming back with BLE advertisment. 
    // So in the method the Chip ID will be used to search the mapping and get us the data. 
    // Here is the list of supported ID from the Apollo BLE Advertisment Specification.pdf
    //Mighty Mate 6mm tape : 6400
    //Machine tape 6mm tape: 6410
    //Mighty Mate 9mm tape : 6420
    //Machine tape 9mm tape : 6430
    //6mm ribbon: 6110
    //9mm ribbon: 6120
    //12 mm ribbon: 6130
    internal class ApolloPartIdentifier
    {
        private List<ApolloChipIdMapping> _apolloChipIdMappings;
        private readonly CymeNia.LabelPartsDB.PartsDatabase _partsDatabase;

        /// <summary>
        /// Loaded lazily from an embedded resource on first access, then cached for the life of
        /// this instance.
        /// </summary>
        private List<ApolloChipIdMapping> ApolloChipIdMappings
        {
            get
            {
                if (_apolloChipIdMappings == null)
                {
                    var assembly = GetType().GetTypeInfo().Assembly;
                    // The mapping file chosen depends on Common.IsELMLite, so each build flavour
                    // reads its own chip ID table.
                    using (Stream stream = assembly.GetManifestResourceStream(AppConstants.AssemblyName + ".Data." + (Common.IsELMLite ? "Mighty Mate Mapping.json" : "BMP21 Mapping.json")))
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        string result = reader.ReadToEnd();
                        _apolloChipIdMappings = JsonConvert.DeserializeObject<List<ApolloChipIdMapping>>(result);
                    }
                }

                return _apolloChipIdMappings;
            }
        }

        public ApolloPartIdentifier(CymeNia.LabelPartsDB.PartsDatabase partsDatabase)
        {
            _partsDatabase = partsDatabase;
        }

        /// <summary>
        /// All out values are reset first, so they are always defined even when the method returns
        /// false.
        /// </summary>
        public bool ProcessBleIdentifiedPart(IdentifiedPartInfo identifiedPart, out bool isValidSupply, out bool isValidRibbon, out string supplyName, out double substrateWidth, out double substrateHeight, out Color? tapeColor, out Color? ribbonColor, out string yNumberOut)
        {
            isValidSupply = false;
            isValidRibbon = false;
            supplyName = string.Empty;
            substrateWidth = 0;
            substrateHeight = 0;
            tapeColor = null;
            ribbonColor = null;
            yNumberOut = null;

            // A ribbon may arrive with no part names, so only non-ribbon parts are rejected for
            // empty names.
            if (identifiedPart == null || identifiedPart.MediaIsInvalid || (identifiedPart.PartNames == null || identifiedPart.PartNames.Count == 0) && identifiedPart.PartInfoType != IdentifiedPartInfoType.PartWasFoundWithYNumber)
            {
                return false;
            }

            LabelPartInfo labelPart;
            RelatedPart relatedPart;
            Color? ribboncolor;
            string yNumberString;

            // The chip ID path is used because the Y number alone cannot tell 6mm and 9mm media
            // apart.
            if (identifiedPart.HasID)
            {
                // Lets check if we have a match.
                var mapping = ApolloChipIdMappings.FirstOrDefault(m => m.UniqueId.Equals(identifiedPart.PartNames.First().ID));
                if (mapping == null)
                {
                    return false;
                }

                // The mapped Y number is also returned to the caller through yNumberOut.
                string yNumber = yNumberOut = mapping.YNumber;
                // The current design's part is reused when its Y number matches; otherwise a
                // database copy is cloned, so the shared entry is not changed.
                if (yNumber == LabelDesignFile.Instance.PartInfo?.DefaultYNumber)
                {
                    labelPart = LabelDesignFile.Instance.PartInfo;
                }
                else
                {
                    labelPart = Common.GetPartsDb().GetLabelPartByYNumber(yNumber)?.Clone();
                }

                if (labelPart == null)
                {
                    return false;
                }
                labelPart.PrinterLength = PartDefinitionHelper.GetPrinterLength(labelPart, LabelDesignFile.Instance.UsePrinterLength);
                // First throws if no related part has this Y number.
                relatedPart = labelPart.RelatedParts.First(rp => rp.YNumber == yNumber);
                supplyName = relatedPart.PartName;
                substrateWidth = labelPart.LabelPageWidth;
                substrateHeight = labelPart.LabelPageLength;
                tapeColor = relatedPart.Color.Color;
                isValidSupply = true;

                // A ribbon is only valid when the mapped ribbon colour ID resolves in the parts
                // database.
                ribboncolor = _partsDatabase.GetRibbonColorById(mapping.RibbonColorTypeId)?.Color;
                if (ribboncolor != null)
                {
                    ribbonColor = ribboncolor.Value;
                    isValidRibbon = true;
                }
            }
            else
            {
                string yNumber = yNumberOut;
                if (identifiedPart.PartInfoType == IdentifiedPartInfoType.PartWasFoundWithYNumber)
                {
                    yNumber = yNumberOut = identifiedPart.YNumber;
                }
                else
                {
                    // The leading 'Y' is stripped before lookup, so "Y12345" is looked up as
                    // "12345".
                    string number = identifiedPart.PartNames.FirstOrDefault()?.YNumber.TrimStart('Y');
                    yNumberString = number;
                    yNumberOut = number;
                    yNumber = yNumberString;
                }

                var partInfo = Common.GetPartsDb().GetLabelPartByYNumber(yNumber);

                if (partInfo == null)
                {
                    return false;
                }

                // Width and height are divided by 10000, so a stored width of 120000 gives 12.
                substrateWidth = partInfo.Width / 10000.0;
                substrateHeight = partInfo.Height / 10000.0;
                isValidSupply = true;
                // When there are no part names and the part is not a ribbon, supplyName falls back
                // to the part's own name.
                if (identifiedPart.PartInfoType == IdentifiedPartInfoType.PartWasFoundWithYNumber || identifiedPart.PartNames.Count > 0)
                {
                    // First throws if no related part matches this Y number.
                    var relatedPartInfo = partInfo.RelatedParts.First(rp => rp.YNumber == yNumber);
                    supplyName = relatedPartInfo.PartName;
                    tapeColor = relatedPartInfo.Color.Color;
                    isValidRibbon = true;
                    ribbonColor = GetRibbonColorByPartName(supplyName);
                }
                else
                {
                    supplyName = partInfo.Name;
                }
            }

            return true;
        }

        /// <summary>
        /// Maps two-letter colour codes found in part names to ribbon colour IDs in the parts
        /// database.
        /// </summary>
        private static Dictionary<string, string> colorDictionary = new Dictionary<string, string>{
                 {"WT", "00000000-0000-0000-0000-000000000000"},
        {"BK", "167b90d0-cd37-4b32-a8f3-73a41ff9e09e"},
        {"YL", "8791ea2b-733a-43f6-b837-7992a7e10dfb"},
        {"OR", "460dfda1-ff09-412a-8fdc-85f3ae4bfd0f"},
        {"GN", "efd92612-00dc-4c04-a8bc-aae43db50aab"},
        {"BL", "efd92612-00dc-4c04-a8bc-aae43db50aab"},
        {"RD", "420418dc-d97d-4696-a643-ea5db7990ebd"},
        {"PL", "30dc552b-8784-4aa8-b089-8f9a7f57808e"},
        {"GY", "fae5f7ce-935b-4b2d-9293-652e1d5e8aed"},
        {"BR", "648e129c-71a1-46b5-b8f4-a96e42cd8db1"}
        };

        /// <summary>
        /// Returns black when the name has fewer than five dash-separated segments or the colour
        /// code is unknown.
        /// </summary>
        private Color? GetRibbonColorByPartName(string supplyName)
        {
            var ribboncolor = (Color?)Color.Black;
            var arrParts = supplyName.Split('-');
            if (arrParts.Length > 4)
            {
                var colorStr = arrParts[3];
                var ribbonColorCode = arrParts[4];
                // The fifth segment is the one looked up, for example "A-B-C-WT-BK" uses "BK".
                // Both the fourth and fifth segments must be two characters long.
                if (colorStr.Length == 2 && ribbonColorCode.Length == 2 && colorDictionary.ContainsKey(ribbonColorCode))
                {
                    // Can return null when the colour ID is not found in the database.
                    ribboncolor = _partsDatabase.GetRibbonColorById(new Guid(colorDictionary[ribbonColorCode]))?.Color;
                }
            }
            return ribboncolor;
        }

        private class ApolloChipIdMapping
        {
            [JsonProperty("UniqueId")]
            public int UniqueId { get; set; }
            [JsonProperty("YNumber")]
            public string YNumber { get; set; }
            [JsonProperty("RibbonColorTypeId")]
            public Guid RibbonColorTypeId { get; set; }
        }
    }
}
