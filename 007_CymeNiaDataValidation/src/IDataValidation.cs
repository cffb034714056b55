namespace CymeNia.DataValidation
{
    using CymeNia.UDF;
    using CymeNia.UDF.DataValidation;
    using System.Collections.Generic;

    /// <summary>
    /// A single rule bound to the entity it checks.
    /// </summary>
    public interface IDataValidation
    {
        EntityBase EntityForValidation { get; }

        IDataValidationProperties? UDFDataValidation { get; }

        /// <summary>
        /// Returns if the current state of the entity is valid based on the current validation parameters.
        /// </summary>
        /// <param name="errors">A list of errors that describe why the state is invalid.</param>
        bool IsValid(out IList<ValidationErrorType> errors);
    }
}
