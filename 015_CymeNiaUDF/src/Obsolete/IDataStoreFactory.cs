namespace CymeNia.UDF.Obsolete.DataStore
{
    /// <summary>
    /// Supplied by the host to read the data store of files from before data schemes; the store it
    /// makes is handed to UdfSerializer.DataStoreLegacyConverter after it is built.
    /// </summary>
    public interface IDataStoreFactory
    {
        StoreBase Create();
    }
}
