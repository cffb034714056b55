using System.CodeDom.Compiler;

namespace CloudFileProvider.UI.Mobile;

[GeneratedCode("Microsoft.Android.Resource.Designer", "8.0.0")]
public partial class Resource : _Microsoft.Android.Resource.Designer.Resource
{
}
