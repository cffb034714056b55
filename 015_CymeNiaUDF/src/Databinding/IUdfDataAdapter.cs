/*
 * Data source contract: list tables, fetch a table's data, report whether it has data; also
 * cloneable and serializable.
 */
using System;
using System.Collections.Generic;

namespace CymeNia.UDF.Databinding
{
    public interface IUdfDataAdapter : ICloneable, IUdfSerializable
    {
        Guid TypeId { get; }
        IEnumerable<DataSourceTableMetadata> GetTablesInformation( UdfDataScheme scheme);
        UdfDataTable GetDataTable( DataSourceTableMetadata tableInfo,  UdfDataScheme scheme);
        bool TableHasData( DataSourceTableMetadata tableInfo,  UdfDataScheme scheme);
    }

}
