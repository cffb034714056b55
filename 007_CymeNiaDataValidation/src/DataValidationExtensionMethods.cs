namespace CymeNia.DataValidation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CymeNia.UDF;

    /// <summary>
    /// Looks up the validation rules a label design stores for a given entity.
    /// </summary>
    public static class DataValidationExtensionMethods
    {
        /// <summary>
        /// Returns all of the validations if there are any that are towards this entity.
        /// </summary>
        /// <param name="entity">The entity that will be validated against.</param>
        /// <returns>An IEnumerable of IDataValidation validation objects.</returns>
        public static IEnumerable<IDataValidation> GetValidationsForEntity(this EntityBase entity)
        {
            // A null entity is rejected with ArgumentException, not ArgumentNullException.
            if (entity is null)
            {
                throw new ArgumentException($"{nameof(entity)} must not be null");
            }

            var validationList = new List<IDataValidation>();

            // An entity with no region or no owning design has no rules, so an empty list is
            // returned rather than an error.
            var design = entity.ParentRegion?.OwnerDesign;
            if (design is not null)
            {
                // Rules live in the design's AppData under the validation module id; a design
                // without that entry yields an empty list.
                var hasValidationData = design.AppData.TryGetValue(CymeNia.UDF.DataValidation.DataValidationGuids.ModuleId, out var validationData);

                if (hasValidationData)
                {
                    return entity.GetValidationsForEntity((CymeNia.UDF.DataValidation.ValidationModuleData)validationData);
                }
            }

            return validationList;
        }

        /// <summary>
        /// Returns all of the validations if there are any that are towards this entity.
        /// </summary>
        /// <param name="entity">The entity that will be validated against.</param>
        /// <param name="validationModuleData">The validation module data that contains all of the validation information.</param>
        /// <returns>An IEnumerable of IDataValidation validation objects.</returns>
        public static IEnumerable<IDataValidation> GetValidationsForEntity(this EntityBase entity, CymeNia.UDF.DataValidation.ValidationModuleData validationModuleData)
        {
            if (entity is null || validationModuleData is null)
            {
                throw new ArgumentException($"{nameof(entity)} and {nameof(validationModuleData)} data must not be null");
            }

            var validationList = new List<IDataValidation>();

            // A rule applies when it targets either the entity's own ID or its TemplateObjectId,
            // so rules on a template object reach each entity made from it.
            var validations = from v in validationModuleData.Validations
                where v.EntityId == entity.ID || v.EntityId == entity.TemplateObjectId
                select v;

            foreach (var val in validations)
            {
                // Rule types the factory does not recognise, or whose entity is not found in the
                // design, come back as null and are dropped.
                var validation = DataValidationValidateFactory.GetDataValidation(val, entity.ParentRegion.OwnerDesign);

                if (validation is not null)
                {
                    validationList.Add(validation);
                }
            }

            return validationList;
        }
    }
}
