/*
 * Wires the Android implementations of shared platform services into a SimpleInjector container,
 * and sets the static storage paths that those services read. DependencyInjectionRegistration
 * binds each interface or base type to its Android class. It uses Singleton where one shared
 * instance is wanted and the container's default lifestyle elsewhere, with lambdas that capture
 * the activity, the context and the product name. ConfigureAppPaths fills AppSettings, and it has
 * to run before anything reads those paths, such as the local file service's folder properties or
 * the scoped storage copy.
 */
using Android.App;
using Android.Content;
using CloudFileProvider.ServiceProxy;
using BelneNor.Droid.PlatformDependencies;
using BelneNor.PlatformDependencies;
using PE.BarcodeLibrary.Phase2Renderers;
using PE.Droid.TextLayoutEngine;
using PE.Fonts;
using PE.LabelEditor.Renderers.Droid;
using PE.MonitoringEngine;
using PE.PrinterServices;
using PE.PrinterServices.Droid;
using PE.Renderers;
using CymeNia.Logging;
using CymeNia.LabelPartsDB;
using CymeNia.PrinterSpecificInfo;
using SharedCommonUtilities;
using CymeNia.UDF;
using SimpleInjector;

namespace BelneNor.Android
{
    public static class Common
    {
        public static void DependencyInjectionRegistration(string productNameUnLocalized, Activity mainActivity, Context appContext, Container diContainer)
        {
            diContainer.Register<ILocalFileService, LocalFileService>(Lifestyle.Singleton);
            // With no lifestyle argument, each resolution runs this lambda, so every consumer gets
            // a new helper bound to the activity and context passed in here.
            diContainer.Register<IExternalApplicationUtil>(() => { return new ExternalApplicationUtil(appContext, mainActivity, productNameUnLocalized); });
            diContainer.Register<IScopedStorageService>(() => { return new ScopedStorageUtil(productNameUnLocalized); });
            diContainer.Register<IBitmapImage, BitmapImage>();
            diContainer.Register<BitmapMonochromizerBase, AndroidBitmapMonochromizer>();
            diContainer.Register<IImageCache<IBitmapImage>, AndroidImageCache<IBitmapImage>>(Lifestyle.Singleton);
            diContainer.Register<IImageCache<global::Android.Graphics.Bitmap>, AndroidImageCache<global::Android.Graphics.Bitmap>>(Lifestyle.Singleton);
            // The registration is not Singleton, but the delegate returns the lazily created
            // static device, so every resolution yields the same instance.
            diContainer.Register<IDevice>(() => { return BelneNor.Droid.PlatformDependencies.DeviceInformation.CurrentDevice.Device; });
            diContainer.Register<IDrawingContextFactory, DroidDrawingContextFactory>();
            diContainer.Register<ITextFormatterFactory, DroidTextFormatterFactory>(Lifestyle.Singleton);
            diContainer.Register<IFontServices, AndroidFontServices>(Lifestyle.Singleton);
            diContainer.Register<ICommonBarcodeRenderer, CommonBarcodeRenderer>();
            diContainer.Register<IGetTempFile, GetTempFile>(Lifestyle.Singleton);
            diContainer.Register<IPrinterFactory, PrinterFactory>();
            diContainer.Register<PartsDatabase>(BelneNor.Common.GetPartsDb, Lifestyle.Singleton);
            diContainer.Register<PiclBmpService>(() => { return Helpers.PrinterConnectionHelper.PiclBmpServiceInstance; }, Lifestyle.Singleton);
            diContainer.Register<LabelLengthsDatabase>(BelneNor.Common.GetLabelLengthsDb, Lifestyle.Singleton);
            diContainer.Register<PrinterSpecificInfoDataBase>(BelneNor.Common.GetPrinterSpecificDb, Lifestyle.Singleton);
            diContainer.Register<ICultureService, CultureService>(Lifestyle.Singleton);
            diContainer.Register<IPermissionService, PermissionService>(Lifestyle.Singleton);
            // Builds one OAuth authenticator for each storage provider that has an AuthorizeUrl;
            // ToList creates them all once, here at registration time.
            diContainer.Collection.Register<OAuth.IAuthenticator>(CloudAppConstants.StorageProviders.Where(p => p.AuthorizeUrl != null).Select(p => new OAuth.OAuthAuthenticator(p)).ToList());
        }

        public static void ConfigureAppPaths(Context appContext, string productNameUnLocalized)
        {
            // GetExternalFilesDir(null) is the app-specific external root, and the user files
            // folder is that root plus the product name, so product "Foo" gives <root>/Foo.
            AppSettings.ExternalStorageRootPath = appContext.GetExternalFilesDir(null).AbsolutePath;
            AppSettings.ApplicationUserFilesDirectoryPath = System.IO.Path.Combine(AppSettings.ExternalStorageRootPath, productNameUnLocalized);
            AppSettings.DataDirectoryPath = appContext.FilesDir.AbsolutePath;
        }
    }
}
