/*
 * Shows a full-screen prompt that asks the user to rate the app, using a halo animation. When the
 * page first gets a nonzero size, a round frame slides in from off-screen at the top left until it
 * covers the page. The content then appears and the page background takes the halo's color. Three
 * commands handle the answer: five stars opens the store's review page, needs work opens a
 * feedback popup, and ask me later plays the halo in reverse. Each logs an analytics event and
 * raises CloseEvent, though needs work raises it only after feedback is sent. The reverse
 * animation reuses the frame built by AnimateHaloIn, so it depends on that having run.
 */
using AsyncAwaitBestPractices.MVVM;
using BelneNor.BaseClasses;
using BelneNor.ExtensionMethods;
using Microsoft.Maui.Controls.Xaml;
using CymeNia.Logging;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.Layouts;

namespace BelneNor.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PromptForReviewAndFeedbackPage : BaseContentPage
    {
        /// <summary>
        /// OnFiveStars opens the iOS page only on iOS and this one on every other platform.
        /// </summary>
        private const string _androidAppReviewPage = "https://play.google.com/store/apps/details?id=com.example.labelsapp";
        private const string _iOsAppReviewPage = "https://itunes.apple.com/app/id0000000000?action=write-review";

        /// <summary>
        /// Set once in the constructor; when true, it selects the power-user title and subtitle
        /// over the other texts.
        /// </summary>
        private readonly bool _showPowerUserText;
        private bool _isContentLayoutVisible;
        /// <summary>
        /// AnimateHaloIn creates this on the first size allocation. Because it is then non-null,
        /// later resizes do not replay the intro.
        /// </summary>
        private Frame _blueHalo;

        public event EventHandler<FeedbackUserResponse> CloseEvent;

        private ICommand _fiveStarsCommand;
        /// <summary>
        /// Built on first access and cached. A handler exception is logged, not rethrown.
        /// </summary>
        public ICommand FiveStarsCommand => _fiveStarsCommand ?? (_fiveStarsCommand = new AsyncCommand(OnFiveStars, onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to give five star review", "FiveStarsCommand")));
        
        private ICommand _needsWorkCommand;
        public ICommand NeedsWorkCommand => _needsWorkCommand ?? (_needsWorkCommand = new AsyncCommand(OnAppNeedsWork, onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping 'needs work'", "NeedsWorkCommand")));
        
        private ICommand _askMeLaterCommand;
        public ICommand AskMeLaterCommand => _askMeLaterCommand ?? (_askMeLaterCommand = new AsyncCommand(OnAskMeLater, onException: ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping 'ask me later'", "AskMeLaterCommand")));

        public string TitleText
        {
            get
            {
                // The power-user text takes precedence over the lite-edition check.
                if (_showPowerUserText)
                {
                    return "UserReview_YouAreAPowerUser".Localize();
                }

                if (Common.IsELMLite)
                {
                    return "UserReview_SyranexMightyMateLabels".Localize();
                }

                return "UserReview_SyranexExpressLabels".Localize();
            }
        }

        public string SubTitleText => _showPowerUserText ? "UserReview_Over100LabelsPrinted".Localize() : "UserReview_WeWantYourFeedback".Localize();

        public bool IsContentLayoutVisible
        {
            get => _isContentLayoutVisible;
            // Raises a change notification only when the value actually changes.
            private set { if (_isContentLayoutVisible != value) { _isContentLayoutVisible = value; OnPropertyChanged(nameof(IsContentLayoutVisible)); } }
        }

        public PromptForReviewAndFeedbackPage(bool showPowerUserText)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            _showPowerUserText = showPowerUserText;
            InitializeComponent();
            // The XAML binds directly to this page's commands and text properties.
            BindingContext = this;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // AnimateHaloIn assigns _blueHalo before its first await, so the intro runs once. The
            // call is not awaited; the method catches and logs its own errors.
            if (width > 0 && height > 0 && _blueHalo == null)
            {
                AnimateHaloIn();
            }
        }

        private async Task AnimateHaloIn()
        {
            try
            {
                var maxSize = Math.Max(Width, Height);
                var minSize = Math.Min(Width, Height);
                // Radius is half the page diagonal, so a circle centred on the page covers its
                // corners. For a 300×400 page that is √(200²+150²)=250, giving a 500 diameter.
                var radius = Math.Sqrt(Math.Pow(maxSize / 2, 2) + Math.Pow(minSize / 2, 2));

                _blueHalo = new Frame
                {
                    WidthRequest = radius * 2,
                    HeightRequest = radius * 2,
                    CornerRadius = (float)radius,
                    BackgroundColor = (Color)Application.Current.Resources["PrintersViewColor"],
                    Padding = 0,
                    HasShadow = false
                };

                AbsoluteLayout.SetLayoutFlags(_blueHalo, AbsoluteLayoutFlags.None);
                // Places the frame just outside the page, above and left of the origin, so it
                // starts fully hidden.
                AbsoluteLayout.SetLayoutBounds(_blueHalo, new Rect(-_blueHalo.WidthRequest, -_blueHalo.HeightRequest, _blueHalo.WidthRequest, _blueHalo.HeightRequest));

                // Index 0 keeps the halo behind the page's other children.
                MainLayout.Children.Insert(0, _blueHalo);
                // Moves the frame's centre to the page centre, using the frame's laid-out position
                // and size.
                await _blueHalo.TranslateTo(
                        Width / 2 - (_blueHalo.X + _blueHalo.Width / 2),
                        Height / 2 - (_blueHalo.Y + _blueHalo.Height / 2),
                        500,
                        Easing.Linear);

                // The page background becomes the halo color before the frame is removed, so the
                // removal causes no visible flash.
                IsContentLayoutVisible = true;
                BackgroundColor = (Color)Application.Current.Resources["PrintersViewColor"];
                MainLayout.Children.Remove(_blueHalo);
            }
            catch (Exception ex) { ProxyLogger.Instance.Error(GetType(), ex, "Error animating blue halo on feedback view."); }
        }

        private async Task AnimateHaloOut()
        {
            try
            {
                // Reverses the intro: hide the content, restore the normal background, then re-add
                // the frame, which still holds its translation.
                IsContentLayoutVisible = false;
                BackgroundColor = (Color)Application.Current.Resources["AppBackgroundColor"];
                MainLayout.Children.Insert(0, _blueHalo);
                // A zero translation returns the frame to its off-screen start position.
                await _blueHalo.TranslateTo(0, 0, 500, Easing.Linear);
            }
            catch (Exception ex) { ProxyLogger.Instance.Error(GetType(), ex, "Error animating blue halo on feedback view."); }
        }

        private async Task OnFiveStars()
        {
            if (Microsoft.Maui.Devices.DeviceInfo.Platform == Microsoft.Maui.Devices.DevicePlatform.iOS)
            {
                await Microsoft.Maui.ApplicationModel.Browser.OpenAsync(_iOsAppReviewPage);
            }
            else
            {
                await Microsoft.Maui.ApplicationModel.Browser.OpenAsync(_androidAppReviewPage);
            }

            // Raised only after the browser call returns.
            CloseEvent?.Invoke(this, FeedbackUserResponse.Liked);
            Helpers.AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Environment", "Rate this app", "Rating : Five Stars"));
        }
        
        private async Task OnAppNeedsWork()
        {
            var vm = new ViewModels.ReviewAppNeedsWorkViewModel();
            // The popup always closes. The snackbar and this page's CloseEvent happen only when
            // feedback was sent; otherwise the prompt stays open.
            vm.CloseEvent += async (s, didSendFeedback) =>
            {
                await Common.CustomNavigation.ClosePopupAsync();

                if (didSendFeedback)
                {
                    await Common.CustomNavigation.ShowSnackbarMessage("ReviewAppNeedsWork_FeedbackSentMessage".Localize());
                    CloseEvent?.Invoke(this, FeedbackUserResponse.NeedsWork);
                }
            };

            var popup = new PartialViews.ReviewAppNeedsWorkPopup(vm);
            await Common.CustomNavigation.OpenPopup(popup);
            // Focus is set on the main thread after the popup has opened.
            await MainThread.InvokeOnMainThreadAsync(vm.SetFocus);
            Helpers.AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Environment", "Rate this app", "Rating : Needs Work"));
        }

        private async Task OnAskMeLater()
        {
            // Awaited so the exit animation finishes before listeners react to CloseEvent.
            await AnimateHaloOut();

            CloseEvent?.Invoke(this, FeedbackUserResponse.AskAgainLater);
            Helpers.AnalyticsHelper.TryLogAnalytics(() => Common.Analytics?.LogEvent("Environment", "Rate this app", "Rating : Ask me later"));
        }

        /// <summary>
        /// The explicit values fix each response's numeric value.
        /// </summary>
        public enum FeedbackUserResponse
        {
            Liked = 0,
            NeedsWork = 1,
            AskAgainLater = 2
        }
    }
}
