namespace CymeNia.UDF.DataValidation
{
   /// <summary>
   /// Context used for serialization
   /// </summary>
   public sealed class DataValidationSerializationContext
   {
      /// <summary>
      /// Gets a scheme version of the  serialized object.
      /// </summary>
      public int SchemaVersion { get; }

      public DataValidationSerializationContext(int schemaVersion)
      {
         // This holds the module-level scheme version and not the version of each record.
         SchemaVersion = schemaVersion;
      }
   }
}
