/*
 * Parses raw printer replies into BmpData objects and supplies the fixed command packets for each
 * stage of a connection. A boot reply goes through GetSubscribeRequests, which stores firmware,
 * serial and other version strings. DispatchPacket then parses each later packet, switching to
 * BmpM710M610Data once a serial number is stored, and passes the result to the callback given to
 * the constructor. The driver name and Bluetooth flag given to the constructor choose which
 * packets are sent. Members this manager does not handle throw NotImplementedException or
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PE.MonitoringEngine.Protocol.BMP;
using CymeNia.Logging;
using PE.MonitoringEngine.Protocol.PICL;
using System.Text;
using CymeNia.Common.Framework;

namespace PE.MonitoringEngine
{
	class BmpPacketManager : IPacketManager
	{
    public string DriverName { get; set; }
    public string PrinterSerialNumber { get; set; }
    public string FirmwareVersionNumber { get; set; }   // Firmware version of M610 and M710
    public string BluetoothVersionNumber { get; set; }  // Firmware version of M710
    public string WiFiVersionNumber { get; set; }       // Firmware version of M710
    public string YBFileVersionNumber { get; set; }     // Firmware version of M710
    private BmpData _bmpData;
    private bool _isBluetooth;
    private Action<BmpData> _updateBidiPropertiesAction;

    /// <summary>
    /// These are exact, case-sensitive matches: only these two driver names report needing a
    /// connect before writing, and any other name, null included, gives false.
    /// </summary>
    public bool RequiresConnectBeforeWrite => DriverName == "BMP51(53)" || DriverName == "BMP61";
    /// <summary>
    /// Only the driver name M710 selects the key:value boot-reply parsing in GetSubscribeRequests.
    /// </summary>
    public bool NewPacketFormat => DriverName == "M710";
    public List<string> AnalyticsArchivedFiles { get; set; }
    /// <summary>
    /// Reading gives a fixed value (null here, 0 for PostPrintAccessoryType), and assigning either
    /// property throws.
    /// </summary>
    public int? DotsPerInch { get => null; set => throw new NotImplementedException(); }

    public int? PostPrintAccessoryType { get => 0; set => throw new NotImplementedException(); }

    public BmpPacketManager(Action<BmpData> updateBidiPropertiesAction, string driverName, bool isBluetooth)
    {
      _updateBidiPropertiesAction = updateBidiPropertiesAction;
      this.DriverName = driverName;
      _isBluetooth = isBluetooth;
    }

    public byte[] BuildSubscribeRequests(PICLProperties subscriptionProperties) => throw new NotImplementedException();

    /// <summary>
    /// A new parsed object is built on every call and never returned: size stays null and the
    /// result is always null, so callers get data only through the callback.
    /// </summary>
    public List<byte[]> DispatchPacket(byte[] bytes, out int? size)
    {
      size = null;

      // PrinterSerialNumber is filled here by the SN boot property, so packets before that reply
      // are parsed as plain BmpData and later ones as BmpM710M610Data.
      if (PrinterSerialNumber == null) {
        _bmpData = new BmpData();
      }
      else {
        _bmpData = new BmpM710M610Data();
      }
      try {
        _bmpData.Refresh(bytes);
      }
      catch (Exception e) {
        ProxyLogger.Instance.Error(this.GetType(), e, "Printer Serial Number: " + PrinterSerialNumber);
      }

      if (_updateBidiPropertiesAction != null) {
        _updateBidiPropertiesAction(_bmpData);
      }

      return null;
    }

    public void GeneratePrivatePropertyRequest(IEnumerable<PropertyGetRequest> includedGetRequests, out byte[] requestBytes, out PICLProperty adHocProperty) => throw new NotImplementedException();
    public IEnumerable<PropertyGetRequest> GetAllJobsGroupRequests() => throw new NotImplementedException();

    /// <summary>
    /// Only the BMP51(53) driver has a lock packet; every other driver name gets null.
    /// </summary>
    public byte[] GetLockPacket() {
      if (DriverName == "BMP51(53)") {
        return new byte[] { 0x1b, 0x42, 0x02, 0x00, 0x00, 0x00, 0x17, 0x10 }; // send lockPacket to make sure there is no other connection
      }
      return null;
    }

    public byte[] GetBootPacket()
    {
      // Bluetooth connections send no boot packet, whatever the driver name.
      if (_isBluetooth) {
        return null;
      }

      switch (DriverName) {
        case "BMP51(53)":
          return GetLockPacket();
        default:
          // Other drivers send this two-byte packet only while FirmwareVersionNumber is empty;
          // once a version has been stored, null is returned and no boot packet goes out.
          if (string.IsNullOrEmpty(FirmwareVersionNumber))
            return new byte[] { 0x71, 0x56 };
          return null;
      }
    }

    public byte[] GetStoreCommand() => new byte[] { 0x63, 0x56 }; // excutes RAWLABEL/ZPL that are stored on the printer

    public byte[] GetNextOutputPacket(TaskCompletionSource<bool> taskCompletionSourceForDisconnect) => throw new NotImplementedException();

    public IEnumerable<PropertyGetRequest> GetPartDefinitionPropertyRequests() => throw new NotImplementedException();

    /// <summary>
    /// For the new packet format the reply is parsed as key:value pairs, and for other drivers the
    /// first comma-separated field becomes the firmware version. The Bluetooth request is the last
    /// two bytes of the non-Bluetooth one.
    /// </summary>
    public byte[] GetSubscribeRequests(byte[] bootResponsePacket)
    {
      if (NewPacketFormat) {
        return ParseBootPropertiesAndBuildSubscribeRequests(bootResponsePacket, false);
      }
      else {

        // Replies for BMP51(53) are not read for a version. For example, a reply of "1.2.3,X"
        // stores "1.2.3", while a reply starting with a NUL byte leaves the stored version
        // unchanged.
        if (bootResponsePacket != null && DriverName != "BMP51(53)") {
          string firmwareResponseString = System.Text.Encoding.ASCII.GetString(bootResponsePacket);
          string[] partsOfResponse = firmwareResponseString.Split(',');
          if (partsOfResponse.Length != 0) {
            if (partsOfResponse[0][0] != '\0') {
              FirmwareVersionNumber = partsOfResponse[0];
            }
          }
        }

        if (_isBluetooth) {
          return new byte[] { 0x1b, 0x49 };
        }
        return new byte[] { 0x1b, 0x42, 0x02, 0x00, 0x00, 0x00, 0x18, 0x10, 0x1b, 0x49 }; // send subscribe request + get properties query

      }
    }

    public void SendHeartbeat() => throw new NotImplementedException();

    /// <summary>
    /// Entries are comma-separated key:value pairs. For example, "SN:A1,FW:2.0" sets
    /// PrinterSerialNumber to A1 and FirmwareVersionNumber to 2.0. Entries without exactly one
    /// colon, such as "FW:1:2", and unknown keys are skipped, and a repeated key overwrites the
    /// earlier value.
    /// </summary>
    public byte[] ParseBootPropertiesAndBuildSubscribeRequests(byte[] bootPropertyResponses, bool stripHeader)
    {
      // Process Boot Properties response
      if (bootPropertyResponses != null) {
        string properties = System.Text.Encoding.ASCII.GetString(bootPropertyResponses);
        // A reply starting with NUL yields null, so no subscribe request is sent, whereas a null
        // reply still gets the request.
        if (properties[0] == '\0') { // we seemingly received an empty response
          return null;
        }
        string[] propertiesSplit = properties.Split(new char[] { ',' });
        foreach (string property in propertiesSplit) {
          string[] keyValue = property.Split(new char[] { ':' });
          if (keyValue.Length == 2) {
            string key = keyValue[0];
            string value = keyValue[1];
            switch (key) {
              case "Name":
                break;
              case "SN":
                PrinterSerialNumber = value;
                break;
              case "FW":
                FirmwareVersionNumber = value;
                break;
              case "BT":
                BluetoothVersionNumber = value;
                break;
              case "WiFi":
                WiFiVersionNumber = value;
                break;
              case "Y":
                YBFileVersionNumber = value;
                break;
              default:
                break;
            }
          }
        }
      }
      return new byte[] { 0x1b, 0x49 };
    }

    public void EnqueuePiclPacket(byte[] packet)
    {
      throw new NotSupportedException();
    }
    #region NotSupportedFileCommandsForBMP printers
    public byte[] GetUploadAnalyticsFileCommand(ref string filePath, string analyticsFileName)
    {
      throw new NotSupportedException();
    }

    public byte[] GetDirectoryBrowseCommand(string location)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Unlike the other file commands, this one returns null instead of throwing, so callers asking
    /// for it get null rather than an exception.
    /// </summary>
    public byte[] GetAnalyticsDirectoryBrowsePacket() => null;

    public byte[] GetDeleteAnalyticsFileCommand(string analyticsFileName)
    {
      throw new NotSupportedException();
    }
    #endregion
  }
}
