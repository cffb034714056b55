/*
 * Maps the validation module Guid to a factory that creates an empty ValidationModuleData for it.
 */
using System;

namespace CymeNia.UDF.DataValidation
{
    public class DataValidationApplicationDataFactory : ApplicationDataFactory
    {
        public override Guid DataId => DataValidationGuids.ModuleId;

        public override ApplicationData Create()
        {
            return new ValidationModuleData();
        }
    }
}
