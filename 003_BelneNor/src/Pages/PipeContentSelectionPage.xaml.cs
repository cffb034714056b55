/*
 * Shows either a pipe content picker or an arrow tape picker, both built on the same pipemarker
 * view model, and re-raises what the user picks as page events. A tab tap sets IsPipemarker, and
 * its setter swaps MainView between the two views. The page is its own binding context, so the
 * XAML binds to MainView, the flag and the commands. The custom content command hands off to the
 * pipe content view, and close pops the page off navigation.
 */
#nullable disable
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using BelneNor.BaseClasses;
using static BelneNor.Common;
using BelneNor.Models;
using BelneNor.PartialViews;
using BelneNor.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace BelneNor.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PipeContentSelectionPage : BaseContentPage
    {
        private ICommand _createCustomContentCommand;
        private ICommand _pipemarkerTabSelectedCommand;
        private ICommand _closeCommand;
        private readonly UsPipemarkerViewModel _pipemarkerViewModel;
        /// <summary>
        /// Built once, on the first switch to the pipe tab, and reused after that, so its state
        /// survives tab changes. The constructor creates it before any command can be read.
        /// </summary>
        private PipeContentSelectionView _pipeContentSelectionView;
        private ContentView _mainView;
        private bool _isPipemarker;

        public event EventHandler<ChemicalCategoriesInfoModel> PipeContentSelectedEvent;
        public event EventHandler<ChemicalCategoriesInfoModelWithSupplyInfo> ArrowTapeSelectedEvent;

        /// <summary>
        /// Built on first access and tied to the cached pipe content view. Exceptions are logged,
        /// not rethrown.
        /// </summary>
        public ICommand CreateCustomContentCommand =>
            _createCustomContentCommand ??
            (_createCustomContentCommand = new AsyncAwaitBestPractices.MVVM.AsyncCommand(_pipeContentSelectionView.OnCreateCustomContent,
                                                                                         onException: (ex) =>
                                                                                         {
                                                                                             CymeNia.Logging.ProxyLogger.Instance.Error(this.GetType(), ex,
                                                                                                 "Error when tapping to create a custom pipe content.", nameof(CreateCustomContentCommand));
                                                                                         }));
        
        /// <summary>
        /// The command parameter is the tab flag. true selects the pipe content view and false
        /// selects the arrow tape view.
        /// </summary>
        public ICommand PipemarkerTabSelectedCommand => 
            _pipemarkerTabSelectedCommand ?? (_pipemarkerTabSelectedCommand = new Command<bool>(isPipemarkerTab =>
                                                                                                {
                                                                                                    IsPipemarker = isPipemarkerTab;
                                                                                                }));

        public ICommand CloseCommand =>
          _closeCommand ??
          (_closeCommand = new AsyncAwaitBestPractices.MVVM.AsyncCommand(OnBack,
                                                                         onException: (ex) =>
                                                                         {
                                                                             CymeNia.Logging.ProxyLogger.Instance.Error(this.GetType(), ex,
                                                                                 "Error when tapping to navigate back.", nameof(CloseCommand));
                                                                         }));

        public ContentView MainView
        {
            get => _mainView;

            private set
            {
                // Raises a change notification only when the view really changes.
                if (_mainView != value)
                {
                    _mainView = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsPipemarker
        {
            get => _isPipemarker;
            set
            {
                // Returning early means a repeated tap on the current tab rebuilds nothing and
                // raises no notification.
                if (_isPipemarker == value)
                {
                    return;
                }
                _isPipemarker = value;
                if (_isPipemarker)
                {
                    if (_pipeContentSelectionView == null)
                        _pipeContentSelectionView = new PipeContentSelectionView(_pipemarkerViewModel, (model) => PipeContentSelectedEvent?.Invoke(this, model));
                    MainView = _pipeContentSelectionView;
                }
                else
                {
                    // A new arrow tape view is made on every switch, so its state is lost whenever
                    // the user leaves that tab.
                    MainView = new ArrowTapeSelectionView(_pipemarkerViewModel, (model) => ArrowTapeSelectedEvent?.Invoke(this, model));
                }
                OnPropertyChanged();
            }
        }

        public PipeContentSelectionPage(UsPipemarkerViewModel usPipemarkerViewModel)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            _pipemarkerViewModel = usPipemarkerViewModel;
            // The flag starts as false, so assigning true gets past the equality guard and fills
            // MainView. Assigning false here would be a no-op and leave MainView null.
            IsPipemarker = true;
            // Bindings resolve against this page's own properties and commands.
            BindingContext = this;
        }

        private async Task OnBack()
        {
            // Any exception thrown here is caught and logged by CloseCommand's handler.
            await CustomNavigation.PopAsync();
        }
    }
}
