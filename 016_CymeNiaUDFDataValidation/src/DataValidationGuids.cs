/*
 * Holds the fixed Guids that identify the validation module and each validation type. These Guids
 * are written into saved data, so changing one makes stored items of that type load as
 * UnsupportedDataValidation.
 */
using System;

namespace CymeNia.UDF.DataValidation
{
    /// <summary>
    /// Data validation module identifiers
    /// </summary>
    public class DataValidationGuids
    {
        /// <summary>
        /// Also used as the DataId of the module's application data factory.
        /// </summary>
        public static readonly Guid ModuleId = Guid.Parse("{5D3564A4-B9E5-4B0A-AA51-0B6780F1546F}");

        public static readonly Guid ValidInputTypeValidation = Guid.Parse("{3A756141-1283-4ECF-85DF-19824E781805}");
        public static readonly Guid MinimumNumberOfCharactersValidation = Guid.Parse("{3DB5DB0E-EF2B-46D5-A674-B4659966803B}");
        public static readonly Guid MaximumNumberOfCharactersValidation = Guid.Parse("{FD43720C-3B72-4E31-AC02-029FCA2B14CA}");
        public static readonly Guid MaskValidation = Guid.Parse("{914F27FF-8CF1-4FA4-BBFD-83AC237B8306}");


    }
}
