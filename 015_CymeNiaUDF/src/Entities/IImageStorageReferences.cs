/*
 * Lets an object report the hash strings of images it refers to.
 */
using System.Collections.Generic;

namespace CymeNia.UDF.Entities
{
    public interface IImageStorageReferences
    {
        IEnumerable<string> GetHashes();
    }
}
