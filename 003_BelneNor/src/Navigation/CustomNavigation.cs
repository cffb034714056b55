/*
 * Wraps a NavigationPage shown as the detail of a FlyoutPage and routes every push and pop through
 * one private Navigate step. That step runs on the main thread. It shows a spinner, closes tracked
 * popups and raises BeforeNavigation, then runs the page change and raises AfterNavigation; it
 * hides the spinner on request. SetAppMainPage must run first, because it creates the
 * NavigationPage that almost every member dereferences. The class also tracks popups opened
 * through it in a stack, keeps one snackbar and opens or closes the flyout menu.
 */
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using CloudFileProvider.ServiceProxy;
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.PartialViews;
using BelneNor.Pages;
using BelneNor.PlatformDependencies;
using BelneNor.Resources.Translations;
using BelneNor.ViewModels;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Primitives;
using CymeNia.Logging;
using CloudFileProvider.UI.Mobile.Services;
using System.Collections.Concurrent;
using Application = Microsoft.Maui.Controls.Application;
using Page = Microsoft.Maui.Controls.Page;

namespace BelneNor.Navigation;

public class CustomNavigation
{
    /// <summary>
    /// Holds the one snackbar shown through this class; each new message dismisses and replaces it.
    /// </summary>
    private ISnackbar _snackbar;
    private readonly SpinnerService _spinnerService;

    /// <summary>
    /// Occurs before the page is navigated to.
    /// </summary>
    public event EventHandler<CustomNavigationEventArgs> BeforeNavigation
    {
        add
        {
            // Removing before adding makes subscription idempotent: a handler subscribed twice is
            // still invoked only once per navigation.
            _beforeNavigation -= value;
            _beforeNavigation += value;
        }
        remove => _beforeNavigation -= value;
    }

    /// <summary>
    /// Occurs after the page has been navigated to.
    /// </summary>
    public event EventHandler<CustomNavigationEventArgs> AfterNavigation
    {
        add
        {
            // Same de-duplication as BeforeNavigation.
            _afterNavigation -= value;
            _afterNavigation += value;
        }
        remove => _afterNavigation -= value;
    }

    private FlyoutPage FlyoutPage { get; }
    /// <summary>
    /// Null until SetAppMainPage runs; it is replaced, not reused, on each later call.
    /// </summary>
    private NavigationPage NavigationPageInstance { get; set; }

    /// <summary>
    /// The null-conditional access makes this null before SetAppMainPage, which CanPushPageOfType
    /// checks; ModalStack and IsAtRoot have no such guard and throw then.
    /// </summary>
    public IReadOnlyList<Page> NavigationStack => NavigationPageInstance?.Navigation?.NavigationStack;
    public IReadOnlyList<Page> ModalStack
        => NavigationPageInstance.Navigation.ModalStack;


    public bool IsAtRoot => NavigationStack.Count == 1;

    private EventHandler<CustomNavigationEventArgs> _beforeNavigation;
    private EventHandler<CustomNavigationEventArgs> _afterNavigation;

    #region Popups

    // Use a ConcurrentStack to atomically manage popup stack
    private readonly ConcurrentStack<Popup> _popupStack = new();

    #endregion

    public CustomNavigation(FlyoutPage flyoutPage, SpinnerService spinnerService)
    {
        FlyoutPage = flyoutPage;
        _spinnerService = spinnerService;
    }

    /// <summary>
    /// Builds a fresh NavigationPage around the given page, so any earlier navigation stack is
    /// discarded, and installs the flyout as the application's main page.
    /// </summary>
    public void SetAppMainPage(Page page)
    {
        NavigationPageInstance = new NavigationPage(page)
        {
            BarBackgroundColor = Common.IsELMLite  ? (Color)Application.Current.Resources["ELMLiteAppBarColor"] : (Color)Application.Current.Resources["AppBarColor"],
            BarTextColor = (Color)Application.Current.Resources["WhiteTextColor"]
        };

        FlyoutPage.Detail = NavigationPageInstance;

        Application.Current.MainPage = FlyoutPage;

        // Each call adds one more connectivity handler; the handler reads NavigationPageInstance
        // when the event fires, so it always checks the current main page.
        HandleInternetConnectivityChanges();
    }

    public async Task PushAsync(Page page, string customLoadingLocalizationKey = null, bool hideLoadingAfter = true)
    {
        // Animation is turned off and navBack is false, so listeners see a forward navigation to
        // the pushed page.
        await Navigate(async () => { await NavigationPageInstance.Navigation.PushAsync(page, false).ConfigureAwait(false); }, page, false,
            customLoadingLocalizationKey, hideLoadingAfter, nameof(PushAsync)).ConfigureAwait(false);
    }

    public void RemovePage(Page page)
    {
        // The containment check makes removing a page that is not on the stack a no-op.
        if (NavigationPageInstance.Navigation.NavigationStack.Contains(page))
        {
            NavigationPageInstance.Navigation.RemovePage(page);
        }
    }

    public void InsertPageBefore(Page page, Page before)
    {
        NavigationPageInstance.Navigation.InsertPageBefore(page, before);
    }

    public async Task PopAsync(string customLoadingLocalizationKey = null, bool hideLoadingAfter = true)
    {
        await PopAsync(false, customLoadingLocalizationKey, hideLoadingAfter).ConfigureAwait(false);
    }

    public async Task PopToRootAsync(string customLoadingLocalizationKey = null, bool hideLoadingAfter = true)
    {
        await PopToRootAsync(false, customLoadingLocalizationKey, hideLoadingAfter).ConfigureAwait(false);
    }

    public Task PopToPageAsync(Type pageType, string customLoadingLocalizationKey = null, bool hideLoadingAfter = true)
    {
        // First throws InvalidOperationException when no page of that type is on the stack, and
        // picks the match nearest the root when several exist.
        Page pageToPopTo = NavigationStack.First((p) => p.GetType() == pageType);

        return PopToPageAsync(pageToPopTo, customLoadingLocalizationKey, hideLoadingAfter);
    }

    public async Task<bool> PopToPageAsync(Page page, string customLoadingLocalizationKey = null, bool hideLoadingAfter = true)
    {
        // Yields -1 when the page is not on the stack, in which case nothing navigates and false
        // is returned.
        var matchingPageIndex = NavigationStack.ToList().IndexOf(NavigationStack.FirstOrDefault((p) => p == page));
        if (matchingPageIndex == -1)
        {
            return false;
        }

        // Example: stack [A, B, C, D] and page B at index 1 gives 4 - 1 - 1 = 2 pages to remove,
        // and NavigationStack[^3] is B itself.
        var countOfPagesToRemove = NavigationStack.Count - matchingPageIndex - 1;
        var destinationPage = NavigationStack[^(countOfPagesToRemove + 1)];
        
        await Navigate(() => DeviceHelper.RunOnMainThreadAsync(() =>
            {
                // The Count > 1 check means the root page is never removed, whatever the count.
                while (countOfPagesToRemove > 0 && NavigationStack.Count > 1)
                {
                    // The index stays fixed because each removal shifts the following pages down;
                    // with [A, B, C, D] it removes C, then D.
                    RemovePage(NavigationStack[matchingPageIndex + 1]);
                    countOfPagesToRemove--;
                }
            }), destinationPage, false,
            customLoadingLocalizationKey, hideLoadingAfter, nameof(PopToPageAsync)).ConfigureAwait(false);

        return true;
    }

    /// <summary>
    /// Pops to the page before the specified page.
    /// </summary>
    /// <param name="thisPage"></param>
    /// <exception cref="ArgumentException">Thrown if no page exists before the specified page.</exception>
    /// <exception cref="ArgumentNullException">Thrown if argument is null.</exception>
    public Task PopToPageBeforeThisPage(Page thisPage, string customLoadingLocalizationKey = null,
        bool hideLoadingAfter = true)
    {
        if (thisPage == null)
        {
            throw new ArgumentNullException(nameof(thisPage));
        }

        var navigationStackList = NavigationStack.ToList();
        // A page that is absent gives -1 - 1 = -2, and the root page gives -1; both throw the
        // ArgumentException below.
        var index = navigationStackList.IndexOf(navigationStackList.FirstOrDefault((p) => p == thisPage)) - 1; // one before this page

        if (index < 0)
        {
            throw new ArgumentException($"No pages exist before the specified page {(thisPage.GetType())}.");
        }

        Type pageInStackType = (navigationStackList[index].GetType());

        // Navigation goes by type, so if the same page type also sits nearer the root, the pop
        // goes to that earlier page instead.
        return PopToPageAsync(pageInStackType, customLoadingLocalizationKey, hideLoadingAfter);
    }

    /// <summary>
    /// Push a new customPage to stack instead of hidden overlayed customPage.
    /// 
    /// </summary>
    /// <param name="page">Page to be shown</param>
    /// <returns>Execution of task</returns>
    public async Task PushModalAsync(Page page, string customLoadingLocalizationKey = null, bool hideLoadingAfter = true)
    {
        await Navigate(async () => { await NavigationPageInstance.Navigation.PushModalAsync(page, false).ConfigureAwait(false); }, page, false, customLoadingLocalizationKey, hideLoadingAfter, nameof(PushModalAsync)).ConfigureAwait(false);
    }

    public async Task PopModalAsync(string customLoadingLocalizationKey = null, bool hideLoadingAfter = true, Type pageToBePopped = null)
    {
        await PopModalAsync(false, customLoadingLocalizationKey, hideLoadingAfter, pageToBePopped).ConfigureAwait(false);
    }

    public void HandleInternetConnectivityChanges()
    {
        Connectivity.ConnectivityChanged += async (_, _) =>
        {
            var currentPage = NavigationPageInstance.CurrentPage;
            // The is-pattern binds tighter than &&, so the alert appears only when the current
            // page is one of these pages and the internet check fails. A FileBrowserPage counts
            // only when its view model's file service is a cloud file service.
            if (currentPage is FileLocationPage or FlukeLinkWareAuthPage or FlukeLinkWareProjectBrowserPage or FileBrowserPage { ViewModel.FileService: ICloudFileService } && !await Common.ConnectedToInternet())
            {
                await ShowNoInternetMessage();
            }
        };
    }

    public async Task ShowNoInternetMessage()
    {
        if (NavigationPageInstance?.CurrentPage is not null)
        {
            await NavigationPageInstance.CurrentPage.DisplayAlert(nameof(AppResource.NoInternetCaption).Localize(), nameof(AppResource.NoInternetMessage).Localize(), nameof(AppResource.OK).Localize());
        }
        // Runs after the alert has been dismissed and also when there is no current page; on
        // Android 10 or later it opens the system network settings.
        if (DeviceInfo.Platform == DevicePlatform.Android && DeviceInfo.Version.Major >= 10)
        {
            Common.GetInstance<IExternalApplicationUtil>().LaunchNetworkSettings();
        }
    }


    public async Task DisplayAlertMessage(string title, string message)
    {
        if (NavigationPageInstance?.CurrentPage is not null)
        {
            await NavigationPageInstance.CurrentPage.DisplayAlert(title, message, nameof(AppResource.OK).Localize());
        }
    }

    #region Public Methods

    public async Task GoBack(string customLoadingLocalizationKey = null, bool hideLoadingAfter = true)
    {
        // Flyout pages on the modal stack are ignored, so back closes a real modal first, then a
        // pushed page. At the root it still runs PopToRootAsync, which raises the navigation
        // events and marks them as a back navigation.
        if (ModalStack.Any(p => p is not Microsoft.Maui.Controls.FlyoutPage))
        {
            await PopModalAsync(true, customLoadingLocalizationKey, hideLoadingAfter).ConfigureAwait(false);
        }
        else if (!IsAtRoot)
        {
            await PopAsync(true, customLoadingLocalizationKey, hideLoadingAfter).ConfigureAwait(false);
        }
        else
        {
            await PopToRootAsync(true, customLoadingLocalizationKey, hideLoadingAfter).ConfigureAwait(false);
        }
    }

    public async Task ShowLoadingSpinner(string spinnerTextResourceKey)
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            try
            {
                // The spinner is started fire-and-forget, so this returns before it is shown;
                // asynchronous failures are logged as warnings, and the catch sees only
                // synchronous ones.
                _spinnerService.ShowSpinner(spinnerTextResourceKey.Localize())
                    .SafeFireAndForget(ex => { ProxyLogger.Instance.Warn("Failed to show spinner", ex); });
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error showing loading spinner.");
            }
        });
    }

    public async Task HideLoadingSpinner()
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            try
            {
                // Hiding is awaited, unlike showing, so callers resume once the spinner service
                // has finished hiding it.
                await _spinnerService.HideSpinner();
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error hiding loading spinner.");
            }
        });
    }

    #endregion

    #region SnackBarMessages

    /// <summary>
    /// Displays a simple snackbar message with a button opposite to the message with a button action and text.
    /// </summary>
    /// <param name="messageText">The text message to display</param>
    /// <param name="buttonText">The text for the button in the snackbar</param>
    /// <param name="buttonAction">The function to call when the button is clicked.</param>
    /// <param name="duration">The number of seconds the snackbar shows up.  Default is 4 seconds.</param>
    public async Task ShowSnackbarMessage(string messageText, string buttonText = null, Action buttonAction = null, int duration = 4)
    {
        await DeviceHelper.RunOnMainThreadAsync(() =>
        {
            // Dismissing first keeps at most one snackbar on screen.
            _snackbar?.Dismiss();
            // The button is used only when both text and action are given; otherwise the snackbar
            // has no action, and its button text is the given text or an empty string.
            if (!string.IsNullOrEmpty(buttonText) && buttonAction != null)
                _snackbar = Snackbar.Make(messageText, buttonAction, buttonText, TimeSpan.FromSeconds(duration));
            else
                _snackbar = Snackbar.Make(messageText, null, buttonText ?? string.Empty, TimeSpan.FromSeconds(duration));

            _snackbar.Show();
            Vibration.Vibrate();
        });
    }

    /// <summary>
    /// Dismiss the presently displayed snackbar if one is showing.
    /// </summary>
    public async Task DismissSnackbarMessage()
    {
        await DeviceHelper.RunOnMainThreadAsync(() =>
        {
            _snackbar?.Dismiss();
            _snackbar = null;
        });
    }

    #endregion

    #region Utility
    /// <summary>
    /// Returns false before SetAppMainPage, because the stack is then null.
    /// </summary>
    public bool CanPushPageOfType(Type type)
    {
        if (NavigationStack is null)
        {
            return false;
        }

        // Get the last Page in the current navigation stack
        var lastPage = NavigationStack[^1];

        // Return false if the last page is of the same type as the specified type
        return lastPage.GetType() != type;
    }

    public void InvokeAfterNavigationEvent(Page fromPage, Page toPage, bool navBack)
    {
        // The sender is null here, whereas Navigate passes this instance.
        _afterNavigation?.Invoke(null, new CustomNavigationEventArgs(fromPage, toPage, navBack));
    }

    #endregion

    #region Popup

    /// <summary>
    /// Open passed popup in a popup-in-popup chain
    /// </summary>
    public async Task OpenPopup(Popup popupContent, Thickness? padding = null)
    {
        // Pushed before it is shown so that ClosePopupAsync or CloseAllPopups can reach it once it
        // is on screen. It is shown over the top page of the navigation stack, not over a modal
        // page.
        _popupStack.Push(popupContent);

        await MainThread.InvokeOnMainThreadAsync(() =>
        {
            CommunityToolkit.Maui.Views.PopupExtensions.ShowPopup<Popup>(NavigationStack.Last(), popupContent);
            if (popupContent is IResizablePopup resizePopup)
                resizePopup.UpdateSize();
        });
    }

    /// <summary>
    /// Open a simple popup with title, message and optional (cancel) button
    /// </summary>
    /// <param name="title">Title of the popup</param>
    /// <param name="message">Message of the popup's main content</param>
    /// <param name="acceptText">Content of the accept button in the popup</param>
    /// <param name="cancelText">Content of the cancel button in the popup</param>
    /// <param name="showCancelButton">Specifies if the cancel button is shown.</param>
    /// <param name="acceptAction">Action of the accept button in the popup. Called after popup is closed.</param>
    /// <param name="cancelAction">Action of the cancel button in the popup. Called after popup is closed.</param>
    /// <param name="awaitPopupClose">Function returns after the popup was closed by the user.</param>
    public async Task OpenPopupMessage(string title,
        string message, string acceptText = null,
        string cancelText = null,
        bool showCancelButton = false,
        Action acceptAction = null,
        Action cancelAction = null,
        bool awaitPopupClose = false)
    {
        // Starts at zero, so WaitAsync stays blocked until a button command or the Closed handler
        // releases it.
        var waitSemaphore = new SemaphoreSlim(0);

        // Shared by both commands and the Closed handler. The first of them to run sets it, so a
        // second tap does nothing and the semaphore is released at most once.
        var actionIsRunning = false;

        var vm = new BasicPopupViewModel()
        {
            Title = title,
            Message = message,
            DoShowSecondaryButton = showCancelButton,
            PrimaryButtonCommand = new AsyncCommand(async () =>
            {
                if (actionIsRunning)
                {
                    return;
                }
                actionIsRunning = true;
                // The popup is closed and the waiting caller released before the button's action
                // is invoked.
                await ClosePopupAsync();
                if (awaitPopupClose)
                {
                    waitSemaphore.Release();
                }
                waitSemaphore.Dispose();
                acceptAction?.Invoke();
            }),
            SecondaryButtonCommand = new AsyncCommand(async () =>
            {
                if (actionIsRunning)
                {
                    return;
                }
                actionIsRunning = true;
                await ClosePopupAsync();
                if (awaitPopupClose)
                {
                    waitSemaphore.Release();
                }
                waitSemaphore.Dispose();
                cancelAction?.Invoke();
            }),
        };

        // A null text leaves the view model's default button text in place.
        if (acceptText != null)
            vm.PrimaryButtonText = acceptText;
        if (cancelText != null)
            vm.SecondaryButtonText = cancelText;

        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            var popupContent = new BasicPopup(vm);
            // Handles the popup being closed without either button; that path releases the waiting
            // caller when awaiting was requested and no button ran first.
            popupContent.Closed += (_, _) =>
            {
                if (awaitPopupClose && !actionIsRunning)
                {
                    actionIsRunning = true;
                    waitSemaphore.Release();
                }
            };
            await OpenPopup(popupContent, new Thickness(24,20,24,6));
            if (awaitPopupClose)
            {
                // Waits inside the main-thread delegate, so the returned task finishes only after
                // the popup has been closed.
                await waitSemaphore.WaitAsync();
            }
        });
    }

    public async Task ClosePopupAsync()
    {
        // Closes only the most recently opened popup still in the stack; an empty stack does
        // nothing.
        if (_popupStack.TryPop(out var popup) && popup is not null)
        {
            await popup.CloseAsync();
        }
    }

    public void CloseAllPopups()
    {
        // Drains the stack newest-first and uses the synchronous Close, so nothing is awaited
        // while popups close.
        while (!_popupStack.IsEmpty)
        {
            _popupStack.TryPop(out var popup);
            popup?.Close();
        }
    }
    #endregion

    #region Flyout

    public void DismissMenu()
    {
        FlyoutPage.IsPresented = false;
    }

    public void ShowMenu()
    {
        FlyoutPage.IsPresented = true;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Pop page from stack of NavigationPage
    /// </summary>
    private async Task PopAsync(bool navBack = false, string customLoadingLocalizationKey = null, bool hideLoadingAfter = true)
    {
        var navigationStackList = NavigationPageInstance.Navigation.NavigationStack;
        // Example: stack [A, B, C] gives index 1, so the destination is B. With only the root page
        // the index is -1, and PopToRootAsync runs instead.
        var index = navigationStackList.Count - 2; // one before top/current page
        if (index >= 0)
        {
            var toPage = navigationStackList[index];
            await Navigate(async () => { await NavigationPageInstance.Navigation.PopAsync(false).ConfigureAwait(false); }, toPage, navBack, customLoadingLocalizationKey, hideLoadingAfter, nameof(PopAsync)).ConfigureAwait(false);
        }
        else
        {
            await PopToRootAsync(navBack, customLoadingLocalizationKey, hideLoadingAfter).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Pops the top modal page, or only if it is of the given type.
    /// </summary>
    private async Task PopModalAsync(bool navBack = false, string customLoadingLocalizationKey = null, bool hideLoadingAfter = true, Type pageTypeToBePopped = null)
    {
        // With two or more modals the destination is the modal beneath the top one. Otherwise it
        // is taken from the navigation stack, falling back to its first page.
        var index = ModalStack.Count - 2; // one before top/current page
        Page destinationPage = null;
        if (index >= 0)
        {
            destinationPage = ModalStack[^2];
        }
        else if (NavigationStack.Count - 2 >= 0) // one before top/current page)
        {
            destinationPage = NavigationStack[^2];
        }

        destinationPage ??= NavigationStack.FirstOrDefault();
        
        await Navigate(async () =>
            {
                // The pop happens only when a modal exists and, if a type was given, the top modal
                // has that type. When it does not, Navigate still shows the spinner, closes popups
                // and raises both events.
                if (ModalStack.Any() &&
                    (pageTypeToBePopped == null || ModalStack.Last().GetType() == pageTypeToBePopped))
                {
                    try
                    {
                        await NavigationPageInstance.Navigation.PopModalAsync(false).ConfigureAwait(false);
                    }
                    catch { }
                }
            }, destinationPage, navBack,
            customLoadingLocalizationKey, hideLoadingAfter, nameof(PopModalAsync)).ConfigureAwait(false);
    }

    /// <summary>
    /// Pops to the root page.
    /// </summary>
    /// <param name="navBack">Indicates whether the navBack was pressed.</param>
    private async Task PopToRootAsync(bool navBack = false, string customLoadingLocalizationKey = null, bool hideLoadingAfter = true)
    {
        // The destination reported to listeners is the root page, or null when the stack is empty.
        await Navigate(async () => { await NavigationPageInstance.Navigation.PopToRootAsync(false).ConfigureAwait(false); }, NavigationStack.FirstOrDefault(), navBack,
            customLoadingLocalizationKey, hideLoadingAfter, nameof(PopToRootAsync)).ConfigureAwait(false);
    }

    /// <summary>
    /// The order is fixed: spinner shown, popups closed, BeforeNavigation, navigation action,
    /// AfterNavigation. If the action throws, AfterNavigation is not raised, but the finally block
    /// still hides the spinner when hideLoadingAfter is true.
    /// </summary>
    private async Task Navigate(Func<Task> navigationAction, Page destinationPage, bool navBack,
        string customLoadingLocalizationKey, bool hideLoadingAfter, string callingMethod )
    {
        var message = $"CustomNavigation - {callingMethod}";
        if (destinationPage is not null)
        {
            message += $": Destination page is {destinationPage.GetType()}.";
        }

        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            var defaultKey = nameof(AppResource.Spinner_Loading);
            await ShowLoadingSpinner(customLoadingLocalizationKey ?? defaultKey);

            try
            {
            //Close all popups with this instance
            CloseAllPopups();

            // FromPage is captured before the action runs, so both events receive the same
            // arguments with the page being left; ToPage is the destination worked out by the
            // caller.
            var actionArgs = new CustomNavigationEventArgs(NavigationPageInstance?.CurrentPage, destinationPage, navBack);

            _beforeNavigation?.Invoke(this, actionArgs);

            await navigationAction();

            _afterNavigation?.Invoke(this, actionArgs);
            }
            finally
            {
            // Passing false leaves the spinner visible, and the caller then has to call
            // HideLoadingSpinner itself.
            if (hideLoadingAfter)
            {
                await HideLoadingSpinner();
            }
            }
        });
    }
    #endregion
}

public class CustomNavigationEventArgs : EventArgs
{
    public CustomNavigationEventArgs(Page fromPage, Page toPage, bool navBack)
    {
        FromPage = fromPage;
        ToPage = toPage;
        NavBack = navBack;
    }

    public Page FromPage { get; }
    public Page ToPage { get; }
    public bool NavBack { get; }
}
