/*
 * Wraps a serialized Message in a 20-byte header and checks that stripping the header reads it
 * back, while the unstripped packet yields null.
 */
using System.Runtime.Serialization;
using CymeNia.Common.Framework;
using Xunit;

namespace BelneNor.Tests.Lib;

public class JsonDataContractBaseTests
{
    [DataContract]
    public class Message : JsonDataContractBase<Message>
    {
        [DataMember(EmitDefaultValue = false)]
        public string Name { get; set; }
    }

    [Fact]
    public void DeserializeFromJson_StripHeaderSkipsIdentifierAndLength_UnreadableBytesGiveNull()
    {
        var json = Message.SerializeToJson(new Message { Name = "Ribbon" });
        var packet = new byte[20 + json.Length];
        packet[0] = 0xB3;
        // The JSON length fills the four bytes at offset 16, right before the body at 20.
        BitConverter.GetBytes(json.Length).CopyTo(packet, 16);
        json.CopyTo(packet, 20);

        Assert.Equal("Ribbon", Message.DeserializeFromJson(packet, true).Name);
        Assert.Null(Message.DeserializeFromJson(packet));
    }
}
