/*
 * Serializable base record for a printer, shared by the Bluetooth, Wi-Fi and BLE subtypes. The
 * KnownType attributes let those three subtypes serialize through a base-typed reference. It
 * raises PropertyChanged for the setters that call NotifyPropertyChanged. It also loads printer
 * data on demand through a static factory, which the app must set before PrinterData is read.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using PE.MonitoringEngine;
using CymeNia.Common.Framework;
using CymeNia.Logging;

namespace PE.PrinterServices
{
	[DataContract]
    [KnownType(typeof(BluetoothPrinterInformation))]
    [KnownType(typeof(WifiPrinterInformation))]
    [KnownType(typeof(BleGenericPrinterInformation))]
    public class PrinterInformation : INotifyPropertyChanged
    {
	    private PrinterData _printerData;

	    public event PropertyChangedEventHandler PropertyChanged;

	    /// <summary>
	    /// CallerMemberName fills in the calling property's name, so setters can call this with no
	    /// argument.
	    /// </summary>
	    protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
	    {
		    if (PropertyChanged != null)
		    {
			    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		    }
	    }

	    [DataMember]
	    public bool SupportsCopiesAndCollating { get; set; } = false;

	    public PrinterInformation()
		{
			IsDirectPrinter = false;
		}

        //Need to be optional so that it is not serialized
        public bool IsDirectPrinter { get; set; }

        [DataMember]
        public bool IsPiclEnabled { get; set; }
        [DataMember]
        public bool IsBmpProtocol { get; set; }

        [DataMember]
        public ConnectionContext PiclConnectionContext { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string InitialPrinterName { get; set; }
		
		/// <summary>
		/// For the one driver name that is checked, it returns the first nine characters of
		/// InitialPrinterName, which then must be at least nine characters long; for every other
		/// driver it returns DriverName.
		/// </summary>
		public string PrinterLengthInfoName
		{
			get
			{
				if (DriverName == "i5300")
				{
					return InitialPrinterName.Substring(0, 9);
				}

				return DriverName;
			}
		}

        public string DebugName
	    {
		    // For example, an initial name "A" and a name "B" give "A (B)".
		    get { return InitialPrinterName + " (" + Name + ")"; }
	    }

		[DataMember]
		public System.Guid Id { get; set; }

		[DataMember]
		public string DriverName { get; set; }

        /// <summary>
        /// Loaded on first read using the DriverName at that moment and cached afterwards, so a
        /// later DriverName change does not reload it. If the factory is unset, it throws.
        /// </summary>
        public PrinterData PrinterData
        {
            get
            {
                if (_printerData == null)
                {
                    if (GetPrinterData == null)
                    {
                        throw new System.Exception("GetPrinterData is null, need to set the property in App.xml.cs");
                    }
                    _printerData = GetPrinterData(DriverName);
                }
                
                return _printerData;
	        }
	    }
		
        /// <summary>
        /// OPTIONAL, should be set during app load.
        /// </summary>
        public static System.Func<string, PrinterData> GetPrinterData { get; set; }
	}
}
