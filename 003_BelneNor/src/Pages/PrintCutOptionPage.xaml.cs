/*
 * Lets the user choose when the printer cuts after printing, by editing the passed-in PrintOptions
 * object in place. The constructor reads the printer status, the selected printer's capabilities
 * and the label design to decide which choices are shown. It may also rewrite the stored cut
 * option so it matches a choice that is allowed. Each tap command calls SetCutOption, which stores
 * the option and the use-printer-settings flag, refreshes all five Is* properties and then raises
 * CutOptionChangedEvent.
 */
using BelneNor.Data;
using BelneNor.Enumeration;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using BelneNor.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using System;
using System.Linq;
using System.Windows.Input;
using CymeNia.Common;
using CymeNia.Common.Framework;
using CymeNia.Printing;
using PE.Printing;
using BelneNor.BaseClasses;

namespace BelneNor.Pages;

public partial class PrintCutOptionPage : BaseContentPage
{
    /// <summary>
    /// Raised from SetCutOption after each tap, once the selection properties have been refreshed;
    /// the constructor's own changes to the option do not raise it.
    /// </summary>
    public event EventHandler CutOptionChangedEvent;

    private readonly bool _supplyIsTearOff;
    private readonly bool _printerSupportsCuttingTearOffSupplies;
    private readonly bool _isLabelTooSmallForEndOfLabelCutOption;
    private readonly bool _hasEntitiesWithCanCut;

    private ICommand _endOfLabelCommand;

    public ICommand EndOfLabelTapped
    {
        get
        {
            // Each command is built on first read and cached, so later reads return the same
            // instance.
            return _endOfLabelCommand ?? (_endOfLabelCommand = new Command(() =>
            {
                SetCutOption(EndOfJobCutOption.EndOfLabel);
            }));
        }
    }

    private ICommand _endOfJobCommand;

    public ICommand EndOfJobTapped
    {
        get
        {
            return _endOfJobCommand ?? (_endOfJobCommand = new Command(() =>
            {
                SetCutOption(EndOfJobCutOption.EndOfJob);
            }));
        }
    }

    private ICommand _neverCommand;

    public ICommand NeverTapped
    {
        get
        {
            return _neverCommand ?? (_neverCommand = new Command(() =>
            {
                SetCutOption(EndOfJobCutOption.Never);
            }));
        }
    }

    private ICommand _cutAfterRowCommand;

    public ICommand CutAfterRowTapped
    {
        get
        {
            return _cutAfterRowCommand ?? (_cutAfterRowCommand = new Command(() =>
            {
                SetCutOption(EndOfJobCutOption.CutAfterSpecifiedRow);
            }));
        }
    }

    private ICommand _usePrinterSettingsCommand;

    public ICommand UsePrinterSettingsTapped
    {
        get
        {
            return _usePrinterSettingsCommand ?? (_usePrinterSettingsCommand = new Command(() =>
            {
                // Stores EndOfLabel as the cut option but sets the printer-settings flag, so of
                // the five Is* properties only IsUsePrinterSettings reads true.
                SetCutOption(EndOfJobCutOption.EndOfLabel, true);
            }));
        }
    }

    private ICommand _cutAfteRowsUpCommand;

    public ICommand CutAfterRowsUpCommand
    {
        get
        {
            return _cutAfteRowsUpCommand ?? (_cutAfteRowsUpCommand = new Command(() =>
            {
                // Changes the row count in place; any range it must keep is left to PrintOptions.
                PrintOptions.PostPrintCutAfterRowValue++;
            }));
        }
    }

    private ICommand _cutAfterRowsDownCommand;

    public ICommand CutAfterRowsDownCommand
    {
        get
        {
            return _cutAfterRowsDownCommand ?? (_cutAfterRowsDownCommand = new Command(() =>
            {
                PrintOptions.PostPrintCutAfterRowValue--;
            }));
        }
    }

    public PrintOptions PrintOptions { get; }

    /// <summary>
    /// Each of the four cut-choice properties requires the printer-settings flag to be off, and the
    /// cut option holds one value, so at most one of the five Is* properties is true at a time.
    /// </summary>
    public bool IsEndOfLabel => PrintOptions.EndOfJobCutOption == EndOfJobCutOption.EndOfLabel && !PrintOptions.PostPrintUsePrinterSettings;

    public bool IsEndOfJob => PrintOptions.EndOfJobCutOption == EndOfJobCutOption.EndOfJob && !PrintOptions.PostPrintUsePrinterSettings;

    public bool IsNever => PrintOptions.EndOfJobCutOption == EndOfJobCutOption.Never && !PrintOptions.PostPrintUsePrinterSettings;

    public bool IsCutAfterRow => PrintOptions.EndOfJobCutOption == EndOfJobCutOption.CutAfterSpecifiedRow && !PrintOptions.PostPrintUsePrinterSettings;

    public bool IsUsePrinterSettings => PrintOptions.PostPrintUsePrinterSettings;

    /// <summary>
    /// The Show* values are set only in the constructor and stay false when no printer is selected.
    /// </summary>
    public bool ShowEndOfLabel { get; }

    public bool ShowEndOfJob { get; }

    public bool ShowNeverCut { get; }

    public bool ShowCutAfterRows { get; }

    public bool ShowUsePrinterSettings { get; }

    public string PostAccessoryType { get; }

    public PrintCutOptionPage(PrintOptions printOptions, PrinterStatusViewModel printerStatusViewModel, bool isLabelTooSmallForEndOfLabelCutOption)
    {
        InitializeComponent();

        PrintOptions = printOptions;

        this._supplyIsTearOff = printerStatusViewModel.SupplyIsTearoff;
        this._hasEntitiesWithCanCut = printerStatusViewModel.HasEntitiesWithCanCut();

        this._isLabelTooSmallForEndOfLabelCutOption = isLabelTooSmallForEndOfLabelCutOption;
        _printerSupportsCuttingTearOffSupplies = false;



        // With no selected printer, every Show* value stays false and BindingContext is never
        // assigned.
        if (AppSettings.SelectedPrinterInformation != null)
        {
            // First throws if no entry in the list has a matching driver name.
            var printerData = ExpressLabelsPrinterData.ExpressLabelsPrinterDataList.First(pd => pd.PrinterData.DriverName.Equals(AppSettings.SelectedPrinterInformation.DriverName));

            // get the nevercut capabilities
            ShowNeverCut = printerData.PrinterData.SupportsNeverCutting;
            _printerSupportsCuttingTearOffSupplies = printerData.PrinterData.SupportsCuttingTearOffSupplies;

            // Shown when the supply is not tear-off or the printer can cut tear-off supplies, and
            // the label is not too small for this option.
            ShowEndOfLabel = (!_supplyIsTearOff || _printerSupportsCuttingTearOffSupplies) &&
                             !_isLabelTooSmallForEndOfLabelCutOption;

            // A label that is too small still allows end-of-job cutting unless the first region
            // holds exactly one content item and one copy is printed. For example, one item with 2
            // copies allows it, while one item with 1 copy hides it. Any entity that can cut hides
            // this option.
            ShowEndOfJob =
                (!_supplyIsTearOff || _printerSupportsCuttingTearOffSupplies) &&
                (!_isLabelTooSmallForEndOfLabelCutOption ||
                 LabelDesignFile.Instance.UdfDesign.Regions.FirstOrDefault()?.LabelContents.Count != 1 ||
                 PrintOptions.LabelCopies != 1) && !_hasEntitiesWithCanCut;

            if (AppSettings.SelectedPrinterInformation.PrinterData.SupportsPostPrintAccessories)
            {
                var printerAccesory = (I7500PostPrintAccessoryTypeInstalled)PrinterConnectionHelper.PiclBmpServiceInstance.PostPrintAccessoryType!.Value;

               ShowCutAfterRows = ShowUsePrinterSettings = true;

                // Peel module with dispatch and peel module with fixed position share one text
                // key. Any unlisted accessory falls back to the auto cutter key, and the key is
                // localized.
                PostAccessoryType = (printerAccesory switch
                {
                    I7500PostPrintAccessoryTypeInstalled.TearOffBar => "Tear_Off",

                    I7500PostPrintAccessoryTypeInstalled.AutoCut => "Auto_Cutter",

                    I7500PostPrintAccessoryTypeInstalled.PeelModuleWithDispatch => "Peel_Module",

                    I7500PostPrintAccessoryTypeInstalled.PeelModuleWithFixedPosition => "Peel_Module",

                    I7500PostPrintAccessoryTypeInstalled.PerfCutter => "Perf_Cutter",

                    _ => "Auto_Cutter"
                }).Localize();


                // With any accessory other than the auto cutter, only the cut-after-rows and
                // printer-settings values remain unchanged by this block. Cut-after-rows is also
                // cleared here, so printer settings is the only choice left shown.
                if (printerAccesory != I7500PostPrintAccessoryTypeInstalled.AutoCut)
                {
                    ShowEndOfLabel = ShowEndOfJob = ShowCutAfterRows = ShowNeverCut = false;
                }
            }

            // Runs after visibility is settled, so a stored Never choice that is no longer shown
            // becomes EndOfJob.
            if (!ShowNeverCut && PrintOptions.EndOfJobCutOption == EndOfJobCutOption.Never)
            {
                PrintOptions.EndOfJobCutOption = EndOfJobCutOption.EndOfJob;
            }

            // Checked last, so it overrides the step above. Entities that can cut force
            // EndOfLabel, even when ShowEndOfLabel was set to false.
            if (_hasEntitiesWithCanCut)
            {
                ShowNeverCut = false;
                PrintOptions.EndOfJobCutOption = EndOfJobCutOption.EndOfLabel;
            }

            // Assigned only after every value is final, so the first binding pass reads the
            // settled state.
            BindingContext = this;
        }
    }


    /// <summary>
    /// Both values are written before any notification is raised, so each Is* getter reads the new
    /// pair. The event fires last, after the bound properties have been refreshed.
    /// </summary>
    private void SetCutOption(EndOfJobCutOption cutOption, bool usePrintersettings = false)
    {
        PrintOptions.EndOfJobCutOption = cutOption;
        PrintOptions.PostPrintUsePrinterSettings = usePrintersettings;

        OnPropertyChanged(nameof(IsEndOfLabel));
        OnPropertyChanged(nameof(IsEndOfJob));
        OnPropertyChanged(nameof(IsNever));
        OnPropertyChanged(nameof(IsCutAfterRow));
        OnPropertyChanged(nameof(IsUsePrinterSettings));

        CutOptionChangedEvent?.Invoke(this, EventArgs.Empty);
    }
}
