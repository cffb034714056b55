/*
 * Sets up the application object. The constructor points Common's resource stream factories at
 * embedded resources named after this assembly, and CreateWindow starts FinishInitialization
 * without waiting for it. FinishInitialization registers the common services, then this app's
 * voice, chat and popup types in Container, and finally runs AppCommon's initialization with the
 * injected SpinnerService. Lifecycle overrides forward start, sleep and resume to
 * AppCommon.Instance.
 */
using CloudFileProvider.UI.Mobile.Services;
using BelneNor.Data;
using BelneNor.Helpers;
using BelneNor.Pages;
using BelneNor.Services;
using Microsoft.Maui.ApplicationModel;
using PE.LabelEditor.Mobile;
using CymeNia;
using static CymeNia.Common.DI;
using AsyncAwaitBestPractices;
using CymeNia.Logging;
using System.Reflection;

namespace BelneNor.Full
{
    public partial class App : Application
    {
        private readonly SpinnerService _spinnerService;

        private static string _assemblyName;
        // I HATE this, but there's no other way to do this since we need the app initialize the common lib
        public static string AssemblyName => _assemblyName ?? (_assemblyName = typeof(App).AssemblyQualifiedName.Split(',')[1].Trim());

        /// <summary>
        /// If a built name does not match a manifest resource, GetManifestResourceStream returns
        /// null.
        /// </summary>
        private static readonly string _partsDatabaseResourceName = $"{AssemblyName}.Data.SyranexParts.bin";
        private static readonly string _printerDataResourceName = $"{AssemblyName}.Data.PrinterData.xml";
        private bool _appHasPermissionsForStartup;

        public App(SpinnerService spinnerService)
        {
            _spinnerService = spinnerService;
            InitializeComponent();

            var assembly = typeof(App).GetTypeInfo().Assembly;
            Common.PartsDatabaseResourceStream = () => assembly.GetManifestResourceStream(_partsDatabaseResourceName);
            Common.PrinterDataResourceStream = () => assembly.GetManifestResourceStream(_printerDataResourceName);

            LabelSurface.SideAffectedByDontPrintTrailer = LabelSurface.SurfaceSide.Both;
        }

        protected override Window CreateWindow(IActivationState activationState)
        {
            // Initialization runs fire-and-forget so window creation is not blocked; an exception
            // is only logged, and the window can appear before services are registered.
            FinishInitialization().SafeFireAndForget(ex => ProxyLogger.Instance.Error(ex));

            return base.CreateWindow(activationState);
        }

        public async Task CheckForStartupPermissions()
        {
            // On other platforms the flag keeps its default false.
            if (DeviceInfo.Platform == DevicePlatform.Android)
                _appHasPermissionsForStartup = await PermissionsPage.CheckIfAppHasAllPermissions();
        }

        protected override async void OnStart()
        {
            base.OnStart();
            await AppCommon.Instance.OnStart();
        }

        protected override async void OnSleep()
        {
            base.OnSleep();
            await AppCommon.Instance.OnSleep();
        }

        protected override async void OnResume()
        {
            base.OnResume();

            CarouselHelper.FetchAndActivateCarouselInfo();

            await AppCommon.Instance.OnResume();
        }

        public async Task FinishInitialization()
        {
            // Both registration steps finish before AppCommon's initialization is awaited, so it
            // runs against a filled container.
            Common.RegisterCommonServices();
            RegisterElmServices();

            await AppCommon.Instance.FinishInitialization(_spinnerService);
        }

        public async Task LoadFromEmail(Stream attachment, string filename)
        {
            await Common.LoadFromEmail(attachment, filename);
        }

        /// <summary>
        /// SpinnerService is also registered in builder.Services in MauiProgram, where the
        /// constructor's instance comes from; this adds it to Container too.
        /// </summary>
        private void RegisterElmServices()
        {
            // Services
            Container.RegisterSingleton<IChatService, Full.Services.ChatService>();
            Container.RegisterSingleton<ISyranexVoiceService, Full.Services.SyranexVoiceService>();
            Container.RegisterSingleton<SpinnerService>();

            // Popup Views
            Container.Register<PartialViews.VoiceView>();
            Container.Register<PartialViews.FirstTimeVoiceOne>();
            Container.Register<PartialViews.FirstTimeVoiceTwo>();
            Container.Register<PartialViews.FirstTimeVoiceThree>();
            Container.Register<PartialViews.FirstTimeVoiceFour>();

            // Popups
            Container.Register<ViewModels.VoiceViewModel>();
            Container.Register<ViewModels.FirstTimeVoiceViewModel>();
        }
    }
}
