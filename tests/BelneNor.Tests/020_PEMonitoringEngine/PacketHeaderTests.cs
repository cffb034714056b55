using System.Net;
using System.Net.Sockets;
using PE.MonitoringEngine;
using PE.MonitoringEngine.Droid;
using Xunit;

namespace BelneNor.Tests.MonitoringEngine;

/// <summary>
/// How a connection reads the size of the packet that follows a header: PICL packets carry a 16-byte marker
/// and a 4-byte payload size, BPS (BMP) replies a total length in their second byte.
/// </summary>
public class PacketHeaderTests
{
    static byte[] PiclHeader(byte[] guid, int size) => guid.Concat(BitConverter.GetBytes(size)).ToArray();

    [Theory]
    [InlineData(160, 160)]
    [InlineData(159, -1)]
    public void A_json_packet_header_gives_its_payload_size_and_refuses_one_under_160(int size, int expected)
    {
        var client = new DroidTcpConnectionClient(new TcpConnectionContext("127.0.0.1"), isPiclEnabled: true);
        client.IsFileUploadPacket = true;

        if (expected < 0)
        {
            var refused = Assert.Throws<Exception>(() => client.ParseHeader(PiclHeader(PacketIdentiferGUID.JSONIdentifierGUID, size)));
            Assert.Equal("Packet too small", refused.Message);
        }
        else
        {
            Assert.Equal(expected, client.ParseHeader(PiclHeader(PacketIdentiferGUID.JSONIdentifierGUID, size)));
            Assert.False(client.IsFileUploadPacket);
        }
    }

    [Fact]
    public void A_file_transfer_header_has_no_minimum_and_marks_the_upload()
    {
        var client = new DroidTcpConnectionClient(new TcpConnectionContext("127.0.0.1"), isPiclEnabled: true);

        Assert.Equal(12, client.ParseHeader(PiclHeader(PacketIdentiferGUID.JSONFileTransferGUID, 12)));
        Assert.True(client.IsFileUploadPacket);
        Assert.Throws<Exception>(() => client.ParseHeader(PiclHeader(new byte[16], 500)));
    }

    [Fact]
    public async Task A_json_packet_whose_header_comes_in_two_pieces_is_read_whole()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var packet = PiclHeader(PacketIdentiferGUID.JSONIdentifierGUID, 160).Concat(Enumerable.Repeat((byte)'x', 160)).ToArray();
        var printer = Task.Run(async () =>
        {
            using var peer = await listener.AcceptTcpClientAsync();
            var stream = peer.GetStream();
            stream.Write(packet, 0, 8);
            await Task.Delay(300);
            stream.Write(packet, 8, packet.Length - 8);
            stream.Read(new byte[1], 0, 1);
        });
        var client = new DroidTcpConnectionClient(new TcpConnectionContext("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port), isPiclEnabled: true);
        try
        {
            client.Connect();
            Assert.Equal(packet, client.Read());
        }
        finally
        {
            client.Disconnect();
            listener.Stop();
        }
        await printer;
    }

    [Theory]
    [InlineData(new byte[] { 0x00, 152, 1, 0, 0, 0, 1 }, 145)]
    [InlineData(new byte[] { 0xFF, 0x1B, 0x1C, 0x2A, 0x2B, 0xFF, 0x01 }, 0)]
    public void A_bps_header_gives_the_bytes_after_its_seven_and_an_error_header_none(byte[] header, int expected)
    {
        var client = new DroidTcpConnectionClient(new TcpConnectionContext("127.0.0.1"), isPiclEnabled: false);

        Assert.Equal(7, client.HeaderLength);
        Assert.Equal(expected, client.ParseHeader(header));
    }
}
