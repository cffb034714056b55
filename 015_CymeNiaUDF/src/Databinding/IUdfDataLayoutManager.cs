/*
 * Applies a data scheme to a design for given label numbers, returning deleted entities; also
 * takes a default entity prototype.
 */
using CymeNia.UDF;
using CymeNia.UDF.Databinding;
using System;
using System.Collections.Generic;


namespace CymeNia.UDF.Databinding
{
    public interface IUdfDataLayoutManager
    {
        IEnumerable<DeletedEntity> Apply(UdfDataScheme udfDataScheme, Design design, int[] affectedLabelNumbers);
        void SetDefaultEntityProtoType(EntityBase entityBase);
        Guid Id { get; }
    }
}
