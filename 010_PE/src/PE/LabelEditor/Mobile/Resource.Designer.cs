#pragma warning disable 1591

namespace PE.LabelEditor.Mobile {
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Tools.BootstrapTasks", "17.0.0.0")]
	public class Resource : global::_Microsoft.Android.Resource.Designer.Resource {
		
		public Resource() {
		}
	}
}
#pragma warning restore 1591
