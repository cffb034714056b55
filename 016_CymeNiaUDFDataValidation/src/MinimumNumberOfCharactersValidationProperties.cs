/*
 * Keeps a minimum character count tied to one entity. The count is the only type-specific value,
 * and it is stored as one Int32 after the common header that the base class writes.
 */
using System;

namespace CymeNia.UDF.DataValidation
{
   /// <summary>
   /// Minimum number of characters validation properties
   /// </summary>
   [Serializable]
   public class MinimumNumberOfCharactersValidationProperties : AbstractDataValidationProperties
   {
       
      public int MinimumNumberOfCharacters { get; private set; }

      public override Guid TypeId => DataValidationGuids.MinimumNumberOfCharactersValidation;

      protected override int CurrentSchemeVersion => 1;

      public MinimumNumberOfCharactersValidationProperties(EntityBase entity, int minmumNumberOfCharacters)
      {
            EntityId = entity.ID;
         MinimumNumberOfCharacters = minmumNumberOfCharacters;
      }

      internal MinimumNumberOfCharactersValidationProperties()
      {
         
      }

      public override object Clone()
      {
         var clone = new MinimumNumberOfCharactersValidationProperties();
         // CopyFields gives the clone a fresh Id and copies EntityId, Name and any overflow bytes;
         // the count is then set on the next line.
         CopyFields(clone);
         clone.MinimumNumberOfCharacters = MinimumNumberOfCharacters;
         return clone;
      }

      protected override void ReadProperties(UdfBinaryReader reader, DataValidationSerializationContext context)
      {
         // This must read exactly what WriteProperties writes, because any bytes left after it are
         // kept as overflow.
         MinimumNumberOfCharacters = reader.ReadInt32();
      }

      protected override void WriteProperties(UdfBinaryWriter writer, DataValidationSerializationContext context)
      {
         writer.Write(MinimumNumberOfCharacters);
      }
   }
}
