using System.Drawing;
using System.IO;
using System.Text;
using PE.MonitoringEngine.Protocol.BMP;
using Xunit;

namespace BelneNor.Tests.MonitoringEngineProtocol;

public class BmpDataTests
{
    private const int BufferLength = 168;

    /// <summary>
    /// An M6xx status buffer: fixed 24-byte part numbers, four zones stored field by field, and
    /// supply and ribbon lengths.
    /// </summary>
    private static byte[] M6xxBuffer(string partNumber = "M6-12-423", ushort custom = 0, ushort sensor = 0,
        int supplyLength = 1000, int supplyRemaining = 300, int ribbonLength = 1000, int ribbonRemaining = 10)
    {
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        writer.Write((byte)0);            // status
        writer.Write((byte)BufferLength); // length
        writer.Write((byte)7);            // machine type
        writer.Write(new byte[3]);        // reserved
        writer.Write((byte)1);            // label cell version
        writer.Write((byte)2);            // ribbon cell version
        writer.Write(Fixed(partNumber, 24));
        writer.Write(Fixed("R6-200", 24));
        writer.Write(1234);               // part Y number
        writer.Write(5678);               // ribbon Y number
        writer.Write(custom);
        writer.Write((ushort)4);          // pre-printed
        writer.Write(sensor);
        for (ushort i = 0; i < 16; i++)   // temperature .. zone count
        {
            writer.Write((ushort)(100 + i));
        }
        foreach (ushort value in new ushort[] { 10, 11, 12, 13, 20, 21, 22, 23, 30, 31, 32, 33, 40, 41, 42, 43 })
        {
            writer.Write(value);          // widths, heights, x offsets, y offsets
        }
        writer.Write(new byte[] { 0, 1, 0, 1 }); // shapes
        writer.Write(new byte[] { 0, 1, 2, 9 }); // types
        writer.Write(new byte[] { 0, 1, 2, 3 }); // rotations
        writer.Write(new byte[] { 255, 0, 0 });  // label colour
        writer.Write(new byte[] { 0, 0, 255 });  // ribbon colour
        writer.Write(supplyLength);
        writer.Write(supplyRemaining);
        writer.Write(ribbonLength);
        writer.Write(ribbonRemaining);
        Assert.Equal(BufferLength, stream.Length);
        return stream.ToArray();
    }

    private static byte[] Fixed(string text, int length)
    {
        var bytes = new byte[length];
        Encoding.ASCII.GetBytes(text).CopyTo(bytes, 0);
        return bytes;
    }

    [Fact]
    public void Refresh_DecodesM6xxStatusBuffer()
    {
        var data = M6xxBuffer();
        var bmp = new BmpData();

        bmp.Refresh(data);

        Assert.Same(data, bmp.RawBuffer);
        Assert.Equal(7, bmp.MachineType);
        Assert.Equal("M6-12-423", bmp.PartNumber);
        Assert.Equal("R6-200", bmp.RibbonPartNumber);
        Assert.Equal(1234, bmp.PartYNumber);
        Assert.False(bmp.IsCustom);
        Assert.True(bmp.IsPrePrinted);
        Assert.Equal(100, bmp.Temperature);
        Assert.Equal(115, bmp.ZoneCount);
        Assert.Equal(4, bmp.Zones.Count);
        Assert.Equal(new ushort[] { 10, 11, 12, 13 }, bmp.Zones.Select(z => z.Width));
        Assert.Equal(new ushort[] { 40, 41, 42, 43 }, bmp.Zones.Select(z => z.YOffset));
        Assert.All(bmp.Zones, z => Assert.Equal(ZoneShape.Rectangle, z.ZoneShape));
        Assert.Equal(new[] { BMPZoneType.Printable, BMPZoneType.SelfLaminated, BMPZoneType.Cutout, BMPZoneType.ZoneTypeNotDefined },
            bmp.Zones.Select(z => z.BmpZoneType));
        Assert.Equal(new[] { Rotation.Portrait, Rotation.Landscape, Rotation.Portrait, Rotation.Landscape },
            bmp.Zones.Select(z => z.Rotation));
        Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), bmp.LabelColor.ToArgb());
        Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), bmp.RibbonColor.ToArgb());
        Assert.Equal(30, bmp.SupplyRemainingPercentage);
        // 1 % left is reported as the 2 % floor.
        Assert.Equal(2, bmp.RibbonRemainingPercentage);
    }

    [Fact]
    public void Refresh_LengthByteNotMatchingBuffer_ThrowsAndKeepsNoRawBuffer()
    {
        var data = M6xxBuffer();
        data[1] = BufferLength - 1;
        var bmp = new BmpData();

        Assert.Throws<InvalidDataException>(() => bmp.Refresh(data));
        Assert.Null(bmp.RawBuffer);
    }

    [Theory]
    [InlineData((ushort)0, SensorType.Continuous, true, false, false)]
    [InlineData((ushort)1, SensorType.DieCutGapped, false, true, false)]
    [InlineData((ushort)2, SensorType.ContinuousNotched, true, false, true)]
    [InlineData((ushort)3, SensorType.DieCutNotched, false, true, true)]
    [InlineData((ushort)0xFF01, SensorType.DieCutGapped, false, true, false)]
    public void Refresh_DecodesSensorFromLowTwoBits(ushort sensorBits, SensorType expected, bool continuous, bool dieCut, bool notched)
    {
        var bmp = new BmpData();

        bmp.Refresh(M6xxBuffer(sensor: sensorBits));

        Assert.Equal(expected, bmp.SensorType);
        Assert.Equal(continuous, bmp.IsContinuous);
        Assert.Equal(dieCut, bmp.IsDieCut);
        Assert.Equal(notched, bmp.IsNotched);
    }

    [Theory]
    [InlineData("M6-12-423", 0, "M6-12-423", "M6-12")]
    [InlineData("M6-12", 0, "M6-12", "M6-12")]
    [InlineData("M612", 0, "M612", "M612")]
    [InlineData("M6-12-423", 1, "Y1234", "Y1234")]
    [InlineData("M6-12-423", 2, "M6-12-423", "M6-12")]
    public void PartNumberStrings_CustomSupplyByYNumber_OtherwiseWithoutMaterialSuffix(string partNumber, ushort custom, string expected, string expectedWithoutMaterial)
    {
        var bmp = new BmpData();

        bmp.Refresh(M6xxBuffer(partNumber, custom));

        Assert.Equal(expected, bmp.GetPartNumberString());
        Assert.Equal(expectedWithoutMaterial, bmp.GetPartNumberStringWithoutMaterial());
    }
}
