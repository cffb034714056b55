/*
 * Tests whether a printer status model's current status is in a set named by a semicolon-delimited
 * string parameter, optionally also requiring an AEPP printer.
 */
using BelneNor.Models;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace BelneNor.Converters;

public class PrinterStatusToBooleanConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		var statusesToMatch = new List<PrinterStatusDetailsModel.PrinterStatus>();
		var matchWhichAepp = true;

		if (parameter is string strParameters)
		{
			var strValues = strParameters.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (var s in strValues)
			{
				// Each segment is tried first as a status name, then as a bool that sets the AEPP
				// requirement, with the last bool winning. Other segments are ignored, and AEPP is
				// required when no bool is given.
				if (Enum.TryParse<PrinterStatusDetailsModel.PrinterStatus>(s, out var status))
				{
					statusesToMatch.Add(status);
				}
				else if (bool.TryParse(s, out var bValue))
				{
					matchWhichAepp = bValue;
				}
			}

		}
		else
		{
			return false;
		}

		if (value is PrinterStatusDetailsModel input)
		{
			return statusesToMatch.Contains(input.CurrentStatus) && (matchWhichAepp ? input.IsAeppPrinter : true);
		}
		return false;
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		throw new NotImplementedException();
	}
}
