/*
 * Shared printer logic over PiclBmpService, which is taken from the DI container. Each public
 * operation first makes sure the service is connected to this printer's connection context,
 * starting it if needed, and then reads the latest bidirectional data. Data comes from PICL
 * properties when IsPiclEnabled is set, or from a BMP data record when IsBmpProtocol is set; PICL
 * wins if both are set. Part info is reported as null when the connection fails, when there is no
 * data, or when the printer flags its substrate as invalid. Printing reads the whole stream into
 * memory and hands it to the service.
 */
using PE.MonitoringEngine;
using PE.MonitoringEngine.Protocol;
using PE.MonitoringEngine.Protocol.BMP;
using static PE.MonitoringEngine.Protocol.PICL.Constants;
using CymeNia.Common;
using CymeNia.Common.ExtensionMethods;
using CymeNia.Logging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;

namespace PE.PrinterServices
{
    public abstract class PiclBmpBasePrinter
    {
        private readonly PiclBmpService _piclBmpService;
        private readonly PrinterInformation _printerInformation;

        public PiclBmpBasePrinter(PrinterInformation printerInformation)
        {
            // The container must be set up before any printer is built, because the service is
            // resolved here in the constructor.
            _piclBmpService = DI.Container.GetInstance<PiclBmpService>();            
            _printerInformation = printerInformation;
        }

        /// <summary>
        /// An exception from StartService leaves connected false, so it returns null the same way a
        /// refused connection does.
        /// </summary>
        public async Task<BiDiPartInfo> GetPartInfoImplementation()
        {
            if (!_piclBmpService.IsAlreadyConnected(_printerInformation.PiclConnectionContext))
            {
                bool connected = false;
                try
                {
                    connected = await _piclBmpService.StartService(_printerInformation.PiclConnectionContext, true, _printerInformation.IsPiclEnabled, _printerInformation.DriverName, false, false);
                }
                catch (Exception ex)
                {
                }
                if (!connected)
                {                    
                    ProxyLogger.Instance.Info(typeof(PiclBmpBasePrinter), $"Service could not connect");
                    return null;
                }
            }

            return GetPartInfoImplementationAfterConnection();
        }






        /// <summary>
        /// Call this only after the service is connected. With neither protocol flag set, the
        /// result is null. In the PICL path an empty property list also gives null. The substrate
        /// check runs last, so data that was already filled in is still dropped to null when the
        /// substrate is flagged invalid.
        /// </summary>
        public BiDiPartInfo GetPartInfoImplementationAfterConnection()
        {
            bool substrateInvalid = false;
			BiDiPartInfo piclInfo = null;

			if (_printerInformation.IsPiclEnabled)
			{ //Pull from PICL.	
				PropertyGetResponse[] properties = _piclBmpService.GetLatestBidiProperties();
				
				if (properties.Length > 0)
				{
					piclInfo = new BiDiPartInfo();

					foreach (PropertyGetResponse property in properties)
					{
						if (property.EqualTo(PICLProperties.SubstrateIsInvalid))
						{
							// If the value cannot be parsed, TryParse outputs false, so an
							// unreadable flag counts as valid.
							bool.TryParse(property.Value, out substrateInvalid);
						}

						if (property.EqualTo(PICLProperties.SubstratePartNumber))
						{
							piclInfo.PartName = property.Value;
						}

						if (property.EqualTo(PICLProperties.SubstrateYNumber))
						{
							piclInfo.YNumber = property.Value;
						}
					}
				}
			}
			else if (_printerInformation.IsBmpProtocol)
			{
                //Pull from BMPBidiProperties.
                BmpData properties = _piclBmpService.GetLatestBMPBidiProperties();
                if (properties != null)
				{
					piclInfo = new BiDiPartInfo();

                    BmpM710M610Data props = properties as BmpM710M610Data;
                    if (props != null)
                    {
                        // BmpM710M610Data data at StructVer 0 does not have alarms filled. so force substrateInvalid to false
                        if (props.StructureVersion >= 1)
                        {
							substrateInvalid = (props.PrinterErrorStatus & 32) != 0;
						}
                    }

                    piclInfo.PartName = properties.GetPartNumberString();
					piclInfo.YNumber = properties.PartYNumber.ToString();
                    piclInfo.BiDiData = properties;
                }
			}
            if (substrateInvalid)
            {
				piclInfo = null;
			}
			return piclInfo;
        }

        /// <summary>
        /// Unlike GetPartInfoImplementationAfterConnection, this method ignores the protocol flags
        /// and the structure version. It also fills in ribbon, label colour and firmware version.
        /// It returns null when there is no BMP data or when the 32 bit of the status is set.
        /// </summary>
        public BiDiPartInfo GetBMPPartInfoImplementationAfterConnection()
        {
            //Pull from BMPBidiProperties.
            BmpData properties = _piclBmpService.GetLatestBMPBidiProperties();
            BiDiPartInfo piclInfo = null;
            if (properties != null)
            {   
                bool substrateInvalid = false;                
                BmpM710M610Data props = properties as BmpM710M610Data;
                if (props != null)
                {
                    substrateInvalid = (props.PrinterErrorStatus & 32) != 0;
                }
                // The list always holds exactly one colour, the ribbon colour from the data
                // record.
                List<Color> ribbonColors = new List<Color> { Color.FromArgb(0, 0, 0) };
                ribbonColors[0] = properties.RibbonColor;
                piclInfo = new BiDiPartInfo()
                {                    
                    RibbonPartNumber = properties.RibbonPartNumber,
                    YNumber = properties.PartYNumber.ToString(),
                    PartName = properties.GetPartNumberString(),
                    RibbonColors = ribbonColors,
                    LabelColor = properties.LabelColor,
                     BiDiData = properties,
                    FirmwareVersion = _piclBmpService.FirmwareVersionNumber
                };
                if (substrateInvalid)
                {
                    piclInfo = null;
                }
            }
            return piclInfo;
        }

        public async Task<Color> GetRibbonColor()
        {
            // Opaque black is returned when the connection fails or no colour is found.
            Color ribbonColor = Color.FromArgb(255, 0, 0, 0);
            // BLE printers skip the connect step, so the final StartService argument is always
            // false on this branch.
            if (!_printerInformation.IsBlePrinter() && !_piclBmpService.IsAlreadyConnected(_printerInformation.PiclConnectionContext))            
            {
                bool connected = false;
                try
                {
                    connected = await _piclBmpService.StartService(_printerInformation.PiclConnectionContext, true, _printerInformation.IsPiclEnabled, _printerInformation.DriverName, false, _printerInformation.IsBlePrinter());
                }
                catch { }
                if (!connected)
                {                    
                    ProxyLogger.Instance.Info(typeof(PiclBmpBasePrinter), $"PICL service could not connect");
                    return ribbonColor;
                }
            }

			if (_printerInformation.IsPiclEnabled)
			{
				//Pull from PICL
				PropertyGetResponse[] bidiProperties = _piclBmpService.GetLatestBidiProperties();

				// If several properties match, the last one that parses as an integer wins, and
				// values that do not parse are skipped.
				foreach (PropertyGetResponse bidiProperty in bidiProperties)
				{
					if (bidiProperty.EqualTo(PICLProperties.RibbonColor))
					{
						int ribbonColorAsInt;
						if (int.TryParse(bidiProperty.Value, out ribbonColorAsInt))
						{
							ribbonColor = ribbonColorAsInt.ToColor();
						}
					}
				}
			}
			else if (_printerInformation.IsBmpProtocol)
			{
				//Pull from BMPBidiProperties.
				BmpData data = _piclBmpService.GetLatestBMPBidiProperties();

				if (data != null)
				{
                    ribbonColor = data.RibbonColor;
				}
			}

			return ribbonColor;
		}

        /// <summary>
        /// Exceptions do not escape to the caller. A connection exception, a refused connection, or
        /// any failure while reading or sending gives a false ReturnCode with an exception. Success
        /// gives the service's send result with a null exception.
        /// </summary>
        public async Task<PrintToPrinterResult> PrintToPrinterImplementation(Stream printerDataStream, string documentName, string substratePart, int totalLabelCount, bool waitForResponse = false)
        {
            // Create the Result
            System.Exception systemException = null;

            // Begin the Print Logic
            bool retCode = false;
            try
            {
                // Check if we are Already Connected...
                if (!_piclBmpService.IsAlreadyConnected(_printerInformation.PiclConnectionContext))
                {
                    ProxyLogger.Instance.Info(typeof(PiclBmpBasePrinter), "PICL service not connected to printer before sending print job. Connecting now");

                    // We are not already connected.. so connect now..
                    // Connect Now..
                    bool connected = false;
                    try
                    {
                        connected = await _piclBmpService.StartService(_printerInformation.PiclConnectionContext, true, _printerInformation.IsPiclEnabled, _printerInformation.DriverName, false, false);
                    }
                    catch (Exception unexpectedConnectionException)
                    {                        
                        ProxyLogger.Instance.Info(typeof(PiclBmpBasePrinter), $"PICL service could not connect");
                        return new PrintToPrinterResult(false, unexpectedConnectionException);
                    }
                    if (!connected)
                    {
                        // We could not Connect...
                        ProxyLogger.Instance.Info(typeof(PiclBmpBasePrinter), $"PICL service could not connect");
                        return new PrintToPrinterResult(false, new System.Exception("PICL service could not connect"));
                    }
				}

                // The stream must support Length and Position. The whole content is buffered,
                // starting from position 0 whatever the current position is.
                byte[] printDataBytes = new byte[printerDataStream.Length];
                
                printerDataStream.Position = 0;
                // With throwOnEndOfStream false, a stream that ends early leaves the rest of the
                // buffer zero-filled instead of throwing.
                printerDataStream.ReadAtLeast(printDataBytes, printDataBytes.Length, throwOnEndOfStream: false);
                
                // Initiate the Print Here..
                retCode = _piclBmpService.SendPrintData(printDataBytes, documentName, substratePart, totalLabelCount, waitForResponse);

                ProxyLogger.Instance.Info(typeof(PiclBmpBasePrinter), $"Print data sent. Return: {retCode.ToString()}");
            }
            catch (Exception ex)
            {
                // Encountered Exceptions..We Exit out..
                systemException = ex;
                ProxyLogger.Instance.Error(typeof(PiclBmpBasePrinter), ex, $"PrintToPrinterImplementation error");
            }

            // End of the Print code Block
            if (systemException != null)
            {
                return new PrintToPrinterResult(false, systemException);
            }
            else
            {                
                return new PrintToPrinterResult(retCode, null);
            }
        }
        
    }

}
