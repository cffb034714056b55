/*
 * Reads and sets the app's culture and raises CultureChangedEvent after each SetCulture. Culture
 * names come from the current thread, while the native culture comes from Java's default Locale.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using BelneNor.PlatformDependencies;
using CymeNia.Logging;

namespace BelneNor.Droid.PlatformDependencies
{
    public class CultureService : ICultureService
    {
        public string GetCulture()
        {
            return Thread.CurrentThread.CurrentCulture.Name;
        }

        public string GetNativeCulture()
        {
            var locale = Java.Util.Locale.Default;
            // Language code "in" is written as "ID" instead. Example: in_ID gives "ID-ID", while
            // en_US gives "en-US".
            return locale.Language.ToLower() == "in" ? $"ID-{locale.Country}" : $"{locale.Language}-{locale.Country}";
        }

        public event EventHandler CultureChangedEvent;

        public bool IsCurrentCultureSupportMetricsSystem()
        {
            // Defaults to metric: if the culture or region cannot be built, the error is logged
            // and true is returned.
            var isMetric = true;

            try
            {
                var culture = new CultureInfo(GetCulture());
                isMetric = new RegionInfo(culture.LCID).IsMetric;
            }
            catch (Exception e)
            {
                ProxyLogger.Instance.Error(GetType(), e, "Error checking if the culture supports metric system.");
            }

            return isMetric;
        }

        public void SetCulture(string cultureCode)
        {
            // Both thread cultures and the defaults for new threads get the same CultureInfo; it
            // is built first, so a code it rejects changes nothing.
            var cultureInfo = Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureCode);
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.DefaultThreadCurrentCulture = cultureInfo;

            OnCultureChanged(EventArgs.Empty);
        }

        private void OnCultureChanged(EventArgs e)
        {
            try
            {
                var handlers = CultureChangedEvent;
                if (handlers == null)
                {
                    return;
                }

                // Each handler is invoked on its own, so a handler that throws is logged and the
                // remaining handlers still run.
                foreach (var del in handlers.GetInvocationList().OfType<EventHandler>())
                {
                    try
                    {
                        del(this, e);
                    }
                    catch (Exception ex)
                    {
                        ProxyLogger.Instance.Error(GetType(), ex, "An exception occurred in the CultureService.OnCultureChanged.");
                    }
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, "An exception occurred in the CultureService.OnCultureChanged.");
            }
        }
    }
}
