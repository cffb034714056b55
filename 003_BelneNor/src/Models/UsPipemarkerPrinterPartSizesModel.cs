/*
 * Lists the pipemarker sizes a printer supports by joining continuous label parts from the parts
 * database with size entries from an embedded XML resource. The XML is loaded once into a static
 * document, while results are cached per instance and printer ID. Titles are localized through a
 * resource name suffixed for inches or millimetres.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using CymeNia.LabelPartsDB;

namespace BelneNor.Models
{
	public class UsPipemarkerPrinterPartSizesModel
	{
		/// <summary>
		/// Appended to a resource name to pick a unit variant, e.g. "Foo" becomes "Foo_in" or
		/// "Foo_mm".
		/// </summary>
		const string _standardResourceFileEnding = "_in";
		const string _metricResourceFileEnding = "_mm";

		/// <summary>
		/// Empty results are cached too, so a printer with no matches is not queried again.
		/// </summary>
		readonly Dictionary<Guid, IEnumerable<PipemarkerSize>> _cachedSizes = new Dictionary<Guid, IEnumerable<PipemarkerSize>>();

		static XDocument? _usPipemarkerSupportedPrinters;

		static XDocument SupportedPrinters
		{
			get
			{
				if(_usPipemarkerSupportedPrinters == null)
				{
					using (Stream resourceStream = typeof(UsPipemarkerPrinterPartSizesModel).GetTypeInfo().Assembly.GetManifestResourceStream(AppConstants.AssemblyName + ".Data.UsPipemarkerSupportedPrinters.xml")!)
					{
						_usPipemarkerSupportedPrinters = XDocument.Load(resourceStream);
					}
				}

				return _usPipemarkerSupportedPrinters;
			}
		}

		public IEnumerable<PipemarkerSize> GetPrinterSizes(Guid printerId)
		{
			if(_cachedSizes.ContainsKey(printerId))
			{
				return _cachedSizes[printerId];
			}

			// A part qualifies only when it has FamilyInfo, is continuous and lists a printer type
			// whose ID equals printerId ignoring case; matches are cloned.
			LabelPartInfo[] printerParts = (from part in Common.GetPartsDb().Parts
				from printer in part.PrinterTypes ?? []
				let checking = new
				{
					IsValid = part.FamilyInfo != null,
					PrinterFamily = printer.Id
				}
				where checking.IsValid && string.Equals(checking.PrinterFamily.ToString(), printerId.ToString(), StringComparison.OrdinalIgnoreCase) && part.IsContinuous
				select part.Clone())
				.ToArray();

			// Takes every Size under PrinterType elements whose bracket-free ID matches; missing
			// attributes default to text and image height 1, left image margin 0.5 and ANSI
			// compliance true.
			var supportedSizes = (from printer in SupportedPrinters.Descendants("PrinterType")
				from xmlSize in printer.Descendants("Size")
				let size = new
				{
					Printer = new
					{
						PrinterId = RemoveBrackets(printer.Attribute("ID")),
						MinLength = XmlConversions.GetAsDouble(printer.Attribute("MinLength")),
						MaxLength = XmlConversions.GetAsDouble(printer.Attribute("MaxLength"))
					},
					Group = XmlConversions.GetAttribute(xmlSize, "Group"),
					Image = XmlConversions.GetAttribute(xmlSize, "Image"),
					Materials = (from material in xmlSize.Descendants("material")
						let materialInfo = new
						{
							PartId = XmlConversions.GetIdAttribute(material, "PartId"),
							IsAnsiCompliant = XmlConversions.GetAsBoolean(material.Attribute("IsAnsiCompliant"), true),
							Title = GetUnitStringResource(material.Attribute("MarkerSizeTitleResource")),
							Name = String.Empty,
							TextHeight = XmlConversions.GetAsDouble(material.Attribute("TextHeight"), 1d),
							ImageHeight = XmlConversions.GetAsDouble(material.Attribute("ImageHeight"), 1d),
							LeftImageMargin = XmlConversions.GetAsDouble(material.Attribute("LeftImageMargin"), 0.5),
							PipemarkerLength = XmlConversions.GetAsInteger(material.Attribute("Length")),
							DescriptionAndLengthText = String.Empty,
							Size = XmlConversions.GetAsDouble(material.Attribute("Size"))
						}
						select materialInfo).ToArray()
				}
				where string.Equals(size.Printer.PrinterId, printerId.ToString(), StringComparison.OrdinalIgnoreCase)
				select size).ToArray();

			// Pairs every part with every material and keeps pairs whose material PartId equals
			// the part ID ignoring case, so one part can yield several sizes.
			var matches = (from part in printerParts
				from size in supportedSizes
				from material in size.Materials
				let match = new
				{
					size.Printer.MaxLength,
					size.Printer.MinLength,
					PartId = part.Id.ToString(),
					Material = material,
					size.Group,
					Part = part,
					size.Image,
					material.Title,
					material.Name,
					material.IsAnsiCompliant,
					DescriptionAndLengthText = string.Empty,
					material.TextHeight,
					material.ImageHeight,
					material.LeftImageMargin,
					material.PipemarkerLength,
					MaterialSize = material.Size
				}
				where string.Equals(match.PartId, material.PartId ?? string.Empty, StringComparison.OrdinalIgnoreCase)
				select match).ToArray();

			// Sorted largest text height first; minimum length and length both come from the
			// material's Length, and width and height are both the part width divided by 10000, so
			// 20000 gives 2.0.
			_cachedSizes.Add(printerId, matches
				.OrderByDescending(size => size.TextHeight)
				.Select(size => new PipemarkerSize(size.Part)
				{
					Title = size.Title,
					Description = size.DescriptionAndLengthText,
					Name = size.Part.Name,
					TextHeight = size.TextHeight,

					PipemarkerMaterialSize = size.MaterialSize,
					PipemarkerMinimumLength = size.PipemarkerLength,
					PipemarkerMaximumLength = size.MaxLength,
					IsAnsiCompliant = size.IsAnsiCompliant,
					PipemarkerLength = size.PipemarkerLength,
					PipemarkerWidth = size.Part.Width / 10000.0,
					PipemarkerHeight = size.Part.Width / 10000.0,
					ImageHeight = size.ImageHeight,
					LeftImageMargin = size.LeftImageMargin,
					SizeGroup = size.Group,
					Image = size.Image
				})
				.ToList());

			return _cachedSizes[printerId];
		}

		/// <summary>
		/// Turns "{...}" into the bare form Guid.ToString() produces; a missing attribute gives an
		/// empty string, which matches no printer.
		/// </summary>
		static string RemoveBrackets(XAttribute? guid)
		{
			if (guid != null)
			{
				return guid.Value.Replace("{", string.Empty).Replace("}", string.Empty);
			}

			return string.Empty;
		}

		/// <summary>
		/// Gets the unit string resource taking into consideration the current unit of measure. If the file doesn't exist, returns empty string
		/// </summary>
		/// <param name="attribute">Attribute.</param>
		static string GetUnitStringResource(XAttribute? attribute)
		{
			// Missing or empty attributes give an empty title without trying localization.
			if (attribute == null)
			{
				return string.Empty;
			}

			if(string.IsNullOrEmpty(attribute.Value))
			{
				return string.Empty;
			}

			if (!AppSettings.IsUnitOfMeasureInInches)
			{
				return (attribute.Value + _metricResourceFileEnding).Localize();
			}

			return (attribute.Value + _standardResourceFileEnding).Localize();
		}
	}
}
