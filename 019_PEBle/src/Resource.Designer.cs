namespace PE.Ble
{
    /// <summary>
    /// Android Resource Class
    /// </summary>
    public class Resource : global::_Microsoft.Android.Resource.Designer.Resource { }
}
