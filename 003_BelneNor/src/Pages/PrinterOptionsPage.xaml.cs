/*
 * Shows a page of printer options, bound to itself, whose print-position, collated and mirror
 * sections are shown or hidden by a flags value given at construction. The constructor copies the
 * options' horizontal and vertical adjustments into the RenderOverride preview offsets, so the
 * position text starts from this job's values. Tapping the print-position option pushes a position
 * page. When that page raises its change event, the preview offsets are copied back into the
 * options and the displayed text is refreshed.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using AsyncAwaitBestPractices.MVVM;
using BelneNor.BaseClasses;
using BelneNor.ExtensionMethods;
using PE.Printing;
using CymeNia.Common.ExtensionMethods;
using CymeNia.Logging;
using PE.Renderers;

namespace BelneNor.Pages
{
    public partial class PrinterOptionsPage : BaseContentPage
    {
        #region Fields

        private readonly OptionsVisibility _optionsVisibility;
        private ICommand _printPositionOptionsTapped;

        #endregion

        #region Commands

        /// <summary>
        /// Creates the command on first access and reuses it afterwards; exceptions from the async
        /// handler go to the logger with this command's name.
        /// </summary>
        public ICommand PrintPositionOptionsCommand => _printPositionOptionsTapped ??
                                                   (_printPositionOptionsTapped = new AsyncCommand(OnChoosePrintPositionOptions,
                                                    onException: ex => { ProxyLogger.Instance.Error(GetType(), ex,
                                                        "Error tapping on print position option.", nameof(PrintPositionOptionsCommand)); }));

        #endregion

        #region Properties

        public PrintOptions PrintOptions { get; }
        public string PrintPositionText
        {
            get
            {
                // Offsets are held in inches; in metric mode they are converted to millimetres and
                // rounded to whole numbers, otherwise they are rounded to three decimals and shown
                // with the inch symbol.
                return !AppSettings.IsUnitOfMeasureInInches
                    ? $"{CymeNia.Common.ExtensionMethods.DoubleExtensions.Round(
                            RenderOverride.PreviewPrintOffsetX.InchesToMM(), 0)}, {CymeNia.Common.ExtensionMethods.DoubleExtensions.Round(
                            RenderOverride.PreviewPrintOffsetY.InchesToMM(), 0)} {"Shared_Millimeter_Symbol".Localize()}"
                    : $"{CymeNia.Common.ExtensionMethods.DoubleExtensions.Round(RenderOverride.PreviewPrintOffsetX, 3)}, {
                        CymeNia.Common.ExtensionMethods.DoubleExtensions.Round(RenderOverride.PreviewPrintOffsetY, 3)} {"Shared_Inch_Symbol".Localize()}";
            }
        }

        public bool DisplayPrintPosition
        {
            // HasFlag tests one bit, so All (value 7) turns on every section and None turns on
            // none.
            get => _optionsVisibility.HasFlag(OptionsVisibility.PrintPosition);
        }

        public bool DisplayCollated
        {
            get => _optionsVisibility.HasFlag(OptionsVisibility.Collated);
        }

        public bool DisplayMirror
        {
            get => _optionsVisibility.HasFlag(OptionsVisibility.Mirror);
        }

        #endregion

        public PrinterOptionsPage(PrintOptions printOptions, OptionsVisibility optionsVisibility)
        {
            InitializeComponent();
            PrintOptions = printOptions;
            _optionsVisibility = optionsVisibility;
            // Seeds the preview offsets from the options, writing only when a value differs.
            if (RenderOverride.PreviewPrintOffsetX != PrintOptions.PrintAdjustmentHorizontal)
            {
                RenderOverride.PreviewPrintOffsetX = PrintOptions.PrintAdjustmentHorizontal;
            }
            if (RenderOverride.PreviewPrintOffsetY != PrintOptions.PrintAdjustmentVertical)
            {
                RenderOverride.PreviewPrintOffsetY = PrintOptions.PrintAdjustmentVertical;
            }

            // Self-binding lets the XAML read the Display flags and PrintPositionText directly.
            BindingContext = this;
        }

        

        #region Commands

        private async Task OnChoosePrintPositionOptions()
        {
            var printPosition = new PrintPositionPage();
            // The handler ignores its arguments and reads the current preview offsets, then raises
            // a change notice so the bound text updates.
            printPosition.PrintPositionChangedEvent += (sender, args) =>
            {
                PrintOptions.PrintAdjustmentHorizontal = RenderOverride.PreviewPrintOffsetX;
                PrintOptions.PrintAdjustmentVertical = RenderOverride.PreviewPrintOffsetY;
                OnPropertyChanged(nameof(PrintPositionText));
            };

            // Each tap builds a new position page with its own handler.
            await Common.CustomNavigation.PushAsync(printPosition);
        }

        #endregion

        #region Enumerations

        /// <summary>
        /// Each member is a separate bit, so values combine with |; for example PrintPosition |
        /// Mirror is 5.
        /// </summary>
        [Flags]
        public enum OptionsVisibility
        {
            None = 0,
            PrintPosition = 1 << 0,
            Collated = 1 << 1,
            Mirror = 1 << 2,
            All = PrintPosition | Collated | Mirror
        }

        #endregion
    }
}
