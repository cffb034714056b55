namespace BelneNor.PlatformDependencies
{
    /// <summary>
    /// Two cultures coexist: the app's chosen one from GetCulture and the device's from
    /// GetNativeCulture.
    /// </summary>
    public interface ICultureService
    {
        /// <summary>
        /// Signals changes to this service's culture, not to the phone's native culture.
        /// </summary>
        event EventHandler CultureChangedEvent;

        /// <summary>
        /// Get the Culture of Service *NOT* culture of the thread
        /// </summary>
        /// <returns></returns>
        string GetCulture();

        /// <summary>
        /// Set the Culture in a service, so that it executes using the culture
        /// </summary>
        /// <param name="cultureCode">Culture code (fr) or (fr-FR)</param>
        void SetCulture(string cultureCode);

        /// <summary>
        /// returns the native culture of the phone itself. Not the culture that has been set on the LabelEditor Mobile App.
        /// </summary>
        /// <returns></returns>
        string GetNativeCulture();

        /// <summary>
        /// Whether or not the current OS culture is one where we should use Metric for the Ruler's unit of measurement. this method
        /// was put in because English - Canada is English in the UK OS but we should use Metric still.
        /// </summary>
        /// <returns></returns>
        bool IsCurrentCultureSupportMetricsSystem();
    }
}
