/*
 * Renders the About settings screen, binding the page to itself so XAML reads its localized
 * titles, description, logo and commands directly. Privacy and Register replace the content of the
 * BottomView area with a sliding subview and keep the replaced content in _originalView. The
 * subview's GoBack command puts that content back. License and open-source partners instead push
 * separate pages through Common.CustomNavigation. Every command logs its exceptions through
 * ProxyLogger.
 */
using BelneNor.ExtensionMethods;

namespace BelneNor.Pages.Settings
{
    public partial class AboutPage : BaseClasses.BaseContentPage
    {
        /// <summary>
        /// Content that ShowSubView replaced and ReturnFromSubView restores. Only one level is
        /// kept, because each ShowSubView call overwrites it.
        /// </summary>
        View? _originalView;

        public AboutPage()
        {
            InitializeComponent();
        }

        public AboutPage(ViewModels.ViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();

            // Bindings resolve against this page's own properties, not the view model. Only this
            // constructor sets it; the parameterless one leaves BindingContext unset.
            BindingContext = this;
        }

        public ViewModels.AboutViewModel? CurrentViewModel => ViewModel as ViewModels.AboutViewModel;

        public string SectionTitle => AppSettings.AppName;

        public string CurrentTitle => "About".Localize();

        public string AppDescription => AppSettings.AppName + " " + AppSettings.AppVersion + Environment.NewLine + string.Format("CopyRightInfo".Localize(), DateTime.Now.Year.ToString()) + Environment.NewLine + "AllRightsReserved".Localize();

        public string LicenseTitle => "LicenseTitle".Localize();

        public string PrivacyTitle => "Privacy".Localize();

        public string OpenSourcePartnerTitle => "OpenSourcePartners".Localize();

        public string RegisterTitle => "Register".Localize();

        public ImageSource AppLogo
        {
            get
            {
                // The logo file is chosen by Common.IsELMLite.
                return Common.IsELMLite ? ImageSource.FromFile("MightyMate_logo.png") : ImageSource.FromFile("express_labels_splash_logo.png");
            }
        }

        /// <summary>
        /// Determines if the back button that is located at the bottom of most pages should be visible, or left to display a blank space.
        /// </summary>
        public bool BackButtonVisible { get; set; }

        /// <summary>
        /// The getter builds a new command on each read. An exception from the handler goes to the
        /// logger, tagged with this property's name.
        /// </summary>
        public AsyncAwaitBestPractices.MVVM.AsyncCommand PrivacyTapped
        {
            get
            {
                return new AsyncAwaitBestPractices.MVVM.AsyncCommand(OnPrivacyTapped, onException: (ex) =>
                {
                    CymeNia.Logging.ProxyLogger.Instance.Error(this.GetType(), ex, "Error when tapping privacy", "PrivacyTapped");
                });
            }
        }

        public AsyncAwaitBestPractices.MVVM.AsyncCommand OpenSourcePartnersTapped
        {
            get
            {
                return new AsyncAwaitBestPractices.MVVM.AsyncCommand(OnOpenSourcePartnersTapped, onException: (ex) =>
                {
                    CymeNia.Logging.ProxyLogger.Instance.Error(this.GetType(), ex, "Error when tapping to see open source partners.", "OpenSourcePartnersTapped");
                });
            }
        }

        public AsyncAwaitBestPractices.MVVM.AsyncCommand LicenseTapped
        {
            get
            {
                return new AsyncAwaitBestPractices.MVVM.AsyncCommand(OnLicenseTapped, onException: (ex) =>
                {
                    CymeNia.Logging.ProxyLogger.Instance.Error(this.GetType(), ex, "Error when tapping to see license.", "LicenseTapped");
                });
            }
        }

        public AsyncAwaitBestPractices.MVVM.AsyncCommand RegisterTapped
        {
            get
            {
                return new AsyncAwaitBestPractices.MVVM.AsyncCommand(OnRegisterTapped, onException: (ex) =>
                {
                    CymeNia.Logging.ProxyLogger.Instance.Error(this.GetType(), ex, "Error when tapping to register", "RegisterTapped");
                });
            }
        }

        public AsyncAwaitBestPractices.MVVM.AsyncCommand GoBack
        {
            get
            {
                return new AsyncAwaitBestPractices.MVVM.AsyncCommand(OnGoBack, onException: (ex) =>
                {
                    CymeNia.Logging.ProxyLogger.Instance.Error(this.GetType(), ex, "Error when tapping to back", "GoBack");
                });
            }
        }

        private async Task OnPrivacyTapped()
        {
            // The subview gets the GoBack command so it can trigger the return to the original
            // content.
            var ChangeViewToAboutPrivacy = new PartialViews.AboutPrivacyView(GoBack);
            await ShowSubView(ChangeViewToAboutPrivacy);
            BackButtonVisible = true;
            // BackButtonVisible is a plain auto-property with no notification, so the change event
            // has to be raised here for the binding to update.
            OnPropertyChanged("BackButtonVisible");
            OnPropertyChanged("SectionTitle");
        }

        private async Task OnOpenSourcePartnersTapped()
        {
            var openPartnersPage = new OpenSourcePartnersPage();
            await Common.CustomNavigation.PushAsync(openPartnersPage);
        }

        private async Task OnLicenseTapped()
        {
            var licensePage = new LicensePage(false);
            await Common.CustomNavigation.PushAsync(licensePage);

            // Runs only after the push completes. If Common.Analytics is null, the
            // null-conditional means no event is logged.
            Helpers.AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Environment", "About Accessed", "License Accessed"));
        }

        private async Task OnRegisterTapped()
        {
            // Shows the same AboutPrivacyView as Privacy, but it does not raise SectionTitle.
            var ChangeViewToAboutPrivacy = new PartialViews.AboutPrivacyView(GoBack);
            await ShowSubView(ChangeViewToAboutPrivacy);
            BackButtonVisible = true;
            OnPropertyChanged("BackButtonVisible");
        }

        private async Task ShowSubView(View subView)
        {
            _originalView = BottomView.Content;
            // The content is swapped before the animation, so the new subview is what slides in.
            BottomView.Content = subView;

            // A zero-length translate jumps the area one page width to the right. The 200 ms
            // CubicOut translate then slides it back to 0, so the subview enters from the right.
            await BottomView.TranslateTo(Width, 0, 0, null);
            await BottomView.TranslateTo(0, 0, 200, Easing.CubicOut);
        }

        private async Task OnGoBack()
        {
            // The original content is restored and animated before the back button is hidden.
            await ReturnFromSubView();
            BackButtonVisible = false;
            OnPropertyChanged("BackButtonVisible");
        }

        private async Task ReturnFromSubView()
        {
            BottomView.Content = _originalView;

            // The negative width makes the restored content slide in from the left, opposite to
            // ShowSubView.
            await BottomView.TranslateTo(-Width, 0, 0, null);
            await BottomView.TranslateTo(0, 0, 200, Easing.CubicOut);
        }
    }
}
