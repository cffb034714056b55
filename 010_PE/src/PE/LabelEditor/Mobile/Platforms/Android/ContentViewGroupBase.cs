/*
 * Provides an Android content view group that passes each OnDraw canvas to DrawAction without
 * calling the base OnDraw. Before every draw it turns off clipping of children and padding, so
 * children can paint outside its bounds.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Microsoft.Maui.Platform;
using SharedCommonUtilities;
using PE.Renderers;
using System;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.LabelEditor.Renderers.Droid;
using PE.LabelEditor.Mobile.Messages;
using CommunityToolkit.Mvvm.Messaging;
using CymeNia.Common;

namespace PE.LabelEditor.Mobile.Platforms.Android
{
    [Register("ContentViewGroupBase")]
    public class ContentViewGroupBase : Microsoft.Maui.Platform.ContentViewGroup
    {
        public Action<Canvas> DrawAction { get; set; }

        public ContentViewGroupBase(Context context) : base(context)
        {
        }

        protected override void OnDraw(Canvas canvas)
        {
            // Raise an event each time the view should draw
            DrawAction?.Invoke(canvas);
        }

        public override void Draw(Canvas canvas)
        {
            // Reapplied on every draw, just before base.Draw, so the pass that follows always runs
            // without clipping.
            SetClipChildren(false);
            SetClipToPadding(false);
            base.Draw(canvas);
        }
    }

}
