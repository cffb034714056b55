/*
 * Stores a maximum character count for one entity and round-trips it through the base class
 * serializer. Serialize writes the common header, then WriteProperties appends the count as one
 * Int32, and Deserialize reads the values back in the same order.
 */
using System;

namespace CymeNia.UDF.DataValidation
{
   /// <summary>
   /// Maimum number of characters validation properties
   /// </summary>
   [Serializable]
   public class MaximumNumberOfCharactersValidationProperties : AbstractDataValidationProperties
   {
       
      public int MaximumNumberOfCharacters { get; private set; }

      public override Guid TypeId => DataValidationGuids.MaximumNumberOfCharactersValidation;

      /// <summary>
      /// Version 1 is written into the header unless the item was loaded with a higher version.
      /// </summary>
      protected override int CurrentSchemeVersion => 1;

      public MaximumNumberOfCharactersValidationProperties(EntityBase entity, int maximumNumberOfCharacters)
      {
         // The entity must not be null, since its ID is read here.
         EntityId = entity.ID;

         this.MaximumNumberOfCharacters = maximumNumberOfCharacters;
      }

      internal MaximumNumberOfCharactersValidationProperties()
      {
         
      }

      public override object Clone()
      {
         var clone = new MaximumNumberOfCharactersValidationProperties();
         CopyFields(clone);
         clone.MaximumNumberOfCharacters = MaximumNumberOfCharacters;
         return clone;
      }

      protected override void ReadProperties(UdfBinaryReader reader, DataValidationSerializationContext context)
      {
         MaximumNumberOfCharacters = reader.ReadInt32();
      }

      protected override void WriteProperties(UdfBinaryWriter writer, DataValidationSerializationContext context)
      {
         writer.Write(MaximumNumberOfCharacters);
      }
   }
}
