using System;
using System.Drawing;
using System.Globalization;
using System.Collections.ObjectModel;

namespace PE.MonitoringEngine.Protocol.BMP
{
    /// <summary>
    /// The base class for BmpData.  It's mainly here for backwards compatibility 
    /// with M6xx firmware
    /// </summary>
    public class BmpData
    {
        /// <summary>
        /// Value defining max zones_current rows
        /// </summary>
        private const int _maxZoneParametersCount = 4;

        /// <summary>
        /// Raw buffer of data
        /// </summary>
        private byte[] m_rawBuffer;

        /// <summary>
        /// Gets or sets the buffer.
        /// </summary>
        /// <value>The raw buffer.</value>
        public byte[] RawBuffer
        {
            get { return m_rawBuffer; }
            set { m_rawBuffer = value; }
        }

        /// <summary>
        /// Gets or sets the type of the machine.
        /// </summary>
        /// <value>The type of the machine.</value>
        public byte MachineType { get; set; }

        /// <summary>
        /// Gets or sets the printer status.
        /// </summary>
        /// <value>The printer status.</value>
        public int PrinterStatus { get; set; }

        /// <summary>
        /// Gets or sets the label cell version.
        /// </summary>
        /// <value>The label cell version.</value>
        public int LabelCellVersion { get; set; }

        /// <summary>
        /// Gets or sets the ribbon cell version.
        /// </summary>
        /// <value>The ribbon cell version.</value>
        public int RibbonCellVersion { get; set; }

        /// <summary>
        /// Gets or sets the part number.
        /// </summary>
        /// <value>The part number.</value>
        public string PartNumber { get; set; }

        /// <summary>
        /// Gets or sets the ribbon part number.
        /// </summary>
        /// <value>The ribbon part number.</value>
        public string RibbonPartNumber { get; set; }

        /// <summary>
        /// Gets or sets the part Y number.
        /// </summary>
        /// <value>The part Y number.</value>
        public int PartYNumber { get; set; }

        /// <summary>
        /// Gets or sets the ribbon Y number.
        /// </summary>
        /// <value>The ribbon Y number.</value>
        public int RibbonYNumber { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is custom.
        /// </summary>
        /// <value><c>true</c> if this instance is custom; otherwise, <c>false</c>.</value>
        public bool IsCustom { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is pre printed.
        /// </summary>
        /// <value><c>true</c> if this instance is pre printed; otherwise, <c>false</c>.</value>
        public bool IsPrePrinted { get; set; }

        /// <summary>
        /// Gets or sets the type of the sensor.
        /// </summary>
        /// <value>The type of the sensor.</value>
        public SensorType SensorType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is continuous.
        /// </summary>
        /// <value><c>true</c> if this instance is continuous; otherwise, <c>false</c>.</value>
        public bool IsContinuous { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is die cut.
        /// </summary>
        /// <value><c>true</c> if this instance is die cut; otherwise, <c>false</c>.</value>
        public bool IsDieCut { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is notched.
        /// </summary>
        /// <value><c>true</c> if this instance is notched; otherwise, <c>false</c>.</value>
        public bool IsNotched { get; set; }

        /// <summary>
        /// Gets or sets the temperature.
        /// </summary>
        /// <value>The temperature.</value>
        public ushort Temperature { get; set; }

        /// <summary>
        /// Gets or sets the print speed percentage.
        /// </summary>
        /// <value>The print speed percentage.</value>
        public ushort PrintSpeedPercentage { get; set; }

        /// <summary>
        /// Gets or sets the width of the liner.
        /// </summary>
        /// <value>The width of the liner.</value>
        public ushort LinerWidth { get; set; }

        /// <summary>
        /// Gets or sets the liner to label offset.
        /// </summary>
        /// <value>The liner to label offset.</value>
        public ushort LinerToLabelOffset { get; set; }

        /// <summary>
        /// Gets or sets the notch to label offset.
        /// </summary>
        /// <value>The notch to label offset.</value>
        public ushort NotchToLabelOffset { get; set; }

        /// <summary>
        /// Gets or sets the notch repeat.
        /// </summary>
        /// <value>The notch repeat.</value>
        public ushort NotchRepeat { get; set; }

        /// <summary>
        /// Gets or sets the height of the notch.
        /// </summary>
        /// <value>The height of the notch.</value>
        public ushort NotchHeight { get; set; }

        /// <summary>
        /// Gets or sets the labels per row.
        /// </summary>
        /// <value>The labels per row.</value>
        public ushort LabelsPerRow { get; set; }

        /// <summary>
        /// Gets or sets the x gap.
        /// </summary>
        /// <value>The x gap.</value>
        public ushort XGap { get; set; }

        /// <summary>
        /// Gets or sets the width of the label.
        /// </summary>
        /// <value>The width of the label.</value>
        public ushort LabelWidth { get; set; }

        /// <summary>
        /// Gets or sets the width of the print.
        /// </summary>
        /// <value>The width of the print.</value>
        public ushort PrintWidth { get; set; }

        /// <summary>
        /// Gets or sets the height of the label.
        /// </summary>
        /// <value>The height of the label.</value>
        public ushort LabelHeight { get; set; }

        /// <summary>
        /// Gets or sets the height of the print.
        /// </summary>
        /// <value>The height of the print.</value>
        public ushort PrintHeight { get; set; }

        /// <summary>
        /// Gets or sets the X offset.
        /// </summary>
        /// <value>The X offset.</value>
        public ushort XOffset { get; set; }

        /// <summary>
        /// Gets or sets the Y offset.
        /// </summary>
        /// <value>The Y offset.</value>
        public ushort YOffset { get; set; }

        /// <summary>
        /// Gets or sets the zone count.
        /// </summary>
        /// <value>The zone count.</value>
        public ushort ZoneCount { get; set; }

        /// <summary>
        /// Collection of zones.
        /// </summary>
        private Collection<BmpZoneInfo> m_zones =
            new Collection<BmpZoneInfo>();

        /// <summary>
        /// Gets  the zones.
        /// </summary>
        /// <value>The zones.</value>
        public Collection<BmpZoneInfo> Zones
        {
            get { return m_zones; }
        }

        /// <summary>
        /// Gets or sets the color of the label.
        /// </summary>
        /// <value>The color of the label.</value>
        public Color LabelColor { get; set; }

        /// <summary>
        /// Gets or sets the color of the ribbon.
        /// </summary>
        /// <value>The color of the ribbon.</value>
        public Color RibbonColor { get; set; }

        /// <summary>
        /// Gets or sets the supply remaining percentage.
        /// </summary>
        /// <value>The supply remaining percentage.</value>
        public int SupplyRemainingPercentage { get; set; }

        /// <summary>
        /// Gets or sets the ribbon remaining percentage.
        /// </summary>
        /// <value>The ribbon remaining percentage.</value>
        public int RibbonRemainingPercentage { get; set; }

        /// <summary>
        /// Populates the structure with data from the buffer
        /// </summary>
        /// <param name="data">The buffer</param>
        public virtual void Refresh(byte[] data)
        {
            // Clears the previous decode first so fields not reached by the parse do not keep
            // stale values from an earlier buffer.
            m_rawBuffer = null;
            PrinterStatus = -1;
            LabelCellVersion = 0;
            RibbonCellVersion = 0;
            PartNumber = string.Empty;
            RibbonPartNumber = string.Empty;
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
            // RawBuffer stays null if parsing throws; it is only set after a full successful
            // decode.
            ParseData(data);
            m_rawBuffer = data;
        }

        /// <summary>
        /// Gets the part number string.
        /// </summary>
        /// <returns></returns>
        public string GetPartNumberString()
        {
            string partNumberString;
            if (IsCustom)
            {
                // Custom supplies are identified by their Y number, so a PartYNumber of 1234
                // yields "Y1234".
                partNumberString = string.Format(CultureInfo.InvariantCulture,
                                                 "Y{0}", PartYNumber);
            }
            else
            {
                partNumberString = PartNumber;
            }

            return partNumberString;
        }

        /// <summary>
        /// Gets the part number string without the material suffix.
        /// </summary>
        /// <returns></returns>
        public string GetPartNumberStringWithoutMaterial()
        {
            string partNumberString;

            if (IsCustom)
            {
                partNumberString = string.Format(CultureInfo.InvariantCulture,
                                                 "Y{0}", PartYNumber);
            }
            else
            {
                // remove the material suffix
                partNumberString = PartNumber;
                // Keeps the text before the second dash, so "M6-12-423" becomes "M6-12"; with
                // fewer than two dashes the whole part number is returned.
                int first = partNumberString.IndexOf("-");
                if (first != -1)
                {
                    var second = partNumberString.IndexOf("-", first+1);
                    if (second != -1)
                    {
                        partNumberString = partNumberString.Substring(0, second);
                    }
                }
            }

            return partNumberString;
        }

        /// <summary>
        /// Parses the data.
        /// </summary>
        /// <param name="data">The data.</param>
        private void ParseData(byte[] data)
        {
            ushort u16;

            int index = 0;

            // The first byte is the printer status and the second the total length of the buffer,
            // including these two bytes.
            PrinterStatus = data[index];
            index++;

            byte length = data[index];
            index++;

            // check that the data length matches the expected length
            if (length != data.Length)
            {
                var message = string.Format(
                    "The data received from the printer does not match the expected size. Received size: {0}, Expected Size {1}",
                    data.Length,
                    length);
                throw new System.IO.InvalidDataException(message);
            }

            MachineType = data[index];
            index++;

            // reserved
            index++;
            index++;
            index++;

            LabelCellVersion = data[index];
            index++;
            RibbonCellVersion = data[index];
            index++;

            // Part numbers occupy fixed 24-byte fields and stop early at the first zero byte.
            PartNumber = DecodeAscii(data, index, 24);
            index += 24;

            RibbonPartNumber = DecodeAscii(data, index, 24);
            index += 24;

            // Multi-byte values are read in the machine's byte order by BitConverter.
            PartYNumber = BitConverter.ToInt32(data, index);
            index += 4;

            RibbonYNumber = BitConverter.ToInt32(data, index);
            index += 4;

            u16 = BitConverter.ToUInt16(data, index);
            // Only the exact value 1 marks a custom supply; any other bit pattern counts as not
            // custom.
            IsCustom = (u16 == 0x0001);
            index += 2;

            u16 = BitConverter.ToUInt16(data, index);
            // Only the exact value 4 marks a pre-printed supply.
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

            // Always consumes four zones of fixed layout, regardless of ZoneCount, which advances
            // index by 44 bytes.
            DecodeZones(data, ref index);

            // Colours are three bytes in red, green, blue order with full opacity.
            LabelColor = Color.FromArgb(data[index], data[index + 1], data[index + 2]);
            index += 3;

            RibbonColor = Color.FromArgb(data[index], data[index + 1], data[index + 2]);
            index += 3;

            // length of label
            var supplyLength = (double) BitConverter.ToInt32(data, index);
            index += 4;

            // remaining length of label
            var remainingLabelLength = (double) BitConverter.ToInt32(data, index);
            index += 4;

            // Result is floored at 2 percent; for example 300 of 1000 remaining gives 30. A zero
            // total length makes the division non-finite and the int cast gives an unspecified
            // value.
            SupplyRemainingPercentage = Math.Max(2, (int) ((remainingLabelLength / supplyLength)*100));

            // length of ribbon
            var ribbonLength = (double) BitConverter.ToInt32(data, index);
            index += 4;

            // remaining ribbon
            var remainingRibbonLength = (double) BitConverter.ToInt32(data, index);

            // Same rule as the label supply: floored at 2 percent.
            RibbonRemainingPercentage = Math.Max(2, (int) ((remainingRibbonLength/ribbonLength)*100));
        }
        /// <summary>
        /// Decodes the ascii.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="index">The index.</param>
        /// <param name="count">The count.</param>
        /// <returns></returns>
        private static string DecodeAscii(byte[] source, int index, int count)
        {
            var partNumber = string.Empty;
            for (var i = 0; i < count; i++)
            {
                // Each byte becomes one char directly, so bytes above 127 map to Latin-1
                // characters rather than ASCII.
                var c = source[index + i];
                if (c == 0)
                {
                    break;
                }
                partNumber += (char) c;
            }
            return partNumber;
        }

        /// <summary>
        /// Decodes the Sensor Type.
        /// </summary>
        /// <param name="data">Raw Sensor Data bits</param>
        protected void DecodeSensorType(ushort data)
        {
            SensorType sensorType = SensorType.Continuous;
            // Only the low two bits carry the sensor type, so every masked value has a case and
            // the default cannot be reached.
            int decodedSensorValue = data & 0x3; /* Decoded Value Of Sensor*/
            switch (decodedSensorValue)
            {
                case 0:
                    sensorType = SensorType.Continuous;
                    break;
                case 1:
                    sensorType = SensorType.DieCutGapped;
                    break;
                case 2:
                    sensorType = SensorType.ContinuousNotched;
                    break;
                case 3:
                    sensorType = SensorType.DieCutNotched;
                    break;
                default:
                    throw new InvalidOperationException();
            }

            // Bit 0 separates continuous from die cut and bit 1 marks notched, so value 3 is die
            // cut and notched.
            IsContinuous = ((data & 0x1) == 0);
            IsDieCut = ((data & 0x1) == 1);
            IsNotched = ((data & 0x3) > 1);
            SensorType = sensorType;
        }

        private void DecodeZones(byte[] buffer, ref int buffPos)
        {
            // Zones are rebuilt on each refresh, never appended to earlier results.
            Zones.Clear();

            // Zone Dimensions

            var width = new byte[2];

            // create 4 new zone info rows
            for (var index = 0; index < _maxZoneParametersCount; index++)
            {
                Zones.Add(new BmpZoneInfo());
            }

            // Width
            foreach (var zone in Zones)
            {
                Array.Copy(buffer, buffPos, width, 0, 2);
                zone.Width = BitConverter.ToUInt16(width, 0);
                buffPos = buffPos + 2;
            }

            // Height
            foreach (var zone in Zones)
            {
                Array.Copy(buffer, buffPos, width, 0, 2);
                zone.Height = BitConverter.ToUInt16(width, 0);
                buffPos = buffPos + 2;
            }

            // X Offset
            foreach (var zone in Zones)
            {
                Array.Copy(buffer, buffPos, width, 0, 2);
                zone.XOffset = BitConverter.ToUInt16(width, 0);
                buffPos = buffPos + 2;
            }

            // Y Offset
            foreach (var zone in Zones)
            {
                Array.Copy(buffer, buffPos, width, 0, 2);
                zone.YOffset = BitConverter.ToUInt16(width, 0);
                buffPos = buffPos + 2;
            }

            // Zone Shapes
            foreach (var zone in Zones)
            {
                // Unlisted shape values leave the zone's default shape.
                var zoneval = buffer[buffPos];
                switch (zoneval)
                {
                    //Rectangle
                    case 0:
                        zone.ZoneShape = ZoneShape.Rectangle;
                        break;
                    
                    // M6xx printers don't have the concept of an elliptical zone, 
                    // so just calling it rectangle regardless
                    case 1:
                        zone.ZoneShape = ZoneShape.Rectangle;
                        break;
                }
                buffPos = buffPos + 1;
            }

            // Zone Types
            foreach (var zone in Zones)
            {
                var zonetype = buffer[buffPos];
                switch (zonetype)
                {
                    // Printable
                    case 0:
                        zone.BmpZoneType = BMPZoneType.Printable;
                        break;

                    // Pregap
                    case 1:
                        zone.BmpZoneType = BMPZoneType.SelfLaminated;
                        break;

                    // Die Cut
                    case 2:
                        zone.BmpZoneType = BMPZoneType.Cutout;
                        break;

                    default:
                        zone.BmpZoneType = BMPZoneType.ZoneTypeNotDefined;
                        break;
                }
                buffPos = buffPos + 1;
            }

            // Zone Rotation
            foreach (var zone in Zones)
            {
                // Values 2 and 3 are treated as 0 and 1; other values leave the default rotation.
                var zonerotation = buffer[buffPos];
                switch (zonerotation)
                {
                    // Portrait
                    case 0: 
                        zone.Rotation = Rotation.Portrait;
                        break;

                    // Landscape
                    case 1:
                        zone.Rotation = Rotation.Landscape;
                        break;

                    // Portrait
                    case 2: 
                        zone.Rotation = Rotation.Portrait;
                        break;

                    // Landscape
                    case 3:
                        zone.Rotation = Rotation.Landscape;
                        break;
                }
                buffPos = buffPos + 1;
            }
        }
    }
}
