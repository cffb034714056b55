using System;
using System.Linq;

namespace CymeNia.UDF.DataValidation
{
    /// <summary>
    ///     Base class for serializable data validation properties.
    /// </summary>
  [Serializable]
  public abstract class AbstractDataValidationProperties : IDataValidationProperties
  {
     /// <summary>
      ///     The overflow data.
      /// </summary>
      private byte[] _overflow;

      #region Properties

      /// <summary>
      ///     Type identifier
      ///     <example>
      ///         Example how to define serialisable localizable property description inside CymeNia:
      ///         <code>
      ///             static Guid _myObjectDescriptionGuid = Guid.Parse("{40BD5C85-BB67-48DC-AA14-760E6BE387E3}");
      ///             public override Guid TypeId
      ///             {
      ///             	get { return _myObjectDescriptionGuid; }
      ///             }
      ///         </code>
      ///         This property must be overriden in any class which implements this property to identify its identity in 
      ///         localization, serialization and applicatin settings.
      ///     </example>
      /// </summary>
      public abstract Guid TypeId { get; }

      /// <summary>
      ///     Gets a copy of the data cut by a schema change.
      /// </summary>
      public byte[] Overflow => _overflow?.ToArray();

      /// <summary>
      ///     Gets or sets an unique identifier of this validation.
      /// </summary>
      public Guid Id { get; set; }

      /// <summary>
      ///     Gets or sets a name of this validation.
      /// </summary>
      public string Name { get; set; }

      /// <summary>
      ///     Gets a validation's entity identifier.
      /// </summary>
      public Guid EntityId { get; internal set; }

      #endregion

      #region Abstract methods

      /// <summary>
      ///     This type's scheme version. It is used for backward compatibility support.
      /// </summary>
      protected abstract int CurrentSchemeVersion { get; }

      /// <summary>
      ///     Deserializes a type's speccific values from a stream.
      /// </summary>
      /// <param name="reader">The reader to read values from.</param>
      /// <param name="context">The serialization context.</param>
      protected abstract void ReadProperties(UdfBinaryReader reader, DataValidationSerializationContext context);

      /// <summary>
      ///     Serializes a type's speccific values to a stream.
      /// </summary>
      /// <param name="writer">The writer to write to.</param>
      /// <param name="context">The serialization context.</param>
      protected abstract void WriteProperties(UdfBinaryWriter writer, DataValidationSerializationContext context);

      /// <summary>
      /// Clones this instance of validation pattern
      /// </summary>
      /// <returns></returns>
      public abstract object Clone();

      #endregion

      #region Constructors

      /// <summary>
      /// ctor
      /// </summary>
      public AbstractDataValidationProperties()
      {
         // Every new instance gets a fresh identifier, so the constructors used by the factory
         // also start with one that Deserialize then overwrites.
         Id = Guid.NewGuid();
         Name = string.Empty;
      }

      #endregion

      #region Methods

      /// <summary>
      /// Serializes validation into a stream.
      /// </summary>
      /// <param name="writer">The writer to write to.</param>
      /// <param name="context">The serialization context.</param>
      public void Serialize(UdfBinaryWriter writer, DataValidationSerializationContext context)
      {
         // write version for compatibility support
          int version = CurrentSchemeVersion < DeserializedSchemeVersion ? DeserializedSchemeVersion : CurrentSchemeVersion;
         // Writing the higher of the current and deserialized versions keeps a record read from a
         // newer scheme labelled as that newer scheme, so it matches the overflow bytes written
         // after it.
         writer.Write(version);

         // serialize common fields
         writer.Write(Id);
         // Field order here must match Deserialize exactly: version, Id, Name, EntityId, type
         // fields, then overflow.
         writer.Write(Name);
         writer.Write(EntityId);

         // Type-specific fields come after the common ones, so a subclass that adds fields in a
         // later version only appends to the end of the record.
         WriteProperties(writer, context);

         // Overflow goes last because it holds the bytes that followed the known fields when the
         // record was read.
         WriteOverflow(writer);
      }

      /// <summary>
      /// Deserializes validation from a stream.
      /// </summary>
      /// <param name="reader">The reader to read values from.</param>
      /// <param name="context">The serialization context.</param>
      public void Deserialize(UdfBinaryReader reader, DataValidationSerializationContext context)
      {
         // The version is stored so that subclasses and Serialize can see which scheme produced
         // this record.
         DeserializedSchemeVersion = reader.ReadInt32();
         Id = reader.ReadGuid();
         Name = reader.ReadString();
         EntityId = reader.ReadGuid();

         ReadProperties(reader, context);

         // Must run after ReadProperties, since everything left in the stream is then taken as
         // overflow.
         ReadOverflow(reader);
      }

      /// <summary>
      /// Sets entity identifier.
      /// </summary>
      /// <param name="id">The identifier.</param>
      public void SetEntityId(Guid id)
      {
         // Setting an equal value is skipped, so assigning the same entity again changes nothing.
         if (EntityId == id)
            return;

         EntityId = id;
      }

      /// <summary>
      /// Reads data cutted by schema change.
      /// </summary>
      /// <param name="reader">The reader to read data from.</param>
      private void ReadOverflow(System.IO.BinaryReader reader)
      {
         // The reader is expected to sit on a stream holding exactly one record, because
         // everything up to the end of that stream is kept.
         long rest = reader.BaseStream.Length - reader.BaseStream.Position;
         if (rest == 0)
         {
            // An empty remainder is stored as null, not as a zero-length array, so WriteOverflow
            // then writes nothing.
            _overflow = null;
         }
         else
         {
            _overflow = new byte[rest];
            // A single Read may return fewer bytes than asked for, and the count it returns is not
            // checked here.
            reader.Read(_overflow, 0, _overflow.Length);
         }
      }

      /// <summary>
      /// Writes the overflow data to a stream.
      /// </summary>
      /// <param name="writer">The writer to write overflow data to.</param>
      private void WriteOverflow(System.IO.BinaryWriter writer)
      {
         if (_overflow == null)
            return;

         // The bytes are written raw, with no length prefix, so they can only be found again as
         // the tail of the record.
         writer.Write(_overflow);
      }

      /// <summary>
      /// Gets a deserialized scheme version.
      /// </summary>
      protected int DeserializedSchemeVersion { get; private set; }

      /// <summary>
      /// Copies the fields to a target property.
      /// </summary>
      /// <param name="abs">The target property.</param>
      protected void CopyFields(AbstractDataValidationProperties abs)
      {
         // Overflow returns a new copy on every access, so this block makes several copies of the
         // array.
         if (Overflow != null)
         {
            abs._overflow = new byte[Overflow.Length];
            Buffer.BlockCopy(Overflow, 0, abs._overflow, 0, Overflow.Length);
         }

         // A clone gets a new Id, so the copy and the original can exist side by side; the entity
         // and name are shared.
         abs.Id = Guid.NewGuid();
         abs.EntityId = EntityId;
         abs.Name = Name;
      }

      #endregion
   }
}
