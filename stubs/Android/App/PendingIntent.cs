// Stand-in for Mono.Android's Android.App.PendingIntent: a broadcast to send later, with extras the sender fills in.
namespace Android.App
{
    public sealed class PendingIntent : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly Android.Content.Context _context;
        readonly Android.Content.Intent _intent;
        readonly PendingIntentFlags _flags;

        PendingIntent(Android.Content.Context context, Android.Content.Intent intent, PendingIntentFlags flags)
        {
            _context = context;
            _intent = intent;
            _flags = flags;
        }

        public static PendingIntent GetBroadcast(Android.Content.Context context, int requestCode, Android.Content.Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(context, intent, flags);
        }

        public void Send() => Send(null);

        /// <summary>Sends the broadcast; fill-in extras are added only to a mutable PendingIntent, as on Android 12+.</summary>
        public void Send(Android.Content.Intent fillIn)
        {
            var intent = new Android.Content.Intent(_intent.Action);
            if (_intent.Extras is { } extras)
                intent.PutExtras(extras);
            var mutable = (_flags & PendingIntentFlags.Immutable) == 0 &&
                ((_flags & PendingIntentFlags.Mutable) != 0 || (int)Android.OS.Build.VERSION.SdkInt < 31);
            if (fillIn?.Extras is { } fill && mutable)
                intent.PutExtras(fill);
            _context.SendBroadcast(intent);
        }
    }
}
