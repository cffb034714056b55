/*
 * Turns stored validation properties into a runnable IDataValidation. The design overload first
 * finds the entity the properties point at, and the entity overload picks the validator class from
 * the properties' runtime type. A null result means either no matching entity was found or the
 * properties type is not recognised.
 */
namespace CymeNia.DataValidation
{
    using System.Linq;
    using CymeNia.UDF;
    using CymeNia.UDF.DataValidation;

    public static class DataValidationValidateFactory
    {
        public static IDataValidation GetDataValidation(IDataValidationProperties dataValidation, Design design)
        {
            // Regions are scanned in order and the first match wins. Within a region only
            // non-container label entities are checked, and an entity matches on either its ID or
            // its TemplateObjectId.
            var entity = design.Regions.Select(r => r.LabelEntities.GetNonContainerEntities().FirstOrDefault(e => e.ID == dataValidation.EntityId || e.TemplateObjectId == dataValidation.EntityId)).FirstOrDefault(e => e is not null);

            return entity is null ? null : GetDataValidation(dataValidation, entity);
        }

        public static IDataValidation GetDataValidation(IDataValidationProperties dataValidation, EntityBase entity)
        {
            IDataValidation newDataValidation = null;

            // The type checks run in this order, and the first one that matches decides the class;
            // any other properties type leaves the result null.
            if (dataValidation is MaximumNumberOfCharactersValidationProperties)
            {
                newDataValidation = new MaximumNumberOfCharactersValidation((MaximumNumberOfCharactersValidationProperties)dataValidation, entity);
            }
            else if (dataValidation is MinimumNumberOfCharactersValidationProperties)
            {
                newDataValidation = new MinimumNumberOfCharactersValidation((MinimumNumberOfCharactersValidationProperties)dataValidation, entity);
            }
            else if (dataValidation is ValueMaskValidationProperties)
            {
                newDataValidation = new ValueMaskValidation((ValueMaskValidationProperties)dataValidation, entity);
            }
            else if (dataValidation is ValidInputCharactersValidationProperties)
            {
                newDataValidation = new ValidInputCharactersValidation((ValidInputCharactersValidationProperties)dataValidation, entity);
            }

            return newDataValidation;
        }
    }
}
