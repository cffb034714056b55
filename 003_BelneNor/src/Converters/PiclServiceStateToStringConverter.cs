/*
 * Maps a monitoring session state to a localized printer status text. Values that are not a
 * SessionState give null, and the reverse is unsupported.
 */
using System;
using System.Globalization;
using BelneNor.ExtensionMethods;
using PE.MonitoringEngine;

namespace BelneNor.Converters
{
	public class PiclServiceStateToStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is not SessionState state)
			{
				return null;
			}

			switch (state)
			{
				case SessionState.ReadyToConnect:
					return "PrinterStatus_NotStarted".Localize();
				case SessionState.Connecting:
					return "PrinterStatus_Connecting".Localize();
				case SessionState.Connected:
					return "PrinterStatus_Connected".Localize();
				case SessionState.FullyConnected:
					// FullyConnected is shown with the Initialized text, not the Connected text.
					return "PrinterStatus_Initialized".Localize();
				case SessionState.PrinterNotResponding:
					return "PrinterStatus_NotResponding".Localize();
				case SessionState.Disconnected:
					return "PrinterStatus_Disconnected".Localize();
				// Any other SessionState value, including an undefined numeric one, falls to the
				// Unknown text.
				default:
					return "PrinterStatus_Unknown".Localize();
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
