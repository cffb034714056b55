using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CymeNia.UDF.DataValidation
{
  /// <summary>
  /// Client data for storing data validations. All data validations are stored in on instance.
  /// Data <see cref="ApplicationData"/>.
  /// </summary>
  [Serializable]
  public class ValidationModuleData : ApplicationData
  {
     /// Current scheme version.
     public const int ModuleSchemeVersion = 1;

     /// <summary>
     /// Gets a list of registered active dataval validations.
     /// </summary>
     public IList<IDataValidationProperties> Validations { get; }

     /// <summary>
     /// ctor
     /// </summary>
     public ValidationModuleData() : base(DataValidationGuids.ModuleId)
     {
        Validations = new List<IDataValidationProperties>();
     }

     protected override void SaveToStream(Stream stream, UdfSerializationContext udfContext)
     {
        // Records are written with the current module version, whatever version they were read
        // with.
        var context = new DataValidationSerializationContext(ModuleSchemeVersion);

        using (var memoryStream = new MemoryStream())
        {
           using (var writer = new UdfBinaryWriter(memoryStream))
           {
              writer.Write(ModuleSchemeVersion); // write a scheme version
              // The count is written ahead of the records, so the list must not change while
              // saving.
              writer.Write(Validations.Count); // write a count of items

              foreach (var validation in Validations)
              {
                 // The type id goes outside the record, so a reader can pick a class before it
                 // parses the record bytes.
                 writer.Write(validation.TypeId); // write a validation type.

                 using (var validationMemoryStream = new MemoryStream())
                 {
                    using (var validationWriter = new UdfBinaryWriter(validationMemoryStream))
                    {
                       validation.Serialize(validationWriter, context); // write validation
                       // Each record is written as its own block, so the reader can hand it an
                       // isolated stream and overflow stays inside that record.
                       writer.Write(validationMemoryStream); // write all bytes
                    }
                 }
              }
              memoryStream.Seek(0, SeekOrigin.Begin);
              memoryStream.CopyTo(stream);
           }
        }
     }

     protected override void InitializeFromStream(Stream stream, UdfSerializationContext context)
     {
        using (var memoryStream = new MemoryStream())
        {
           using (var reader = new UdfBinaryReader(memoryStream))
           {
              // The whole input is buffered first, so the reads below do not depend on the source
              // stream.
              stream.CopyTo(memoryStream);
              memoryStream.Seek(0, SeekOrigin.Begin);

              int schemeVersion = reader.ReadInt32();
              var serializationContext = new DataValidationSerializationContext(schemeVersion);
              int count = reader.ReadInt32();

              // Items already in the list count toward the total, so a second load into the same
              // instance does not add duplicates.
              while (Validations.Count < count) // it's possible that two ApplicationData instances try to deserialize, so we take care of it
              {
                 Guid typeId = reader.ReadGuid();
                 IDataValidationProperties validation = DataValidationStoreFactory.Current.Create(typeId);

                 // The record's own stream lets ReadOverflow treat its end as the end of the
                 // record.
                 using (var subStream = reader.ReadMemoryStream())
                 {
                    subStream.Seek(0, SeekOrigin.Begin);

                    using (var validationReader = new UdfBinaryReader(subStream))
                    {
                       validation.Deserialize(validationReader, serializationContext);
                       Validations.Add(validation);
                    }
                 }
              }
           }
        }
     }
  }
}
