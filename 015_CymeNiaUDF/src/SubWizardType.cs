/*
 * Any use draws an obsolete warning; the values remain for reading older design files.
 */
using System;

namespace CymeNia.UDF
{
    [Obsolete("Class obsolete - do not use. Class is saved for the deserialization of older design files.")]
    public enum SubWizardType
    {
        None,
        LM110Block,
        Datacomm,
        Fusebox
    }
}
