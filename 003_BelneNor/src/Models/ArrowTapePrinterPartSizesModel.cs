/*
 * Builds the list of arrow tape sizes for one printer by joining continuous parts from the parts
 * database with the material entries in an embedded XML list of supported printers. The XML is
 * loaded once and shared by all instances. Each instance caches the result per printer id, so
 * later calls return the same array.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using System.Xml.Linq;
using BelneNor.Enumeration;
using BelneNor.Helpers;
using CymeNia.LabelPartsDB;
using CymeNia.UDF;

namespace BelneNor.Models;

public class ArrowTapePrinterPartSizesModel
{
	private readonly Dictionary<Guid, IEnumerable<ArrowTapeSize>> _cachedSizes = new Dictionary<Guid, IEnumerable<ArrowTapeSize>>();
	private static XDocument _supportedPrinters;

	private const int _defaultMinimumRoundingDecimals = 2;
	private static XDocument SupportedPrinters
	{
		get
		{
			if (_supportedPrinters == null)
			{
				// The resource name is the assembly name plus
				// ".Data.ArrowTapeSupportedPrinters.xml"; the loaded document stays in the static
				// field.
				using (Stream stream = Assembly.GetAssembly(typeof(ArrowTapePrinterPartSizesModel)).GetManifestResourceStream(AppConstants.AssemblyName + ".Data.ArrowTapeSupportedPrinters.xml"))
				{
					_supportedPrinters = XDocument.Load(stream);
				}
			}
			return _supportedPrinters;
		}
	}
	public IEnumerable<ArrowTapeSize> GetPrinterSizes(Guid printerId)
	{
		if (_cachedSizes.ContainsKey(printerId))
		{
			return _cachedSizes[printerId];
		}
		// This empty result is not cached, so a later call tries again.
		if (SupportedPrinters == null)
		{
			return Array.Empty<ArrowTapeSize>();
		}

		// Pairs each part with each of its printer types, treating null PrinterTypes as none, and
		// keeps continuous parts that have FamilyInfo and whose printer id matches printerId as a
		// string, ignoring case.
		var parts = Common.GetPartsDb().Parts
			.SelectMany(part => part.PrinterTypes ?? new ObservableCollection<PrinterTypeInfo>(), (part, printer) => new { part, printer })
			.Select(a => new { checking = new { IsValid = a.part.FamilyInfo != null, PrinterFamily = a.printer.Id }, a })
			.Where(a => a.checking.IsValid
			&& string.Equals(a.checking.PrinterFamily.ToString(),
			printerId.ToString(), StringComparison.OrdinalIgnoreCase)
			&& a.a.part.IsContinuous)
			.Select(a => a.a.part)
			.ToArray();
		// Takes each PrinterType element whose ID matches, with its MinLength and MaxLength and
		// every nested material's PartId, LeftImageMargin (read with 0.5 passed in), ReferenceName
		// and Size.
		var supportedSizes = SupportedPrinters.Descendants("PrinterType")
			.Where(printer => string.Equals(printer.GetIdAttribute("ID") ?? string.Empty, printerId.ToString(), StringComparison.OrdinalIgnoreCase))
			.Select(printer => new
			{
				size = new
				{
					Printer = new
					{
						Id = printer.GetIdAttribute("ID"),
						MinLength = printer.Attribute("MinLength").GetAsDouble(),
						MaxLength = printer.Attribute("MaxLength").GetAsDouble()
					},
					Materials = printer.Descendants("material").Select(material => new
					{
						materialInfo = new
						{
							PartId = material.GetIdAttribute("PartId"),
							LeftImageMargin = material.Attribute("LeftImageMargin").GetAsDouble(0.5),
							ReferenceName = material.Attribute("ReferenceName"),
							Size = material.Attribute("Size").GetAsDouble()
						}
					}).Select(a => a.materialInfo)
					   .ToArray()
				}
			})
			.Select(a => a.size)
			.ToArray();

		// Cross joins matching parts with every material of every matching printer entry and keeps
		// the pairs where the part id equals the material's PartId, ignoring case.
		var result = (from part in parts
					 from size in supportedSizes
					 from material in size.Materials
					 let match = new
					 {
						 MinLength = size.Printer.MinLength,
						 MaxLength = size.Printer.MaxLength,
						 PartId = part.Id.ToString(),
						 Material = material,
						 Part = part,
						 ReferenceName = material.ReferenceName,
						 LeftImageMargin = material.LeftImageMargin,
						 MaterialSize = material.Size
					 }
					 where string.Equals(match.PartId, material.PartId ?? string.Empty, StringComparison.OrdinalIgnoreCase)
					 select match).ToArray();
		// Part Width is divided by 10000 for both marker width and height, so 20000 gives 2.0.
		// Setting PipeDiameter to 4.0 stores a marker length of about 14.45. The list is sorted by
		// ascending MaterialSize.
		_cachedSizes.Add(printerId, result.Select(size => new ArrowTapeSize(size.Part)
		{
			DecimalPlaces = _defaultMinimumRoundingDecimals,
			Name = size.Part.Name,
			MaterialSize = size.MaterialSize,
			MarkerWidth = (size.Part.Width / 10000.0),
			MarkerHeight = (size.Part.Width / 10000.0),
			PipeDiameter = 4.0,
			LeftImageMargin = size.LeftImageMargin,
			MinLength = size.MinLength,
			MaxLength = size.MaxLength
		}).OrderBy(a => a.MaterialSize).ToArray());
		return _cachedSizes[printerId];
	}
}
