/*
 * Holds a fixed 16-byte identifier and CompactPropertyGetResponse, an ID, value and status string
 * triple. BlePiclState.AddOrUpdatePiclValues reads these, looking up the ID and checking the
 * status before it parses the value.
 */
using System.Security.Cryptography;
using System.Runtime.Serialization;

using System.Numerics;

namespace PE.Ble {
  public struct CompactPacketIdentiferGUID {
    // JSON data type: 0x96C2F74A1D214232_8678_20EFE97BC2D3
    public static readonly byte[] JSONIdentifierGUID = {0x96, 0xC2, 0xF7, 0x4A, 0x1D, 0x21, 0x42, 0x32, 0x86, 0x78, 0x20, 0xEF, 0xE9, 0x7B, 0xC2, 0xD3 };
  }


  [DataContract]
  public class CompactPropertyGetResponse {
    public CompactPropertyGetResponse(string id, string value, string status) {
      this.ID = id;
      this.Value = value;
      this.Status = status;
    }

    [DataMember]
    public string ID {
      get;
      set;
    }

    [DataMember]
    public string Value {
      get;
      set;
    }

    [DataMember]
    public string Status {
      get;
      set;
    }
  }
}
