using System;
using System.Collections.Generic;

namespace CymeNia.UDF.DataValidation
{
   /// <summary>
   /// Factory creating instances of <see cref="IDataValidationProperties" />.
   /// </summary>
   internal class DataValidationStoreFactory
   {
      /// <summary>
      /// The lazy instance is created without locking, so two first calls on different threads can
      /// each build a factory.
      /// </summary>
      private static DataValidationStoreFactory _current;

      /// <summary>
      /// Gets a list of registered validations.
      /// </summary>
      private IDictionary<Guid, Func<IDataValidationProperties>> RegisteredTypes { get; }

      /// <summary>
      /// Gets a current factory.
      /// </summary>
      internal static DataValidationStoreFactory Current => _current ?? (_current = new DataValidationStoreFactory());

      /// <summary>
      /// ctor
      /// </summary>
      internal DataValidationStoreFactory() 
      {
         // Built-in types are registered by TypeId; the keys must match the TypeId each class
         // returns, or records of that type load as unsupported.
         RegisteredTypes = new Dictionary<Guid, Func<IDataValidationProperties>>
         {
            {
               DataValidationGuids.MaximumNumberOfCharactersValidation,
               () => new MaximumNumberOfCharactersValidationProperties()
            },
            {
               DataValidationGuids.MinimumNumberOfCharactersValidation,
               () => new MinimumNumberOfCharactersValidationProperties()
            },
            {
               DataValidationGuids.ValidInputTypeValidation,
               () => new ValidInputCharactersValidationProperties()
            },
            {
               DataValidationGuids.MaskValidation,
                  () => new ValueMaskValidationProperties()
            }
         };
      }

      /// <summary>
      /// Sets a factory method for <see cref="IDataValidationProperties" />
      /// </summary>
      /// <param name="typeId">The validation type identifier.</param>
      /// <param name="factory">The instance creation delegate.</param>
      internal void SetFactoryDelegate(Guid typeId, Func<IDataValidationProperties> factory)
      {
         // Passing a null delegate removes the registration, so later records of that type load as
         // UnsupportedDataValidation.
         if (factory == null)
         {
            if (RegisteredTypes.ContainsKey(typeId))
               RegisteredTypes.Remove(typeId);
         }
         else RegisteredTypes[typeId] = factory;
      }

      /// <summary>
      /// Creates an instance of <see cref="IDataValidationProperties" />.
      /// </summary>
      /// <param name="typeId">The validation type identifier.</param>
      internal IDataValidationProperties Create(Guid typeId)
      {
         if (!RegisteredTypes.TryGetValue(typeId, out Func<IDataValidationProperties> factory))
         {
            // Unknown type ids still produce an object, so records from newer modules load, keep
            // their bytes as overflow and can be written back.
            return new UnsupportedDataValidation(typeId);
         }

         return factory();
      }
   }
}
