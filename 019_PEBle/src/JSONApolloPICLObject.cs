/*
 * Serializes a JSON property object to bytes and frames JSON as a PICL packet: the compact JSON
 * identifier GUID at offset 0, the byte count as a BitConverter Int32 at offset 16, then the UTF-8
 * JSON from offset 20.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PE.Ble
{
    public class JSONApolloPICLObject : CymeNia.Common.Framework.JsonDataContractBase<JSONApolloPICLObject>
    {
        [DataMember(EmitDefaultValue = false)]
        public bool GetAllProperties { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public List<CompactPropertyGetResponse> PropertyGetResponses { get; set; }

        public byte[] Serialize()
        {
            return SerializeToJson(this);
        }

        static byte[] BuildJsonPiclPacket(byte[] jsonAsBytes)
        {
            // Example: the two-byte JSON {} gives a 22-byte packet with length 2 stored at offsets
            // 16 to 19.
            var piclPacket = new byte[jsonAsBytes.Length + 20];
            var jsonBytesLength = System.BitConverter.GetBytes(System.Convert.ToInt32(jsonAsBytes.Length));
            System.Buffer.BlockCopy(CompactPacketIdentiferGUID.JSONIdentifierGUID, 0, piclPacket, 0,
                CompactPacketIdentiferGUID.JSONIdentifierGUID.Length);
            System.Buffer.BlockCopy(jsonBytesLength, 0, piclPacket, 16, 4);
            System.Buffer.BlockCopy(jsonAsBytes, 0, piclPacket, 20, jsonAsBytes.Length);
            return piclPacket;
        }

        public static byte[] BuildJsonPiclPacket(string json)
        {
            var jsonAsBytes = System.Text.Encoding.UTF8.GetBytes(json);
            return BuildJsonPiclPacket(jsonAsBytes);
        }


        public static JSONApolloPICLObject UnpackJsonPiclPacket(byte[] json)
        {
            // The bytes go straight to the deserializer without any header being skipped, so a
            // framed packet must have its 20 header bytes removed first.
            return DeserializeFromJson(json, true);
        }
    }
}
