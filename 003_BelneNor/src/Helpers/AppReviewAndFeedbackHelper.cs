using BelneNor.Pages;
using Microsoft.Maui.ApplicationModel;
using System;
using System.Threading.Tasks;
using CymeNia.Logging;
using BelneNor.ViewModels;

namespace BelneNor.Helpers;

// This class that manages tracking the number of labels printed and then prompting the user to review the app.
// This prompt comes in two flavors. 
// The first flavor of the prompt is app-initiated. This is triggered by the app as users are printing labels. 
// Once a user has printed 100 labels we will display a prompt 0 to 2 times. We display this prompt 
// 0 to 2 times inclusive. Some users will be prompted 0 times and some will be prompted 1 or 2 times.
// The second flavor of the prompt is user-initiated. This is triggered by the user via the menu.
public static class AppReviewAndFeedbackHelper
{
    #region Constants
    /// <summary>
    /// These keys are persisted in settings, and renaming one loses the saved state.
    /// </summary>
    const string _totalNumberOfLabelsPrintedSinceLastAppReviewKey = "app_numberOfLabelsPrintedKey";
    const string _hasAlreadyReviewedTheAppKey = "app_hasAlreadyReviewedTheAppKey";
    const string _hasReviewedSinceMajorReleaseKey = "app_hasReviewedSinceMajorReleaseKey";
    const string _numberOfTimesPromptedSinceLastReleaseKey = "app_numberOfTimesPromptedSinceLastReleaseKey";
    const int _totalNumberOfLabelsPrintedThreshold = 100;
    const int _maxNumberOfTimesToPromptForReview = 2;
    #endregion

    #region Properties
    /// <summary>
    /// Cached after the first read. Counts are stored as double and truncated to int on read.
    /// </summary>
    static int? _totalNumberOfLabelsPrintedSinceLastAppReview;
    public static int TotalNumberOfLabelsPrintedSinceLastAppReview
    {
        get
        {
            if (_totalNumberOfLabelsPrintedSinceLastAppReview.HasValue)
            {
                return _totalNumberOfLabelsPrintedSinceLastAppReview.Value;
            }
            _totalNumberOfLabelsPrintedSinceLastAppReview = (int)Settings.GetSettings(_totalNumberOfLabelsPrintedSinceLastAppReviewKey, 0d);
            return _totalNumberOfLabelsPrintedSinceLastAppReview.Value;
        }

        // Settings are written only when the value changes, which avoids redundant writes.
        private set
        {
            if (!_totalNumberOfLabelsPrintedSinceLastAppReview.HasValue || _totalNumberOfLabelsPrintedSinceLastAppReview.Value != value)
            {
                _totalNumberOfLabelsPrintedSinceLastAppReview = value;
                Settings.SetSettings(_totalNumberOfLabelsPrintedSinceLastAppReviewKey, (double)_totalNumberOfLabelsPrintedSinceLastAppReview.Value);
            }
        }
    }


    static bool? _hasAlreadyReviewedTheApp;
    public static bool HasAlreadyReviewedTheApp
    {
        get
        {
            if (_hasAlreadyReviewedTheApp.HasValue)
            {
                return _hasAlreadyReviewedTheApp.Value;
            }
            _hasAlreadyReviewedTheApp = Settings.GetSettings(_hasAlreadyReviewedTheAppKey, false);
            return _hasAlreadyReviewedTheApp.Value;
        }

        private set
        {
            if (!_hasAlreadyReviewedTheApp.HasValue || _hasAlreadyReviewedTheApp.Value != value)
            {
                _hasAlreadyReviewedTheApp = value;
                Settings.SetSettings(_hasAlreadyReviewedTheAppKey, _hasAlreadyReviewedTheApp.Value);
            }
        }
    }

    static bool? _hasReviewedSinceMajorRelease;
    public static bool HasReviewedSinceMajorRelease
    {
        get
        {
            if (_hasReviewedSinceMajorRelease.HasValue)
            {
                return _hasReviewedSinceMajorRelease.Value;
            }
            _hasReviewedSinceMajorRelease = Settings.GetSettings(_hasReviewedSinceMajorReleaseKey, false);
            return _hasReviewedSinceMajorRelease.Value;
        }

        private set
        {
            if (!_hasReviewedSinceMajorRelease.HasValue || _hasReviewedSinceMajorRelease.Value != value)
            {
                _hasReviewedSinceMajorRelease = value;
                Settings.SetSettings(_hasReviewedSinceMajorReleaseKey, _hasReviewedSinceMajorRelease.Value);
            }
        }
    }

    static int? _numberOfTimesPromptedSinceLastRelease;
    public static int NumberOfTimesPromptedSinceLastRelease
    {
        get
        {
            if (_numberOfTimesPromptedSinceLastRelease.HasValue)
            {
                return _numberOfTimesPromptedSinceLastRelease.Value;
            }
            _numberOfTimesPromptedSinceLastRelease = (int)Settings.GetSettings(_numberOfTimesPromptedSinceLastReleaseKey, 0d);
            return _numberOfTimesPromptedSinceLastRelease.Value;
        }

        private set
        {
            if (!_numberOfTimesPromptedSinceLastRelease.HasValue || _numberOfTimesPromptedSinceLastRelease.Value != value)
            {
                _numberOfTimesPromptedSinceLastRelease = value;
                Settings.SetSettings(_numberOfTimesPromptedSinceLastReleaseKey, (double)_numberOfTimesPromptedSinceLastRelease.Value);
            }
        }
    }
    #endregion

    /// <summary>
    /// After a major-version upgrade, users who have not reviewed get a fresh prompt allowance.
    /// </summary>
    static AppReviewAndFeedbackHelper()
    {
        if (!HasAlreadyReviewedTheApp && IsFirstTimeRunSinceMajorAppUpgrade())
        {
            NumberOfTimesPromptedSinceLastRelease = 0;
            HasReviewedSinceMajorRelease = false;
        }
    }

    #region Public
    /// <summary>
    /// A negative argument would lower the count, because nothing here guards against it.
    /// </summary>
    public static void IncrementTotalNumberOfLabelsPrinted(int numberOfLabelsPrinted)
    {
        TotalNumberOfLabelsPrintedSinceLastAppReview += numberOfLabelsPrinted;
    }

    public static async Task<bool> CheckIfUserShouldBePromptedForReview()
    {
        try
        {
            if (!await Common.ConnectedToInternet())
            {
                return false;
            }

            // The threshold must be strictly exceeded, so exactly 100 labels does not trigger a
            // prompt.
            if (TotalNumberOfLabelsPrintedSinceLastAppReview <= _totalNumberOfLabelsPrintedThreshold)
            {
                return false;
            }

            // A review at any time, or feedback since the major release, stops all app-initiated
            // prompts.
            if (HasAlreadyReviewedTheApp || HasReviewedSinceMajorRelease)
            {
                return false;
            }

            // At most two app-initiated prompts are shown per major release.
            if (NumberOfTimesPromptedSinceLastRelease >= _maxNumberOfTimesToPromptForReview)
            {
                return false;
            }

            // If someone just started up the app after a crash. Chances are the user that experienced the crash 
            // might not be the user hitting the success threshold. Waiting a while will allow the crashes to revert 
            // to a normal level of frequency so we can really gauge the app's health
            var lastAppCrash = AppSettings.LastAppCrash;
            // No prompt is shown within seven days of the last recorded crash.
            if (lastAppCrash != null && DateTime.Now - lastAppCrash.Value < TimeSpan.FromDays(7))
            {
                return false;
            }

            return true;
        }
        catch (Exception ex)
        {
            ProxyLogger.Instance.Error(typeof(AppReviewAndFeedbackHelper), ex, $"Error occurred while attempting to check if the user should be prompted for an app review.");
        }
        // Any exception is treated as "do not prompt".
        return false;
    }

    public static async Task PromptUserForReview(bool isAppInitiated)
    {
        try
        {
            var promptForReviewPage = new PromptForReviewAndFeedbackPage(isAppInitiated);
            // Flags are only updated when the page closes; other responses close the page without
            // changing state.
            promptForReviewPage.CloseEvent += async (sender, feedbackUserResponse) =>
            {
                //Using a not if statement because if feedback is added to the enum values are likely to change making the original if check wrong.
                switch (feedbackUserResponse)
                {
                    //Stop prompting the user indefinetly if they've already reviewed us
                    case PromptForReviewAndFeedbackPage.FeedbackUserResponse.Liked:
                        // Liked stops prompting permanently, across releases.
                        HasAlreadyReviewedTheApp = true;
                        HasReviewedSinceMajorRelease = true;
                        break;
                    //We need to stop prompting someone if we got a chance to respond to their feedback

                    case PromptForReviewAndFeedbackPage.FeedbackUserResponse.NeedsWork:
                        // NeedsWork stops prompting only until the next major release.
                        HasReviewedSinceMajorRelease = true;
                        break;
                    default:
                        break;
                }

                await Common.CustomNavigation.PopToRootAsync(null);
            };
            await Common.CustomNavigation.PushAsync(promptForReviewPage, null);

            // The count and reset happen after the push and do not wait for the user's response.
            // User-initiated prompts never use up the allowance.
            if (isAppInitiated)
            {
                NumberOfTimesPromptedSinceLastRelease++;
                // Resetting to zero means at least another 100 labels are needed before the next
                // prompt.
                TotalNumberOfLabelsPrintedSinceLastAppReview = 0;
            }
        }
        catch (Exception ex)
        {
            ProxyLogger.Instance.Error(typeof(AppReviewAndFeedbackHelper), ex, $"Error attempting to launch prompt for review page.");
        }
    }
    #endregion

    #region Private
    /// <summary>
    /// Returns true only on the first launch of a version whose major number is higher than the
    /// previous one.
    /// </summary>
    private static bool IsFirstTimeRunSinceMajorAppUpgrade()
    {
        if (!VersionTracking.IsFirstLaunchForCurrentVersion)
        {
            return false;
        }

        // A first launch without a readable previous or current version counts as an upgrade
        if (!Version.TryParse(VersionTracking.PreviousVersion, out Version previousVersion)
            || !Version.TryParse(VersionTracking.CurrentVersion, out Version currentVersion))
        {
            return true;
        }

        return currentVersion.Major > previousVersion.Major;
    }
    #endregion
}
