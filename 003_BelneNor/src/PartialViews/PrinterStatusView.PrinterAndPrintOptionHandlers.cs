/*
 * Handles the printer status view's menu and print option actions: switching the selected printer,
 * opening pages for printers, about, settings, print range, copies, options, cut options and
 * auto-shutoff, and keeping print options in step with the view model and the label design. The
 * selected printer is shared state in AppSettings, and selection always stops monitoring the old
 * printer before storing and connecting the new one. Opening the printers page registers for a
 * reload message whose handler unregisters and reruns selection. The property change handlers copy
 * changed cut and adjustment options into LabelDesignFile.Instance and raise notifications for the
 * bound display properties.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Messages;
using BelneNor.Models;
using BelneNor.Pages;
using BelneNor.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls.Shapes;
using PE.PrinterServices;
using PE.Printing;
using CymeNia.Common;
using PE.BarcodeLibrary;
using CymeNia.UDF;

namespace BelneNor.PartialViews
{
    public partial class PrinterStatusView : ContentView
    {
        /// <summary>
        /// Takes an object so a menu item or a reload can pass anything; a null or non-printer
        /// value still hides the menu but then returns without changing the selection.
        /// </summary>
        private async void OnPrinterSelected(object? selectedItem)
        {
            OnHideMenu();

            if (selectedItem is not PrinterInformation printer)
            {
                return;
            }

            // The old printer is read and stopped before the setting is overwritten, because once
            // the new printer is stored it can no longer be reached through AppSettings;
            // reselecting the same printer stops and then restarts it.
            var previousPrinter = AppSettings.SelectedPrinterInformation;
            if (previousPrinter != null)
            {
                await PrinterConnectionHelper.StopMonitoringPrinter(previousPrinter);
            }

            AppSettings.SelectedPrinterInformation = printer;

            // BLE printers are monitored directly with a false second argument, while every other
            // printer goes through ReconnectToPrinter.
            if (BleGenericPrinterInformationHelper.IsBlePrinter(printer))
            {
                await PrinterConnectionHelper.StartMonitoringBlePrinter(printer, false);
            }
            else
            {
                await ReconnectToPrinter(printer);
            }

            // Printer information is loaded after the connection step, and the popup menu is
            // rebuilt last so it reflects the new selection.
            await ViewModel.LoadPrinterInformation(printer, true);
            InitializePrintersPopupMenu();
        }

        private async Task NavigateToPrinterPage()
        {
            // The messenger allows one registration per recipient and message type, so this relies
            // on ReloadPrinterInformation unregistering before this method runs again.
            WeakReferenceMessenger.Default.Register<ReloadPrinterInformationMessage>(this, async (recipient, message) =>
            {
                ReloadPrinterInformation(AppSettings.SelectedPrinterInformation);
            });

            // The printers page receives the current top of the navigation stack; Last() throws if
            // the stack is empty.
            var printerPage = new PrintersPage(Common.CustomNavigation.NavigationStack.Last());
            await Common.CustomNavigation.PushAsync(printerPage);
        }

        private void ReloadPrinterInformation(PrinterInformation? printer)
        {
            // Unregistering first means only the first reload message after opening the printers
            // page reselects the printer.
            WeakReferenceMessenger.Default.Unregister<ReloadPrinterInformationMessage>(this);
            OnPrinterSelected(printer);
        }

        private async Task OnAboutTapped()
        {
            var aboutPage = new PrinterStatusAboutPage(ViewModel);
            await Common.CustomNavigation.PushAsync(aboutPage);
        }

        private Task OnShowPrinterSettings()
        {
            PrinterSettingsPage printerSettingsPage = new PrinterSettingsPage();
            return Common.CustomNavigation.PushAsync(printerSettingsPage);
        }

        private async Task OnUpdatePrintRange()
        {
            // The page is given the number of label contents on the first side, the total it
            // offers ranges over.
            PrintRangePage printRangePage = new(PrintOptions, LabelDesignFile.Instance.UdfDesign.FirstSide.LabelContents.Count);
            printRangePage.RangeChangedEvent += (object? s, EventArgs e) => {
                // Ranges are cleared and rebuilt on each change, so a new choice replaces the
                // earlier one instead of adding to it.
                PrintOptions.PrintRanges.Clear();
                PrintRangePage? printRangePage = s as PrintRangePage;
                // A range adds one entry and a selection adds its custom ranges, each stamped with
                // the copy count current at that moment.
                if (printRangePage!.IsRange)
                {
                    PrintOptions.PrintRanges.Add(new PrintRange
                    {
                        StartLabel = printRangePage.StartLabel,
                        EndLabel = printRangePage.EndLabel,
                        LabelCopies = PrintOptions.LabelCopies,
                    });
                }
                if (printRangePage.IsSelection)
                {
                    foreach (PrintRange printRange in printRangePage.CustomPrintRanges)
                    {
                        printRange.LabelCopies = PrintOptions.LabelCopies;
                        PrintOptions.PrintRanges.Add(printRange);
                    }
                }

                // Maps the page mode to the print mode: range gives Ranges, selection gives
                // SelectedLabels, and anything else gives AllLabels.
                PrintOptions.LabelsToPrint = printRangePage.IsRange ? LabelsToPrint.Ranges : (printRangePage.IsSelection ? LabelsToPrint.SelectedLabels : LabelsToPrint.AllLabels);
                // IsAll is tested before IsRange here; for a range of 3 to 7 the text is "3 - 7",
                // and any other case uses the page's selection string.
                PrintOptions.PrintRangeString = printRangePage.IsAll ? "PrintOptions_AllLabelsText".Localize() : (printRangePage.IsRange ? PrintOptions.PrintRanges.First().StartLabel + " - " + PrintOptions.PrintRanges.First().EndLabel : printRangePage.SelectionString);
                OnPropertyChanged("PrintRange");
                OnPropertyChanged("PreviewLabelsCountText");
            };

            await Common.CustomNavigation.PushAsync(printRangePage);
        }

        private async Task OnCopiesTapped()
        {
            // The entry is seeded with the current copy count, uses a numeric keyboard and reports
            // back through CopiesDone.
            var vm = new EntryInputViewModel("PrintOptions_CopiesText".Localize(), PrintOptions.LabelCopies.ToString(), CopiesDone, Keyboard.Numeric);
            vm.RequireInput = true;

            EntryInputPopup dialog = new EntryInputPopup(vm);
            // In landscape, meaning width greater than height, the popup gets a horizontal margin
            // of 25; in both branches focus is set on the main thread only after the popup opens.
            if (Width > Height)
            {
                await Common.CustomNavigation.OpenPopup(dialog, new Thickness(25, 0));
                await MainThread.InvokeOnMainThreadAsync(vm.SetFocus);
            }
            else
            {
                await Common.CustomNavigation.OpenPopup(dialog);
                await MainThread.InvokeOnMainThreadAsync(vm.SetFocus);
            }
        }

        private void CopiesDone(string copiesText)
        {
            // Text that is not an integer is ignored, and any parsed integer, including zero or a
            // negative, is passed on unchanged.
            if (int.TryParse(copiesText, out int copies))
            {
                SetLabelCopies(copies);
            }
        }

        private async Task OnOptionsTapped()
        {
            // Only the print position, collated and mirror flags are carried over from the view's
            // visibility flags to the page's own flag type.
            PrinterOptionsPage.OptionsVisibility options = PrinterOptionsPage.OptionsVisibility.None;
            if (DisplayPrintOptions.HasFlag(PrintOptionsVisibility.PrintPosition))
            {
                options |= PrinterOptionsPage.OptionsVisibility.PrintPosition;
            }
            if (DisplayPrintOptions.HasFlag(PrintOptionsVisibility.Collated))
            {
                options |= PrinterOptionsPage.OptionsVisibility.Collated;
            }
            if (DisplayPrintOptions.HasFlag(PrintOptionsVisibility.Mirror))
            {
                options |= PrinterOptionsPage.OptionsVisibility.Mirror;
            }
            PrinterOptionsPage page = new(PrintOptions, options);
            await Common.CustomNavigation.PushAsync(page);
        }

        /// <summary>
        /// Returns whether the label is too small for end-of-label cutting and, when it is, also
        /// resets the cut option. With a persisted cut after label or job, a first region holding
        /// more than one content or more than one copy gives CutAfterJob, otherwise NoCut.
        /// </summary>
        public bool CheckIfTooSmallForEndOfLabelOrEndOfJobCutting()
        {
            if (Common.IsLabelTooSmallForEndOfLabelCutting(AppSettings.SelectedPrinterInformation, LabelDesignFile.Instance.PartInfo))
            {
                if (LabelDesignFile.Instance.PersistedCutOption == EndOfJobCutOption.CutAfterLabel || LabelDesignFile.Instance.PersistedCutOption == EndOfJobCutOption.CutAfterJob)
                {
                    var firstRegion = LabelDesignFile.Instance.UdfDesign.Regions.FirstOrDefault();
                    // && binds before ||, so two or more copies alone select CutAfterJob even when
                    // there is no region; one content and three copies also give CutAfterJob.
                    if (firstRegion != null && firstRegion.LabelContents.Count > 1 || PrintOptions.LabelCopies > 1)
                    { PrintOptions.EndOfJobCutOption = EndOfJobCutOption.CutAfterJob; }
                    else
                    { PrintOptions.EndOfJobCutOption = EndOfJobCutOption.NoCut; }
                }
                else
                { PrintOptions.EndOfJobCutOption = EndOfJobCutOption.NoCut; }

                return true;
            }

            return false;
        }

        private void OnPrinterStatusViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Either tear-off property re-evaluates the cut options, the part info is copied into
            // the print options, and a CanPrint change is forwarded as this view's own CanPrint.
            if (e.PropertyName == nameof(ViewModel.SupplyIsTearoff) || e.PropertyName == nameof(ViewModel.PrinterSupportsCuttingTearOffSupplies))
            {
                UpdateAvailableCutOptions();
            }
            else if (e.PropertyName == nameof(ViewModel.LabelPartInfo))
            {
                PrintOptions.LabelPartInfo = ViewModel.LabelPartInfo;
            }
            else if (e.PropertyName == nameof(ViewModel.CanPrint))
            {
                OnPropertyChanged(nameof(CanPrint));
            }
        }

        public void UpdateAvailableCutOptions()
        {
            // The order matters: the tear-off rule is applied first and the cut-capable entity
            // rule second, so when both hold the result is CutAfterLabel.
            if (ViewModel.SupplyIsTearoff && !ViewModel.PrinterSupportsCuttingTearOffSupplies)
            { PrintOptions.EndOfJobCutOption = EndOfJobCutOption.NoCut; }

            if (ViewModel.HasEntitiesWithCanCut())
            { PrintOptions.EndOfJobCutOption = EndOfJobCutOption.CutAfterLabel; }

            OnPropertyChanged(nameof(CutOptionText));
        }

        private void OnPrintOptionsPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // These two notifications are raised for every print option change, whatever property
            // changed.
            OnPropertyChanged(nameof(PreviewLabelsCountText));
            OnPropertyChanged(nameof(PrintRange));

            // Cut settings are written back to the label design so they persist with it, and the
            // cut text is refreshed.
            if (e.PropertyName == nameof(PrintOptions.EndOfJobCutOption))
            {
                LabelDesignFile.Instance.PersistedCutOption = PrintOptions.EndOfJobCutOption;
                OnPropertyChanged(nameof(CutOptionText));
            }
            else if (e.PropertyName == nameof(PrintOptions.PostPrintCutAfterRowValue))
            {
                LabelDesignFile.Instance.PersistedCutAfterRowValue = PrintOptions.PostPrintCutAfterRowValue;
                OnPropertyChanged(nameof(CutOptionText));
            }
            else if (e.PropertyName == nameof(PrintOptions.PostPrintUsePrinterSettings))
            {
                LabelDesignFile.Instance.PersistedUsePrinterSettings = PrintOptions.PostPrintUsePrinterSettings;
                OnPropertyChanged(nameof(CutOptionText));
            }
            else if (e.PropertyName == nameof(PrintOptions.PrintAdjustmentHorizontal) || e.PropertyName == nameof(PrintOptions.PrintAdjustmentVertical))
            {
                // Both axes are stored together as floats whenever either one changes.
                LabelDesignFile.Instance.PersistedPrintAdjustment = new((float)PrintOptions.PrintAdjustmentHorizontal, (float)PrintOptions.PrintAdjustmentVertical);
            }
        }

        private async Task OnChooseCutOptions()
        {
            // Running the size check here can already change PrintOptions.EndOfJobCutOption before
            // the page opens, and the page also receives its result.
            PrintCutOptionPage page = new(PrintOptions, ViewModel, CheckIfTooSmallForEndOfLabelOrEndOfJobCutting());
            page.CutOptionChangedEvent += (object? sender, EventArgs args) =>
            {
                OnPropertyChanged(nameof(CutOptionText));
            };
            await Common.CustomNavigation.PushAsync(page);
        }

        private async Task OnSetAutoShutoff()
        {
            // Offers fixed choices in minutes, starting from the view model's current setting.
            AutoShutoffTimePage page = new AutoShutoffTimePage(ViewModel.AutoShutoffTimeInMinutes, [5, 10, 15, 20, 25, 30]);
            // The chosen interval is handled by OnAutoShutoffIntervalSelected.
            page.ShutoffIntervalSelectedEvent += OnAutoShutoffIntervalSelected;
            await Common.CustomNavigation.PushAsync(page);
        }
    }
}
