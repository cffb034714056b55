/*
 * Derives display strings, font sizing, supply colors and heights from a label part record.
 * Dimension strings convert inch values into the user's unit of measurement. LoadTapeColors
 * replaces each related part's color references with the matching entries from the parts database,
 * and GetSupplyColorsByPart then reads those colors. Part and zone heights are stored in
 * ten-thousandths of an inch.
 */
using System.Drawing;
using PE.LabelEditor.Mobile;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelPartsDB;
using Color = System.Drawing.Color;

#nullable enable
namespace BelneNor.ExtensionMethods;

public static class LabelPartInfoExtensions
{
  /// <summary>
  /// Uses the full page width and length, not the printable area.
  /// </summary>
  public static string ToPartDimensionsString(this LabelPartInfo partInfo) => $"{partInfo.LabelPageWidth.InchesToUnitOfMeasurementString(3, 2, showInsignificantZeros: false)} x {partInfo.LabelPageLength.InchesToUnitOfMeasurementString(3, 2, showInsignificantZeros: false)}";

  public static string ToPartDimensionsStringSupplyList(this LabelPartInfo partInfo)
  {
    // Uses the printable size and builds it up piece by piece. A continuous part has no fixed
    // length, so only its width is shown. A two-column, two-sided sheet reads like "W x L |
    // Columns: 2 | Two_Sided", with the labels localized.
    string partDimensionsStringSupplyList = partInfo.LabelPagePrintableWidth.InchesToUnitOfMeasurementString(3, 2, showInsignificantZeros: false);
    if (!partInfo.IsContinuous)
      partDimensionsStringSupplyList = $"{partDimensionsStringSupplyList} x {partInfo.LabelPagePrintableLength.InchesToUnitOfMeasurementString(3, 2, showInsignificantZeros: false)}";
    if (partInfo.IsMultiColumn)
      partDimensionsStringSupplyList = $"{partDimensionsStringSupplyList} | {"Columns".Localize()}: {partInfo.ColumnsPerSheet}";
    if (partInfo.IsDoubleSided)
      partDimensionsStringSupplyList = $"{partDimensionsStringSupplyList} | {"Two_Sided".Localize()}";
    return partDimensionsStringSupplyList;
  }

  public static double GetFontHeightNeededToFitNumberOfRows(
    this LabelPartInfo partInfo,
    LabelOutputOrientation orientation,
    string fontName,
    int rows)
  {
    // The first printable zone gives the area to fill; with no such zone the whole part size is
    // used.
    LabelZoneInfo labelZoneInfo = partInfo.Zones.FirstOrDefault<LabelZoneInfo>((Func<LabelZoneInfo, bool>) (z => z.ZoneType == ZoneType.Printable));
    LabelPosition pos = new LabelPosition()
    {
      width = labelZoneInfo == null ? partInfo.Width : labelZoneInfo.Width,
      height = labelZoneInfo == null ? partInfo.Height : labelZoneInfo.Height,
      offsetX = 0,
      offsetY = 0
    };
    // pos is passed by ref, so whatever adjustment the part applies is the box that gets measured.
    partInfo.AdjustLabelPosition(ref pos);
    // Landscape output fills the width and any other orientation fills the height. The measure is
    // converted to inches and then to dots before the row count is fitted.
    return LineModeHelper.GetFontHeightForRowCount(rows, fontName, (orientation == LabelOutputOrientation.Landscape ? pos.width.PartDimensionInInches() : pos.height.PartDimensionInInches()).InchesToDots(), 10000.0);
  }

  public static IEnumerable<Color> GetSupplyColorsByPart(this LabelPartInfo partInfo)
  {
    List<Color> source = new List<Color>();
    // The related part whose YNumber matches DefaultYNumber is chosen case-insensitively, and a
    // blank default takes the first one. First throws when RelatedParts is empty.
    RelatedPart part = string.IsNullOrWhiteSpace(partInfo.DefaultYNumber) ? partInfo.RelatedParts.First<RelatedPart>() : partInfo.RelatedParts.FirstOrDefault<RelatedPart>((Func<RelatedPart, bool>) (rp => string.Equals(rp.YNumber, partInfo.DefaultYNumber, StringComparison.OrdinalIgnoreCase)));
    // When no YNumber matches, it falls back to the first related part.
    if (part == null)
      part = partInfo.RelatedParts.First<RelatedPart>();
    if (part.ZoneColors.Any<KeyValuePair<Guid, TapeColor>>())
    {
      source.AddRange(part.ZoneColors.Values.Select<TapeColor, Color>((Func<TapeColor, Color>) (tc => tc.Color)));
      // Opaque white is appended unless a zone already uses it, so red and blue zones yield red,
      // blue and white.
      if (source.All<Color>((Func<Color, bool>) (c => c != Color.FromArgb((int) byte.MaxValue, (int) byte.MaxValue, (int) byte.MaxValue, (int) byte.MaxValue))))
        source.Add(Color.FromArgb((int) byte.MaxValue, (int) byte.MaxValue, (int) byte.MaxValue, (int) byte.MaxValue));
    }
    else
    {
      // Without zone colors the single part color is used, and the list stays empty when that is
      // null.
      Color? color = part.Color?.Color;
      if (color.HasValue)
        source.Add(color.Value);
    }
    return (IEnumerable<Color>) source;
  }

  public static void LoadTapeColors(this LabelPartInfo partInfo)
  {
    PartsDatabase partsDb = Common.GetPartsDb();
    foreach (RelatedPart relatedPart in (IEnumerable<RelatedPart>) partInfo.RelatedParts)
    {
      // Copied to a local so the lambdas capture the current related part.
      RelatedPart part = relatedPart;
      // Rebinds to the database instance with the same Id; the result is null when none matches.
      part.Color = partsDb.TapeColors.FirstOrDefault<TapeColor>((Func<TapeColor, bool>) (t => t.Id == part.Color.Id));
      if (part.ZoneColors.Count > 0)
      {
        // The replacements are built separately because ZoneColors cannot be changed while its
        // keys are being enumerated. First throws if an Id is missing from the database.
        Dictionary<Guid, TapeColor> dictionary = new Dictionary<Guid, TapeColor>(part.ZoneColors.Count);
        foreach (Guid zcId in part.ZoneColors.Keys)
          dictionary.Add(zcId, partsDb.TapeColors.First<TapeColor>((Func<TapeColor, bool>) (t => t.Id == part.ZoneColors[zcId].Id)));
        part.ZoneColors.Clear();
        foreach (KeyValuePair<Guid, TapeColor> keyValuePair in dictionary)
          part.ZoneColors.Add(keyValuePair);
      }
    }
  }

  public static void SetPartAndZonesHeight(this LabelPartInfo partInfo, double heightInInches)
  {
    // The cast truncates, so 1.25 inches becomes 12500. Every zone is then given the same height.
    partInfo.Height = (int) (heightInInches * 10000.0);
    foreach (LabelZoneInfo zone in partInfo.Zones)
      zone.Height = partInfo.Height;
  }

  public static bool IsSelfLamWrapPart(this LabelPartInfo partInfo)
  {
    // && binds tighter than ||, so the tag applies only to non-custom parts, while the name checks
    // match any part, custom or not.
    return !partInfo.IsCustom && partInfo.Tags.Contains("elm-selflam") || partInfo.Name.Contains("-427") || partInfo.Name.Contains("-461") || partInfo.Name.Contains("-642");
  }
}
