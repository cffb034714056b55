/*
 * Backs a popup whose OK command, created on first access, closes the current popup through
 * CustomNavigation.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using AsyncAwaitBestPractices.MVVM;
using static BelneNor.Common;

namespace BelneNor.ViewModels
{
    public class UsingCustomSuppliesViewModel : PopupMessageViewModel
    {
        private ICommand _onOkTappedCommand;

        public ICommand OnOkTappedCommand =>
            _onOkTappedCommand ?? (_onOkTappedCommand = new AsyncCommand(OnOkTapped));

        private static async Task OnOkTapped()
        {
            await CustomNavigation.ClosePopupAsync();
        }
    }
}
