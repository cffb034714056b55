namespace CymeNia.UDF.Obsolete.DataStore
{
    /// <summary>
    /// Supplied by the host to read the 110 block label information store of older files.
    /// </summary>
    public interface ISubWizardStoreFactory
    {
        StoreBase Create();
    }
}
