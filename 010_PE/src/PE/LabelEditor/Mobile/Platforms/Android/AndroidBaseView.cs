/*
 * Provides an Android view whose owner draws into it: each draw pass hands the canvas to
 * DrawAction before the base view draws.
 */
using System;
using Microsoft.Maui.Handlers;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;

namespace PE.LabelEditor.Mobile.Platforms.Android
{
    public class AndroidBaseView : global::Android.Views.View
    {
        public Action<Canvas> DrawAction { get; set; }

        public AndroidBaseView(Context context) : base(context)
        {
        }

        protected override void OnDraw(Canvas canvas)
        {
            // Raise an event each time the surface should draw
            DrawAction?.Invoke(canvas);

            base.OnDraw(canvas);
        }
    }
}
