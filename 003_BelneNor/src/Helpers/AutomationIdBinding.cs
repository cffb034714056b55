using Microsoft.Maui.Controls;

namespace BelneNor.Helpers
{
    // The automationid is not a bindable property, cannot be used while binding on xaml files, created this custome property.
    // The property name needs to be AutomationId. Here you can in Xaml:
    // <Button helpers:AutomationIdBinding.AutomationId="{Binding Text, Source={x:Reference TestToolbarPlaceholder}}" />
    // <Button helpers:AutomationIdBinding.AutomationId="strMainButtonAutomationId" />
    internal class AutomationIdBinding
    {
        /// <summary>
        /// Default is empty, and changes are copied onto the element's real AutomationId.
        /// </summary>
        public static readonly BindableProperty AutomationIdProperty = BindableProperty.CreateAttached(
           "AutomationIdProperty",
           typeof(string),
           typeof(AutomationIdBinding),
           string.Empty,
           BindingMode.OneWay,
           propertyChanged: OnAutomationIdChanged);

        public static string GetAutomationId(BindableObject target)
        {
            return (string)target.GetValue(AutomationIdProperty);
        }

        public static void SetAutomationId(BindableObject target, string value)
        {
            target.SetValue(AutomationIdProperty, value);
        }

        /// <summary>
        /// AutomationId is set only when it is still null and the new value is not empty.
        /// </summary>
        static void OnAutomationIdChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var target = bindable as Element;
            var value = newValue == null ? "" : newValue.ToString();

            if (target != null &&
                target.AutomationId == null &&
                !string.IsNullOrEmpty(value))
            {
                // Only the first non-empty value takes effect. Later binding changes are ignored
                // because AutomationId is no longer null.
                target.AutomationId = value;
            }
        }
    }
}
