// Stand-in for MAUI's Android Email: composing starts the e-mail activity a phone would, with the message as MAUI's
// Android build hands it over (recipients, subject, body, the attachments as file uris); the host records the
// intent, and the message is printed, so a run shows what the app composed.
using Microsoft.Maui.ApplicationModel.Communication;

namespace Microsoft.Maui.ApplicationModel
{
    sealed class AndroidEmail : IEmail
    {
        public bool IsComposeSupported => true;

        public Task ComposeAsync(EmailMessage message)
        {
            var attachments = message?.Attachments?.Select(a => a.FullPath).ToList() ?? new List<string>();
            var intent = attachments.Count == 0
                ? new Android.Content.Intent("android.intent.action.SENDTO", Android.Net.Uri.Parse("mailto:"))
                : new Android.Content.Intent(attachments.Count == 1 ? Android.Content.Intent.ActionSend : Android.Content.Intent.ActionSendMultiple).SetType("message/rfc822");
            if (!string.IsNullOrEmpty(message?.Body))
                intent.PutExtra(Android.Content.Intent.ExtraText, message.Body);
            if (!string.IsNullOrEmpty(message?.Subject))
                intent.PutExtra(Android.Content.Intent.ExtraSubject, message.Subject);
            if (message?.To?.Count > 0)
                intent.PutExtra(Android.Content.Intent.ExtraEmail, message.To.ToArray());
            if (attachments.Count == 1)
                intent.PutExtra(Android.Content.Intent.ExtraStream, Android.Net.Uri.Parse("file://" + attachments[0]));
            else if (attachments.Count > 1)
                intent.PutExtra(Android.Content.Intent.ExtraStream, attachments.Select(a => "file://" + a).ToArray());
            intent.AddFlags(Android.Content.ActivityFlags.ClearTop | Android.Content.ActivityFlags.NewTask | Android.Content.ActivityFlags.GrantReadUriPermission);
            Android.App.Application.Context.StartActivity(intent);
            Console.WriteLine($"I/Email: to {string.Join(", ", message?.To ?? new List<string>())}; subject \"{message?.Subject}\"; "
                              + $"body \"{message?.Body?.Replace("\r", "\\r").Replace("\n", "\\n")}\"; attachments {string.Join(", ", attachments)}");
            return Task.CompletedTask;
        }
    }
}
