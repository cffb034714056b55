/*
 * Holds the static catalog of label printers the app offers and picks default label parts for
 * them. Printer entries come from one of two fixed lists, and `Common.IsELMLite` decides which
 * list callers see. Each entry links to a `PrinterData` record found by driver name, along with UI
 * image names and an automation id. `GetDefaultPart` maps a driver name and an `AppType` to a part
 * string, with separate paths for null, known and unknown names. `FirebaseDefaultValues` keeps
 * shared static settings for an advertisement carousel, plus an event that listeners use to learn
 * that the ad data should be reloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CymeNia.Common.Framework;
using Firebase.RemoteConfig;
using Firebase.Analytics;
using Newtonsoft.Json;
using static Android.Graphics.Paint;
using BelneNor.Models.AppDefaults;
using BelneNor.Models;

namespace BelneNor.Data
{
	/// <summary>
	/// One entry per supported printer. All properties have private setters, so values can only be
	/// set by the object initializers in the static lists below.
	/// </summary>
	public class ExpressLabelsPrinterData
	{
		/// <summary>
		/// Catalog shown when `Common.IsELMLite` is true; it holds the single MM100BT entry.
		/// </summary>
		private static List<ExpressLabelsPrinterData> ExpressLabelsPrinterDataListElmLite
			= new List<ExpressLabelsPrinterData>
			{
				new ExpressLabelsPrinterData
				{
					// `Single` throws `InvalidOperationException` if `PrinterData.PrinterDataList`
					// has no entry, or more than one, with this driver name. That would surface
					// when the static lists are first initialized.
					PrinterData = PrinterData.PrinterDataList.Single(pd => pd.DriverName.Equals("MM100BT")),
					FriendlyName = "MM100BT",
					ImageFile = "printer_MightyMate.png",
					IllustrationFile = "MightyMate_Illustration_small.png",
					PrinterAutomationId = "MM100BTPrinterAutomationId",
                    IsCartridgeBased = true
                }
			};


		/// <summary>
		/// Catalog for the full app. The BMP61 entry sets no `IllustrationFile`, so that property
		/// stays null, and M511 reuses its printer image as its illustration.
		/// </summary>
		private static List<ExpressLabelsPrinterData> ExpressLabelsPrinterDataListElm
			= new List<ExpressLabelsPrinterData>
			{
				new ExpressLabelsPrinterData
				{
                    PrinterData = PrinterData.PrinterDataList.Single(pd => pd.DriverName.Equals("M211")),
					FriendlyName = "M211",
					ImageFile = "printer_m211.png",
					IllustrationFile = "m211_illustration_small.png",
					PrinterAutomationId = "M211PrinterAutomationId",
					IsCartridgeBased = true
                },
				new ExpressLabelsPrinterData
				{
                    PrinterData = PrinterData.PrinterDataList.Single(pd => pd.DriverName.Equals("i5300")),
					FriendlyName = "i5300",
					ImageFile = "printer_i5300.png",
					IllustrationFile = "i5300_illustration_small.png",
					PrinterAutomationId = "i5300PrinterAutomationId",
					IsCartridgeBased = false
                },
				new ExpressLabelsPrinterData
				{
                    PrinterData = PrinterData.PrinterDataList.Single(pd => pd.DriverName.Equals("i7500")),
					FriendlyName = "i7500",
					ImageFile = "printer_i7500.png",
					IllustrationFile = "i7500_illustration_small.png",
					PrinterAutomationId = "i7500PrinterAutomationId",
					IsCartridgeBased = false
                },
				new ExpressLabelsPrinterData
				{
                    PrinterData = PrinterData.PrinterDataList.Single(pd => pd.DriverName.Equals("M611")),
					FriendlyName = "M611",
					ImageFile = "printer_m611.png",
					IllustrationFile = "m611_illustration_small.png",
					PrinterAutomationId = "M611PrinterAutomationId",
					IsCartridgeBased = false
                },
				new ExpressLabelsPrinterData
				{
                    PrinterData = PrinterData.PrinterDataList.Single(pd => pd.DriverName.Equals("M710")),
					FriendlyName = "M710",
					ImageFile = "printer_m710.png",
					IllustrationFile = "m710_illustration_small.png",
					PrinterAutomationId = "M710PrinterAutomationId",
					IsCartridgeBased = false
                },
				new ExpressLabelsPrinterData
				{
                    PrinterData = PrinterData.PrinterDataList.Single(pd => pd.DriverName.Equals("M610")),
					FriendlyName = "M610",
					ImageFile = "printer_m610.png",
					IllustrationFile = "m610_illustration_small.png",
					PrinterAutomationId = "M610PrinterAutomationId",
					IsCartridgeBased = false
                },
				new ExpressLabelsPrinterData
				{
                    PrinterData = PrinterData.PrinterDataList.Single(pd => pd.DriverName.Equals("BMP61")),
					FriendlyName = "BMP61",
					ImageFile = "printer_bmp61.png",
					PrinterAutomationId = "BMP61PrinterAutomationId",
					IsCartridgeBased = false
                },
				new ExpressLabelsPrinterData
				{
                    PrinterData = PrinterData.PrinterDataList.Single(pd => pd.DriverName.Equals("BMP51(53)")),
					FriendlyName = "BMP51(53)",
					ImageFile = "printer_bmp51.png",
					IllustrationFile = "bmp51_illustration_small.png",
					PrinterAutomationId = "BMP5153PrinterAutomationId",
					IsCartridgeBased = true
                },
				new ExpressLabelsPrinterData
				{
                    PrinterData = PrinterData.PrinterDataList.Single(pd => pd.DriverName.Equals("M511")),
					FriendlyName = "M511",
					ImageFile = "printer_m511.png",
					IllustrationFile = "printer_m511.png",
					PrinterAutomationId = "M511PrinterAutomationId",
					IsCartridgeBased = true
                },
				new ExpressLabelsPrinterData
				{
                    PrinterData = PrinterData.PrinterDataList.Single(pd => pd.DriverName.Equals("S3700")),
					FriendlyName = "S3700",
					ImageFile = "printer_s3700.png",
					IllustrationFile = "s3700_illustration_small.png",
					PrinterAutomationId = "S3700PrinterAutomationId",
					IsCartridgeBased = false
                },
			};

        /// <summary>
        /// Checks `Common.IsELMLite` on every read, so a change to that flag switches the list on
        /// the next access. It returns the shared static list itself, so a change a caller makes to
        /// it is seen by every later reader.
        /// </summary>
        public static List<ExpressLabelsPrinterData> ExpressLabelsPrinterDataList
        {
            get
            {
                if (Common.IsELMLite)
				{
					return ExpressLabelsPrinterDataListElmLite;
				}
				return ExpressLabelsPrinterDataListElm;
            }
        }


        /// <summary>
        /// Resolved once during static initialization, by matching on the driver name given in each
        /// initializer.
        /// </summary>
        public PrinterData PrinterData { get; private set; }
        public string FriendlyName { get; private set; }
        public string ImageFile { get; private set; }
        public string IllustrationFile { get; private set; }
        public string PrinterAutomationId { get; private set; }
        /// <summary>
        /// Set per printer in the lists: true for MM100BT, M211, BMP51(53) and M511, false for the
        /// rest.
        /// </summary>
        public bool IsCartridgeBased { get; private set; }

        /// <summary>
        /// Resolves a part in three ways. A known driver name uses its own table keyed by app type.
        /// Any other non-null name uses the generic table under `default`. A null name skips the
        /// switch and uses the fallback at the end. For example, ("M611", CableFlag) gives
        /// "M6-1-FP", and ("XYZ", CableFlag) gives "PTLFP-01".
        /// </summary>
        public static string GetDefaultPart(string selectedPrinterDriverName, AppType applicationType)
        {
            // A null driver name cannot reach the switch, so it always ends in the Lite check and
            // fallback table below.
            if (selectedPrinterDriverName is not null)
            {
                switch (selectedPrinterDriverName)
                {
                    // MM100BT ignores the app type and always gets "MM-750".
                    case "MM100BT":
                        return "MM-750";
                    case "M211":
						// Unlike most tables, the M211 catch-all arm does not depend on
						// `Common.IsELMLite`; unlisted app types get "M21-750".
						return (AppType)applicationType switch
						{
							AppType.BreakerBox => "M21-750",
							AppType.Custom => "M21-750",
							AppType.CableFlag => "M21-750",
							AppType.CableWrap => "M21-750-427",
							AppType.CableWrapSleeve => "M21-187-C",
							AppType.PatchPanel => "M21-750",
							AppType.Vial => "M21-750",
							AppType.Slide => "M21-750",
							AppType.TerminalBlock => "M21-375-499-TB",
							AppType.Tube => "M21-750-461",
							_ => "M21-750",
						};
					// The `_` arm catches app types with no explicit arm, such as Safety here. It
					// returns "MM-750" in Lite mode and "PTL-97" otherwise.
					case "M611":
						return (AppType)applicationType switch
						{
							AppType.BreakerBox => "M6C-1000",
							AppType.Custom => "M6-97",
							AppType.CableFlag => "M6-1-FP",
							AppType.CableWrap => "M6-31-427",
							AppType.CableWrapSleeve => "M6-187-1-2",
							AppType.PatchPanel => "PTLTB-498-318",
							AppType.Vial => "M6-97",
							AppType.Slide => "M6-97",
							AppType.TerminalBlock => "M6C-1000",
							AppType.Tube => "M61-31",
							_ => Common.IsELMLite ? "MM-750" : "PTL-97",
						};
					case "BMP61":
						return (AppType)applicationType switch
						{
							AppType.BreakerBox => "PTL-42",
							AppType.Custom => "PTL-19",
							AppType.CableFlag => "PTLFP-01",
							AppType.CableWrap => "PTL-31-427",
							AppType.CableWrapSleeve => "PSPT-187-1",
							AppType.PatchPanel => "PTLTB-498-318",
							AppType.Vial => "M6-120",
							AppType.Slide => "M6-97",
							AppType.TerminalBlock => "PTL-42",
							AppType.Tube => "M61-31",
							_ => Common.IsELMLite ? "MM-750" : "PTL-97",
						};
					case "M710":
						return (AppType)applicationType switch
						{
							AppType.BreakerBox => "M7C-1000",
							AppType.Custom => "M7-19",
							AppType.CableFlag => "M7-2-FP",
							AppType.CableWrap => "M7-31-427",
							AppType.CableWrapSleeve => "M7-187-1",
							AppType.PatchPanel => "M7C-375-498",
							AppType.Vial => "M6-120",
							AppType.Slide => "M7-97-481",
							AppType.TerminalBlock => "M7C-375",
							AppType.Tube => "M7-31",
							_ => Common.IsELMLite ? "MM-750" : "PTL-97",
						};
					case "M610":
						return (AppType)applicationType switch
						{
							AppType.BreakerBox => "M6C-1000",
							AppType.Custom => "M6-19",
							AppType.CableFlag => "M6-1-FT",
							AppType.CableWrap => "M6-31-427",
							AppType.CableWrapSleeve => "M6-187-1",
							AppType.PatchPanel => "PTLTB-498-318",
							AppType.Vial => "M6-120",
							AppType.Slide => "M6-97",
							AppType.TerminalBlock => "M6C-1000",
							AppType.Tube => "M6-31",
							_ => Common.IsELMLite ? "MM-750" : "PTL-97",
						};
					case "BMP51(53)":
                        return (AppType)applicationType switch
                        {
							AppType.BreakerBox => "MC-1000",
							AppType.Custom => "MC-1500",
							AppType.CableFlag => "M-11",
							AppType.CableWrap => "M-11-427",
							AppType.CableWrapSleeve => "M-187",
							AppType.PatchPanel => "MC1-1000",
							AppType.Vial => "M-120",
							AppType.Slide => "M-97-481",
							AppType.TerminalBlock => "MC-1000",
							AppType.Tube => "M-31-7425",
							_ => Common.IsELMLite ? "MM-750" : "PTL-97",
						};
					case "M511":
						return (AppType)applicationType switch
						{
							AppType.BreakerBox => "M5C-1000",
							AppType.Custom => "M5C-1500",
							AppType.CableFlag => "M4-11",
							AppType.CableWrap => "M4-11 Self Lam",
							AppType.CableWrapSleeve => "M4-187-075 Sleeve",
							AppType.PatchPanel => "M5C-1000",
							AppType.Vial => "M5-120",
							AppType.Slide => "M5-97",
							AppType.TerminalBlock => "M5C-1000",
							AppType.Tube => "M5-31 Portrait",
							_ => Common.IsELMLite ? "MM-750" : "PTL-97",
						};
					// S3700 maps only Custom, CableFlag and the two cable-wrap types. Every other
					// app type, including BreakerBox and Tube, gets "B30C-4000" whatever the Lite
					// flag is.
					case "S3700":
						return (AppType)applicationType switch
						{
							AppType.Custom => "B30C-4000",
							AppType.CableFlag => "B30C-2250",
							AppType.CableWrap or AppType.CableWrapSleeve => "B30C-500",
							_ => "B30C-4000",
						};
					case "i5300":
						return (AppType)applicationType switch
						{
							AppType.BreakerBox => "B33C-250",
							AppType.Custom => "B33-19",
							AppType.CableFlag => "B33-137-427",
							AppType.CableWrap => "B33-272-427",
							AppType.CableWrapSleeve => "B33-187-2",
							AppType.PatchPanel => "B33C-375",
							AppType.Vial => "B33-59",
							AppType.Slide => "B33-141",
							AppType.TerminalBlock => "B33C-375",
							AppType.Tube => "B33-59",
							_ => Common.IsELMLite ? "MM-750" : "PTL-97",
						};
					// i7500 is the only table with a Safety arm; in every other table Safety falls
					// through to the `_` arm.
					case "i7500":
						return (AppType)applicationType switch
						{
							AppType.BreakerBox => "THT-107",
							AppType.Custom => "THT-19",
							AppType.CableFlag => "THT-135",
							AppType.CableWrap => "THT-26",
							AppType.CableWrapSleeve => "PS-250-2",
							AppType.PatchPanel => "THT-92",
							AppType.Vial => "THT-183",
							AppType.Slide => "THT-164",
							AppType.TerminalBlock => "THT-93",
							AppType.Tube => "THT-133",
							AppType.Safety => "THTEL-161",
							_ => Common.IsELMLite ? "MM-750" : "PTL-97",
						};
					// Unknown, non-null driver names land here, and this table is the same as the
					// BMP61 table except for Custom, which gives "PTL-97" instead of "PTL-19".
					default:
						return (AppType)applicationType switch
						{
							AppType.BreakerBox => "PTL-42",
							AppType.Custom => "PTL-97",
							AppType.CableFlag => "PTLFP-01",
							AppType.CableWrap => "PTL-31-427",
							AppType.CableWrapSleeve => "PSPT-187-1",
							AppType.PatchPanel => "PTLTB-498-318",
							AppType.Vial => "M6-120",
							AppType.Slide => "M6-97",
							AppType.TerminalBlock => "PTL-42",
							AppType.Tube => "M61-31",
							_ => Common.IsELMLite ? "MM-750" : "PTL-97",
						};
				}
			}
			// Reached only for a null driver name, because every switch section above returns. In
			// Lite mode the app type is ignored.
			if (Common.IsELMLite)
			{
				return "MM-750";
			}
			// Null driver name outside Lite mode. For example, CableWrap gives "M21-750" here,
			// while M611's table would give "M6-31-427".
			return applicationType switch
			{
				AppType.BreakerBox => "M6C-1000",
				AppType.Custom => "M6-97",
				AppType.CableFlag => "M6-1-FP",
				AppType.CableWrap => "M21-750",
				AppType.CableWrapSleeve => "M6-187-1-2",
				AppType.PatchPanel => "PTLTB-498-318",
				AppType.Vial => "M6-120",
				AppType.Slide => "M6-97",
				AppType.TerminalBlock => "M6C-1000",
				AppType.Tube => "M61-31",
				_ => "PTL-97",
			};
		}

        /// <summary>
        /// Starts as true, and no code in this class changes it after construction.
        /// </summary>
        public bool IsReadyForShipping { get; private set; } = true;
    }

    /// <summary>
    /// Static defaults for the ad carousel that other code can overwrite at run time through the
    /// setters.
    /// </summary>
    public static class FirebaseDefaultValues
    {
		/// <summary>
		/// Not assigned in this class; it stays null until other code sets it.
		/// </summary>
		public static Firebase.FirebaseApp FirebaseApp;

		/// <summary>
		/// Default ad data: a JSON array with one object whose `ImageUrl` names a bundled image
		/// file.
		/// </summary>
		private static string _advertisementDataJson =
					"[" +
						"{" +
							"\"ImageUrl\":\"syranex_logo_default_ad.png\"" +
						"}" +
					"]";

	/// <summary>
	/// The setter stores any string as given, with no JSON check, and the value is shared by every
	/// reader.
	/// </summary>
	public static string AdvertisementDataJson
		{
			get { return _advertisementDataJson; }
			set { _advertisementDataJson = value; }
		}

		/// <summary>
		/// Starts with an empty delegate, so the event always has at least one handler. Outside
		/// code can only add or remove handlers.
		/// </summary>
		public static event EventHandler<EventArgs> AdDataEvent = delegate { };

		/// <summary>
		/// Default carousel height, used until `CarouselHeight` is set.
		/// </summary>
		private static int _carouselHeight = 65;

		public static int CarouselHeight
		{
			get { return _carouselHeight; }
			set { _carouselHeight = value; }
		}

		/// <summary>
		/// Public as well as wrapped by `CarouselSpeed`; both read and write the same static
		/// storage, which starts at 10000.
		/// </summary>
		public static int _carouselSpeed = 10000;

		public static int CarouselSpeed
        {
            get { return _carouselSpeed; }
            set { _carouselSpeed = value; }
        }

        /// <summary>
        /// Notifies every `AdDataEvent` subscriber, passing a null sender and `EventArgs.Empty`, so
        /// handlers must read the current values from these static properties.
        /// </summary>
        public static void TriggerAdDataEvent()
        {
			AdDataEvent?.Invoke(null, EventArgs.Empty);
        }
    }
}
