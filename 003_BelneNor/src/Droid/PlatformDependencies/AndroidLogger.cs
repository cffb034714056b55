/*
 * Sends each LoggerBase level to the matching Android Log call, tagged with the product name given
 * at construction.
 */
using Android.Util;
using BelneNor.BaseClasses;

namespace BelneNor.Droid.PlatformDependencies
{
    public class AndroidLogger : LoggerBase
    {
        private readonly string _productName;

        /// <summary>
        /// productName becomes the tag shown with every Logcat entry.
        /// </summary>
        public AndroidLogger(string productName)
        {
            _productName = productName;
        }

        protected override void LogDebugMessage(string message)
        {
            Log.Debug(_productName, message);
        }

        protected override void LogInfoMessage(string message)
        {
            Log.Info(_productName, message);
        }

        protected override void LogWarnMessage(string message)
        {
            Log.Warn(_productName, message);
        }

        protected override void LogErrorMessage(string message)
        {
            Log.Error(_productName, message);
        }
    }
}
