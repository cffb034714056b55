/*
 * Defines the JSON data contracts for file upload, directory browse and file delete requests and
 * responses, gathered in one JSONPICLFileObject whose members are each optional.
 * ExportDataFileTransfer frames the serialized object with the file-transfer GUID and a 4-byte
 * payload length. ConnectionClient.ParseHeader reads back that same 20-byte prefix and marks the
 * packet as a file upload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PE.MonitoringEngine;
using PE.MonitoringEngine.Protocol.PICL;

[System.Runtime.Serialization.DataContract]
public class JSONPICLFileObject : CymeNia.Common.Framework.JsonDataContractBase<JSONPICLFileObject>
{
  /// <summary>
  /// Members at their default value, null for the class-typed ones, are left out of the JSON.
  /// </summary>
  [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
  public FileUploadRequestStructure FileUploadRequest { get; set; }

  [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
  public FileUploadResponseStructure FileUploadResponse { get; set; }

  [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
  public DirectoryBrowseRequestStructure DirectoryBrowseRequest { get; set; }

  [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
  public DirectoryBrowseResponseStructure DirectoryBrowseResponse { get; set; }

  [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
  public FileDeleteRequestStructure FileDeleteRequest { get; set; }

  [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
  public FileDeleteResponseStructure FileDeleteResponse { get; set; }

  public byte[] Serialize()
  {
    return SerializeToJson(this);
  }

  // The extra  20 bytes is used for the GUID and the json objects size
  public byte[] ExportDataFileTransfer()
  {
    var serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(JSONPICLFileObject));
    using (var stm = new System.IO.MemoryStream())
    {
      // Starting the JSON at offset 20 reserves room for the prefix: MemoryStream zero-fills the
      // gap, and the gap is overwritten afterwards. The payload length comes from the position
      // after writing, so JSON ending at position 220 gives 200.
      stm.Position = 20;
      serializer.WriteObject(stm, this);
      var payloadLength = (int)stm.Position - 20;
      stm.Position = 0;
      // The GUID must be 16 bytes long for the 4-byte length to land at offsets 16 to 19, where
      // ParseHeader reads it; BitConverter writes the int in host byte order.
      stm.Write(PacketIdentiferGUID.JSONFileTransferGUID, 0, PacketIdentiferGUID.JSONFileTransferGUID.Length);
      var payloadSizeBuffer = BitConverter.GetBytes(payloadLength);
      stm.Write(payloadSizeBuffer, 0, payloadSizeBuffer.Length);
      stm.Flush();
      // ToArray returns the whole stream, prefix and JSON, whatever the current position.
      return stm.ToArray();
    }
  }
}

[System.Runtime.Serialization.DataContract]
public struct FileUploadRequestStructure
{
  /// <summary>
  /// Chaining to this() zero-fills the struct first, which older C# rules require before
  /// auto-property setters can be called in a struct constructor.
  /// </summary>
  public FileUploadRequestStructure(string fileName, bool lockFile)
    : this()
  {
    this.FileName = fileName;
    this.LockFile = lockFile;
  }

  [System.Runtime.Serialization.DataMember]
  public string FileName { get; set; }

  [System.Runtime.Serialization.DataMember]
  public bool LockFile { get; set; }
}

[System.Runtime.Serialization.DataContract]
public struct FileUploadResponseStructure
{
  public FileUploadResponseStructure(string fileName, uint fileSize, string hashType, bool lockFile, string serviceResult)
    : this()
  {
    this.FileName = fileName;
    this.FileSize = fileSize;
    this.HashType = hashType;
    this.LockFile = lockFile;
    this.ServiceResult = serviceResult;
  }

  [System.Runtime.Serialization.DataMember]
  public string FileName { get; set; }

  [System.Runtime.Serialization.DataMember]
  public uint FileSize { get; set; }

  [System.Runtime.Serialization.DataMember]
  public string HashType { get; set; }

  [System.Runtime.Serialization.DataMember]
  public bool LockFile { get; set; }

  [System.Runtime.Serialization.DataMember]
  public string ServiceResult { get; set; }
}

[System.Runtime.Serialization.DataContract]
public class DirectoryBrowseRequestStructure
{
  /// <summary>
  /// DataContractJsonSerializer does not run this constructor when reading, so a deserialized
  /// instance holds only the members found in the JSON.
  /// </summary>
  public DirectoryBrowseRequestStructure(string location)
  {
    this.Location = location;
  }

  [System.Runtime.Serialization.DataMember]
  public string Location { get; set; }
}

[System.Runtime.Serialization.DataContract]
public class DirectoryBrowseResponseStructure
{
  public DirectoryBrowseResponseStructure(string location, List<string> directoryFiles, string serviceResult)
  {
    this.Location = location;
    this.DirectoryFiles = directoryFiles;
    this.ServiceResult = serviceResult;
  }

  [System.Runtime.Serialization.DataMember]
  public string Location { get; set; }

  [System.Runtime.Serialization.DataMember]
  public List<string> DirectoryFiles { get; set; }

  [System.Runtime.Serialization.DataMember]
  public string ServiceResult { get; set; }
}

[System.Runtime.Serialization.DataContract]
public class FileDeleteRequestStructure
{
  public FileDeleteRequestStructure(string fileName)
  {
    this.FileName = fileName;
  }

  [System.Runtime.Serialization.DataMember]
  public string FileName { get; set; }
}

[System.Runtime.Serialization.DataContract]
public class FileDeleteResponseStructure
{
  public FileDeleteResponseStructure(string fileName, string serviceResult)
  {
    this.FileName = fileName;
    this.ServiceResult = serviceResult;
  }

  [System.Runtime.Serialization.DataMember]
  public string FileName { get; set; }

  [System.Runtime.Serialization.DataMember]
  public string ServiceResult { get; set; }
}
