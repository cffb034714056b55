/*
 * SQL dialect for field queries: SQL Server, Oracle, or other.
 */
using System.Xml.Serialization;

namespace CymeNia.UDF
{
    public enum FieldSQLQueryNotation
    {
        SqlServer,
        Oracle,
        Other
    }
}
