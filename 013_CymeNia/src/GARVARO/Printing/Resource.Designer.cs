namespace GARVARO.Printing;

/// <summary>
/// Helper class to access the resource designer
/// </summary>
public class Resource : _Microsoft.Android.Resource.Designer.Resource
{
}
