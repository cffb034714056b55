/*
 * Thrown when MultiSchemeAdapter fails to refresh a child scheme; keeps that adapter alongside the
 * inner exception.
 */
using System;

namespace CymeNia.UDF.Databinding.CombinedFields
{
    [Serializable]
    public class MultiSchemeAdapterException : Exception
    {
        public MultiSchemeAdapterException(string message, IUdfDataAdapter adapter, Exception innerException)
            : base(message, innerException)
        {
            Adapter = adapter;
        }



        public IUdfDataAdapter Adapter { get; private set; }
    }
}
