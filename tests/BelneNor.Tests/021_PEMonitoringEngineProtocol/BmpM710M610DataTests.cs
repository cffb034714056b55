using System.IO;
using System.Text;
using PE.MonitoringEngine.Protocol.BMP;
using Xunit;

namespace BelneNor.Tests.MonitoringEngineProtocol;

public class BmpM710M610DataTests
{
    /// <summary>
    /// An M710/M610 status buffer: zero-terminated part numbers, then as many zones as the zone
    /// count says, each stored whole, then supply levels, battery and error bits.
    /// </summary>
    private static byte[] M710Buffer(byte battery = 0x80 | 57, int errors = 0)
    {
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        writer.Write(new byte[] { 0, 0 }); // status and length, not read
        writer.Write((byte)9);             // machine type
        writer.Write((byte)3);             // structure version
        writer.Write(new byte[] { 1, 2 }); // cell versions
        writer.Write(Encoding.ASCII.GetBytes("M7-C-1000\0R7-200\0"));
        writer.Write(1234);
        writer.Write(5678);
        writer.Write((ushort)1);           // custom
        writer.Write((ushort)0);           // not pre-printed
        writer.Write((ushort)1);           // die cut, gapped
        for (ushort i = 0; i < 15; i++)    // temperature .. y offset
        {
            writer.Write((ushort)(100 + i));
        }
        writer.Write((ushort)2);           // zone count
        foreach (var (shape, type, rotation) in new (byte, byte, byte)[] { (0, 0, 1), (1, 2, 2) })
        {
            writer.Write((ushort)50);
            writer.Write((ushort)60);
            writer.Write((ushort)5);
            writer.Write((ushort)6);
            writer.Write(new[] { shape, type, rotation });
        }
        writer.Write(new byte[] { 255, 255, 255 }); // label colour
        writer.Write(new byte[] { 0, 0, 0 });       // ribbon colour
        writer.Write(new byte[16]);                 // lengths, not read
        writer.Write((byte)40);                     // supply remaining %
        writer.Write((byte)1);                      // ribbon remaining %
        writer.Write(battery);
        writer.Write(errors);
        return stream.ToArray();
    }

    [Fact]
    public void Refresh_DecodesM710StatusBuffer()
    {
        var errors = (int)(BmpM710M610Data.ErrorStatuses.HeadOpen | BmpM710M610Data.ErrorStatuses.OutOfRibbon);
        var data = M710Buffer(errors: errors);
        var bmp = new BmpM710M610Data();

        bmp.Refresh(data);

        Assert.Same(data, bmp.RawBuffer);
        Assert.Equal(9, bmp.MachineType);
        Assert.Equal(3, bmp.StructureVersion);
        Assert.Equal("M7-C-1000", bmp.PartNumber);
        Assert.Equal("R7-200", bmp.RibbonPartNumber);
        Assert.Equal("Y1234", bmp.GetPartNumberString());
        Assert.Equal(SensorType.DieCutGapped, bmp.SensorType);
        Assert.Equal(114, bmp.YOffset);
        Assert.Equal(2, bmp.Zones.Count);
        Assert.Equal(new[] { ZoneShape.Rectangle, ZoneShape.Elliptical }, bmp.Zones.Select(z => z.ZoneShape));
        Assert.Equal(new[] { BMPZoneType.Printable, BMPZoneType.Cutout }, bmp.Zones.Select(z => z.BmpZoneType));
        Assert.Equal(new[] { Rotation.Landscape, Rotation.Portrait }, bmp.Zones.Select(z => z.Rotation));
        // Percentages come as read, without the 2 % floor of the M6xx buffer.
        Assert.Equal(40, bmp.SupplyRemainingPercentage);
        Assert.Equal(1, bmp.RibbonRemainingPercentage);
        Assert.Equal(57, bmp.BatteryChargePercent);
        Assert.True(bmp.IsCharging);
        Assert.Equal(errors, bmp.PrinterErrorStatus);
    }

    [Fact]
    public void Refresh_BufferShorterThan80Bytes_KeepsEarlierValues()
    {
        var bmp = new BmpM710M610Data();
        bmp.Refresh(M710Buffer());

        bmp.Refresh(new byte[79]);

        Assert.Equal("M7-C-1000", bmp.PartNumber);
        Assert.Equal(2, bmp.Zones.Count);
    }

    [Fact]
    public void Refresh_TruncatedBuffer_KeepsWhatWasReadWithoutThrowing()
    {
        var data = M710Buffer().Take(90).ToArray();
        var bmp = new BmpM710M610Data();

        bmp.Refresh(data);

        Assert.Same(data, bmp.RawBuffer);
        Assert.Equal("M7-C-1000", bmp.PartNumber);
        Assert.Equal(0, bmp.BatteryChargePercent);
        Assert.False(bmp.IsCharging);
    }
}
