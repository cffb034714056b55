/*
 * Android application entry point: the runtime builds it through the JNI handle constructor, and
 * it hands MAUI app creation to MauiProgram.
 */
using Android.App;
using Android.Runtime;

namespace BelneNor.Full
{
    [Application]
    public class MainApplication : MauiApplication
    {
		public MainApplication(IntPtr handle, JniHandleOwnership ownership)
			: base(handle, ownership)
		{
		}

		protected override Microsoft.Maui.Hosting.MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
    }
}
