/*
 * Backs a tab that edits one pipe marker's contents, diameter, flow arrows and print copy count,
 * and binds the tab to itself. The six arrow flags are views over the view model's single
 * ArrowData, so turning one on replaces ArrowData and clears flags that belong to another
 * direction. The copy count is held both in PrintOptions.LabelCopies and in the view model's
 * Copies, and two PropertyChanged handlers pass changes between them until the values match. The
 * constructor subscribes to both objects and Cleanup unsubscribes, so Cleanup must run before the
 * tab is dropped.
 */
using static BelneNor.Common;
using BelneNor.BaseClasses;
using BelneNor.ExtensionMethods;
using BelneNor.Models;
using BelneNor.Pages;
using BelneNor.ViewModels;
using PE.Printing;
using CymeNia.Logging;
using System.Windows.Input;

namespace BelneNor.PartialViews
{
    public partial class PipemarkerPipePropertiesTab : BaseContentView
    {
        private ICommand _pipeContentsTappedCommand;
        private ICommand _pipeDiameterTappedCommand;

        private ICommand _leftSideLeftArrowCommand;
        private ICommand _rightSideLeftArrowCommand;
        private ICommand _leftSideRightArrowCommand;
        private ICommand _rightSideRightArrowCommand;
        private ICommand _leftSideBothArrowsCommand;
        private ICommand _rightSideBothArrowsCommand;

        private ICommand _copiesTappedCommand;
        private ICommand _copiesUpTappedCommand;
        private ICommand _copiesDownTappedCommand;

        /// <summary>
        /// Supplied by the creator and called with each new copy count; this class never sets
        /// LabelCopies itself.
        /// </summary>
        private readonly Action<int> _setCopiesAction;

        /// <summary>
        /// Each command is built on first read with ??= and kept, so every binding gets the same
        /// instance; exceptions from the async handler are logged rather than rethrown.
        /// </summary>
        public ICommand PipeContentsTappedCommand =>
            _pipeContentsTappedCommand ??= new AsyncAwaitBestPractices.MVVM.AsyncCommand(OnPipeContentsTapped, onException: ex => { ProxyLogger.Instance.Error(this.GetType(), ex, "Error when tapping to change pipe contents.");});

        public ICommand PipeDiameterTappedCommand =>
            _pipeDiameterTappedCommand ??= new AsyncAwaitBestPractices.MVVM.AsyncCommand(OnPipeDiameterTapped, onException: ex => { ProxyLogger.Instance.Error(this.GetType(), ex, "Error when tapping to change pipe diameter."); });

        /// <summary>
        /// Each arrow command only flips its flag, so all arrow rules live in the property setters
        /// below.
        /// </summary>
        public ICommand LeftSideLeftArrowCommand => _leftSideLeftArrowCommand ??= new Command(() => { HasLeftSideLeftArrow = !HasLeftSideLeftArrow; });
        public ICommand RightSideLeftArrowCommand => _rightSideLeftArrowCommand ??= new Command(() => { HasRightSideLeftArrow = !HasRightSideLeftArrow; });
        public ICommand LeftSideRightArrowCommand => _leftSideRightArrowCommand ??= new Command(() => { HasLeftSideRightArrow = !HasLeftSideRightArrow; });
        public ICommand RightSideRightArrowCommand => _rightSideRightArrowCommand ??= new Command(() => { HasRightSideRightArrow = !HasRightSideRightArrow; });
        public ICommand LeftSideBothArrowsCommand => _leftSideBothArrowsCommand ??= new Command(() => { HasLeftSideBothArrows = !HasLeftSideBothArrows; });
        public ICommand RightSideBothArrowsCommand => _rightSideBothArrowsCommand ??= new Command(() => { HasRightSideBothArrows = !HasRightSideBothArrows; });

        public ICommand CopiesTappedCommand =>
            _copiesTappedCommand ??= new AsyncAwaitBestPractices.MVVM.AsyncCommand(OnCopiesTapped, onException: ex => { ProxyLogger.Instance.Error(this.GetType(), ex, "Error when tapping on print copies."); });
        /// <summary>
        /// No upper limit is checked here; the down command and CopiesDone keep the count at 1 or
        /// more.
        /// </summary>
        public ICommand CopiesUpTappedCommand => _copiesUpTappedCommand ??= new Command(() => { _setCopiesAction.Invoke(PrintOptions.LabelCopies + 1); });
        public ICommand CopiesDownTappedCommand => _copiesDownTappedCommand ??= new Command(() =>
        {
            if (PrintOptions.LabelCopies > 1)
                _setCopiesAction.Invoke(PrintOptions.LabelCopies - 1);
        });


        public UsPipemarkerViewModel PipemarkerViewModel { get; }
        /// <summary>
        /// A flag is true only when its side is included and ArrowData's direction matches its own,
        /// so at most one direction's flags can be true at once.
        /// </summary>
        public bool HasLeftSideLeftArrow
        {
            get => PipemarkerViewModel.ArrowData.IncludeLeftArrow && PipemarkerViewModel.ArrowData.ArrowDirection == Pipemarkers.ArrowDirection.Left;
            set
            {
                if (HasLeftSideLeftArrow != value)
                {
                    // ArrowData is replaced with a new object rather than changed in place. The
                    // other side keeps its flag only if the old direction matches this one: with
                    // left and right both on and direction Left, turning on a right-direction flag
                    // gives left on, right off, direction Right.
                    PipemarkerViewModel.ArrowData = new UsPipemarkerViewModel.PipeArrowData
                    {
                        IncludeLeftArrow = value,
                        IncludeRightArrow = PipemarkerViewModel.ArrowData.IncludeRightArrow && PipemarkerViewModel.ArrowData.ArrowDirection == Pipemarkers.ArrowDirection.Left,
                        ArrowDirection = Pipemarkers.ArrowDirection.Left
                    };
                    // Raises only this flag; the other five are refreshed by the ArrowData handler
                    // if the view model reports that change.
                    OnPropertyChanged();
                }
            }
        }
        public bool HasRightSideLeftArrow
        {
            get => PipemarkerViewModel.ArrowData.IncludeRightArrow && PipemarkerViewModel.ArrowData.ArrowDirection == Pipemarkers.ArrowDirection.Left;
            set
            {
                if (HasRightSideLeftArrow != value)
                {
                    PipemarkerViewModel.ArrowData = new UsPipemarkerViewModel.PipeArrowData
                    {
                        IncludeLeftArrow = PipemarkerViewModel.ArrowData.IncludeLeftArrow && PipemarkerViewModel.ArrowData.ArrowDirection == Pipemarkers.ArrowDirection.Left,
                        IncludeRightArrow = value,
                        ArrowDirection = Pipemarkers.ArrowDirection.Left
                    };
                    OnPropertyChanged();
                }
            }
        }
        public bool HasLeftSideRightArrow
        {
            get => PipemarkerViewModel.ArrowData.IncludeLeftArrow && PipemarkerViewModel.ArrowData.ArrowDirection == Pipemarkers.ArrowDirection.Right;
            set
            {
                if (HasLeftSideRightArrow != value)
                {
                    PipemarkerViewModel.ArrowData = new UsPipemarkerViewModel.PipeArrowData
                    {
                        IncludeLeftArrow = value,
                        IncludeRightArrow = PipemarkerViewModel.ArrowData.IncludeRightArrow && PipemarkerViewModel.ArrowData.ArrowDirection == Pipemarkers.ArrowDirection.Right,
                        ArrowDirection = Pipemarkers.ArrowDirection.Right
                    };
                    OnPropertyChanged();
                }
            }
        }
        public bool HasRightSideRightArrow
        {
            get => PipemarkerViewModel.ArrowData.IncludeRightArrow && PipemarkerViewModel.ArrowData.ArrowDirection == Pipemarkers.ArrowDirection.Right;
            set
            {
                if (HasRightSideRightArrow != value)
                {
                    PipemarkerViewModel.ArrowData = new UsPipemarkerViewModel.PipeArrowData
                    {
                        IncludeLeftArrow = PipemarkerViewModel.ArrowData.IncludeLeftArrow && PipemarkerViewModel.ArrowData.ArrowDirection == Pipemarkers.ArrowDirection.Right,
                        IncludeRightArrow = value,
                        ArrowDirection = Pipemarkers.ArrowDirection.Right
                    };
                    OnPropertyChanged();
                }
            }
        }
        public bool HasLeftSideBothArrows
        {
            get => PipemarkerViewModel.ArrowData.IncludeLeftArrow && PipemarkerViewModel.ArrowData.ArrowDirection == Pipemarkers.ArrowDirection.Both;
            set
            {
                if (HasLeftSideBothArrows != value)
                {
                    PipemarkerViewModel.ArrowData = new UsPipemarkerViewModel.PipeArrowData
                    {
                        IncludeLeftArrow = value,
                        IncludeRightArrow = PipemarkerViewModel.ArrowData.IncludeRightArrow && PipemarkerViewModel.ArrowData.ArrowDirection == Pipemarkers.ArrowDirection.Both,
                        ArrowDirection = Pipemarkers.ArrowDirection.Both
                    };
                    OnPropertyChanged();
                }
            }
        }
        public bool HasRightSideBothArrows
        {
            get => PipemarkerViewModel.ArrowData.IncludeRightArrow && PipemarkerViewModel.ArrowData.ArrowDirection == Pipemarkers.ArrowDirection.Both;
            set
            {
                if (HasRightSideBothArrows != value)
                {
                    PipemarkerViewModel.ArrowData = new UsPipemarkerViewModel.PipeArrowData
                    {
                        IncludeLeftArrow = PipemarkerViewModel.ArrowData.IncludeLeftArrow && PipemarkerViewModel.ArrowData.ArrowDirection == Pipemarkers.ArrowDirection.Both,
                        IncludeRightArrow = value,
                        ArrowDirection = Pipemarkers.ArrowDirection.Both
                    };
                    OnPropertyChanged();
                }
            }
        }

        public PrintOptions PrintOptions { get; }
        /// <summary>
        /// When no chemical has been chosen, a fresh custom model is built on every read from the
        /// active pipe's tape and ribbon colours and first legend line; it is never stored back on
        /// the view model.
        /// </summary>
        public ChemicalCategoriesInfoModel ChemicalInfo
        {
            get
            {
                ChemicalCategoriesInfoModel chemicalInfo = PipemarkerViewModel.ChemicalInfoModel;
                if (chemicalInfo is null)
                {
                    chemicalInfo = new ChemicalCategoriesInfoModel();
                    // ActiveArrowOrPipemarker must be a PipeInstanceModel here, or the cast throws
                    // InvalidCastException.
                    chemicalInfo.BackgroundColor = ((PipeInstanceModel)PipemarkerViewModel.ActiveArrowOrPipemarker).BuilderModel.TapeColor;
                    chemicalInfo.ForegroundColor = ((PipeInstanceModel)PipemarkerViewModel.ActiveArrowOrPipemarker).BuilderModel.RibbonColor;
                    chemicalInfo.Content = ((PipeInstanceModel)PipemarkerViewModel.ActiveArrowOrPipemarker).BuilderModel.FirstLegendLine;
                    chemicalInfo.IsCustom = true;
                }
                return chemicalInfo;
            }
        }

        public PipemarkerPipePropertiesTab(UsPipemarkerViewModel viewModel, PrintOptions printOptions, Action<int> setCopiesAction)
        {
            InitializeComponent();
            PipemarkerViewModel = viewModel;
            // These subscriptions keep the tab's bindings and the two copy counts in step; Cleanup
            // removes them.
            PipemarkerViewModel.PropertyChanged += PipemarkerViewModel_PropertyChanged;
            PrintOptions = printOptions;
            PrintOptions.PropertyChanged += PrintOptions_PropertyChanged;
            _setCopiesAction = setCopiesAction;
            // Bindings in the XAML resolve against this view, not against the view model.
            BindingContext = this;
        }

        public override void Cleanup()
        {
            // Without this, the shared view model and print options would keep calling into a
            // discarded tab.
            PipemarkerViewModel.PropertyChanged -= PipemarkerViewModel_PropertyChanged;
            PrintOptions.PropertyChanged -= PrintOptions_PropertyChanged;
            base.Cleanup();
        }

        #region Helpers
        private async Task OnPipeContentsTapped()
        {
            // The callback pops the selection page before storing the chosen chemical, so the tab
            // is showing again when ChemicalInfo is re-raised.
            PipeContentSelectionView view = new PipeContentSelectionView(PipemarkerViewModel, async (ChemicalCategoriesInfoModel chemicalCategoriesInfoModel) =>
            {
                await CustomNavigation.PopAsync();
                PipemarkerViewModel.ChemicalInfoModel = chemicalCategoriesInfoModel;
            });
            await CustomNavigation.PushAsync(new BaseContentPage() { Content = view });
        }

        private async Task OnPipeDiameterTapped()
        {
            // Only sizes the view model supports for the currently selected printer are offered.
            PipeDiameterSelectionPage page = new PipeDiameterSelectionPage(PipemarkerViewModel.GetSupportedPipemarkerSizes(AppSettings.SelectedPrinterInformation));
            // A new page is created on every tap, so each subscription lives only as long as that
            // page.
            page.PipeSizeSelectedEvent += OnPipeSizeSelected;
            await CustomNavigation.PushAsync(page, null, true);
        }

        /// <summary>
        /// async void because it is an event handler; an exception here escapes the command's
        /// logging.
        /// </summary>
        private async void OnPipeSizeSelected(object sender, PipemarkerSize pipeSize)
        {
            // A null size means nothing was chosen: no spinner, no change and no pop.
            if (pipeSize is not null)
            {
                // The spinner is shown before the size is set and the page is popped.
                await CustomNavigation.ShowLoadingSpinner("Spinner_Loading");
                PipemarkerViewModel.PipeSize = pipeSize;
                await CustomNavigation.PopAsync();
            }
        }

        private async Task OnCopiesTapped()
        {
            // The popup opens with the current count as its text and a numeric keyboard, and
            // requires input before it completes; the result goes to CopiesDone.
            EntryInputViewModel vm = new EntryInputViewModel("PrintOptions_CopiesText".Localize(), PrintOptions.LabelCopies.ToString(), CopiesDone, Keyboard.Numeric, true, false, 3, false, true, null)
            {
                RequireInput = true
            };

            EntryInputPopup view = new EntryInputPopup(vm);

            // In landscape the popup is given a 25-unit horizontal margin; in portrait it opens
            // with the default layout.
            if (Width > Height)
            {
                await CustomNavigation.OpenPopup(view, new Thickness(25, 0));
                await MainThread.InvokeOnMainThreadAsync(vm.SetFocus);  // need to set focus for Android to display the keyboard
            }
            else
            {
                await CustomNavigation.OpenPopup(view);
                await MainThread.InvokeOnMainThreadAsync(vm.SetFocus);  // need to set focus for Android to display the keyboard
            }

        }

        #endregion Helpers

        /// <summary>
        /// Receives the popup's raw text, which may be empty or non-numeric.
        /// </summary>
        private void CopiesDone(string obj)
        {
            if (int.TryParse(obj, out int result) && result >= 1)
            {
                // Sets both stores directly; the PropertyChanged handlers then see equal values
                // and do not re-invoke the action. Non-numeric text, or a count below the down
                // button's floor of 1, leaves copies unchanged.
                PipemarkerViewModel.Copies = result;
                _setCopiesAction.Invoke(result);   
            }
        }

        /// <summary>
        /// Only LabelCopies is passed on; other print option changes are ignored.
        /// </summary>
        private void PrintOptions_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PrintOptions.LabelCopies))
                PipemarkerViewModel.Copies = PrintOptions.LabelCopies;
        }

        /// <summary>
        /// Translates view model changes into this tab's own property names, since the XAML binds
        /// to the tab's derived properties.
        /// </summary>
        private void PipemarkerViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PipemarkerViewModel.ChemicalInfoModel))
            {
                OnPropertyChanged(nameof(ChemicalInfo));
            }
            else if (e.PropertyName == nameof(PipemarkerViewModel.ArrowData))
            {
                // One ArrowData change can flip any of the six flags, so all six are raised.
                OnPropertyChanged(nameof(HasLeftSideLeftArrow));
                OnPropertyChanged(nameof(HasRightSideLeftArrow));
                OnPropertyChanged(nameof(HasLeftSideRightArrow));
                OnPropertyChanged(nameof(HasRightSideRightArrow));
                OnPropertyChanged(nameof(HasLeftSideBothArrows));
                OnPropertyChanged(nameof(HasRightSideBothArrows));
            }
            else if (e.PropertyName == nameof(PipemarkerViewModel.Copies))
            {
                // The inequality check ends the round trip. For example, if LabelCopies goes from
                // 3 to 4, the PrintOptions handler sets Copies to 4. If Copies then reports its
                // change, this check sees 4 equal to 4 and does not call the action again.
                if (PrintOptions.LabelCopies != PipemarkerViewModel.Copies)
                    _setCopiesAction.Invoke(PipemarkerViewModel.Copies);
            }
        }
    }
}
