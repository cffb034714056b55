using System;

namespace CymeNia.UDF.DataValidation
{
   /// <summary>
   /// Represents a base serializable data validation property.
   /// </summary>
   public interface IDataValidationProperties : IValidationSerializable, ICloneable
   {
      /// <summary>
      /// Gets an unique identifier of this validation.
      /// </summary>
      Guid Id { get; }

      /// <summary>
      /// Gets a validation's entity identifier.
      /// </summary>
      Guid EntityId { get; }

      /// <summary>
      /// Gets a name of this validation.
      /// </summary>
      string Name { get; }

      /// <summary>
      /// Gets an identifier of this validation's type.
      /// </summary>
      Guid TypeId { get; }
   }

   /// <summary>
   /// Object that can be serialized and deserialized.
   /// </summary>
   public interface IValidationSerializable
   {

      /// <summary>
      /// Serializes this object to the stream using a <see cref="DataValidationSerializationContext"/>.
      /// </summary>
      /// <param name="writer">The writer to write to.</param>
      /// <param name="context">The validations's serialization context<see cref="DataValidationSerializationContext"/>.</param>
      void Serialize(UdfBinaryWriter writer, DataValidationSerializationContext context);

      /// <summary>
      /// Deserializes this object from the stream using a <see cref="DataValidationSerializationContext"/>.
      /// </summary>
      /// <param name="reader">The reader to read from.</param>
      /// <param name="context">The validations's serialization context<see cref="DataValidationSerializationContext"/>.</param>
      void Deserialize(UdfBinaryReader reader, DataValidationSerializationContext context);
   }
}
