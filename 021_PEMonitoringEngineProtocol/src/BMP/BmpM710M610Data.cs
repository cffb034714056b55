using System;
using System.Drawing;
using System.Text;

namespace PE.MonitoringEngine.Protocol.BMP
{
    /// <summary>
    /// Represents the M710 and M610Data structure.
    /// </summary>
    public class BmpM710M610Data : BmpData
    {
        /// <summary>
        /// Values are single bits, so PrinterErrorStatus may hold several at once.
        /// </summary>
        public enum ErrorStatuses
        {
            HeadOpen = 1,
            OutOfMedia = 2,
            OutOfRibbon = 4,
            NoMediaInstalled = 8,
            NoRibbonInstalled = 16,
            InvalidMedia = 32,
            Media_RibbonMismatch = 64,
            CutterJam = 128,
            BatteryTooLow = 256,
        };

        /// <summary>
        /// Gets or sets the version of the structure.
        /// </summary>
        /// <value>The structure version.</value>
        public byte StructureVersion { get; private set; }

        /// <summary>
        /// Gets or sets the battery charge percent.
        /// </summary>
        /// <value>The battery charge percent.</value>
        public int BatteryChargePercent { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is charging.
        /// </summary>
        /// <value><c>true</c> if this instance is charging; otherwise, <c>false</c>.</value>
        public bool IsCharging { get; private set; }

        /// <summary>
        /// Gets or sets the printer error status.
        /// </summary>
        /// <value>The printer error status.</value>
        public int PrinterErrorStatus { get; private set; }


        /// <summary>
        /// Populates the structure with data from the buffer
        /// </summary>
        /// <param name="data">The buffer</param>
        public override void Refresh(byte[] data)
        {
            // Shorter buffers are ignored entirely and the previous values remain unchanged.
            if (data.Length >= 80) // M6XX Printers don't support this
            {
                RawBuffer = null;
                LabelCellVersion = 0;
                RibbonCellVersion = 0;
                PartNumber = String.Empty;
                RibbonPartNumber = String.Empty;
                PartYNumber = 0;
                RibbonYNumber = 0;
                IsCustom = false;
                IsPrePrinted = false;
                SensorType = SensorType.Continuous;
                Temperature = 0;
                PrintSpeedPercentage = 0;
                LinerWidth = 0;
                LinerToLabelOffset = 0;
                NotchToLabelOffset = 0;
                NotchRepeat = 0;
                NotchHeight = 0;
                PrinterErrorStatus = 0;
                BatteryChargePercent = 0;
                StructureVersion = 0;
                MachineType = 0;
                // Unlike the base class, a short or malformed buffer does not throw; RawBuffer is
                // still set to the data.
                ParseData(data);
                RawBuffer = data;
            }
        }

        #region Private Methods

        /// <summary>
        /// Parses the data.
        /// </summary>
        /// <param name="data">The data.</param>
        private void ParseData(byte[] data)
        {
            try
            {
                ushort u16;
                // Status and length are not read or validated in this format.
                int index = 2; // Skip the Priner Status and length

                MachineType = data[index];
                index++;

                StructureVersion = data[index];
                index++;

                LabelCellVersion = data[index];
                index++;
                RibbonCellVersion = data[index];
                index++;

                // Part numbers here are variable length, each ending with a zero byte that is
                // skipped.
                PartNumber = DecodeNullTerminatedDynamicLengthAscii(data, ref index);
                RibbonPartNumber = DecodeNullTerminatedDynamicLengthAscii(data, ref index);

                PartYNumber = BitConverter.ToInt32(data, index);
                index += 4;

                RibbonYNumber = BitConverter.ToInt32(data, index);
                index += 4;

                u16 = BitConverter.ToUInt16(data, index);
                IsCustom = (u16 == 0x0001);
                index += 2;

                u16 = BitConverter.ToUInt16(data, index);
                IsPrePrinted = (u16 == 0x0004);
                index += 2;

                u16 = BitConverter.ToUInt16(data, index);
                DecodeSensorType(u16);
                index += 2;

                Temperature = BitConverter.ToUInt16(data, index);
                index += 2;

                PrintSpeedPercentage = BitConverter.ToUInt16(data, index);
                index += 2;

                LinerWidth = BitConverter.ToUInt16(data, index);
                index += 2;

                LinerToLabelOffset = BitConverter.ToUInt16(data, index);
                index += 2;

                NotchToLabelOffset = BitConverter.ToUInt16(data, index);
                index += 2;

                NotchRepeat = BitConverter.ToUInt16(data, index);
                index += 2;

                NotchHeight = BitConverter.ToUInt16(data, index);
                index += 2;

                LabelsPerRow = BitConverter.ToUInt16(data, index);
                index += 2;

                XGap = BitConverter.ToUInt16(data, index);
                index += 2;

                LabelWidth = BitConverter.ToUInt16(data, index);
                index += 2;

                PrintWidth = BitConverter.ToUInt16(data, index);
                index += 2;

                LabelHeight = BitConverter.ToUInt16(data, index);
                index += 2;

                PrintHeight = BitConverter.ToUInt16(data, index);
                index += 2;

                XOffset = BitConverter.ToUInt16(data, index);
                index += 2;

                YOffset = BitConverter.ToUInt16(data, index);
                index += 2;

                ZoneCount = BitConverter.ToUInt16(data, index);
                index += 2;

                // Zones are stored zone by zone here, and only as many as ZoneCount announces.
                DecodeZones(data, ref index, ZoneCount);

                LabelColor = Color.FromArgb(data[index], data[index + 1], data[index + 2]);
                index += 3;

                RibbonColor = Color.FromArgb(data[index], data[index + 1], data[index + 2]);
                index += 3;

                // Longs

                // length of label
                index += 4;

                // remaining length of label
                index += 4;

                // length of ribbon
                index += 4;

                // remaining ribbon
                index += 4;

                // Bytes

                SupplyRemainingPercentage = data[index];
                index++;

                RibbonRemainingPercentage = data[index];
                index++;

                // Low seven bits give the charge from 0 to 127; the top bit is the charging flag.
                BatteryChargePercent = data[index] & 0x7F;
                IsCharging = Convert.ToBoolean(data[index] >> 7);
                index++;

                // Bitmask of ErrorStatuses values.
                PrinterErrorStatus = BitConverter.ToInt32(data, index);
                index += 4;
            }
            catch (Exception)
            {
                // Let's just fail here with nothing.
            }
        }

        /// <summary>
        /// Decodes the null terminated ascii.  Needed because of the M6xx printers
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="startingIndex">The starting index.</param>
        /// <returns></returns>
        private static string DecodeNullTerminatedDynamicLengthAscii(byte[] source, ref int startingIndex)
        {
            // if the stating position is off the buffer, return empty string
            if (startingIndex > source.Length)
            {
                return string.Empty;
            }

            // Find the index of the first zero
            var endingIndex = startingIndex;
            // Stops at the first zero byte; the string length plus one advances past that
            // terminator.
            while ((source[endingIndex] != 0) && (endingIndex < source.Length))
            {
                endingIndex++;
            }

            // get a string from the starting index to your last index
            string str = Encoding.ASCII.GetString(source, startingIndex, endingIndex - startingIndex);

            // set the starting index to the next available byte
            startingIndex = startingIndex + str.Length + 1;

            // return your string
            return str;
        }

        /// <summary>
        /// Decodes the zones.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="buffPos">The buff pos.</param>
        /// <param name="zoneCount">Number of zones</param>
        private void DecodeZones(byte[] buffer, ref int buffPos, int zoneCount)
        {
            Zones.Clear();
            var width = new byte[2];

            for (var index = 0; index < zoneCount; ++index)
            {
                var zone = new BmpZoneInfo();
                Array.Copy(buffer, buffPos, width, 0, 2);
                zone.Width = BitConverter.ToUInt16(width, 0);
                buffPos = buffPos + 2;

                Array.Copy(buffer, buffPos, width, 0, 2);
                zone.Height = BitConverter.ToUInt16(width, 0);
                buffPos = buffPos + 2;

                Array.Copy(buffer, buffPos, width, 0, 2);
                zone.XOffset = BitConverter.ToUInt16(width, 0);
                buffPos = buffPos + 2;

                Array.Copy(buffer, buffPos, width, 0, 2);
                zone.YOffset = BitConverter.ToUInt16(width, 0);
                buffPos = buffPos + 2;

                var zoneval = buffer[buffPos];
                switch (zoneval)
                {
                    // Unlike the base format, value 1 is decoded as an elliptical zone.
                    case 0: //Rectangle
                        zone.ZoneShape = ZoneShape.Rectangle;
                        break;

                    case 1:  //Circle
                        zone.ZoneShape = ZoneShape.Elliptical;
                        break;
                }
                buffPos = buffPos + 1;

                var zonetype = buffer[buffPos];
                switch (zonetype)
                {
                    case 0: // Printable
                        zone.BmpZoneType = BMPZoneType.Printable;
                        break;

                    case 1: // Pregap
                        zone.BmpZoneType = BMPZoneType.SelfLaminated;
                        break;

                    case 2: // Die Cut
                        zone.BmpZoneType = BMPZoneType.Cutout;
                        break;

                    default:
                        zone.BmpZoneType = BMPZoneType.ZoneTypeNotDefined;
                        break;
                }
                buffPos = buffPos + 1;

                var zonerotation = buffer[buffPos];
                switch (zonerotation)
                {
                    case 0: // Portrait
                        zone.Rotation = Rotation.Portrait;
                        break;

                    case 1: // Landscape
                        zone.Rotation = Rotation.Landscape;
                        break;

                    case 2: // Portrait
                        zone.Rotation = Rotation.Portrait;
                        break;

                    case 3: // Landscape
                        zone.Rotation = Rotation.Landscape;
                        break;
                }
                buffPos = buffPos + 1;

                Zones.Add(zone);
            }
        }

        #endregion
    }
}
