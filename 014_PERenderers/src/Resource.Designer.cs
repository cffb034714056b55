#pragma warning disable 1591

namespace PE.Renderers {
	
	/// <summary>
	///  Resource 설계자 생성 클래스입니다.
	/// </summary>
	public partial class Resource : global::_Microsoft.Android.Resource.Designer.Resource {
	}
}
#pragma warning restore 1591
