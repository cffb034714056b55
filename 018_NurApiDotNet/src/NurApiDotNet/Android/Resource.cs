namespace NurApiDotNet.Android
{
    public partial class Resource
    {
    }
}
