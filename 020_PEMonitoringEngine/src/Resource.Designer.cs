namespace PE.MonitoringEngine
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute ("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public class Resource : _Microsoft.Android.Resource.Designer.Resource
	{
	}
}
