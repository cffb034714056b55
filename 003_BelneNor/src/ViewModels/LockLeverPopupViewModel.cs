/*
 * Gives a popup a close event, raised by the generated GotItTapped command, and an image picked by
 * printer model flag.
 */
using System;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;

namespace BelneNor.ViewModels
{
    public partial class LockLeverPopupViewModel
    {
        public event EventHandler<bool> CloseEvent;
        
        [RelayCommand]
        private void GotItTapped()
        {
            CloseEvent?.Invoke(this, false);
        }
        
        public ImageSource LockLeverPrinterImage
        {
            // The file name string converts implicitly to an ImageSource.
            get => Common.IsELMLite
                ? "MM_image_lock_lever_reminder.png"
                : "image_lock_lever_reminder.png";
        }
    }
}
