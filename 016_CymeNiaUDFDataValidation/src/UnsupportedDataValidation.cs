/*
 * Placeholder that the store factory returns for unknown type Guids. It reads only the common
 * header, and the base class keeps all remaining bytes as overflow and writes them back unchanged.
 */
using System;

namespace CymeNia.UDF.DataValidation
{
    /// <summary>
   /// Validation pattern that we don't have.
   /// </summary>
   [Serializable]
   public sealed class UnsupportedDataValidation : AbstractDataValidationProperties
   {
      public override Guid TypeId { get; }

      /// <summary>
      /// ctor
      /// </summary>
      /// <param name="typeId">The unsupported type identifier.</param>
      public UnsupportedDataValidation(Guid typeId)
      {
         TypeId = typeId;
      }

      public override object Clone()
      {
         var clone = new UnsupportedDataValidation(TypeId);
         CopyFields(clone);
         return clone;
      }

      /// <summary>
      /// Echoing the loaded version writes the header back with the version it was read with, so 3
      /// stays 3.
      /// </summary>
      protected override int CurrentSchemeVersion => DeserializedSchemeVersion;

      protected override void ReadProperties(UdfBinaryReader reader, DataValidationSerializationContext context) { }
      protected override void WriteProperties(UdfBinaryWriter writer, DataValidationSerializationContext context) { }
   }
}
