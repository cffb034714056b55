/*
 * Holds the spinner popup's bindable text and a close callback supplied by the view. It also keeps
 * a plain count of outstanding show requests, which the service uses to decide when to close.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Controls;

namespace CloudFileProvider.UI.Mobile.ViewModels
{
    public class SpinnerViewModel : BindableObject
    {
        /// <summary>
        /// The view assigns this callback, so the model can close the popup without referencing the
        /// view.
        /// </summary>
        public static readonly BindableProperty CloseFuncProperty = BindableProperty.Create(
            nameof(CloseFunc),
            typeof(Func<Task>),
            typeof(SpinnerViewModel),
            null,
            BindingMode.OneWay, null);

        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text),
            typeof(string),
            typeof(SpinnerViewModel),
            null,
            BindingMode.OneWay, null);

        public Func<Task> CloseFunc
        {
            get => (Func<Task>)GetValue(CloseFuncProperty);
            set => SetValue(CloseFuncProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// Returns a completed task when no close function has been registered, so the call then
        /// does nothing.
        /// </summary>
        public Task Close()
        {
            return CloseFunc != null ? CloseFunc.Invoke() : Task.CompletedTask;
        }

        /// <summary>
        /// Starts at 1 for the request that created the popup. It is not bindable, so changes to it
        /// raise no notifications.
        /// </summary>
        public int Count { get; set; } = 1;
    }
}
