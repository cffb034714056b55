/*
 * Lets the user edit an arrow tape's pipe diameter, marker length, width, pipe contents and print
 * copy count, and keeps those edits in the UsPipemarkerViewModel it is given. Commands are created
 * lazily and bound through this view. Tap commands open popups or pages through CustomNavigation
 * and apply the value when a save event or callback fires. Step buttons read
 * ViewModel.ArrowTapeSize, change one field and assign it back. Copies are kept in step between
 * ViewModel.Copies, PrintOptions.LabelCopies and the caller's callback by two PropertyChanged
 * handlers that the constructor attaches and Cleanup detaches.
 */
using System.ComponentModel;
using System.Windows.Input;
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using BelneNor.BaseClasses;
using BelneNor.ExtensionMethods;
using BelneNor.Models;
using BelneNor.Templates;
using BelneNor.ViewModels;
using PE.Printing;
using CymeNia.Common.ExtensionMethods;
using CymeNia.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using static BelneNor.Common;
using App = Microsoft.Maui.Controls.Application;
using UnitOfMeasure = BelneNor.Enumeration.UnitOfMeasurement;

namespace BelneNor.PartialViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArrowTapePropertiesView : BaseContentView
    {
        /// <summary>
        /// Receives a new copy count. It is called from CopiesDone, and from the view model handler
        /// whenever ViewModel.Copies differs from PrintOptions.LabelCopies.
        /// </summary>
        private readonly Action<int> _setCopiesAction;

        /// <summary>
        /// Backing fields for the commands below. Each is built on the first read of its property
        /// and reused after that.
        /// </summary>
        private ICommand _diameterTappedCommand;
        private ICommand _diameterUpTappedCommand;
        private ICommand _diameterDownTappedCommand;
        private ICommand _lengthTappedCommand;
        private ICommand _lengthUpTappedCommand;
        private ICommand _lengthDownTappedCommand;
        private ICommand _widthUpTappedCommand;
        private ICommand _widthDownTappedCommand;
        private ICommand _pipeContentsTappedCommand;
        private ICommand _copiesUpTappedCommand;
        private ICommand _copiesDownTappedCommand;
        private ICommand _copiesTappedCommand;

        /// <summary>
        /// The canExecute argument is null, so the command is always enabled. Exceptions from
        /// OnDiameterTapped go to the logging handler.
        /// </summary>
        public ICommand DiameterTappedCommand => _diameterTappedCommand ?? (_diameterTappedCommand = new AsyncCommand(OnDiameterTapped, null, ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to change arrow tape diameter.")));

        public ICommand DiameterUpTappedCommand => _diameterUpTappedCommand ?? (_diameterUpTappedCommand = new Command(OnDiameterUpTapped));
        public ICommand DiameterDownTappedCommand => _diameterDownTappedCommand ?? (_diameterDownTappedCommand = new Command(OnDiameterDownTapped));
        public ICommand LengthTappedCommand => _lengthTappedCommand ?? (_lengthTappedCommand = new AsyncCommand(OnLengthValueTapped, null, ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to change arrow tape length.")));
        public ICommand LengthUpTappedCommand => _lengthUpTappedCommand ?? (_lengthUpTappedCommand = new Command(OnLengthUpTapped));
        public ICommand LengthDownTappedCommand => _lengthDownTappedCommand ?? (_lengthDownTappedCommand = new Command(OnLengthDownTapped));
        public ICommand WidthUpTappedCommand => _widthUpTappedCommand ?? (_widthUpTappedCommand = new Command(OnWidthUpTapped));
        public ICommand WidthDownTappedCommand => _widthDownTappedCommand ?? (_widthDownTappedCommand = new Command(OnWidthDownTapped));
        public ICommand PipeContentsTappedCommand => _pipeContentsTappedCommand ?? (_pipeContentsTappedCommand = new AsyncCommand(OnPipeContentsTapped, null, ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to change arrow tape chemical category.")));

        /// <summary>
        /// There is no upper bound here. Typed entries are bounded only by the entry popup's
        /// settings.
        /// </summary>
        public ICommand CopiesUpTappedCommand => _copiesUpTappedCommand ?? (_copiesUpTappedCommand = new Command(() => { ViewModel.Copies++; }));

        public ICommand CopiesDownTappedCommand => _copiesDownTappedCommand ?? (_copiesDownTappedCommand = new Command(() =>
        {
            // Keeps the floor at 1. At 3 a tap gives 2; at 1 the tap does nothing.
            if(ViewModel.Copies > 1)
               ViewModel.Copies--; 
        }));

        public ICommand CopiesTappedCommand => _copiesTappedCommand ?? (_copiesTappedCommand = new AsyncCommand(OnCopiesTapped, null, ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping on print copies.")));

        public UsPipemarkerViewModel ViewModel { get; }

        /// <summary>
        /// Falls back to a custom model built from the active marker's tape and ribbon colours. A
        /// new one is built on every read. The cast throws if ActiveArrowOrPipemarker is not an
        /// ArrowTapeInstanceModel.
        /// </summary>
        public ChemicalCategoriesInfoModel ChemicalInfo => ViewModel.ChemicalInfoModel ?? new ChemicalCategoriesInfoModel
        {
            Classification = default,
            BackgroundColor = ((BelneNor.Models.ArrowTapeInstanceModel)ViewModel.ActiveArrowOrPipemarker).BuilderModel.TapeColor,
            ForegroundColor = ((BelneNor.Models.ArrowTapeInstanceModel)ViewModel.ActiveArrowOrPipemarker).BuilderModel.RibbonColor,
            IsCustom = true
        };
        public PrintOptions PrintOptions { get; }

        /// <summary>
        /// False when ViewModel is null, or when the selected printer supports zero or one sizes.
        /// In those cases the width steppers would find no other size.
        /// </summary>
        public bool MultipleWidthsAvailable => ViewModel != null && ViewModel.GetSupportedArrowTapeSizes(AppSettings.SelectedPrinterInformation).Count() > 1;

        public ArrowTapePropertiesView(UsPipemarkerViewModel arrowTapeViewModel, PrintOptions printOptions, Action<int> setCopiesAction)
        {
            // Runs before BindingContext is set, so the XAML elements exist when bindings first
            // resolve.
            InitializeComponent();
               ViewModel = arrowTapeViewModel;
               // These subscriptions hold this view from the view model and print options until
               // Cleanup removes them.
               ViewModel.PropertyChanged += PipemarkerViewModel_PropertyChanged;
               PrintOptions = printOptions;
               PrintOptions.PropertyChanged += PrintOptions_PropertyChanged;
               _setCopiesAction = setCopiesAction;
               // Bindings resolve against this view, which exposes the commands, ViewModel,
               // PrintOptions and ChemicalInfo.
               BindingContext = this;
        }

        public override void Cleanup()
        {
            // Detaches both handlers attached in the constructor before the base cleanup runs.
            ViewModel.PropertyChanged -= PipemarkerViewModel_PropertyChanged;
            PrintOptions.PropertyChanged -= PrintOptions_PropertyChanged;
            base.Cleanup();
        }

        private async Task OnDiameterTapped()
        {
            var arrowTapeSize = ViewModel.ArrowTapeSize;

            // The popup works in inches. Millimetre bounds are converted, and the current diameter
            // is passed as stored.
            var vm = new CustomLengthViewModel(
                arrowTapeSize.UnitOfMeasure == UnitOfMeasure.Inches ? arrowTapeSize.MinPipeDiameter.Value : arrowTapeSize.MinPipeDiameter.Value.MMToInches(),
                arrowTapeSize.UnitOfMeasure == UnitOfMeasure.Inches ? arrowTapeSize.MaxPipeDiameter.Value : arrowTapeSize.MaxPipeDiameter.Value.MMToInches(),
                arrowTapeSize.PipeDiameter.Value,
                "CustomLengthView_Length".Localize(),
                false,
                false);

            // Both handlers remove both subscriptions when either fires, so a finished popup model
            // cannot call back into this view.
            vm.SavedLengthEvent += SetCustomDiameterEventHandler;
            vm.CancelEvent += CancelCustomDiameter;
            var customLengthPopup = new CustomLengthPopup(vm);
            await CustomNavigation.OpenPopup(customLengthPopup, new Thickness(25, 100, 25, 50));

            // Focus is set only after the popup has opened, and on the main thread.
            await MainThread.InvokeOnMainThreadAsync(vm.SetFocus);
        }

        private void CancelCustomDiameter(object sender, EventArgs e)
        {
            // The close is not awaited, and any failure is logged. Unsubscribing then goes ahead
            // at once.
            CustomNavigation.ClosePopupAsync().SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, "Error canceling custom diameter entry."));
            var viewModel = (CustomLengthViewModel) sender;
            viewModel.SavedLengthEvent -= SetCustomDiameterEventHandler;
            viewModel.CancelEvent -= CancelCustomDiameter;
        }

        private void SetCustomDiameterEventHandler(object sender, double diameter)
        {
            var viewModel = (CustomLengthViewModel) sender;
            viewModel.SavedLengthEvent -= SetCustomDiameterEventHandler;
            viewModel.CancelEvent -= CancelCustomDiameter;
            // The handler returns void, so the async work is fired and forgotten, with errors
            // logged.
            SetCustomDiameter(diameter).SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, "Error setting custom diameter entry."));
        }

        private async Task SetCustomDiameter(double diameter)
        {
            // The popup is closed first. An unchanged value skips the assignment, so no
            // ArrowTapeSize change is raised. A null PipeDiameter compares as different and is
            // always replaced.
            await CustomNavigation.ClosePopupAsync();
            var arrowTapeSize = ViewModel.ArrowTapeSize;
            if (arrowTapeSize.PipeDiameter != diameter)
            {
                arrowTapeSize.PipeDiameter = diameter;
                ViewModel.ArrowTapeSize = arrowTapeSize;
            }
        }

        private void OnDiameterUpTapped()
        {
            var arrowTapeSize = ViewModel.ArrowTapeSize;
            // The step is 1 inch when the app is set to inches, otherwise 25 mm converted to
            // inches. Either way the value stays in inches.
            var value = arrowTapeSize.PipeDiameter.Value + (AppSettings.IsUnitOfMeasureInInches ? 1 : 25d.MMToInches());

            // If MaxPipeDiameter is null, the lifted comparison is false and there is no upper
            // limit. Example in inches: diameter 3, max 4 gives 4, which is accepted; the next tap
            // gives 5, which is above 4 and is dropped.
            if (value > (arrowTapeSize.UnitOfMeasure == UnitOfMeasure.Inches ? arrowTapeSize.MaxPipeDiameter : arrowTapeSize.MaxPipeDiameter?.MMToInches())) return;

            arrowTapeSize.PipeDiameter = value;
            ViewModel.ArrowTapeSize = arrowTapeSize;
        }

        private void OnDiameterDownTapped()
        {
            var arrowTapeSize = ViewModel.ArrowTapeSize;
            var value = arrowTapeSize.PipeDiameter.Value - (AppSettings.IsUnitOfMeasureInInches ? 1 : 25d.MMToInches());

            // If MinPipeDiameter is null, no lower limit applies. Example in inches: diameter 2,
            // min 1 gives 1, which is accepted; the next tap gives 0, which is below 1 and is
            // dropped.
            if (value < (arrowTapeSize.UnitOfMeasure == UnitOfMeasure.Inches ? arrowTapeSize.MinPipeDiameter : arrowTapeSize.MinPipeDiameter?.MMToInches())) return;

            arrowTapeSize.PipeDiameter = value;
            ViewModel.ArrowTapeSize = arrowTapeSize;
        }

        private async Task OnLengthValueTapped()
        {
            var arrowTapeSize = ViewModel.ArrowTapeSize;

            // Same conversion as for the diameter. Bounds come from MinLength and MaxLength, and
            // the current MarkerLength is passed as stored.
            var vm = new CustomLengthViewModel(
                arrowTapeSize.UnitOfMeasure == UnitOfMeasure.Inches ? arrowTapeSize.MinLength.Value : arrowTapeSize.MinLength.Value.MMToInches(),
                arrowTapeSize.UnitOfMeasure == UnitOfMeasure.Inches ? arrowTapeSize.MaxLength.Value : arrowTapeSize.MaxLength.Value.MMToInches(),
                arrowTapeSize.MarkerLength.Value,
                "CustomLengthView_Length".Localize(),
                false,
                false);

            vm.SavedLengthEvent += SetCustomLengthEventHandler;
            vm.CancelEvent += CancelCustomLength;
            var customLengthPopup = new CustomLengthPopup(vm);
            await CustomNavigation.OpenPopup(customLengthPopup, new Thickness(25, 100, 25, 50));

            await MainThread.InvokeOnMainThreadAsync(vm.SetFocus);
        }

        private void CancelCustomLength(object sender, EventArgs e)
        {
            CustomNavigation.ClosePopupAsync().SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when canceling custom length entry"));
            var viewModel = (CustomLengthViewModel) sender;
            viewModel.SavedLengthEvent -= SetCustomLengthEventHandler;
            viewModel.CancelEvent -= CancelCustomLength;
        }

        private void SetCustomLengthEventHandler(object sender, double length)
        {
            var viewModel = (CustomLengthViewModel) sender;
            viewModel.SavedLengthEvent -= SetCustomLengthEventHandler;
            viewModel.CancelEvent -= CancelCustomLength;
            SetCustomLength(length).SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, "Error when setting custom length entry"));
        }

        private async Task SetCustomLength(double length)
        {
            await CustomNavigation.ClosePopupAsync();
            var arrowTapeSize = ViewModel.ArrowTapeSize;
            // Equal lengths skip the reassignment. A null MarkerLength always counts as a change.
            if (arrowTapeSize.MarkerLength != length)
            {
                arrowTapeSize.MarkerLength = length;
                ViewModel.ArrowTapeSize = arrowTapeSize;
            }
        }

        private void OnLengthUpTapped()
        {
            var arrowTapeSize = ViewModel.ArrowTapeSize;
            // Uses the same step rule as the diameter: 1 inch, or 25 mm in inches.
            var value = arrowTapeSize.MarkerLength.Value + (AppSettings.IsUnitOfMeasureInInches ? 1 : 25d.MMToInches());

            // A null MaxLength leaves no upper bound. A value over the bound leaves the length
            // unchanged.
            if (value > (arrowTapeSize.UnitOfMeasure == UnitOfMeasure.Inches ? arrowTapeSize.MaxLength : arrowTapeSize.MaxLength?.MMToInches())) return;

            arrowTapeSize.MarkerLength = value;
            ViewModel.ArrowTapeSize = arrowTapeSize;
        }

        private void OnLengthDownTapped()
        {
            var arrowTapeSize = ViewModel.ArrowTapeSize;
            var value = arrowTapeSize.MarkerLength.Value - (AppSettings.IsUnitOfMeasureInInches ? 1 : 25d.MMToInches());

            // A null MinLength leaves no lower bound.
            if (value < (arrowTapeSize.UnitOfMeasure == UnitOfMeasure.Inches ? arrowTapeSize.MinLength : arrowTapeSize.MinLength?.MMToInches())) return;

            arrowTapeSize.MarkerLength = value;
            ViewModel.ArrowTapeSize = arrowTapeSize;
        }

        private void OnWidthUpTapped()
        {
            // Picks the smallest supported width above the current one. With widths 1, 2 and 4 and
            // a current width of 2, the result is 4. At the widest size the result is null and
            // nothing changes.
            var nextClosestSize = ViewModel.GetSupportedArrowTapeSizes(AppSettings.SelectedPrinterInformation).OrderBy(s => s.MarkerWidth).ToList().FirstOrDefault(s => s.MarkerWidth > ViewModel.ArrowTapeSize.MarkerWidth);

            if (nextClosestSize == null) return;

            // The chosen size object is given the current pipe diameter, so a width change keeps
            // the diameter.
            nextClosestSize.PipeDiameter = ViewModel.ArrowTapeSize.PipeDiameter;
            ViewModel.ArrowTapeSize = nextClosestSize;
        }

        private void OnWidthDownTapped()
        {
            // Picks the largest supported width below the current one. With widths 1, 2 and 4 and
            // a current width of 2, the result is 1.
            var nextClosestSize = ViewModel.GetSupportedArrowTapeSizes(AppSettings.SelectedPrinterInformation).OrderBy(s => s.MarkerWidth).ToList().LastOrDefault(s => s.MarkerWidth < ViewModel.ArrowTapeSize.MarkerWidth);

            if (nextClosestSize == null) return;

            nextClosestSize.PipeDiameter = ViewModel.ArrowTapeSize.PipeDiameter;
            ViewModel.ArrowTapeSize = nextClosestSize;
        }

        private async Task OnPipeContentsTapped()
        {
            // On selection the page is popped, the choice is stored on the view model, and
            // ChemicalInfo is raised so bindings reread it.
            var arrowTapeSelectionView = new ArrowTapeSelectionView(ViewModel,async chemicalCategoriesInfoModel =>
            {
                await CustomNavigation.PopAsync();
                ViewModel.ChemicalInfoModel = chemicalCategoriesInfoModel;
                OnPropertyChanged(nameof(ChemicalInfo));
            });

            // The selection view is hosted in a new page using the app's background colour
            // resource.
            await CustomNavigation.PushAsync(new BaseContentPage { BackgroundColor = (Color)App.Current.Resources["AppBackgroundColor"], Content = arrowTapeSelectionView });
        }

        private async Task OnCopiesTapped()
        {
            // The entry is seeded with the current LabelCopies, and CopiesDone receives the
            // entered text. RequireInput is set on the entry view model.
            var vm = new EntryInputViewModel(
                "PrintOptions_CopiesText".Localize(),
                PrintOptions.LabelCopies.ToString(),
                CopiesDone,
                Keyboard.Numeric,
                true,
                false,
                3,
                false,
                true)
            { RequireInput = true };

            var popup = new EntryInputPopup(vm);
           
            // A landscape view, which is wider than tall, gets a 25-unit horizontal margin and no
            // vertical margin. A portrait view uses the popup's default placement.
            if (this.Width > this.Height)
            {
                await CustomNavigation.OpenPopup(popup, new Thickness(25, 0));
                await MainThread.InvokeOnMainThreadAsync(vm.SetFocus);
            }   
            else
            {
                await CustomNavigation.OpenPopup(popup);
                await MainThread.InvokeOnMainThreadAsync(vm.SetFocus);
            }   
        }

        /// <summary>
        /// Input that does not parse as an int, or is below the down button's floor of 1, is ignored
        /// and the count is left unchanged. A value taken is written to the view model and to the
        /// callback.
        /// </summary>
        private void CopiesDone(string obj)
        {
            // For example, "4" sets the count to 4, while "0", "-2" and "" are ignored.
            if (int.TryParse(obj, out var copies) && copies >= 1)
            {
                ViewModel.Copies = copies;
                // The callback is called directly here as well as through the view model handler
                // below.
                _setCopiesAction.Invoke(copies);
            }
        }

        private void PrintOptions_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Mirrors print option changes into the view model, so the copy count shown follows
            // LabelCopies.
            if(e.PropertyName == nameof(PrintOptions.LabelCopies))
            {
                ViewModel.Copies = this.PrintOptions.LabelCopies;
            }
        }

        private void PipemarkerViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.ChemicalInfoModel))
            {
                // Rebuilds the bound ChemicalInfo. When ChemicalInfoModel is null, it falls back
                // to the custom colour model.
                OnPropertyChanged(nameof(ChemicalInfo));
            }
            else if(e.PropertyName == nameof(ViewModel.Copies) && this.PrintOptions.LabelCopies != this.ViewModel.Copies)
            {
                // The inequality check stops echoes. With LabelCopies at 2, an up tap makes Copies
                // 3 and calls the callback with 3. If LabelCopies changes to 5, Copies is set to
                // 5, the two are equal, and no callback is made.
                _setCopiesAction.Invoke(this.ViewModel.Copies);
            }
        }
    }
}
