/*
 * Opens system settings screens and prepares a support email that carries a dump of the device
 * log. The settings launchers open a quick-settings panel on Android 10 and later and fall back to
 * the general settings screen on earlier versions. They start either from the activity or from the
 * application context with the new-task flag. StartEmail reads the log through ReadCatlog and
 * writes it to a timestamped file in the LogFiles external folder. It then hands the file to the
 * MAUI email composer on Android 11 and later, or to a send-intent chooser on older versions.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Microsoft.Maui.Networking;
using CymeNia.Logging;
using System.Text;
using BelneNor.PlatformDependencies;
using CymeNia.UDF;
using Microsoft.Maui.Devices;
using Android.Bluetooth;

namespace BelneNor.Droid.PlatformDependencies
{
    using Settings = global::Android.Provider.Settings;

    public class ExternalApplicationUtil : IExternalApplicationUtil
    {
        private readonly Context _context;
        private readonly Activity _activity;
        private readonly string _productName;

        public ExternalApplicationUtil(Context context, Activity activity, string productName)
        {
            _context = context;
            _activity = activity;
            _productName = productName;
        }

        public void LaunchNetworkSettings()
        {
            // Settings panels only exist from Android 10 onward, so earlier versions open the
            // general settings screen instead.
            if (DeviceInfo.Version.Major >= 10)
            {
                var panelIntent = new Intent(global::Android.Provider.Settings.Panel.ActionInternetConnectivity);
                _activity.StartActivity(panelIntent);
            }
            else
            {
                LaunchSettings();
            }
        }

        public void LaunchWifiSettings()
        {
            // /!\ Network settings only available for Android version 10 and higher
            if (DeviceInfo.Version.Major >= 10)
            {
                var panelIntent = new Intent(Settings.Panel.ActionWifi);
                _activity.StartActivity(panelIntent);
            }
            else //Use default device app for Android 9 and lower
            {
                LaunchSettings();
            }
        }

        public void LaunchBluetoothSettings()
        {
            var settingIntent = new Intent(Settings.ActionBluetoothSettings);
            // Starting an activity from a non-activity context requires the new-task flag, which
            // is why the context-based launchers add it and the activity-based ones do not.
            settingIntent.AddFlags(ActivityFlags.NewTask);
            _context.StartActivity(settingIntent);
        }

        public void LaunchSettings()
        {
            var settingIntent = new Intent(Settings.ActionSettings);
            settingIntent.AddFlags(ActivityFlags.NewTask);
            _context.StartActivity(settingIntent);
        }

        public async Task<StartEmailResult> StartEmail(string emailBody)
        {
            try
            {
                StrictMode.SetVmPolicy(new StrictMode.VmPolicy.Builder().Build());
                Java.IO.File logFilesDir = global::Android.App.Application.Context.GetExternalFilesDir("LogFiles");

                if (!Directory.Exists(logFilesDir.Path))
                {
                    Directory.CreateDirectory(logFilesDir.Path);
                }

                string logDirectory = logFilesDir.Path;
                // Spaces are dropped, so product "My App" yields a file named MyAppLog_ followed
                // by the local time in MMddyyyy_HHmmss and then .log.
                string productName = _productName.Replace(" ", "");
                string fileSuffix = "Log_";
                string filePath = Path.Combine(logDirectory, productName + fileSuffix + DateTime.Now.ToString("MMddyyyy_HHmmss") + ".log");
                string body = $"{emailBody} \n\r Device info: \n\r Brand = {Build.Brand} \n\r Model = {Build.Model} \n\r Android info: \n\r Version name = {Build.VERSION.SdkInt} \n\r Version number = {Build.VERSION.Release}";
                string subject = _productName + " Log";

                // Create stream writer to write and close file after completion
                using (var createdFile = System.IO.File.CreateText(filePath))
                {
                    // The whole logcat dump is written in one call, and the using block disposes
                    // the writer even if writing throws.
                    await createdFile.WriteAsync(ReadCatlog());
                    await createdFile.FlushAsync();
                    createdFile.Close();
                }

                Java.IO.File file = new Java.IO.File(filePath);
                // Makes the file readable by everyone, not only the owner, so the receiving email
                // app can open it through the file Uri.
                file.SetReadable(true, false);


                if (DeviceInfo.Platform == DevicePlatform.Android && DeviceInfo.Version.Major >= 11)
                {
                    // On Android 11+, use MAUI's Email API
                    try
                    {
                        var emailRecipients = new List<string> { "tech_support@vendor.example" };
                        var emailMessage = new Microsoft.Maui.ApplicationModel.Communication.EmailMessage
                        {
                            Subject = subject,
                            To = emailRecipients,
                            Body = body
                        };
                        
                        // Attach the log file
                        var fileAttachment = Path.Combine(Microsoft.Maui.Storage.FileSystem.CacheDirectory, filePath);
                        // filePath is absolute, so Path.Combine above returns it unchanged and the
                        // attachment is the log file itself.
                        emailMessage.Attachments.Add(new Microsoft.Maui.ApplicationModel.Communication.EmailAttachment(fileAttachment, "text/plain"));

                        await Microsoft.Maui.ApplicationModel.Communication.Email.ComposeAsync(emailMessage);
                    }
                    catch (Exception maemailEx)
                    {
                        ProxyLogger.Instance.Error(GetType(), maemailEx, "Error sending log files on Android 11+");
                    }

                    // Failures from the composer are only logged, so this branch reports Sent
                    // either way.
                    return StartEmailResult.Sent;
                }

                // For Android 10 and below, use an email intent
                global::Android.Net.Uri fileUri = global::Android.Net.Uri.FromFile(file);

                Intent emailIntent = new Intent(Intent.ActionSend);
                emailIntent.PutExtra(Intent.ExtraEmail, new string[] { "tech_support@vendor.example" });
                emailIntent.PutExtra(Intent.ExtraSubject, subject);
                emailIntent.PutExtra(Intent.ExtraText, body);
                emailIntent.PutExtra(Intent.ExtraStream, fileUri);
                // The message/rfc822 type limits the chooser to apps that handle email.
                emailIntent.SetType("message/rfc822");

                Intent chooserIntent = Intent.CreateChooser(emailIntent, "Email");
                _activity.StartActivity(chooserIntent);
                return StartEmailResult.Sent;
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Email intent error");
                return StartEmailResult.Error;
            }
        }

        public string ReadCatlog()
        {
            string strLogCatMsg = null;

            try
            {
                // Runs logcat with -d, which dumps the current buffer and exits instead of
                // streaming, and with -v time, which prefixes each line with a timestamp.
                Java.Lang.Process logcatProc = Java.Lang.Runtime.GetRuntime().Exec(new string[] {
                    "logcat",
                    "-d",
                    "-v",
                    "time"
                });

                var bufferedReader = new Java.IO.BufferedReader(new Java.IO.InputStreamReader(logcatProc.InputStream));

                StringBuilder strLogCat = new StringBuilder();
                while ((strLogCatMsg = bufferedReader.ReadLine()) != null)
                {
                    // Each line is preceded by a newline and a carriage return, so the result also
                    // begins with them.
                    strLogCat.Append("\n\r" + strLogCatMsg);
                }

                strLogCatMsg = strLogCat.ToString();
                bufferedReader.Close();
            }
            catch (IOException) { }

            // If an IOException is caught, this returns whatever the variable held at that point:
            // null, or the last raw line read rather than the collected text.
            return strLogCatMsg;
        }
    }
}
