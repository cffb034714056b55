/*
 * Keeps a persisted on/off flag for each first-time coaching guide and builds and removes the
 * ElmLite overlay guides that sit on a caller's AbsoluteLayout. Each flag is read from and written
 * to Settings under its own key string. The AppType switch methods pick which per-app flag to read
 * or clear. Each SetUp method adds a dark scrim BoxView to both the caller's scrim list and the
 * layout, then adds or re-lays its guide view on top. Tapping a guide's Got-it button calls the
 * matching Hide method with userDismissed true, which clears that flag so the guide is not offered
 * again. Hiding the ribbon guide this way chains straight into the ribbon-buttons guide.
 */
using BelneNor.Controls;
using BelneNor.Models.AppDefaults;
using BelneNor.PartialViews;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using PE.LabelEditor.Mobile.ExtensionMethods;
using SharedCommonUtilities;
using System.Collections.Generic;
using System.Linq;

namespace BelneNor
{
    /// <summary>
    /// Every member is static, so the flags' in-memory state, the tour stop and the bubble
    /// reference are shared by every caller for the life of the process.
    /// </summary>
    static class FirstTimeCoachingManager
    {
        /// <summary>
        /// Lets the first-launch seeding in ShowFirstTimeTapAgainToEditBubble run at most once per
        /// process. A later set to false in the same run therefore is not overwritten by a later
        /// read.
        /// </summary>
        static bool _checkForFirstLaunchEverOneTime = true;
        /// <summary>
        /// Each constant below is the Settings key for one guide's flag. Changing a key's text
        /// would make the app stop reading a flag already saved under the old text, so that guide
        /// would show again.
        /// </summary>
        const string _showFirstTimeAddKeyBlankApp = "_showFirstTimeAddKeyBlankApp";
        const string _showFirstTimeAddKeySlideApp = "_showFirstTimeAddKeySlideApp";
        const string _showFirstTimeAddKeyTubeApp = "_showFirstTimeAddKeyTubeApp";
        const string _showFirstTimeAddKeyVialApp = "_showFirstTimeAddKeyVialApp";

        const string _showFirstTimeInputTypesKeyPatchPanelApp = "_showFirstTimeInputTypesKeyPatchPanelApp";
        const string _showFirstTimeInputTypesKeyBlankApp = "_showFirstTimeInputTypesKeyBlankApp";
        const string _showFirstTimeInputTypesKeySleeveApp = "_showFirstTimeInputTypesKeySleeveApp";
        const string _showFirstTimeInputTypesKeyCableFlagApp = "_showFirstTimeInputTypesKeyCableFlagApp";
        const string _showFirstTimeInputTypesKeyCableWrapApp = "_showFirstTimeInputTypesKeyCableWrapApp";
        const string _showFirstTimeInputTypesKeyVialApp = "_showFirstTimeInputTypesKeyVialApp";
        const string _showFirstTimeInputTypesKeyTubeApp = "_showFirstTimeInputTypesKeyTubeApp";
        const string _showFirstTimeInputTypesKeySlideApp = "_showFirstTimeInputTypesKeySlideApp";

        const string _showFirstTimeTapAgainToEditBubbleKey = "_showFirstTimeTapAgainToEditBubbleKey";

        const string _showFirstTimeElmLiteLabelEditorArea = "_showFirstTimeElmLiteLabelEditorArea";
        const string _showFirstTimeElmLiteInsertDrawerArea = "_showFirstTimeElmLiteInsertDrawerArea";
        const string _showFirstTimeElmLiteRibbonArea = "_showFirstTimeElmLiteRibbonArea";
        const string _showFirstTimeElmLiteRibbonButtonsArea = "_showFirstTimeElmLiteRibbonButtonsArea";
        const string _showFirstTimeElmLiteMultiLabelButtonsArea = "_showFirstTimeElmLiteMultiLabelButtonsArea";

        /// <summary>
        /// This key's text differs from the constant's name; the text, not the name, is what is
        /// stored.
        /// </summary>
        const string _showPipemarkerAppFirstTimeAddKey = "_showPipemarkerFirstTimeAddKey";

        const string _showFirstTimeKeepAndScaleContentExperienceKey = "_showFirstTimeKeepAndScaleContentExperienceKey";

        const string _showFirstTimeInputTypesKeyCapsLock = "_showFirstTimeInputTypesKeyCapsLock";

        const string _showFirstTimeVoiceBubble = "_showFirstTimeVoiceBubble";
        /// <summary>
        /// Each flag property below reads its key with true as the fallback passed to Settings, so
        /// a guide counts as not yet seen until something sets its flag to false.
        /// </summary>
        internal static bool ShowFirstTimeInputTypesCapsLock
        {
            get => Settings.GetSettings(_showFirstTimeInputTypesKeyCapsLock, true);
            set => Settings.SetSettings(_showFirstTimeInputTypesKeyCapsLock, value);
        }

        internal static bool ShowFirstTimeInputTypesPatchPanelApp
        {
            get => Settings.GetSettings(_showFirstTimeInputTypesKeyPatchPanelApp, true);
            set => Settings.SetSettings(_showFirstTimeInputTypesKeyPatchPanelApp, value);
        }

        internal static bool ShowFirstTimeInputTypesBlankApp
        {
            get => Settings.GetSettings(_showFirstTimeInputTypesKeyBlankApp, true);
            set => Settings.SetSettings(_showFirstTimeInputTypesKeyBlankApp, value);
        }

        internal static bool ShowFirstTimeInputTypesSleeveApp
        {
            get => Settings.GetSettings(_showFirstTimeInputTypesKeySleeveApp, true);
            set => Settings.SetSettings(_showFirstTimeInputTypesKeySleeveApp, value);
        }

        internal static bool ShowFirstTimeInputTypesCableFlagApp
        {
            get => Settings.GetSettings(_showFirstTimeInputTypesKeyCableFlagApp, true);
            set => Settings.SetSettings(_showFirstTimeInputTypesKeyCableFlagApp, value);
        }

        internal static bool ShowFirstTimeInputTypesCableWrapApp
        {
            get => Settings.GetSettings(_showFirstTimeInputTypesKeyCableWrapApp, true);
            set => Settings.SetSettings(_showFirstTimeInputTypesKeyCableWrapApp, value);
        }

        internal static bool ShowFirstTimeInputTypesVialApp
        {
            get => Settings.GetSettings(_showFirstTimeInputTypesKeyVialApp, true);
            set => Settings.SetSettings(_showFirstTimeInputTypesKeyVialApp, value);
        }

        internal static bool ShowFirstTimeInputTypesTubeApp
        {
            get => Settings.GetSettings(_showFirstTimeInputTypesKeyTubeApp, true);
            set => Settings.SetSettings(_showFirstTimeInputTypesKeyTubeApp, value);
        }

        internal static bool ShowFirstTimeInputTypesSlideApp
        {
            get => Settings.GetSettings(_showFirstTimeInputTypesKeySlideApp, true);
            set => Settings.SetSettings(_showFirstTimeInputTypesKeySlideApp, value);
        }

        internal static bool ShowFirstTimeAddButtonBlankApp
        {
            get => Settings.GetSettings(_showFirstTimeAddKeyBlankApp, true);
            set => Settings.SetSettings(_showFirstTimeAddKeyBlankApp, value);
        }

        internal static bool ShowFirstTimeElmLiteLabelEditorArea
        {
            get => Settings.GetSettings(_showFirstTimeElmLiteLabelEditorArea, true);
            set => Settings.SetSettings(_showFirstTimeElmLiteLabelEditorArea, value);
        }

        internal static bool ShowFirstTimeElmLiteInsertDrawerArea
        {
            get => Settings.GetSettings(_showFirstTimeElmLiteInsertDrawerArea, true);
            set => Settings.SetSettings(_showFirstTimeElmLiteInsertDrawerArea, value);
        }

        internal static bool ShowFirstTimeElmLiteRibbonArea
        {
            get => Settings.GetSettings(_showFirstTimeElmLiteRibbonArea, true);
            set => Settings.SetSettings(_showFirstTimeElmLiteRibbonArea, value);
        }


        internal static bool ShowFirstTimeElmLiteRibbonButtonsArea
        {
            get => Settings.GetSettings(_showFirstTimeElmLiteRibbonButtonsArea, true);
            set => Settings.SetSettings(_showFirstTimeElmLiteRibbonButtonsArea, value);
        }

        internal static bool ShowFirstTimeElmLiteMultiLabelButtonsArea
        {
            get => Settings.GetSettings(_showFirstTimeElmLiteMultiLabelButtonsArea, true);
            set => Settings.SetSettings(_showFirstTimeElmLiteMultiLabelButtonsArea, value);
        }

        internal static bool ShowFirstTimeAddButtonSlideApp
        {
            get => Settings.GetSettings(_showFirstTimeAddKeySlideApp, true);
            set => Settings.SetSettings(_showFirstTimeAddKeySlideApp, value);
        }

        internal static bool ShowFirstTimeAddButtonTubeApp
        {
            get => Settings.GetSettings(_showFirstTimeAddKeyTubeApp, true);
            set => Settings.SetSettings(_showFirstTimeAddKeyTubeApp, value);
        }

        internal static bool ShowFirstTimeAddButtonVialApp
        {
            get => Settings.GetSettings(_showFirstTimeAddKeyVialApp, true);
            set => Settings.SetSettings(_showFirstTimeAddKeyVialApp, value);
        }

        internal static bool ShowFirstTimeVoiceBubble
        {
            get => Settings.GetSettings(_showFirstTimeVoiceBubble, true);
            set => Settings.SetSettings(_showFirstTimeVoiceBubble, value);
        }

        /// <summary>
        /// Unlike the other flags, this one falls back to false. It becomes true only by being
        /// seeded on the very first launch of the app, or by an explicit set.
        /// </summary>
        internal static bool ShowFirstTimeTapAgainToEditBubble
        {
            get
            {
                // Seeding is only tried while the stored value reads false. A flag that is already
                // true needs no change.
                if (!Settings.GetSettings(_showFirstTimeTapAgainToEditBubbleKey, false))
                {
                    // VersionTracking.IsFirstLaunchEver is true only on the first run after
                    // install. On any later run this block does nothing, and the flag keeps
                    // whatever was last stored.
                    if (Microsoft.Maui.ApplicationModel.VersionTracking.IsFirstLaunchEver && _checkForFirstLaunchEverOneTime)
                    {
                        // The guard is cleared before writing, so once the user dismisses the
                        // bubble during the first run (setting false), later reads in that run do
                        // not turn it back on.
                        _checkForFirstLaunchEverOneTime = false;
                        Settings.SetSettings(_showFirstTimeTapAgainToEditBubbleKey, true);

                    }
                }
                // The result is read back from Settings, not from a local, so it reflects the
                // value just seeded.
                return Settings.GetSettings(_showFirstTimeTapAgainToEditBubbleKey, false);
            }

            set => Settings.SetSettings(_showFirstTimeTapAgainToEditBubbleKey, value);
        }

        internal static bool ShowPipemarkerAppFirstTimeAddButton
        {
            get => Settings.GetSettings(_showPipemarkerAppFirstTimeAddKey, true);
            set => Settings.SetSettings(_showPipemarkerAppFirstTimeAddKey, value);
        }

        internal static bool ShowFirstTimeKeepAndScaleContentExperience
        {
            get => Settings.GetSettings(_showFirstTimeKeepAndScaleContentExperienceKey, true);
            set => Settings.SetSettings(_showFirstTimeKeepAndScaleContentExperienceKey, value);
        }

        /// <summary>
        /// Only the Custom, Slide, Vial and Tube apps have an add-button guide. Custom maps to the
        /// flag named for the blank app.
        /// </summary>
        internal static bool ShouldShowFirstTimeAddCoaching(AppType currentAppType)
        {
            switch (currentAppType)
            {
                case AppType.Custom:
                    return ShowFirstTimeAddButtonBlankApp;
                case AppType.Slide:
                    return ShowFirstTimeAddButtonSlideApp;
                case AppType.Vial:
                    return ShowFirstTimeAddButtonVialApp;
                case AppType.Tube:
                    return ShowFirstTimeAddButtonTubeApp;
                // Any other AppType never gets the add-button guide.
                default: return false;
            }
        }

        /// <summary>
        /// AppType values without a case are ignored, which matches ShouldShowFirstTimeAddCoaching
        /// returning false for them.
        /// </summary>
        internal static void DontShowFirstTimeAddCoachingAgainForThisApp(AppType currentAppType)
        {
            switch (currentAppType)
            {
                case AppType.Custom:
                    ShowFirstTimeAddButtonBlankApp = false;
                    break;
                case AppType.Slide:
                    ShowFirstTimeAddButtonSlideApp = false;
                    break;
                case AppType.Vial:
                    ShowFirstTimeAddButtonVialApp = false;
                    break;
                case AppType.Tube:
                    ShowFirstTimeAddButtonTubeApp = false;
                    break;

            }
        }

        /// <summary>
        /// Eight AppType values have an input-types guide, each with its own flag. CableWrapSleeve
        /// uses the sleeve flag and Custom uses the blank-app flag. Any other type returns false.
        /// </summary>
        internal static bool ShouldShowFirstTimeInputTypesCoaching(AppType currentAppType)
        {
            switch (currentAppType)
            {
                case AppType.CableFlag:
                    return ShowFirstTimeInputTypesCableFlagApp;
                case AppType.CableWrap:
                    return ShowFirstTimeInputTypesCableWrapApp;
                case AppType.CableWrapSleeve:
                    return ShowFirstTimeInputTypesSleeveApp;
                case AppType.Custom:
                    return ShowFirstTimeInputTypesBlankApp;
                case AppType.PatchPanel:
                    return ShowFirstTimeInputTypesPatchPanelApp;
                case AppType.Slide:
                    return ShowFirstTimeInputTypesSlideApp;
                case AppType.Vial:
                    return ShowFirstTimeInputTypesVialApp;
                case AppType.Tube:
                    return ShowFirstTimeInputTypesTubeApp;
                default: return false;
            }
        }

        /// <summary>
        /// This mirrors ShouldShowFirstTimeInputTypesCoaching case by case, so a type cleared here
        /// reads false there afterwards. Unlisted types are a no-op.
        /// </summary>
        internal static void DontShowFirstTimeInputTypesCoachingAgainForThisApp(AppType currentAppType)
        {
            switch (currentAppType)
            {
                case AppType.CableFlag:
                    ShowFirstTimeInputTypesCableFlagApp = false;
                    break;
                case AppType.CableWrap:
                    ShowFirstTimeInputTypesCableWrapApp = false;
                    break;
                case AppType.CableWrapSleeve:
                    ShowFirstTimeInputTypesSleeveApp = false;
                    break;
                case AppType.Custom:
                    ShowFirstTimeInputTypesBlankApp = false;
                    break;
                case AppType.PatchPanel:
                    ShowFirstTimeInputTypesPatchPanelApp = false;
                    break;
                case AppType.Slide:
                    ShowFirstTimeInputTypesSlideApp = false;
                    break;
                case AppType.Vial:
                    ShowFirstTimeInputTypesVialApp = false;
                    break;
                case AppType.Tube:
                    ShowFirstTimeInputTypesTubeApp = false;
                    break;
            }
        }

        /// <summary>
        /// Shows the ribbon guide and scrim, or re-lays a guide already present, for example after
        /// a rotation. Tablets in landscape get a scrim and popover to the right of the ribbon.
        /// Everything else gets a scrim above the ribbon and a popover just above it.
        /// </summary>
        internal static void SetUpFirstTimeElmLiteRibbonArea(AbsoluteLayout mainLayout, LabelRibbonViewBase ribbon, List<BoxView> scrimsList)
        {
            // A missing layout, ribbon or list leaves the screen untouched.
            if (mainLayout == null || ribbon == null || scrimsList == null) return;

            // The ribbon's position is taken in mainLayout's coordinates, because the scrim and
            // popover are placed with AbsoluteLayout bounds in that same space.
            var ribbonLocation = ribbon.GetPositionRelativeToAncestor(mainLayout);

            if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
            {
                var displayInfo = DeviceDisplay.MainDisplayInfo;

                //Landscape
                if (displayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    var scrim = new BoxView
                    {
                        Style = (Style)Application.Current.Resources["BoxViewDarkBackgroundViewStyle"],
                    };

                    // The scrim is recorded in the caller's list so that Hide and
                    // KeepOnlyScrimUnderGuide can find it later. It is added to the layout before
                    // the guide so the guide is drawn above it.
                    scrimsList.Add(scrim);
                    mainLayout.Children.Add(scrim);
                    // Y and height are proportional (0 and 1, so full height), while X and width
                    // stay absolute. The scrim therefore starts at the ribbon's right edge and
                    // covers the rest of the width.
                    AbsoluteLayout.SetLayoutFlags(scrim, Microsoft.Maui.Layouts.AbsoluteLayoutFlags.YProportional | Microsoft.Maui.Layouts.AbsoluteLayoutFlags.HeightProportional);
                    AbsoluteLayout.SetLayoutBounds(scrim, new Rect(ribbon.Width, 0, mainLayout.Width - ribbon.Width, 1));

                    // Popover size along the ribbon is 80% of the layout height. With a height of
                    // 1000, popoverHeight is 800 and the Y passed on is 500 + 400 = 900.
                    var popoverHeight = mainLayout.Height * 0.8;
                    var popoverTopLocation = new Point(ribbon.Width + 5, (mainLayout.Height / 2) + (popoverHeight / 2));

                    // Only the first ribbon guide in the layout is reused, so repeated set-ups do
                    // not stack guide views.
                    var existingView = mainLayout.Children.OfType<FirstTimeElmLiteRibbonView>().FirstOrDefault();

                    if (existingView != null)
                    {
                        // The older scrims are dropped and the guide is moved above the scrim just
                        // added. Otherwise the new scrim would cover it.
                        KeepOnlyScrimUnderGuide(mainLayout, scrimsList, scrim, existingView);
                        existingView.ClearElements();
                        existingView.LayoutElements(popoverTopLocation.X, popoverTopLocation.Y, popoverHeight);
                    }
                    else
                    {
                        var view = new FirstTimeElmLiteRibbonView(popoverTopLocation.X, popoverTopLocation.Y, popoverHeight);
                        // The handler captures this layout, ribbon and list, so the hide it runs
                        // works on the same objects this set-up used.
                        view.AddGotItButtonTappedEvent += (o, e) =>
                        {
                            HideFirstTimeElmLiteRibbonArea(mainLayout, ribbon, scrimsList, true);
                        };
                        mainLayout.Children.Add(view);
                    }

                    // This flag is set on the landscape-tablet path and cleared on the portrait
                    // path, so it records which placement the guide is in.
                    ElmLiteFirstTimeCoaching.IsRightSidePanelOpen = true;
                    return;
                }
            }

            var scrimPortrait = new BoxView
            {
                Style = (Style)Application.Current.Resources["BoxViewDarkBackgroundViewStyle"],
            };

            scrimsList.Add(scrimPortrait);
            mainLayout.Children.Add(scrimPortrait);
            // X and Y are proportional (0,0) and width is proportional (1, full width), while
            // height is absolute. The scrim covers everything from the top down to the ribbon's
            // top edge.
            AbsoluteLayout.SetLayoutFlags(scrimPortrait, Microsoft.Maui.Layouts.AbsoluteLayoutFlags.PositionProportional | Microsoft.Maui.Layouts.AbsoluteLayoutFlags.WidthProportional);
            AbsoluteLayout.SetLayoutBounds(scrimPortrait, new Rect(0, 0, 1, ribbonLocation.Y));

            // The popover is 80% of the layout width and centred. With a width of 400, the popover
            // is 320 wide and X = 200 − 160 = 40.
            var popoverPortraitWidth = mainLayout.Width * 0.8;
            // The popover sits 5 units above the ribbon's top.
            var popoverPortraitTopLocation = new Point((mainLayout.Width / 2) - (popoverPortraitWidth / 2), ribbonLocation.Y - 5);

            var existingPortraitView = mainLayout.Children.OfType<FirstTimeElmLiteRibbonView>().FirstOrDefault();

            if (existingPortraitView != null)
            {
                KeepOnlyScrimUnderGuide(mainLayout, scrimsList, scrimPortrait, existingPortraitView);
                existingPortraitView.ClearElements();
                existingPortraitView.LayoutElements(popoverPortraitTopLocation.X, popoverPortraitTopLocation.Y, popoverPortraitWidth);
            }
            else
            {
                var view = new FirstTimeElmLiteRibbonView(popoverPortraitTopLocation.X, popoverPortraitTopLocation.Y, popoverPortraitWidth);
                view.AddGotItButtonTappedEvent += (o, e) =>
                {
                    HideFirstTimeElmLiteRibbonArea(mainLayout, ribbon, scrimsList, true);
                };
                mainLayout.Children.Add(view);
            }

            ElmLiteFirstTimeCoaching.IsRightSidePanelOpen = false;
        }

        /// <summary>
        /// A guide laid out again keeps only the scrim just added, and comes back on top of it.
        /// </summary>
        private static void KeepOnlyScrimUnderGuide(AbsoluteLayout mainLayout, List<BoxView> scrimsList, BoxView scrim, View guide)
        {
            // The filter is evaluated lazily, but it only removes from the layout's children, not
            // from scrimsList, so the loop does not change the list it walks.
            foreach (var box in scrimsList.Where(b => b != scrim))
            {
                mainLayout.Children.Remove(box);
            }
            // After this the list holds only the new scrim, so a later Hide removes just that one.
            scrimsList.RemoveAll(b => b != scrim);
            // Removing and re-adding the guide puts it last among the children, above the scrim
            // added before it.
            mainLayout.Children.Remove(guide);
            mainLayout.Children.Add(guide);
        }

        /// <summary>
        /// Closes the ribbon guide. When the user dismissed it, the guide's flag is persisted off
        /// and the ribbon-buttons guide follows if it is still due.
        /// </summary>
        internal static void HideFirstTimeElmLiteRibbonArea(AbsoluteLayout mainLayout, LabelRibbonViewBase ribbon, List<BoxView> scrimsList, bool userDismissed)
        {
            ElmLiteFirstTimeCoaching.IsRightSidePanelOpen = false;

            // A hide that is not a user dismissal (userDismissed false) leaves the flag on, so the
            // guide can be offered again.
            if(userDismissed)
            {
                ShowFirstTimeElmLiteRibbonArea = false;
            }

            // Only the first ribbon guide found is removed, matching the single guide that SetUp
            // reuses.
            if (mainLayout.Children.OfType<FirstTimeElmLiteRibbonView>().Any())
            {
                var coachingView = mainLayout.Children.OfType<FirstTimeElmLiteRibbonView>().FirstOrDefault();

                mainLayout.Children.Remove(coachingView);
            }

            // Every listed scrim is taken off the layout, but the list keeps its entries. Removing
            // a box that is no longer a child has no effect, so the same list can be walked again
            // later.
            foreach (var box in scrimsList)
            {
                mainLayout.Children.Remove(box);
            }

            // The next guide is reached only through a user dismissal, and only while its own flag
            // is still true. It reuses the same layout, ribbon and scrim list.
            if (userDismissed && ShowFirstTimeElmLiteRibbonButtonsArea)
            {
                SetUpFirstTimeElmLiteRibbonButtonsArea(mainLayout, ribbon, scrimsList);
            }
        }

        /// <summary>
        /// Follows the same scrim, reuse and Got-it pattern as the ribbon guide, with different
        /// popover placement. It does not touch IsRightSidePanelOpen.
        /// </summary>
        internal static void SetUpFirstTimeElmLiteRibbonButtonsArea(AbsoluteLayout mainLayout, LabelRibbonViewBase ribbon, List<BoxView> scrimsList)
        {
            if (mainLayout == null || ribbon == null || scrimsList == null) return;

            var ribbonLocation = ribbon.GetPositionRelativeToAncestor(mainLayout);

            if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
            {
                var displayInfo = DeviceDisplay.MainDisplayInfo;

                //Landscape
                if (displayInfo.Orientation == DisplayOrientation.Landscape)
                {
                    var scrim = new BoxView
                    {
                        Style = (Style)Application.Current.Resources["BoxViewDarkBackgroundViewStyle"],
                    };

                    scrimsList.Add(scrim);
                    mainLayout.Children.Add(scrim);
                    AbsoluteLayout.SetLayoutFlags(scrim, Microsoft.Maui.Layouts.AbsoluteLayoutFlags.YProportional | Microsoft.Maui.Layouts.AbsoluteLayoutFlags.HeightProportional);
                    AbsoluteLayout.SetLayoutBounds(scrim, new Rect(ribbon.Width, 0, mainLayout.Width - ribbon.Width, 1));

                    var popoverHeight = mainLayout.Height * 0.8;
                    // The offset below the centre is a quarter of the popover height instead of a
                    // half. With a height of 1000: popoverHeight 800, Y = 500 + 200 = 700.
                    var popoverTopLocation = new Point(ribbon.Width + 5, (mainLayout.Height / 2) + (popoverHeight / 4));

                    var existingView = mainLayout.Children.OfType<FirstTimeElmLiteRibbonButtonsView>().FirstOrDefault();

                    if (existingView != null)
                    {
                        KeepOnlyScrimUnderGuide(mainLayout, scrimsList, scrim, existingView);
                        existingView.ClearElements();
                        existingView.LayoutElements(popoverTopLocation.X, popoverTopLocation.Y, popoverHeight);
                    }
                    else
                    {
                        var view = new FirstTimeElmLiteRibbonButtonsView(popoverTopLocation.X, popoverTopLocation.Y, popoverHeight);
                        view.AddGotItButtonTappedEvent += (o, e) =>
                        {
                            HideFirstTimeElmLiteRibbonButtonsArea(mainLayout, scrimsList, true);
                        };
                        mainLayout.Children.Add(view);
                    }

                    // The landscape-tablet layout is complete here, so the portrait placement
                    // below is skipped.
                    return;
                }
            }

            var scrimPortrait = new BoxView
            {
                Style = (Style)Application.Current.Resources["BoxViewDarkBackgroundViewStyle"],
            };

            scrimsList.Add(scrimPortrait);
            mainLayout.Children.Add(scrimPortrait);
            AbsoluteLayout.SetLayoutFlags(scrimPortrait, Microsoft.Maui.Layouts.AbsoluteLayoutFlags.PositionProportional | Microsoft.Maui.Layouts.AbsoluteLayoutFlags.WidthProportional);
            AbsoluteLayout.SetLayoutBounds(scrimPortrait, new Rect(0, 0, 1, ribbonLocation.Y));

            // The popover takes the full layout width.
            var popoverPortraitWidth = mainLayout.Width;
            // X is shifted left by 35% of the width. With a width of 400, X = −140, so the popover
            // starts past the layout's left edge.
            var popoverPortraitTopLocation = new Point(-(popoverPortraitWidth * 0.35), ribbonLocation.Y - 5);

            var existingPortraitView = mainLayout.Children.OfType<FirstTimeElmLiteRibbonButtonsView>().FirstOrDefault();

            if (existingPortraitView != null)
            {
                KeepOnlyScrimUnderGuide(mainLayout, scrimsList, scrimPortrait, existingPortraitView);
                existingPortraitView.ClearElements();
                existingPortraitView.LayoutElements(popoverPortraitTopLocation.X, popoverPortraitTopLocation.Y, popoverPortraitWidth);
            }
            else
            {
                var view = new FirstTimeElmLiteRibbonButtonsView(popoverPortraitTopLocation.X, popoverPortraitTopLocation.Y, popoverPortraitWidth);
                view.AddGotItButtonTappedEvent += (o, e) =>
                {
                    HideFirstTimeElmLiteRibbonButtonsArea(mainLayout, scrimsList, true);
                };
                mainLayout.Children.Add(view);
            }
        }

        /// <summary>
        /// Dismissing the buttons guide ends this chain; nothing else is set up after it.
        /// </summary>
        internal static void HideFirstTimeElmLiteRibbonButtonsArea(AbsoluteLayout mainLayout, List<BoxView> scrimsList, bool userDismissed)
        {
            if (userDismissed)
            {
                ShowFirstTimeElmLiteRibbonButtonsArea = false;
            }

            if (mainLayout.Children.OfType<FirstTimeElmLiteRibbonButtonsView>().Any())
            {
                var coachingView = mainLayout.Children.OfType<FirstTimeElmLiteRibbonButtonsView>().FirstOrDefault();

                mainLayout.Children.Remove(coachingView);
            }

            foreach (var box in scrimsList)
            {
                mainLayout.Children.Remove(box);
            }

        }

        /// <summary>
        /// Unlike the ribbon set-ups, this method does no null checks on its arguments and uses no
        /// device or orientation branch.
        /// </summary>
        internal static void SetUpFirstTimeElmLiteMultiLabelButtonsArea(AbsoluteLayout mainLayout, StackLayout multiLabelButton, List<BoxView> scrimsList)
        {
            var multiLabelButtonLocation = multiLabelButton.GetPositionRelativeToAncestor(mainLayout);

            // A button reported at or before the origin on both axes (for example at 0,0) is taken
            // as not placed yet, and nothing is shown.
            if (multiLabelButtonLocation.X <= 0 && multiLabelButtonLocation.Y <= 0) return;

            var multiLabelButtonCoachingView = mainLayout.Children.OfType<FirstTimeELMLiteMultiLabelButtonView>().FirstOrDefault();

            var scrim = new BoxView()
            {
                Style = (Style)Application.Current.Resources["BoxViewDarkBackgroundViewStyle"],
            };

            // The scrim is added before any new guide, so a freshly created guide is drawn above
            // it.
            scrimsList.Add(scrim);
            mainLayout.Children.Add(scrim);

            // With every bound proportional, width and height 1 fill the layout, and a
            // proportional X and Y of 1 then place it at 0,0. The scrim covers the whole layout.
            AbsoluteLayout.SetLayoutFlags(scrim, Microsoft.Maui.Layouts.AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(scrim, new Rect(1, 1, 1, 1));

            // A new guide gets a Got-it handler that hides this guide with userDismissed true. An
            // existing guide is re-laid at the button's current position instead.
            if (multiLabelButtonCoachingView == null)
            {
                multiLabelButtonCoachingView = new FirstTimeELMLiteMultiLabelButtonView(multiLabelButtonLocation.X, multiLabelButtonLocation.Y);
                multiLabelButtonCoachingView.AddGotItButtonTappedEvent += (o, e) =>
                {
                    HideFirstTimeElmLiteMultiLabelButtonsArea(mainLayout, scrimsList, true);
                };
                mainLayout.Children.Add(multiLabelButtonCoachingView);
            }
            else
            {
                KeepOnlyScrimUnderGuide(mainLayout, scrimsList, scrim, multiLabelButtonCoachingView);
                multiLabelButtonCoachingView.ClearElements();
                multiLabelButtonCoachingView.LayoutElements(multiLabelButtonLocation.X, multiLabelButtonLocation.Y);

            }

            // This runs on both the new and the reused guide, after its elements have been laid
            // out.
            multiLabelButtonCoachingView.TranslateBlueHalo();
        }

        /// <summary>
        /// Same removal steps as the other hides: persist the flag off when the user dismissed,
        /// remove the first matching guide, then take every listed scrim off the layout.
        /// </summary>
        internal static void HideFirstTimeElmLiteMultiLabelButtonsArea(AbsoluteLayout mainLayout, List<BoxView> scrimsList, bool userDismissed)
        {
            if (userDismissed)
            {
                ShowFirstTimeElmLiteMultiLabelButtonsArea = false;
            }

            if (mainLayout.Children.OfType<FirstTimeELMLiteMultiLabelButtonView>().Any())
            {
                var coachingView = mainLayout.Children.OfType<FirstTimeELMLiteMultiLabelButtonView>().FirstOrDefault();

                mainLayout.Children.Remove(coachingView);
            }

            foreach (var box in scrimsList)
            {
                mainLayout.Children.Remove(box);
            }

        }

        /// <summary>
        /// The stop of the editor's coaching tour whose bubble is showing; None while no tour runs.
        /// </summary>
        internal static CoachStop ActiveTourStop { get; set; }

        /// <summary>
        /// The bubble of the active tour stop while it is in the editor's layout; the position methods
        /// place it beside the element the stop points at.
        /// </summary>
        internal static View TourStopBubble { get; set; }

        /// <summary>
        /// CoachStop.None never counts as current, even while ActiveTourStop is None.
        /// </summary>
        internal static bool CurrentTourStopIs(CoachStop stop)
        {
            return stop != CoachStop.None && ActiveTourStop == stop;
        }

        /// <summary>
        /// A tour that holds shape taps off while none of its stops is showing cannot go on from where it
        /// is: it starts again at its first stop.
        /// </summary>
        internal static Task RestartTourIfNextStepNotAppropriate()
        {
            // Only None is replaced. A tour already on any stop is left there, and the work
            // finishes before the completed task is returned.
            if (ActiveTourStop == CoachStop.None)
            {
                ActiveTourStop = CoachStop.SavePrintTemplateButton;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Places the tour's bubble just above the save/print template button, left-aligned with it.
        /// </summary>
        internal static void PositionSavePrintTemplateBubbleButton(AbsoluteLayout mainLayout, View savePrintTemplateButton)
        {
            // Nothing is placed unless the bubble exists and is a child of this very layout, since
            // its bounds are set in that layout's coordinates.
            if (TourStopBubble == null || !mainLayout.Children.Contains(TourStopBubble))
            {
                return;
            }

            var buttonLocation = savePrintTemplateButton.GetPositionRelativeToAncestor(mainLayout);
            // With no proportional flags, every bound below is in absolute units, and AutoSize
            // lets the bubble size itself.
            AbsoluteLayout.SetLayoutFlags(TourStopBubble, Microsoft.Maui.Layouts.AbsoluteLayoutFlags.None);
            // The bubble's top is its own height above the button, clamped at 0. A button at Y 30
            // with a bubble 50 high gives Y = 0, so the bubble then overlaps the button.
            AbsoluteLayout.SetLayoutBounds(TourStopBubble, new Rect(buttonLocation.X, Math.Max(0, buttonLocation.Y - TourStopBubble.Height),
                AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
        }

        /// <summary>
        /// Places the tour's bubble beside the thumbnail presenter: to its right when the presenter is a
        /// column on the side (<paramref name="isHorizontal"/> false), above it when it is a strip along
        /// the bottom.
        /// </summary>
        internal static void PositionCurrentThumbnailPresenter(View thumbnailPresenter, AbsoluteLayout mainLayout, bool isHorizontal)
        {
            if (TourStopBubble == null || !mainLayout.Children.Contains(TourStopBubble))
            {
                return;
            }

            var presenterLocation = thumbnailPresenter.GetPositionRelativeToAncestor(mainLayout);
            // Horizontal puts the bubble above the presenter, clamped at 0 the same way as the
            // save/print bubble. Otherwise it goes to the presenter's right edge at the same top:
            // a presenter at (0,100) that is 120 wide gives (120,100).
            var bounds = isHorizontal
                ? new Rect(presenterLocation.X, Math.Max(0, presenterLocation.Y - TourStopBubble.Height), AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize)
                : new Rect(presenterLocation.X + thumbnailPresenter.Width, presenterLocation.Y, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
            AbsoluteLayout.SetLayoutFlags(TourStopBubble, Microsoft.Maui.Layouts.AbsoluteLayoutFlags.None);
            AbsoluteLayout.SetLayoutBounds(TourStopBubble, bounds);
        }
    }
}
