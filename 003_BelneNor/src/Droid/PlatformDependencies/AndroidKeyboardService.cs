/*
 * Tracks the Android soft keyboard by listening to layout passes of the current activity's decor
 * view. Each pass compares the input method manager's IsAcceptingText with the last state in
 * _wasShown, and KeyboardIsShown or KeyboardIsHidden fires only on a change. The class also hides
 * the keyboard on request and gives an estimated keyboard height.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using BelneNor.PlatformDependencies;
using Microsoft.Maui.ApplicationModel;
using Math = System.Math;
using View = Android.Views.View;

namespace BelneNor.Droid.PlatformDependencies
{
    public class AndroidKeyboardService : Java.Lang.Object, IKeyboardService, ViewTreeObserver.IOnGlobalLayoutListener
    {
        private InputMethodManager _inputMethodManager;
        public void OnGlobalLayout()
        {
            // Runs first so IsCurrentlyShown has a manager to query.
            GetInputMethodManager();
            if (!_wasShown && IsCurrentlyShown())
            {
                KeyboardIsShown?.Invoke(this, EventArgs.Empty);
                _wasShown = true;
                return;
            }

            if (_wasShown && !IsCurrentlyShown())
            {
                KeyboardIsHidden?.Invoke(this, EventArgs.Empty);
                _wasShown = false;
            }
        }

        public event EventHandler KeyboardIsShown;
        public event EventHandler KeyboardIsHidden;
        public int KeyboardHeight 
        { 
            get
            {
                // Computed once, then cached while positive.
                if (_keyboardHeight > 0)
                {
                    return _keyboardHeight;
                }

                var activity = Platform.CurrentActivity;

                var rootView = activity.FindViewById(global::Android.Resource.Id.Content);
                var contentRect = new global::Android.Graphics.Rect();
                rootView.GetWindowVisibleDisplayFrame(contentRect);
                var screenHeight = rootView.Height;

                // An estimate rather than a measurement: 67% of the content view height, rounded,
                // divided by the screen density. Example: 2000 px at density 2.625 gives 1340 /
                // 2.625, truncated to 510.
                _keyboardHeight = (int)(Math.Round(screenHeight * 0.67, 0, MidpointRounding.AwayFromZero) / activity.Resources.DisplayMetrics.Density);
                return _keyboardHeight;
            }
        }

        private int _keyboardHeight;

        private bool _wasShown;
        public void DismissKeyboard()
        {
            var imm = InputMethodManager.FromContext(Platform.CurrentActivity.ApplicationContext);
            imm?.HideSoftInputFromWindow(Platform.CurrentActivity.Window.DecorView.WindowToken, HideSoftInputFlags.NotAlways);

        }

        private bool IsCurrentlyShown()
        {
            return _inputMethodManager.IsAcceptingText;
        }
        private void GetInputMethodManager()
        {
            // Fetched again if missing or if its Java handle is gone.
            if (_inputMethodManager == null || _inputMethodManager.Handle == IntPtr.Zero)
            {
                _inputMethodManager = (InputMethodManager) global::Android.App.Application.Context.GetSystemService(Context.InputMethodService);
            }
        }

        public AndroidKeyboardService()
        {
            
        }
        /// <summary>
        /// Only this constructor fetches the manager and registers the layout listener; the
        /// parameterless one does neither.
        /// </summary>
        public AndroidKeyboardService(IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
            GetInputMethodManager();
            Platform.CurrentActivity.Window.DecorView.ViewTreeObserver.AddOnGlobalLayoutListener(this);
        }
    }
}
