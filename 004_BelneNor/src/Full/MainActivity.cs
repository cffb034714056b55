using System.Runtime.ExceptionServices;
using Android;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common.Apis;
using Android.Gms.Location;
using Android.Net;
using Android.OS;
using Android.Runtime;
using BelneNor.ExtensionMethods;
using BelneNor.PlatformDependencies.Analytics;
using BelneNor.Services;
using PE.Ble;
using PE.Ble.Droid;
using PE.MonitoringEngine;
using PE.MonitoringEngine.Droid;
using PE.PrinterServices;
using PE.PrinterServices.Droid;
using CymeNia.Common;
using CymeNia.Logging;
using Firebase;
using Firebase.Analytics;
using Microsoft.Extensions.DependencyInjection;
using SimpleInjector;

using Plugin.Firebase.Analytics;

namespace BelneNor.Full
{
	[Activity(
		Name = "com.bradycorp.expresslabels.MainActivity",
		Icon = "@drawable/ic_launcher_app",
		MainLauncher = true,
		LaunchMode = LaunchMode.SingleTask,
		ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation,
		Theme = "@style/MainTheme",
		Exported = true)]
	[IntentFilter(
		new[] {Intent.ActionView},
		Categories = new[] {Intent.CategoryDefault, Intent.CategoryBrowsable, Intent.ActionSend },
		AutoVerify = true,
		DataSchemes = new[] { "file", "content" },
		DataMimeTypes = new[] { "application/xhtml+xml", "text/xml", "text/csv", "text/comma-separated-values", "text/plain", })]
	[IntentFilter(
		new[] { Intent.ActionView },
		Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable, Intent.ActionSend },
		DataSchemes = new[] { "file", "content" },
		DataHost = "*",
		DataMimeType = "application/*",
		DataPathPatterns = new[] { ".*\\.otf", ".*\\.ttf" },
		AutoVerify = true)]
	[IntentFilter(
		new[] { Intent.ActionView},
		Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable, Intent.ActionSend },
		DataScheme = "content",
		DataMimeType = "application/*",
		DataPathPatterns = new[] { ".*\\.bwt", ".*\\.bws" },
		AutoVerify = true)]

	public class MainActivity : MauiAppCompatActivity
	{
		protected const int RequestCheckSettings = 1;
		protected const int RequestEnableBt = 123;
		public const string ProductNameUnlocalized = "Express Labels";
		private readonly string _productNameLocalized = ProductNameUnlocalized;

		private CrashConfigurationService _crashService;
		private Intent _processedIntent;

		/// <summary>
		/// Constructor
		/// </summary>
		public MainActivity()
		{
		}

		/// <summary>
		/// On create
		/// </summary>
		/// <param name="savedInstanceState">The saved instance state bundle</param>
		protected override void OnCreate(Bundle savedInstanceState)
		{
			// Setup logging before any other potential exceptions occur.
			ProxyLogger.Configure(new Droid.PlatformDependencies.AndroidLogger(_productNameLocalized));

			// The handlers are attached straight after logging is configured, so that any later
			// failure in OnCreate is logged and recorded in LastAppCrash.
			ConfigureAppWideExceptionHandlers();

			//update app version
			var info = ApplicationContext.PackageManager.GetPackageInfo(ApplicationContext.PackageName, 0);
			// Below API 28 (Android 9) LongVersionCode is unavailable, so the older int
			// VersionCode is used there instead.
			AppSettings.AppVersion = (int) Build.VERSION.SdkInt < 28
				? $"{info?.VersionName} ({info?.VersionCode})" // obsolete but works on all
				: $"{info?.VersionName} ({info?.LongVersionCode})";

			Common.LogAppInfo(AppSettings.AppVersion, true);

			if (_crashService == null)
			{
				// The crash service is resolved from the MAUI service provider. If
				// Application.Current or its handler isn't built yet, the lookup gives null and
				// crash reporting is skipped for this activity instance.
				_crashService = Microsoft.Maui.Controls.Application.Current?.Handler?.MauiContext?.Services.GetService<CrashConfigurationService>();
				_crashService?.ConfigureCrashReporting();
			}

			if (Microsoft.Maui.Devices.DeviceInfo.Idiom == Microsoft.Maui.Devices.DeviceIdiom.Phone)
			{
				//portrait
				RequestedOrientation = ScreenOrientation.SensorPortrait;
			}
			
			// Each native view takes its AutomationId as ContentDescription, or its StyleId when
			// there is no AutomationId, so UI tests and accessibility tools can find it. Views
			// whose ids are both blank are left alone.
			Microsoft.Maui.Controls.Compatibility.Forms.ViewInitialized += (sender, e) =>
			{
				if (null != e.NativeView)
				{
					if (!string.IsNullOrWhiteSpace(e.View.AutomationId))
					{
						e.NativeView.ContentDescription = e.View.AutomationId;
					}
					else if (!string.IsNullOrWhiteSpace(e.View.StyleId))
					{
						e.NativeView.ContentDescription = e.View.StyleId;
					}
				}
			};

			NurApiDotNet.Android.Support.Init(Microsoft.Maui.ApplicationModel.Platform.AppContext);
			// User files live in a product-named folder under app-specific external storage.
			// DataDirectoryPath points to internal FilesDir.
			AppSettings.ExternalStorageRootPath = Application!.ApplicationContext!.GetExternalFilesDir(null)!.AbsolutePath;
			AppSettings.ApplicationUserFilesDirectoryPath = Path.Combine(AppSettings.ExternalStorageRootPath, ProductNameUnlocalized);
			AppSettings.DataDirectoryPath = ApplicationContext!.FilesDir!.AbsolutePath;
			// The container is rebuilt from scratch on every OnCreate, because DI.Init is handed a
			// new Container each time.
			DependencyInjectionRegistration(Application?.ApplicationContext!);

			// base.OnCreate runs last, so logging, the exception handlers, the storage paths and
			// the DI container are all in place before MAUI builds the app.
			base.OnCreate(savedInstanceState);
		}

		private void ConfigureAppWideExceptionHandlers()
		{
			AppDomain.CurrentDomain.UnhandledException += (o, e) =>
			{
				ProxyLogger.Instance.Error(this.GetType(), e.ExceptionObject, "App-wide exception: Unhandled app domain exception occurred.");
				AppSettings.LastAppCrash = DateTime.Now;
			};

			TaskScheduler.UnobservedTaskException += (o, e) =>
			{
				ProxyLogger.Instance.Error(this.GetType(), e.Exception, "App-wide exception: Unhandled unobserved task exception occurred.");
				AppSettings.LastAppCrash = DateTime.Now;
			};
			
			AndroidEnvironment.UnhandledExceptionRaiser += (o, e) =>
			{
				ProxyLogger.Instance.Error(this.GetType(), e.Exception, "App-wide exception: Unhandled android environment exception occurred.");
				AppSettings.LastAppCrash = DateTime.Now;
			};
		}

		/// <summary>
		/// Process when the Android activity resumes.
		/// </summary>
		protected override void OnResume()
		{
			// InvalidNavigationException is swallowed so that a navigation race during resume
			// can't crash the activity. Any other exception still propagates.
			try
			{
				base.OnResume();
				Microsoft.Maui.ApplicationModel.Platform.OnResume(null!);

				// Only the services registered in the IActivityLifetimeEventHandler collection get
				// lifecycle callbacks, and they are called in registration order: Bluetooth first,
				// then Wi-Fi.
				var instances = DI.Container.GetAllInstances<IActivityLifetimeEventHandler>();
				foreach (var eventHandler in instances)
				{
					eventHandler.OnResume();
				}

				// The current Intent is processed once, on the first resume that sees it, and this
				// call isn't awaited, so the import runs in the background. Its errors are handled
				// inside ProcessNewIntent.
				if (!Equals(Intent, _processedIntent))
				{
					_processedIntent = Intent;
					ProcessNewIntent(Intent);
				}
			}
			catch (Microsoft.Maui.Controls.InvalidNavigationException)
			{
			}
		}

		/// <summary>
		/// Process when the android activitiy is paused.
		/// </summary>
		protected override void OnPause()
		{
			var instances = DI.Container.GetAllInstances<IActivityLifetimeEventHandler>();
			foreach (var eventHandler in instances)
			{
				eventHandler.OnPause();
			}

			base.OnPause();
		}

		/// <summary>
		/// Process when the android activity is fully stopped.
		/// </summary>
		protected override void OnStop()
		{
			base.OnStop();
		}


		/// <summary>
		/// Process when the android activity is destroyed.
		/// </summary>
		protected override void OnDestroy()
		{
			var instances = DI.Container.GetAllInstances<IActivityLifetimeEventHandler>();
			foreach (var eventHandler in instances)
			{
				eventHandler.OnDestroy();
			}

			base.OnDestroy();
		}

		/// <summary>
		/// Process when a new intent is invoked.
		/// </summary>
		/// <param name="intent">The associated bundle request</param>
		protected override async void OnNewIntent(Intent intent)
		{
			base.OnNewIntent(intent);

			Intent = intent;
			_processedIntent = intent;
			await ProcessNewIntent(intent);
		}
		
		/// <summary>
		/// Process new intents
		/// </summary>
		private async Task ProcessNewIntent(Intent intent)
		{
			try
			{
				var action = intent?.Action;
				if (action != null && ContentResolver != null)
				{
					// Links that arrive with the https scheme are ignored here, so only file and
					// content data gets past this check.
					if (intent.Scheme != null && intent.Scheme.Equals("https", StringComparison.OrdinalIgnoreCase))
					{
						ProxyLogger.Instance.Debug(this.GetType(), "ProcessNewIntent called with https scheme so returning without processing.");
						return;
					}

					if (intent.Data != null &&
						intent.Data.Scheme == "content" &&
						Microsoft.Maui.IPlatformApplication.Current?.Application != null)
					{
						// this is when an email is opens and has an attachment we make a copy of the BWT or BWS into our app storage area
						ProxyLogger.Instance.Debug(this.GetType(), "ProcessNewIntent processing email attachment.");

						// The stream is disposed once LoadFromEmail finishes, so the callee has to
						// finish reading or copying it before it returns.
						await using var stream = ContentResolver.OpenInputStream(intent.Data!);
						var filename = RetrieveFilename(intent.Data!);

						await ((App)(Microsoft.Maui.IPlatformApplication.Current.Application!)).LoadFromEmail(stream, filename);
					}
				}
			}
			catch (Exception ex)
			{
				ProxyLogger.Instance.Error(this.GetType(), ex, "Error opening file from email");

				// The error dialog is only shown when a page is on the custom navigation stack.
				// Otherwise the failure is only logged.
				if (Common.CustomNavigation?.NavigationStack?.LastOrDefault() != null)
					await Common.CustomNavigation.NavigationStack.LastOrDefault()!.DisplayAlert("EmailFileErrorTitle".Localize(), "EmailFileErrorMessage".Localize(), "OK".Localize());
			}
		}

		/// <summary>
		/// Process when the request for permissions returns.
		/// </summary>
		/// <param name="requestCode">The associated request code</param>
		/// <param name="permissions">The associated permissions</param>
		/// <param name="grantResults">The granted results</param>
		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
		{
			Microsoft.Maui.ApplicationModel.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}

		/// <summary>
		/// Process when an activity result is invoked.
		/// </summary>
		/// <param name="requestCode">The associated request code</param>
		/// <param name="resultCode">The associated result code</param>
		/// <param name="data">The associated data intent</param>
		protected override void OnActivityResult(int requestCode, global::Android.App.Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			// RequestCheckSettings is the code passed to StartResolutionForResult for the location
			// settings dialog. RequestEnableBt is the code used for the Bluetooth enable prompt.
			// Both results are sent back to the printer service that asked.
			if (requestCode == RequestCheckSettings)
			{
				// Get references to wifi printer services
				var wifiPrinterServices = DI.Container.GetAllInstances<IPrinterServices>().OfType<IWifiPrinterServices>().FirstOrDefault();
				// If no Wi-Fi printer service is registered, the result is dropped.
				if (wifiPrinterServices == null)
				{
					return;
				}

				if (resultCode == global::Android.App.Result.Ok)
				{
					// User agreed to making requested location settings changes.
					wifiPrinterServices.OnLocationServicesRequestResult(true);
				}
				else
				{
					// User chose not to make requested location settings changes.
					wifiPrinterServices.OnLocationServicesRequestResult(false);
				}
			}
			else if (requestCode == RequestEnableBt)
			{
				// Get the bluetooth printer services.
				var btPrinterServices = DI.Container.GetAllInstances<IPrinterServices>().OfType<BluetoothPrinterServices>().FirstOrDefault();
				btPrinterServices?.TurnOnBluetoothRequestResult(resultCode == global::Android.App.Result.Ok);
			}
		}

		/// <summary>
		/// Process when the initialization has completed.
		/// </summary>
		/// <param name="appCommon">The app common that is handling initialization</param>
		private void BeginInitCallback(AppCommon appCommon)
		{
			// This rebuilds the whole container, replacing every registration that OnCreate made.
			DependencyInjectionRegistration(Application!.ApplicationContext!);
			Android.Common.ConfigureAppPaths(Application!.ApplicationContext!, ProductNameUnlocalized);
			ProxyLogger.Instance.Info(this.GetType(), "MainActivity OnCreate - DI complete.");
		}

		/// <summary>
		/// Retrieves the file name given the Uri
		/// </summary>
		/// <param name="uri">The associated Uri</param>
		/// <returns>A string containing the file name</returns>
		private string RetrieveFilename(global::Android.Net.Uri uri)
		{
			if (ContentResolver == null)
			{
				return string.Empty;
			}

			// The name is looked up from the provider's "_display_name" column. When no name comes
			// back, a placeholder built from the MIME type is used, for example
			// "unknown..application/octet-stream".
			var result = string.Empty;
			if (string.IsNullOrEmpty(result))
				result = RetrieveFilename(uri, "_display_name");

			if (string.IsNullOrEmpty(result))
				result = RetrieveFilename(uri, "_display_name");

			if (string.IsNullOrEmpty(result))
				result = RetrieveFilename(uri, "_display_name");

			if (string.IsNullOrEmpty(result))
			{
				// could have no name if it is actually a direct file
				string? type;

				try
				{
					// GetType can throw for some providers. In that case the placeholder ends up
					// with an empty type, "unknown..".
					type = ContentResolver.GetType(uri);
				}
				catch (Exception)
				{
					type = string.Empty;
				}

				result = $"unknown..{type}";
			}

			return result;
		}

		/// <summary>
		/// Retrieve the file name associated with the Uri & column name
		/// </summary>
		/// <param name="uri">The associated Uri</param>
		/// <param name="columnName">The associated column name</param>
		/// <returns>A string containing the file name</returns>
		private string RetrieveFilename(global::Android.Net.Uri uri, string columnName)
		{
			if (ContentResolver == null)
			{
				return string.Empty;
			}

			// The cursor isn't closed here.
			var cursor = ContentResolver.Query(uri, new String[] { columnName }, null, null, null);
			if (cursor == null)
			{
				return string.Empty;
			}

			// If the cursor is empty, MoveToFirst returns false and the following GetString
			// throws. The catch turns that into an empty string.
			cursor.MoveToFirst();

			try
			{
				return cursor.GetString(cursor.GetColumnIndexOrThrow(columnName)) ?? string.Empty;
			}
			catch (Exception)
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Setup dependency injection.
		/// </summary>
		/// <param name="appContext">The associated android context</param>
		private void DependencyInjectionRegistration(Context appContext)
		{
			// DI.Init replaces any earlier container, so every registration has to be repeated
			// after this line.
			DI.Init(new Container());

			var container = DI.Container;

			Android.Common.DependencyInjectionRegistration(ProductNameUnlocalized, this, appContext, container);
			
			// Firebase is initialised before FirebaseAnalytics.GetInstance, which needs an
			// initialised default app.
			FirebaseApp.InitializeApp(appContext);
			var analytics = FirebaseAnalytics.GetInstance(appContext);
			// CanTrackUsage and ClientId are read only once, when the singleton is first created.
			// Changes to them after that aren't seen by this instance.
			container.RegisterSingleton<IAnalytics>(() => new BelneNor.Droid.PlatformDependencies.Analytics(analytics, AppSettings.CanTrackUsage) { ClientId = AppSettings.ClientId });
			
			container.RegisterSingleton<WifiPrinterServices>(() => new WifiPrinterServices(appContext) { HandleLocationServicesInActivityFunc = OnHandleLocationServices });

			container.RegisterSingleton<BluetoothPrinterServices>(() => new BluetoothPrinterServices(appContext)
			{
				ShowPairedPrintersOnly = false,
				HandleRequestForBluetoothOnInActivityCallback = OnHandleRequestToTurnOnBluetooth,
			});

			// The concrete printer services are registered as singletons above, so the collections
			// below resolve to those same instances. Wi-Fi and Bluetooth state is therefore shared
			// between the IPrinterServices and lifecycle lookups.
			container.Collection.Register<IPrinterServices>(
			[
				typeof(BluetoothPrinterServices),
				typeof(WifiPrinterServices),
			]);

			container.Collection.Register<IActivityLifetimeEventHandler>(
				[
					typeof(BluetoothPrinterServices),
					typeof(WifiPrinterServices)
				]);

			// These factories are transient, so a new instance is made on each resolve.
			container.Register<DroidBluetoothConnectionClientFactory>(() => new DroidBluetoothConnectionClientFactory(Microsoft.Maui.ApplicationModel.Platform.AppContext));

			container.Register<DroidTcpConnectionClientFactory>(() => new DroidTcpConnectionClientFactory());

			container.Collection.Register<IConnectionClientFactory>(
				[
					typeof(DroidBluetoothConnectionClientFactory),
					typeof(DroidTcpConnectionClientFactory)
				]);

			container.Register<IBleDiscoveryProvider>(() => new BleDiscoveryProvider(global::Android.App.Application.Context), Lifestyle.Singleton);

			container.Register<IBleConnectionFactory>(() => new BleConnectionFactory(global::Android.App.Application.Context), Lifestyle.Singleton);
			
			container.RegisterSingleton<ITranscriptionService>(() => new Droid.Services.AndroidTranscriptionService(this));

			container.RegisterInstance<BelneNor.PlatformDependencies.IKeyboardService>(new Droid.PlatformDependencies.AndroidKeyboardService());
				
			// Common.IsBaidu decides which cloud file service is registered. Only one of the two
			// is ever registered.
			if (Common.IsBaidu)
				container.Register<CloudFileProvider.ServiceProxy.ICloudFileService>(() => new Baidu.BaiduCloudFileService(CloudAppConstants.CloudProviderBaseUrl), Lifestyle.Singleton);
			else
				container.Register<CloudFileProvider.ServiceProxy.ICloudFileService>(() => new CloudFileProvider.ServiceProxy.CloudFileService($"{CloudAppConstants.CloudProviderBaseUrl}/api/"), Lifestyle.Singleton);

			// Auto-verification is turned off, so registration mistakes only show up when a type
			// is first resolved.
			container.Options.EnableAutoVerification = false;
		}

		/// <summary>
		/// Process when location services events are to be processed.
		/// </summary>
		private async Task OnHandleLocationServices()
		{
			try
			{
				// NOTE: Using this method to make app agnostic.
				var locationRequest = LocationRequest.Create()
					.SetPriority(LocationRequest.PriorityBalancedPowerAccuracy)
					.SetInterval(10000)
					.SetFastestInterval(5000);

				var builder = new LocationSettingsRequest.Builder()
					.AddLocationRequest(locationRequest);

				// ConfigureAwait(false) means the code after this await may run off the UI thread,
				// and StartResolutionForResult is called from that continuation.
				var result = await LocationServices.GetSettingsClient(this).CheckLocationSettingsAsync(builder.Build()).ConfigureAwait(false);

				if (result.LocationSettingsStates.IsLocationUsable)
				{
					// All location settings are satisfied. The client can initialize location requests here.
					var wifiPrinterServicesOrig = CymeNia.Common.DI.Container.GetInstance<IPrinterServices>() as IWifiPrinterServices;
					wifiPrinterServicesOrig?.OnLocationServicesRequestResult(true);
				}
				else
				{
					// Get the printer services instance... changed this to handle more than just wifi and other
					// services.
					var wifiPrinterServices = DI.Container.GetAllInstances<IPrinterServices>().OfType<IWifiPrinterServices>().FirstOrDefault();
					wifiPrinterServices?.OnLocationServicesRequestResult(false);
				}
			}
			//https://developers.google.com/android/reference/com/google/android/gms/common/api/ApiException
			catch (ApiException ex)
			{
				// ResolutionRequired means the user can fix the settings. The outcome comes back
				// through OnActivityResult with RequestCheckSettings, so no result is reported
				// here.
				if (ex.StatusCode == CommonStatusCodes.ResolutionRequired)
				{
					// Location settings are not satisfied, but this can be fixed by showing the user a dialog.
					try
					{
						// Show the dialog by calling startResolutionForResult(), and check the result in onActivityResult().
						var resolvable = (ResolvableApiException)ex;
						resolvable.StartResolutionForResult(this, RequestCheckSettings);
					}
					catch (Exception exInternal)
					{
						CymeNia.Logging.ProxyLogger.Instance.Error(this.GetType(), exInternal,
							"Error when attempting to show dialog for location services.");
					}
				}
				else
				{
					CymeNia.Logging.ProxyLogger.Instance.Error(this.GetType(), ex, "Error when making request for location services.");

					// Get the printer services instance... changed this to handle more than just wifi and other
					// services.
					var wifiPrinterServices = DI.Container.GetAllInstances<IPrinterServices>().OfType<IWifiPrinterServices>().FirstOrDefault();
					wifiPrinterServices?.OnLocationServicesRequestResult(false);
				}
			}
			catch (Exception ex)
			{
				CymeNia.Logging.ProxyLogger.Instance.Error(this.GetType(), ex, "Error when making request for location services.");

				// Get the printer services instance... changed this to handle more than just wifi and other
				// services.
				var wifiPrinterServices = DI.Container.GetAllInstances<IPrinterServices>().OfType<IWifiPrinterServices>().FirstOrDefault();
				wifiPrinterServices?.OnLocationServicesRequestResult(false);
			}
		}

		/// <summary>
		/// Process when bluetooth must be turned on.
		/// </summary>
		private void OnHandleRequestToTurnOnBluetooth()
		{
			var manager = Microsoft.Maui.ApplicationModel.Platform.AppContext.GetSystemService(Context.BluetoothService) as BluetoothManager;
			var adapter = manager?.Adapter;
			// First() throws if no BluetoothPrinterServices is registered. The registrations in
			// DependencyInjectionRegistration always include one.
			var btPrinterServices = DI.Container.GetAllInstances<IPrinterServices>().OfType<BluetoothPrinterServices>().First();

			// A device with no Bluetooth adapter reports failure at once.
			if (adapter == null)
			{
				btPrinterServices.TurnOnBluetoothRequestResult(false);
			}
			else
			{
				if (adapter.IsEnabled)
				{
					btPrinterServices.TurnOnBluetoothRequestResult(true);
				}
				else
				{
					// NOTE: It doesn't appear # matters, but ours is arbitrary
					var enableBtIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
					// The user's answer comes back through OnActivityResult with RequestEnableBt.
					StartActivityForResult(enableBtIntent, RequestEnableBt);
				}

			}
		}
	}
}
