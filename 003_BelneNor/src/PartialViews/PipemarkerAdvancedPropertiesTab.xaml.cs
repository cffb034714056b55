using static BelneNor.Common;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using CymeNia.Common.ExtensionMethods;
using CymeNia.Logging;
using BelneNor.BaseClasses;
using BelneNor.ExtensionMethods;
using BelneNor.Models;
using BelneNor.ViewModels;

namespace BelneNor.PartialViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PipemarkerAdvancedPropertiesTab : BaseContentView
    {
        #region Events

        /// <summary>
        /// Raised when secondary text entry should begin
        /// </summary>
        public event EventHandler<string> BeginSecondaryTextEntryEvent;

        /// <summary>
        /// Raised when tertiary text entry should begin
        /// </summary>
        public event EventHandler<string> BeginTertiaryTextEntryEvent;

        #endregion

        #region Constants

        /// <summary>
        /// Increment / Decrement size by inch
        /// </summary>
        private const double InchIncrement = 1; //inches

        /// <summary>
        /// Increment / Decrement size by mm
        /// </summary>
        private const double MmIncrement = 25; //mm

        #endregion

        #region Private Variables

        #endregion

        #region Public Properties

        /// <summary>
        /// Length Arrow Down Tap Command
        /// </summary>
        private ICommand _lengthDownTappedCommand;
        public ICommand LengthDownTappedCommand => _lengthDownTappedCommand ?? (_lengthDownTappedCommand = new Command(OnLengthDownTapped));  
        
        /// <summary>
        /// Length Arrow Up Tap Command
        /// </summary>
        private ICommand _lengthUpTappedCommand;
        public ICommand LengthUpTappedCommand => _lengthUpTappedCommand ?? (_lengthUpTappedCommand = new Command(OnLengthUpTapped));

        /// <summary>
        /// Length Value Tap Command
        /// </summary>
        private ICommand _lengthValueTappedCommand;
        public ICommand LengthValueTappedCommand => _lengthValueTappedCommand ?? (_lengthValueTappedCommand = new AsyncCommand(OnLengthValueTapped,
            onException: ex => ProxyLogger.Instance.Error(GetType(), ex, message: $"Error when tapping to change pipemarker length."))); 
        
        /// <summary>
        /// Secondary Text / Custom Symbol Tap Command
        /// </summary>
        private ICommand _secondaryTextTappedCommand;
        public ICommand SecondaryTextTappedCommand => _secondaryTextTappedCommand ?? (_secondaryTextTappedCommand = new Command(() =>
        {
            // Passes the current text so the host can start editing from it; nothing happens if no
            // handler is attached.
            BeginSecondaryTextEntryEvent?.Invoke(this, PipemarkerViewModel.SecondaryText);
        }));
        
        /// <summary>
        /// Tertiary Text Tap Command
        /// </summary>
        private ICommand _tertiaryTextTappedCommand;
        public ICommand TertiaryTextTappedCommand => _tertiaryTextTappedCommand ?? (_tertiaryTextTappedCommand = new Command(() =>
        {
            BeginTertiaryTextEntryEvent?.Invoke(this, PipemarkerViewModel.TertiaryText);
        }));

        /// <summary>
        /// Set once in the constructor; the constructor and handlers use it without a null check,
        /// so a null view model fails on subscription.
        /// </summary>
        public UsPipemarkerViewModel PipemarkerViewModel { get; }

        /// <summary>
        /// Current length for the respect UnitOfMeasure formatted for UI
        /// </summary>
        public string PipemarkerLengthString => PipemarkerViewModel?.PipeSize?.PipemarkerLength.InchesToUnitOfMeasurementString(precision: 3, denominatorMax: 2);
        
        #endregion

        #region Architecture

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="viewModel">Pipemarker's view model</param>
        public PipemarkerAdvancedPropertiesTab(UsPipemarkerViewModel viewModel)
        {
            InitializeComponent();
            
            PipemarkerViewModel = viewModel;
            
            //binding
            PipemarkerViewModel.ArrowTapeOrPipemarkerRebuiltEvent += OnArrowTapeOrPipemarkerRebuilt;
            // The view binds to itself; PipemarkerViewModel paths in the XAML resolve through this
            // property.
            BindingContext = this;
        }

        /// <summary>
        /// Clean up when no longer needed
        /// </summary>
        public override void Cleanup()
        {
            // Detaches from the view model so the longer-lived view model no longer references
            // this tab.
            PipemarkerViewModel.ArrowTapeOrPipemarkerRebuiltEvent -= OnArrowTapeOrPipemarkerRebuilt;

            base.Cleanup();
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Update length from label when pipemarker has been rebuilt
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void OnArrowTapeOrPipemarkerRebuilt(object sender, ArrowAndPipeInstanceModelBase e)
        {
            // The length label is computed, so it must be re-announced whenever the pipemarker is
            // rebuilt, including by changes made outside this tab.
            OnPropertyChanged(nameof(PipemarkerLengthString));
        }

        /// <summary>
        /// Decrease pipemarker length by increment 
        /// </summary>
        private void OnLengthDownTapped()
        {
            var pipemarkerSize = PipemarkerViewModel.PipeSize;
            // PipemarkerLength is always held in inches, so the 25 mm step is converted before
            // subtracting; in mm mode each tap moves about 0.984 inches.
            var newLength = pipemarkerSize.UnitOfMeasure == UnitOfMeasure.Inch
                ? PipemarkerViewModel.PipeSize.PipemarkerLength - InchIncrement
                : PipemarkerViewModel.PipeSize.PipemarkerLength - MmIncrement.MMToInches();

            // When the unit is not Inch the minimum is stored in mm and converted here, so both
            // sides of the comparison are in inches. A step that would fall below the minimum is
            // dropped entirely rather than clamped, so a length already within one step of the
            // limit stays where it is.
            if (newLength < (pipemarkerSize.UnitOfMeasure == UnitOfMeasure.Inch ? pipemarkerSize.PipemarkerMinimumLength : pipemarkerSize.PipemarkerMinimumLength.MMToInches()))
            {
                return;
            }
            else
            {
                // Reassigning only on an actual change avoids a rebuild when the length is
                // unchanged.
                if (pipemarkerSize.PipemarkerLength != newLength)
                {
                    pipemarkerSize.PipemarkerLength = newLength;
                    // Assigning PipeSize back is what notifies the view model; changing
                    // PipemarkerLength alone on the fetched object is not relied on to refresh
                    // anything.
                    PipemarkerViewModel.PipeSize = pipemarkerSize;
                }
            }
        }

        /// <summary>
        /// Increase pipemarker length by increment
        /// </summary>
        private void OnLengthUpTapped()
        {
            var pipemarkerSize = PipemarkerViewModel.PipeSize;
            var newLength = pipemarkerSize.UnitOfMeasure == UnitOfMeasure.Inch
                ? PipemarkerViewModel.PipeSize.PipemarkerLength + InchIncrement
                : PipemarkerViewModel.PipeSize.PipemarkerLength + MmIncrement.MMToInches();

            // Same rule as the down step: the maximum is converted from mm when needed, and a step
            // past it is ignored rather than clamped to the maximum.
            if (newLength > (pipemarkerSize.UnitOfMeasure == UnitOfMeasure.Inch ? pipemarkerSize.PipemarkerMaximumLength : pipemarkerSize.PipemarkerMaximumLength.MMToInches()))
            {
                return;
            }
            else
            {
                if (pipemarkerSize.PipemarkerLength != newLength)
                {
                    pipemarkerSize.PipemarkerLength = newLength;
                    PipemarkerViewModel.PipeSize = pipemarkerSize;
                }
            }
        }

        /// <summary>
        /// Launch pipemarker custom length popup
        /// </summary>
        /// <returns></returns>
        private async Task OnLengthValueTapped()
        {
            var pipemarkerSize = PipemarkerViewModel.PipeSize;
            // The popup takes limits and default in inches, converting the mm limits the same way
            // the step handlers do.
            var vm = new CustomLengthViewModel(minLengthInInches: pipemarkerSize.UnitOfMeasure == UnitOfMeasure.Inch ? pipemarkerSize.PipemarkerMinimumLength : pipemarkerSize.PipemarkerMinimumLength.MMToInches(),
                maxLengthInInches: pipemarkerSize.UnitOfMeasure == UnitOfMeasure.Inch ? pipemarkerSize.PipemarkerMaximumLength : pipemarkerSize.PipemarkerMaximumLength.MMToInches(),
                defaultLengthInInches: pipemarkerSize.PipemarkerLength,
                "CustomLengthView_Length".Localize());
            // Both handlers are removed again by whichever of save or cancel fires first, so the
            // view model does not keep this tab alive after the popup closes.
            vm.SavedLengthEvent += SetCustomLengthEventHandler;
            vm.CancelEvent += CancelCustomLength;
            var customLengthPopup = new CustomLengthPopup(vm);

            // The popup's side padding reuses MmIncrement, so its 25-unit left/right inset changes
            // if the step size constant is changed.
            await CustomNavigation.OpenPopup(customLengthPopup, padding: new Thickness(left: MmIncrement, top: 100, right: MmIncrement, bottom: 50));
            // Focus is requested only after the popup has opened, on the main thread, since it
            // drives a UI control.
            await MainThread.InvokeOnMainThreadAsync(vm.SetFocus);
        }

        /// <summary>
        /// Cancel custom length data entry
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void CancelCustomLength(object sender, EventArgs e)
        {
            // Closing is fire-and-forget because this is a synchronous event handler; failures are
            // only logged.
            CustomNavigation.ClosePopupAsync().SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, message: $"Error when canceling custom length."));

            // Sender is assumed to be the CustomLengthViewModel that raised the event; any other
            // sender throws here.
            var vm = (CustomLengthViewModel)sender;

            vm.SavedLengthEvent -= SetCustomLengthEventHandler;
            vm.CancelEvent -= CancelCustomLength;
        }

        /// <summary>
        /// Set custom length from backing view model event.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="length">New length value</param>
        private void SetCustomLengthEventHandler(object sender, double length)
        {
            var vm = (CustomLengthViewModel)sender;

            vm.SavedLengthEvent -= SetCustomLengthEventHandler;
            vm.CancelEvent -= CancelCustomLength;

            // Unsubscribing happens before the async save so a second save event from the same
            // popup is not applied twice.
            SetCustomLength(length).SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, message: $"Error when setting custom length."));
        }

        /// <summary>
        /// Set custom length
        /// </summary>
        /// <param name="length">New length</param>
        private async Task SetCustomLength(double length)
        {
            var pipemarkerSize = PipemarkerViewModel.PipeSize;

            // The popup is closed even when the entered length equals the current one.
            if (pipemarkerSize.PipemarkerLength != length)
            {
                pipemarkerSize.PipemarkerLength = length;
                PipemarkerViewModel.PipeSize = pipemarkerSize;
            }

            await CustomNavigation.ClosePopupAsync();
        }

        #endregion
    }
}
