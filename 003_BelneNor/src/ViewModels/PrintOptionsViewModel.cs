/*
 * Builds a single print job from the label being edited, sends it to the selected printer, and
 * then logs analytics about that job. The constructor picks the analytics app name and copies the
 * design file's copy count into a fresh PrintOptions. Bound properties such as NumberOfCopies,
 * CutOption and PrintRange write into that shared PrintOptions. SendToPrinter allows one job at a
 * time through a one-slot semaphore. It renders a clone of the options to a temp file on the
 * calling thread, sends the file to the printer on a background task, and reports the outcome
 * through PrintStatusChanged and LabelsPrintedEvent. After a successful send,
 * LogPrintTimeAnalytics and its helpers read the job options, the region and the printer status
 * view model to build analytics event strings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using AsyncAwaitBestPractices.MVVM;
using CloudFileProvider.ServiceProxy;
using CloudFileProvider.ServiceProxy.RequestObjects;
using BelneNor.Data;
using BelneNor.ExtensionMethods;
using BelneNor.Helpers;
using BelneNor.Models;
using AppDefaults = BelneNor.Models.AppDefaults;
using BelneNor.PlatformDependencies;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using PE.Ble;
using PE.LabelEditor.Mobile;
using PE.LabelEditor.Mobile.Enums;
using PE.LabelEditor.Mobile.ExtensionMethods;
using PE.PrinterServices;
using PE.Printing;
using PE.Renderers;
using CymeNia.Common;
using CymeNia.Common.ExtensionMethods;
using CymeNia.LabelPartsDB;
using CymeNia.Logging;
using CymeNia.Printing;
using CymeNia.UDF;
using Region = CymeNia.UDF.Region;
using Color = Microsoft.Maui.Graphics.Color;
using PE.UDF.Enumerations;
using TextAlignment = PE.UDF.Enumerations.TextAlignment;
using VerticalAlignment = PE.UDF.Enumerations.VerticalAlignment;
using PE.MonitoringEngine;

namespace BelneNor.ViewModels
{
    /// <summary>
    /// View model behind the print options screen. It keeps the user's choices in one PrintOptions
    /// instance and turns them into a job for the currently selected printer.
    /// </summary>
    public class PrintOptionsViewModel : ViewModel
    {
        #region Private Fields

        /// <summary>
        /// Fixed in the constructor. It is used as an analytics event label and value, and it
        /// decides whether font analytics are skipped for the Safety app type.
        /// </summary>
        private readonly string _analyticsAppName;
        /// <summary>
        /// Appended after the app name in the "AppName:" analytics event. It falls back to the app
        /// name when no setup info is passed in.
        /// </summary>
        private readonly string _analyticsSetupInfo;

        /// <summary>
        /// Source of the loaded supply and ribbon details (Y number, name, colour, ROM ids,
        /// remaining amounts). Both part selection in SendToPrinter and the analytics read from it.
        /// </summary>
        private readonly PrinterStatusViewModel _printerStatusViewModel;
        /// <summary>
        /// Has one slot, so at most one SendToPrinter call runs at a time. A second call finds the
        /// slot taken and returns without printing.
        /// </summary>
        private readonly SemaphoreSlim _threadSafetyLock = new SemaphoreSlim(1, 1);
        private ICommand _printCommand;
        private ICommand _decrementNumberOfCopies;
        private ICommand _incrementNumberOfCopies;
        private PrinterPartStatus _partStatus;
        private string _printerPartName;
        private PrintOptions _printOptions;
        private LabelsToPrint _labelsToPrint;
        private PrintRange _printRange;
        /// <summary>
        /// Starts at 1 to match the DecrementNumberOfCopies guard, which never allows a value below
        /// 1 from the UI.
        /// </summary>
        private int _numberOfCopies = 1;
        private string _printerIpAddress;
        private string _printerName;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// The order of steps matters here. PrintOptions must be assigned before NumberOfCopies,
        /// because the NumberOfCopies setter writes into PrintOptions.LabelCopies.
        /// </summary>
        public PrintOptionsViewModel(Region region, PrinterStatusViewModel printerStatusViewModel, string analyticsAppName, string analyticsSetupInfo = null)
        {
            _printerStatusViewModel = printerStatusViewModel;
            // For the Custom app type, the analytics name depends on the label's content. A label
            // that contains any ZoneContainerEntity anywhere in the region gets the line-mode
            // name, and all other labels get the graphic-mode name.
            if (string.Equals(analyticsAppName, AppDefaults.AppType.Custom.ToString()))
            {
                //We have to check if any zone container entities exist in the label - print monitoring uses different timestamps that are dependent on the label containing zone containers or not
                if (region.LabelEntities.GetAllEntities().OfType<ZoneContainerEntity>().Any())
                {
                    _analyticsAppName = "Blank-LineMode";
                }
                else
                {
                    _analyticsAppName = "Blank=GraphicMode";
                }
            }
            else
            {
                _analyticsAppName = analyticsAppName;
            }
            // A null or empty setup info falls back to the resolved app name. For example, an app
            // name "X" with no setup info is later logged as "X-X".
            _analyticsSetupInfo = string.IsNullOrEmpty(analyticsSetupInfo) ? _analyticsAppName : analyticsSetupInfo;

            // Going through the property setter copies the new options' cut option, copy count,
            // labels-to-print mode and first print range into the bound properties.
            PrintOptions = new PrintOptions();

            // When the design file asks to prompt at print, its stored copy count replaces the
            // default of 1. Otherwise the count from the new PrintOptions is kept.
            if (LabelDesignFile.Instance.IsPromptAtPrint())
            {
                NumberOfCopies = LabelDesignFile.Instance.NumberLabelCopies;
            }

            // The two localized entries are shown in the cutting options picker, end of label
            // first and end of job second.
            CuttingOptionsItems = new List<string>
                                      {
                                          "PrintOptions_CuttingOptions_EndOfLabel".Localize(),
                                          "PrintOptions_CuttingOptions_EndOfJob".Localize()
                                      };

            // Each time the selected printer information changes, this refreshes PrinterName
            // bindings and re-evaluates whether PrintCommand can run. The handler is attached to a
            // static event, so it stays attached for as long as that event source holds it.
            AppSettings.SelectedPrinterInformationPropertyChangedEventHandler += (sender, e) =>
            {
                // after printer name was initially updated - look for future printer ip address changes
                OnPropertyChanged(nameof(PrinterName));
                ((IAsyncCommand<bool?>)PrintCommand).RaiseCanExecuteChanged();
            };

            // The name and IP address are filled in only for WiFi printers. For any other printer
            // type both stay null.
            if (AppSettings.SelectedPrinterInformation is WifiPrinterInformation wifiPrinterInformation)
            {
                PrinterName = wifiPrinterInformation.Name;
                PrinterIpAddress = wifiPrinterInformation.IpAddress;
            }

            // The region is fixed for the lifetime of the view model. SendToPrinter renders it,
            // and the analytics methods inspect its label contents and entities.
            LabelRegion = region;
        }

        #endregion Public Constructors

        #region Public Events

        /// <summary>
        /// Raised with Printing when a job starts. It is raised again with PrintingSucceeded or
        /// PrintingFailed, plus any exception, when the job ends.
        /// </summary>
        public event EventHandler<PrintJobStatusEventArgs> PrintStatusChanged;

        /// <summary>
        /// Raised after each background send attempt, whether it succeeded or failed. It is not
        /// raised when the job fails before the background send starts.
        /// </summary>
        public event EventHandler LabelsPrintedEvent;

        #endregion Public Events

        #region Public Properties

        /// <summary>
        /// Created on first use. A parameter of true makes SendToPrinter wait for the printer's
        /// response, while false or null does not. Exceptions that escape SendToPrinter are only
        /// logged here.
        /// </summary>
        public ICommand PrintCommand => _printCommand ??= new AsyncCommand<bool?>(
                                            param => SendToPrinter(param == true), onException: ex => { ProxyLogger.Instance.Error(GetType(), ex, "Error in print command."); });

        /// <summary>
        /// CanExecute is false at one copy, so the count cannot be stepped below 1. The
        /// NumberOfCopies setter calls ChangeCanExecute so the button state follows the value.
        /// </summary>
        public ICommand DecrementNumberOfCopies => _decrementNumberOfCopies ??= new Command(() => NumberOfCopies--,
                                                       () => NumberOfCopies > 1);

        /// <summary>
        /// No upper bound is applied here. Each tap adds one copy.
        /// </summary>
        public ICommand IncrementNumberOfCopies => _incrementNumberOfCopies ??= new Command(() => NumberOfCopies += 1);

        public LabelPartInfo LabelPartInfo => LabelDesignFile.Instance.PartInfo;

        /// <summary>
        /// Reads and writes PrintOptions directly, so there is no separate backing field. The
        /// notification is raised only when the value actually changes.
        /// </summary>
        public EndOfJobCutOption CutOption
        {
            get => PrintOptions.EndOfJobCutOption;
            set
            {
                if (PrintOptions.EndOfJobCutOption != value)
                {
                    PrintOptions.EndOfJobCutOption = value;
                    OnPropertyChanged(nameof(CutOption));
                }
            }
        }

        public string FileName => LabelDesignFile.Instance.FileName;

        public string StoreOnPrinterFileName { get; set; }

        public Region LabelRegion { get; }

        /// <summary>
        /// The setter also raises a change for IsCheckingPartStatus, because that property is
        /// computed from PartStatus and has no notification of its own.
        /// </summary>
        public PrinterPartStatus PartStatus
        {
            get => _partStatus;

            set
            {
                SetProperty(ref _partStatus, value);
                OnPropertyChanged(nameof(IsCheckingPartStatus));
            }
        }

        /// <summary>
        /// True only while the status is Checking. Bindings refresh through the PartStatus setter.
        /// </summary>
        public bool IsCheckingPartStatus => PartStatus == PrinterPartStatus.Checking;

        public string PrinterPartName
        {
            get => _printerPartName;
            set => SetProperty(ref _printerPartName, value);
        }

        /// <summary>
        /// Every assignment is pushed into PrintOptions.LabelCopies, so the job always uses the
        /// current count. The cast also creates the decrement command if it does not exist yet.
        /// </summary>
        public int NumberOfCopies
        {
            get => _numberOfCopies;

            set
            {
                SetProperty(ref _numberOfCopies, value);
                // Throws if PrintOptions is still null. This is why the constructor assigns
                // PrintOptions first.
                PrintOptions.LabelCopies = value;
                (DecrementNumberOfCopies as Command).ChangeCanExecute();
            }
        }

        /// <summary>
        /// When a new instance is assigned, the bound properties are refreshed from it so the UI
        /// shows its values. Assigning the same instance again does nothing.
        /// </summary>
        public PrintOptions PrintOptions
        {
            get => _printOptions;

            set
            {
                // Only the first print range is exposed as PrintRange. A null PrintRanges list
                // leaves PrintRange null.
                if (SetProperty(ref _printOptions, value))
                {
                    CutOption = value.EndOfJobCutOption;
                    NumberOfCopies = value.LabelCopies;
                    LabelsToPrint = value.LabelsToPrint;
                    PrintRange = value.PrintRanges?.FirstOrDefault();
                }
            }
        }

        public LabelsToPrint LabelsToPrint
        {
            get => _labelsToPrint;
            set => SetProperty(ref _labelsToPrint, value);
        }

        public PrintRange PrintRange
        {
            get => _printRange;
            set => SetProperty(ref _printRange, value);
        }

        public List<string> CuttingOptionsItems { get; }

        public string PrinterIpAddress
        {
            get => _printerIpAddress;
            set => SetProperty(ref _printerIpAddress, value);
        }

        public string PrinterName
        {
            get => _printerName;
            set => SetProperty(ref _printerName, value);
        }

        #endregion Public Properties

        #region Public Methods

        public void UpdateLinemodeTextForPrint(Region region)
        {
            Dictionary<int, List<ZoneContainerEntity>> labelNumberToZoneContainerListMap = new Dictionary<int, List<ZoneContainerEntity>>();

            foreach (var labelContent in region.LabelContents)
            {
                labelNumberToZoneContainerListMap.Add(labelContent.LabelNumber, labelContent.LabelEntities.OfType<ZoneContainerEntity>().ToList());
            }
        }

        public async Task SendToPrinter(bool waitForResponse = false)
        {
            string tempPath = null;
            // curently used when the print job is actucally success,
            // or when any exception is thrown, and we are about to show the toast message
            PrintJobStatus resultStatus = PrintJobStatus.Unknown;
            Exception exception = null;
            // A timeout of zero makes the wait return false at once when another job holds the
            // slot, so repeated taps are dropped instead of queued.
            if (!await _threadSafetyLock.WaitAsync(0))
            {
                return; // dont do anything if there is a print onprogress  
            }

            try
            {
            // Raised before any rendering, so the UI can show progress. The same event later
            // carries the outcome.
            PrintStatusChanged?.Invoke(this, new PrintJobStatusEventArgs { PrintJobStatus = PrintJobStatus.Printing });

            // The job works on a clone, so the part swaps, trailer flags and document name set
            // below do not change the options bound to the screen.
            PrintOptions printOptions = PrintOptions.Clone();

            if (LabelPartInfo.OutputOrientation == LabelOutputOrientation.Portrait)
            {
                // For portrait output the two adjustments are exchanged. Both right-hand sides
                // read the original PrintOptions, not the clone being written, so this is a true
                // swap and not a copy of one value into both.
                printOptions.PrintAdjustmentHorizontal = PrintOptions.PrintAdjustmentVertical;
                printOptions.PrintAdjustmentVertical = PrintOptions.PrintAdjustmentHorizontal;
            }

            // Update date time tags to reflect time of print
            DateTimeUtilities.UpdateDateTimeEntities(LabelRegion.OwnerDesign, LabelRegion, true);

            this.UpdateLinemodeTextForPrint(LabelRegion);

                // Part selection has four cases. If the printer's supply Y number equals the
                // design's, the loaded part is used. If the design's Y number has an entry in the
                // M710 map, a part in the other colour is used. If the printer's supply maps back
                // to the design's Y number, the loaded part is used. In every other case the
                // design part is used unchanged. In the first three cases, orientation and height
                // are copied from the design part so the layout keeps the design's geometry.
                PrinterInformation printerInfo = AppSettings.SelectedPrinterInformation;

                // NOTE: the printer is loaded with the part we want to print on
                if (LabelPartInfo.DefaultYNumber == _printerStatusViewModel.SupplyYNumber)
                {
                    //for custom supply we need to find the cloned part
                    printOptions.LabelPartInfo = Common.GetPartsDb().GetLabelPartByName(_printerStatusViewModel.SupplyName)?.Clone();
                    // Lookup by supply name comes first, and the Y number is the fallback when no
                    // part carries that name. If neither lookup finds a part, the next line throws
                    // and the outer catch reports PrintingFailed.
                    if (printOptions.LabelPartInfo == null)
                    {
                        printOptions.LabelPartInfo = Common.GetPartsDb().GetLabelPartByYNumber(_printerStatusViewModel.SupplyYNumber)?.Clone();
                    }

                    // The printer's Y number is written onto the cloned part, so the job names the
                    // supply that is actually loaded.
                    printOptions.LabelPartInfo.DefaultYNumber = _printerStatusViewModel.SupplyYNumber;
                    printOptions.LabelPartInfo.OutputOrientation = LabelPartInfo.OutputOrientation;
                    printOptions.LabelPartInfo.Height = LabelPartInfo.Height;
                }
                else if (Common.GetM710PartsMap().TryGetValue($"Y{LabelPartInfo.DefaultYNumber}", out string partInOtherColor))
                {
                    //the supply y number does not match the ynumber in the design file, but the printer supports a different color for the part, we are replacing the ynumber in the print job with the one for the supported color
                    if (Common.IsPartMismatchWithNewYNumber(LabelPartInfo.DefaultYNumber, _printerStatusViewModel.SupplyYNumber))
                    {
                        // Map values carry a leading "Y", which is stripped here so the value can
                        // be used as a Y number in the part lookup and on the job.
                        partInOtherColor = partInOtherColor.Replace("Y", "");
                        // Differentiate using YNumber for getting the proper label part 
                        printOptions.LabelPartInfo = Common.GetPartsDb().GetLabelPartByYNumber(partInOtherColor)?.Clone();
                        // When IsPartMismatchWithNewYNumber is true, the job uses the mapped
                        // other-colour Y number. Otherwise it uses the part found by the loaded
                        // supply's name, with the printer's Y number.
                        printOptions.LabelPartInfo.DefaultYNumber = partInOtherColor;
                    }
                    else
                    {
                        printOptions.LabelPartInfo = Common.GetPartsDb().GetLabelPartByName(_printerStatusViewModel.SupplyName)?.Clone();
                        printOptions.LabelPartInfo.DefaultYNumber = _printerStatusViewModel.SupplyYNumber;
                    }

                    // Applies to both inner branches, so the replacement part always takes the
                    // design's orientation and height.
                    printOptions.LabelPartInfo.OutputOrientation = LabelPartInfo.OutputOrientation;
                    printOptions.LabelPartInfo.Height = LabelPartInfo.Height;
                }
                //the supply y number does not match the ynumber in the design file, and the printer does support a different color, we are setting the y number in the print job to the one supported by printer
                else if (Common.GetM710PartsMap().TryGetValue($"Y{_printerStatusViewModel.SupplyYNumber}", out string partInOtherColorForPartInPrinter)
                    && partInOtherColorForPartInPrinter != null
                    && partInOtherColorForPartInPrinter == $"Y{LabelPartInfo.DefaultYNumber}")
                {
                    // Reached only when the loaded supply's map entry is exactly the design's Y
                    // number with a "Y" prefix. The job then takes the loaded part by name and the
                    // printer's Y number.
                    printOptions.LabelPartInfo = Common.GetPartsDb().GetLabelPartByName(_printerStatusViewModel.SupplyName)?.Clone();
                    printOptions.LabelPartInfo.DefaultYNumber = _printerStatusViewModel.SupplyYNumber;
                    printOptions.LabelPartInfo.OutputOrientation = LabelPartInfo.OutputOrientation;
                    printOptions.LabelPartInfo.Height = LabelPartInfo.Height;
                }
                else
                {
                    // No other part matched, so the design's own part is used as is. Unlike the
                    // other branches, it is not cloned.
                    printOptions.LabelPartInfo = LabelPartInfo;
                }

                // Only printers whose data says they support ribbon colour in mono mode get a
                // ribbon colour list. The list holds exactly one entry, the colour the printer
                // reports as loaded.
                if (printerInfo.PrinterData.SupportsRibbonColorInMonoPrintMode)
                {
                    printOptions.RibbonColors = new Collection<Color>
                    {
                        _printerStatusViewModel.RibbonColor
                    };
                }

                // Copies come from the user's count and the chosen end-of-job cut, and not from
                // values stored with the design.
                printOptions.CopiesToPrint = CopiesToPrint.UserLabelCopies;
                printOptions.EndOfJobCutOption = CutOption;

                // For range or selection printing, each range on the cloned options gets the
                // current copy count. Print-all jobs leave the ranges untouched.
                if (printOptions.LabelsToPrint != LabelsToPrint.AllLabels)
                {
                    foreach (var printRange in printOptions.PrintRanges)
                    {
                        printRange.LabelCopies = PrintOptions.LabelCopies;
                    }
                }

                // When storing to the printer, the job is named with the name the user entered.
                // Otherwise it is named with the design file name, and an empty file name leaves
                // the document name as cloned.
                if (printOptions.StoreToPrinter)
                {
                    printOptions.DocumentName = StoreOnPrinterFileName;
                }
                else if (!string.IsNullOrEmpty(FileName))
                {
                    printOptions.DocumentName = FileName;
                }

                // Tags the job with this app install's client id.
                printOptions.PrintJobClientId = AppSettings.ClientId.ToString();

                // The processor renders the region into printer output, which is written to the
                // stream opened below.
                Type1DirectPrintProcessor type1DirectPrintProcessor = new Type1DirectPrintProcessor();

                // Both the drawing context factory and the printer object are resolved per job.
                // The printer built from the selected information is also stored on the options.
                IDrawingContextFactory idcf = CymeNia.Common.DI.Container.GetInstance<IDrawingContextFactory>();
                IPrinter printer = PrinterConnectionHelper.CreatePrinter(printerInfo);
                printOptions.SelectedPrinter = printer;
                // The trailer is suppressed when any entity is flagged as an arrow tape. It is
                // also suppressed when the printer hides trailers for portrait wire-marked labels
                // and the part's DontPrintTrailer is true.
                if (LabelRegion.LabelEntities.OfType<EntityWithDynamicProperties>().Any(p => p.ContainsBooleanPropertyKey("IsArrowTapeEntity") && p.GetBoolProperty("IsArrowTapeEntity"))
                    || (printerInfo.PrinterData.DontShowTrailerForPortaitWiremarked && LabelPartInfo.DontPrintTrailer is true))
                {
                    printOptions.DontPrintTrailer = true;
                }

                // Finds the length profile whose name matches the printer's profile name. A
                // missing match leaves this null, and the DPI assignment below would then throw
                // into the outer catch.
                PrinterLengthInfo printerLengthInfoToPrintWith = Common.GetLabelLengthsDb().PrinterLengths.Find(p => p.Name == printerInfo.PrinterLengthInfoName);
                var piclBmp = PrinterConnectionHelper.PiclBmpServiceInstance;
                // When the PICL/BMP service reports a DPI, both the horizontal and vertical
                // units-per-inch are set to that single value before rendering.
                if (piclBmp.DotsPerInch.HasValue)
                {
                    printerLengthInfoToPrintWith.xUPI = printerLengthInfoToPrintWith.yUPI = piclBmp.DotsPerInch.Value;
                }

                // Rendering happens synchronously on the calling thread into a temp file. The path
                // stays in tempPath, so the background send can reopen the file and failure
                // handling can delete it.
                using (Stream printerOutputStream = CymeNia.Common.DI.Container.GetInstance<IGetTempFile>().Open(out tempPath))
                {
                    type1DirectPrintProcessor.Print(printOptions, printerInfo, LabelRegion, idcf, printerOutputStream, printerLengthInfoToPrintWith);
                }

                // This will send the print job to the background thread so we can return control back to user
                await Task.Run(async () =>
                {
                    // Any failure during the background send is caught in this try. It becomes a
                    // PrintingFailed status and a stored exception, so the awaited task completes
                    // normally and the continuation still notifies the UI.
                    try
                    {
                        // The rendered temp file is reopened through the local file service. The
                        // stream opened during rendering was disposed when its using block ended.
                        ILocalFileService fileSvc = CymeNia.Common.DI.Container.GetInstance<ILocalFileService>();
                        PrintToPrinterResult printResult;
                        using (Stream printerOutputStream = await fileSvc.OpenFile(new PathRequest() { Path = tempPath }))
                        {
                            // Apollo toolkit printers have three send paths. PICL or BMP
                            // connections send the full PICL stream. The M211 and MM100BT drivers
                            // use a plain Print. Every other driver uses PrintMultiple with the
                            // options.
                            if (printer is IApolloPrinterToolkit apolloPrinter)
                            {
                                PrintJobOperation apolloOperation;
                                if (printerInfo.IsPiclEnabled || printerInfo.IsBmpProtocol)
                                {
                                    apolloOperation = await apolloPrinter.PrintFullPicl(printerOutputStream, printOptions);
                                }
                                else if (printerInfo.DriverName is "M211" or "MM100BT")
                                {
                                    apolloOperation = await apolloPrinter.Print(printerOutputStream);
                                }
                                else
                                {
                                    apolloOperation = await apolloPrinter.PrintMultiple(printerOutputStream, printOptions);
                                }

                                // A job counts as successful only when the printer accepted it and
                                // reported PrintedOk. Otherwise the error text carries the
                                // printer's error detail, or "Unknown" when none is given.
                                bool success = apolloOperation.WasAccepted == true && apolloOperation.JobStatus == PrintJobOperation.PrintJobStatus.PrintedOk;
                                printResult = new PrintToPrinterResult(
                                    success,
                                    success ? null : new ApolloPrintException($"Print Job Error:{(apolloOperation.ErrorDetail.HasValue ? apolloOperation.ErrorDetail.Value.ToString() : "Unknown")}", apolloOperation));
                            }
                            else
                            {
                                // Other printers receive the stream directly. The document name is
                                // passed only when storing to the printer, and null is passed
                                // otherwise.
                                printResult = await printer.PrintToPrinter(
                                                  printerOutputStream,
                                                  printOptions.StoreToPrinter ? printOptions.DocumentName : null,
                                                  printOptions.SubstratePart,
                                                  printOptions.TotalLabelCount,
                                                  waitForResponse).ConfigureAwait(false);
                            }
                        }

                        // A failed result throws its exception, or a general one when none is
                        // attached.
                        if (!printResult.ReturnCode)
                        {
                            throw printResult.Exception ?? new InvalidOperationException("Print Failed");
                        }

                        // The status is set before the label counter and analytics run. If either
                        // of those later steps throws, the catch below overwrites the status with
                        // PrintingFailed.
                        resultStatus = PrintJobStatus.PrintingSucceeded;

                        // Increment total number of labels printed
                        AppReviewAndFeedbackHelper.IncrementTotalNumberOfLabelsPrinted(printOptions.TotalPrintedLabelCount);

                        // Send analytics
                        await LogPrintTimeAnalytics(printerInfo, printOptions, LabelRegion);
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            // The temp file is deleted only if rendering got far enough to create
                            // it. A failure while deleting or logging is itself logged, so it does
                            // not hide the original exception.
                            if (tempPath != null)
                            {
                                CymeNia.Common.DI.Container.GetInstance<IGetTempFile>().Remove(tempPath);
                            }

                            ProxyLogger.Instance.Error(GetType(), ex, "Print Failed");
                        }
                        catch (Exception ex2)
                        {
                            ProxyLogger.Instance.Error(GetType(), ex, $"An error occurred while cleaning up temp file during printing: {ex2}");
                        }
                        // These captured locals are read by the continuation, which runs after
                        // this lambda has finished.
                        resultStatus = PrintJobStatus.PrintingFailed;
                        exception = ex;
                    }
                }).ContinueWith(t => // NOTE: the continuation is needed so UI tests won't stall
                {
                    // Notify UI
                    PrintStatusChanged?.Invoke(this, new PrintJobStatusEventArgs { PrintJobStatus = resultStatus, Exception = exception });
                    // The continuation runs on the scheduler of the thread that called
                    // SendToPrinter, so both events reach handlers on that context. Awaiting it
                    // keeps the semaphore held until both events have been raised.
                    LabelsPrintedEvent?.Invoke(this, EventArgs.Empty);
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch (Exception ex)
            {
                // Reached for failures before the background send, such as part lookup, rendering,
                // or a missing length profile. It also catches exceptions thrown while scheduling
                // the continuation, and the same temp file cleanup and logging run as in the
                // background catch.
                try
                {
                    if (tempPath != null)
                    {
                        CymeNia.Common.DI.Container.GetInstance<IGetTempFile>().Remove(tempPath);
                    }

                    ProxyLogger.Instance.Error(GetType(), ex, "Print Failed");
                }
                catch (Exception ex2)
                {
                    ProxyLogger.Instance.Error(GetType(), ex, $"An error occurred while cleaning up temp file during printing: {ex2}");
                }

                // Notify UI
                resultStatus = PrintJobStatus.PrintingFailed;
                // Only PrintStatusChanged is raised on this path, marshalled to the main thread.
                // LabelsPrintedEvent is not raised for jobs that never reached the printer.
                exception = ex;

                // notify main thread the print job has failed, and print status has changed - we need to stop the spinner
                MainThread.BeginInvokeOnMainThread(() => { PrintStatusChanged?.Invoke(this, new PrintJobStatusEventArgs { PrintJobStatus = resultStatus, Exception = exception }); });
            }
            finally
            {
                // Always releases the single slot, so the next print request can start even after
                // a failure.
                _threadSafetyLock.Release();
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Runs only after a successful send. It collects printer, part, layout and option details
        /// for the job that just printed. The events are logged inside a super event, and each call
        /// is made only when Common.Analytics is set.
        /// </summary>
        private async Task LogPrintTimeAnalytics(PrinterInformation printerInfo, PrintOptions printOptions, Region printRegion)
        {
            // The super event is disposed at the end of the using block, after the awaited logging
            // delegate has finished.
            using (var superEvent = AnalyticsHelper.StartSuperEvent("PrintActionSuperEvent"))
            {
                await AnalyticsHelper.TryLogAnalyticsAsync(async () =>
                {
                    // Part in Editor
                    var partInEditor = printOptions.LabelPartInfo;

                    // Part in Printer
                    var partInPrinter = await PrinterConnectionHelper.GetPartLoadedInPrinter(false);
                    // For PICL or BMP printers, the serial number is logged only when the service
                    // is fully connected or the printer is BLE, and only when a serial is
                    // available. Other BLE printers log their initial name in place of a serial
                    // number.
                    if (printerInfo.IsPiclEnabled || printerInfo.IsBmpProtocol)
                    {
                        var piclSvc = PrinterConnectionHelper.PiclBmpServiceInstance;
                        if (piclSvc.ServiceState == SessionState.FullyConnected || printerInfo.IsBlePrinter())
                        {
                            // If we are BLE or have an established BMP or PICL connection, attempt to log the serial number.
                            string printerSerialNumber = piclSvc.PrinterSerialNumber;
                            if (printerSerialNumber is not null)
                            {
                                Common.Analytics?.LogEvent("Printing", "Printer Serial Number", printerSerialNumber);
                            }
                        }
                    }
                    else if (printerInfo.IsBlePrinter())
                    {
                        // Log BLE printer's 'Name' as Serial Number
                        Common.Analytics?.LogEvent("Printing", "Printer Serial Number", printerInfo.InitialPrinterName);
                    }

                    // The firmware version is logged only when the status view model has a
                    // non-empty value.
                    if (!string.IsNullOrEmpty(_printerStatusViewModel.FirmwareVersion))
                    {
                        Common.Analytics?.LogEvent("Printing", "Printer Firmware Version", _printerStatusViewModel.FirmwareVersion);
                    }

                    // Switch arms are tried in order, so WiFi Direct must come before the general
                    // WiFi arm, or it would be reported as plain WiFi.
                    string protocol = printerInfo switch
                    {
                        BluetoothPrinterInformation _ => "Bluetooth",
                        WifiPrinterInformation { IsWifiDirect: true } => "WiFiDirect",
                        WifiPrinterInformation _ => "WiFi",
                        _ when printerInfo.IsBlePrinter() => "Ble",
                        _ => "Unsupported or unrecognized type"
                    };

                    Common.Analytics?.LogEvent("Printing", "Protocol", protocol);

                    // For example, app name "A" with setup info "S" logs the event "AppName:A"
                    // with the value "A-S".
                    Common.Analytics?.LogEvent("Printing", $"AppName:{_analyticsAppName}", $"{_analyticsAppName}-{_analyticsSetupInfo}");
                    Common.Analytics?.LogEvent("Printing", "Printer Type", printerInfo.DriverName);
                    Common.Analytics?.LogEvent("Printing", "Label Count", null, printOptions.TotalPrintedLabelCount);

                    // Font and paragraph details for the first label are logged for every app type
                    // except Safety.
                    if (!AppDefaults.AppType.Safety.ToString().Equals(_analyticsAppName))
                    {
                        var (fontInfo, paraText) = GetRichTextEntityFontAttributesForFirstLabel(printRegion);
                        Common.Analytics?.LogEvent("Editing", "First Label Font Info", fontInfo);
                        Common.Analytics?.LogEvent("Editing", "First Label Paragraph Info", paraText);
                    }

                    //Log Label Length and Selected Label Measurement and language
                    LogLabelObjectsDetails(printRegion);

                    //Log print offset if it exists
                    if (RenderOverride.PreviewPrintOffsetX != 0 || RenderOverride.PreviewPrintOffsetY != 0)
                    {
                        // Logged only when a preview print offset is set on either axis. It
                        // records the driver and the editor part's name, not the offset values.
                        var offset = $"Offset: {printerInfo.DriverName}, Supply: {partInEditor.Name}";
                        Common.Analytics?.LogEvent("Printing", "Print Position Offset", offset);
                    }

                    // A range job logs only the first range's start and end and the total label
                    // count. For example, 2 to 5 out of 10 gives "Print Range: 2 - 5, Out of: 10".
                    if (printOptions.LabelsToPrint == LabelsToPrint.Ranges && printOptions.PrintRanges.Any())
                    {
                        var printRange = $"Print Range: {printOptions.PrintRanges[0].StartLabel} - {printOptions.PrintRanges[0].EndLabel}, Out of: {printRegion.LabelContents.Count}";
                        Common.Analytics?.LogEvent("Printing", "Print Range", printRange);
                    }
                    else if (printOptions.LabelsToPrint == LabelsToPrint.SelectedLabels && printOptions.PrintRanges.Any())
                    {
                        // Selection jobs log the options' range string. Print-all jobs, and range
                        // or selection jobs with no ranges, fall through to "Print All" with the
                        // label count.
                        var printRange = "Print Selection: " + printOptions.PrintRangeString + ", Out of: " + printRegion.LabelContents.Count.ToString();
                        Common.Analytics?.LogEvent("Printing", "Print Selection", printRange);
                    }
                    else
                    {
                        var labelsToPrintAllRange = "Print All: " + printRegion.LabelContents.Count.ToString();
                        Common.Analytics?.LogEvent("Printing", "Print Range", labelsToPrintAllRange);
                    }

                    // Logs the copy count from the job's cloned options.
                    var numberOfCopies = $"Copies: {printOptions.LabelCopies}";
                    Common.Analytics?.LogEvent("Printing", "Print Copies", numberOfCopies);

                    // Printer settings take precedence. Otherwise the cut option name is logged,
                    // and only for RowsOfLabels the row value is appended, so RowsOfLabels with 3
                    // rows gives "RowsOfLabels3".
                    var cutOption = printOptions.PostPrintUsePrinterSettings ? "UsePrinterSettings" : $"{printOptions.EndOfJobCutOption}{(printOptions.EndOfJobCutOption == EndOfJobCutOption.RowsOfLabels ? printOptions.PostPrintCutAfterRowValue : "")}";

                    Common.Analytics?.LogEvent("Printing", "Print Cut Option", cutOption);

                    // Validation for Crop and Marks
                    if (Common.GetPrinterSpecificDb().HasXYCutter(AppSettings.SelectedPrinterInformation.DriverName)
                        && LabelDesignFile.Instance.PartInfo.IsXYCuttable)
                    {
                        // Checked only when the selected driver has an XY cutter and the design's
                        // part is XY cuttable. The tags are Fr for a cuttable frame, Te for text,
                        // Im for images, and Sh for polylines or rectangles. Each is added only
                        // when that kind of entity can be cut.
                        string cutterStatus = string.Empty;
                        var frame = printRegion.LabelEntities.FirstOrDefault(l => l.IsFrame());
                        if (frame != null)
                        {
                            if (frame.CanCut)
                            {
                                cutterStatus = "Fr";
                            }
                        }
                        if (printRegion.LabelEntities.OfType<RichTextEntity>().Where(e => e.CanCut).Any())
                        {
                            cutterStatus = cutterStatus.AppendWithDelimiter(";", "Te");
                        }

                        if (printRegion.LabelEntities.OfType<ImageEntity>().Where(e => e.CanCut).Any())
                        {
                            cutterStatus = cutterStatus.AppendWithDelimiter(";", "Im");
                        }

                        if (printRegion.LabelEntities.OfType<PolyPolyLineEntity>().Where(e => e.CanCut).Any() ||
                            printRegion.LabelEntities.OfType<RectangleEntity>().Where(e => e.CanCut).Any())
                        {
                            cutterStatus = cutterStatus.AppendWithDelimiter(";", "Sh");
                        }

                        // Nothing is logged when no cuttable entity was found.
                        if (cutterStatus.Length > 0)
                        {
                            Common.Analytics?.LogEvent("Printing", "Print XY Cut", cutterStatus);
                        }

                    }

                    //log part mismatch based on name, ignore this for store to printer as we can't match for y code for suppplies there
                    if (!printOptions.StoreToPrinter && !partInEditor.Name.Equals(partInPrinter?.Name))
                    {
                        // The first branch runs only for normal printing with differing part
                        // names. In all other cases, including store-to-printer and matching
                        // names, the Y numbers are compared in the next branch. Each detail string
                        // names the related part whose Y number equals the part's default.
                        string errorDetails = $"{partInEditor?.RelatedParts.FirstOrDefault(rp => rp.YNumber == partInEditor?.DefaultYNumber).PartName}, {partInPrinter?.RelatedParts.FirstOrDefault(rp => rp.YNumber == partInPrinter?.DefaultYNumber).PartName}";
                        Common.Analytics?.LogEvent("Error", "Part Mismatch", errorDetails);
                    }
                    //log part mismatch based on y number in case of STP, y number wouldn't match
                    else if (partInEditor.DefaultYNumber != partInPrinter?.DefaultYNumber)
                    {
                        // Logs the editor part's related name and both Y numbers. A null printer
                        // part compares as a mismatch unless the editor Y number is also null.
                        string errorDetails = $"{partInEditor?.RelatedParts.FirstOrDefault(rp => rp.YNumber == partInEditor?.DefaultYNumber).PartName}, {partInEditor.DefaultYNumber}, {partInPrinter?.DefaultYNumber}";
                        Common.Analytics?.LogEvent("Error", "Part Mismatch", errorDetails);
                    }

                    // Ribbon Mismatch Analytics
                    var printerRibbonColor = _printerStatusViewModel.RibbonColor;
                    // The design colour is converted to a MAUI colour so it can be compared with
                    // the colour the printer reports.
                    var designFileRibbonColor = LabelDesignFile.Instance.SelectedRibbonColor?.ToMauiColor();

                    // A ribbon mismatch is reported only when both colours are known and they
                    // differ.
                    if (printerRibbonColor is not null
                        && LabelDesignFile.Instance.SelectedRibbonColor is not null
                        && !printerRibbonColor.Equals(designFileRibbonColor))
                    {
                        string errorDetails = $"Required: {LabelDesignFile.Instance.SelectedRibbonColor!.Value}, Loaded: {printerRibbonColor.ToCymeNiaColor()}";
                        Common.Analytics?.LogEvent("Error", "Ribbon Mismatch", errorDetails);
                    }

                    // General Print Analytics
                    Common.Analytics?.LogEvent("Parts", "Part in editor YNumber", partInEditor.DefaultYNumber);
                    // The part name is taken from the related part matching the editor part's
                    // default Y number, the same lookup the mismatch details use.
                    Common.Analytics?.LogEvent("Parts", "Part in editor Name", partInEditor?.RelatedParts.FirstOrDefault(rp => rp.YNumber == partInEditor?.DefaultYNumber).PartName);
                    Common.Analytics?.LogEvent("Parts", "Part in printer YNumber", partInPrinter?.DefaultYNumber);


                    // ROM ids are logged only when they are non-empty and the status view model
                    // marks the supply or ribbon as valid.
                    if(!string.IsNullOrEmpty(_printerStatusViewModel.SupplyRomId) && _printerStatusViewModel.ValidSupply)
                    {
                        Common.Analytics?.LogEvent("Parts", "Part in printer Supply Rom Id", $"ID: {_printerStatusViewModel.SupplyRomId}");
                    }

                    if(!string.IsNullOrEmpty(_printerStatusViewModel.RibbonRomId) && _printerStatusViewModel.ValidRibbon)
                    {
                        Common.Analytics?.LogEvent("Parts", "Part in printer Ribbon Rom Id", $"ID: {_printerStatusViewModel.RibbonRomId}");
                    }

                    if (_printerStatusViewModel.SupplyRemaining != null)
                    {
                        Common.Analytics?.LogEvent("Parts", "Supply Remaining", GetSupplyRemaining());
                    }

                    if (_printerStatusViewModel.SupplyRemainingPercentage != null)
                    {
                        Common.Analytics?.LogEvent("Parts", "Supply Remaining Percentage", _printerStatusViewModel.SupplyRemainingPercentage.ToString());
                    }

                    if (_printerStatusViewModel.RibbonRemaining != null)
                    {
                        // The raw remaining value is divided by 1000 and labelled as inches, so
                        // 12500 is logged as "Inches: 12.5".
                        Common.Analytics?.LogEvent("Parts", "Ribbon Remaining", $"Inches: {_printerStatusViewModel.RibbonRemaining / 1000D}");
                    }

                    if (_printerStatusViewModel.RibbonRemainingPercentage != null)
                    {
                        Common.Analytics?.LogEvent("Parts", "Ribbon Remaining Percentage", _printerStatusViewModel.RibbonRemainingPercentage.ToString());
                    }

                    Common.Analytics?.LogEvent("Parts", "Part in printer Name", partInPrinter?.RelatedParts.FirstOrDefault(rp => rp.YNumber == partInPrinter?.DefaultYNumber).PartName);

                    // The custom, double-sided and multi-column events each fire if either the
                    // editor part or the loaded part has that property.
                    if (partInEditor.IsCustom || partInPrinter?.IsCustom == true)
                    {
                        Common.Analytics?.LogEvent("Printing", "Custom Supply Printed");
                    }

                    if (partInEditor.IsDoubleSided || partInPrinter?.IsDoubleSided == true)
                    {
                        Common.Analytics?.LogEvent("Printing", "Double Sided Supply Printed");
                    }

                    if (partInEditor.IsMultiColumn || partInPrinter?.IsMultiColumn == true)
                    {
                        // The printer part's column count is used when it is multi-column.
                        // Otherwise the editor part's count is used.
                        string numColumns = partInPrinter?.IsMultiColumn != true ? partInEditor.ColumnsPerSheet.ToString() : partInPrinter.ColumnsPerSheet.ToString();
                        Common.Analytics?.LogEvent("Printing", "Multi Column Supply Printed", numColumns);
                    }

                    // Multi-colour printing is counted only when the page uses more than one
                    // colour.
                    if (printOptions.PageMaxColorCount > 1)
                    {
                        Common.Analytics?.LogEvent("Printing", "Multi Color Printed");
                    }

                    if (!string.IsNullOrEmpty(_printerStatusViewModel.RibbonName))
                    {
                        Common.Analytics?.LogEvent("Parts", "Part in printer Ribbon Name", _printerStatusViewModel.RibbonName);
                    }

                    Common.Analytics?.LogEvent("Printing", "Collated", printOptions.Collate ? "Collated ON" : "Collated OFF");
                    Common.Analytics?.LogEvent("Printing", "Mirror Print", printOptions.MirrorPrint ? "Mirror Print ON" : "Mirror Print OFF");
                    Common.Analytics?.LogEvent("Printing", "Auto Print", printOptions.AutoPrint ? "Auto Print ON" : "Auto Print OFF");

                    if (LabelDesignFile.Instance.IsVoiceCreatedLabel)
                    {
                        Common.Analytics?.LogEvent("Printing", "Created By Voice");
                    }

                    // Job length is not logged for store-to-printer jobs. Continuous parts sum the
                    // length of each printed label in the helper. Other parts multiply one page
                    // size by the number of labels printed.
                    if (!printOptions.StoreToPrinter)
                    {
                        double currentPrintJobLength;
                        if (partInEditor.IsContinuous)
                        {
                            currentPrintJobLength = GetCurrentPrintJobLengthInInches(printRegion.LabelContents, partInEditor, printOptions);
                        }
                        else
                        {
                            // Landscape output uses the page width, and other orientations use the
                            // page length. For example, a 2 inch page and 10 printed labels give
                            // 20.
                            currentPrintJobLength = (partInEditor.OutputOrientation == LabelOutputOrientation.Landscape ? partInEditor.LabelPageWidth : partInEditor.LabelPageLength) *
                                                    printOptions.TotalPrintedLabelCount;
                        }

                        // The invariant culture keeps the decimal point as "." whatever the device
                        // language is.
                        Common.Analytics?.LogEvent("Printing", "Print Job Length", currentPrintJobLength.ToString(CultureInfo.InvariantCulture));
                    }

                });


            }
        }

        /// <summary>
        /// Reads the view model's own options, not the job clone. Discrete supplies report a label
        /// count, for example "Labels: 40". Continuous supplies divide by 1000 as inches, so 12500
        /// is "Inches: 12.5".
        /// </summary>
        private string GetSupplyRemaining() =>
            !_printOptions.LabelPartInfo.IsContinuous
                ? $"Labels: {_printerStatusViewModel.SupplyRemaining}"
                : $"Inches: {_printerStatusViewModel.SupplyRemaining / 1000D}";

        /// <summary>
        /// Logs file details, then the unit and language settings. It then logs per-type counts,
        /// bounds and border names for entities on the first label only.
        /// </summary>
        private void LogLabelObjectsDetails(Region region)
        {
            var designFile = LabelDesignFile.Instance;
            // Only the file name part of the design path is logged, not its folders.
            Common.Analytics?.LogEvent("Printing", "File Name", Path.GetFileName(designFile.FileName));
            Common.Analytics?.LogEvent("Printing", "File Id", designFile.LabelDesignFileId);

            // In the ELMLite build, blank-template files log the blank flag. Other files log the
            // category and untranslated label name instead.
            if (Common.IsELMLite)
            {
                if (designFile.IsBlankTemplate)
                {
                    Common.Analytics?.LogEvent("Printing", "File Created From Blank Template", designFile.IsBlankTemplate.ToString());
                }
                else
                {
                    Common.Analytics?.LogEvent("Printing", "Selected Category", designFile.MightyMateLabelCategoryType);
                    Common.Analytics?.LogEvent("Printing", "Mighty Mate Label Name", designFile.MightyMateUnTranslatedLabelName);
                }
            }

            // Labels are looked up by label number 0. If there is no first label, the method
            // returns after the file events, so unit, language and object counts are not logged.
            var firstLabel = region.LabelContents.Find(0);
            if (firstLabel == null)
            {
                return;
            }

            // Unit and language are logged only when a first label exists.
            var measurementUnits = AppSettings.IsUnitOfMeasureInInches ? "Inches" : "mm";
            var language = AppSettings.SelectedLanguage.ToString();


            Common.Analytics?.LogEvent("Printing", "Selected Measurement", measurementUnits);
            Common.Analytics?.LogEvent("Printing", "Selected Language", language);

            //Populate object container with different label object types
            IList<RichTextEntity> richTextEntities = firstLabel.LabelEntities.OfType<RichTextEntity>().ToList();
            // Only entities directly on the first label are counted here. Entities nested inside
            // groups are not unpacked by these OfType calls.
            IList<BarcodeEntity> barcodeEntities = firstLabel.LabelEntities.OfType<BarcodeEntity>().ToList();
            IList<ImageEntity> imageEntities = firstLabel.LabelEntities.OfType<ImageEntity>().ToList();
            IList<GroupEntity> groupEntities = firstLabel.LabelEntities.OfType<GroupEntity>().ToList();

            // Builds a comma-terminated tally. For example, 2 text boxes and 1 barcode give "2
            // TB,1 BC,". Group entities append without a space, as in "3SVG,".
            string countOfObjects = string.Empty;
            //Count number of each object and append to count tracker
            if (richTextEntities.Any())
            {
                countOfObjects += richTextEntities.Count.ToString() + " TB" + ",";
                string boundsValue = string.Empty;
                foreach (var richTextEntity in richTextEntities)
                {
                    //Record RichTextEntity bounds and width and append to bounds tracker
                    boundsValue = string.Join(
                                      '"',
                                      richTextEntity.GetBounds().ToString(),
                                      '"');
                }
                Common.Analytics?.LogEvent("Printing", "TextBox Bounds", $"TextBox Bounds:{boundsValue}");
            }

            if (barcodeEntities.Any())
            {
                countOfObjects += barcodeEntities.Count.ToString() + " BC" + ",";
                var barcodeList = barcodeEntities.GroupBy(item => item.BarcodeType).ToList();
                string barcodeBounds = string.Empty;
                string barcodeTypes = string.Empty;
                if (barcodeList.Any())
                {
                    foreach (var barcodeTypeGroup in barcodeList)
                    {
                        // Joining onto the running string leaves a leading ';', which is trimmed
                        // before logging. For example, groups of 2 and 1 become ";2A;1B" and then
                        // "2A;1B", where A and B are the type names.
                        barcodeTypes = string.Join(';', barcodeTypes, $"{barcodeTypeGroup.Count()}{barcodeTypeGroup.Key}");
                    }
                    Common.Analytics?.LogEvent("Printing", "Barcode Symbology", barcodeTypes.Trim(';'));
                }
                foreach (var barcodeEntity in barcodeEntities)
                {
                    barcodeBounds = string.Join(
                        '"',
                        barcodeEntity.GetBounds().ToString(),
                        '"');
                }
                Common.Analytics?.LogEvent("Printing", "Barcode Bounds", $"Barcode Bounds:{barcodeBounds}");
            }

            if (imageEntities.Any())
            {
                countOfObjects += imageEntities.Count.ToString() + " Image" + ",";
                string boundsValue = string.Empty;
                string heightAndWidthValue = string.Empty;
                foreach (var imageEntity in imageEntities)
                {
                    //Record ImageEntity bounds and width and append to bounds tracker
                    boundsValue = string.Join(
                                      '"',
                                      imageEntity.GetBounds().ToString(),
                                      '"');
                    heightAndWidthValue = string.Join('"', $"H:{imageEntity.Height.ToString()}W:{imageEntity.Width.ToString()}", '"');
                }
                Common.Analytics?.LogEvent("Printing", "Image Bounds", $"Image Bounds:{boundsValue}");
                Common.Analytics?.LogEvent("Printing", "Image Height Width", heightAndWidthValue);
            }

            if (groupEntities.Any())
            {
                // Count number of group objest (SVG), which can be Substrate Frames, Text frames, or Borders
                countOfObjects += groupEntities.Count.ToString() + "SVG" + ",";
                // Group entities are counted and their names and bounds logged. The bounds come
                // from the first child when that child is a polyline.
                string svgNames = string.Empty;
                string boundsValue = string.Empty;
                PolyPolyLineEntity polyLine = null;
                foreach (EntityBase i in groupEntities)
                {
                    if (i is PolyPolyLineEntity polyLineEntity)
                    {
                        polyLine = polyLineEntity;
                    }
                    else if (i is GroupEntity group && group.EntityList.Any())
                    {
                        polyLine = group.EntityList[0] as PolyPolyLineEntity;
                    }
                    boundsValue = string.Join('"',
                        polyLine.GetBounds().ToString(), '"', ';');
                    svgNames = string.Join(';', i.Name);
                }
                Common.Analytics?.LogEvent("Printing", "Symbol Bounds", $"Symbol Bounds:{boundsValue}");
                Common.Analytics?.LogEvent("Printing", "Name of Symbol", svgNames);
            }

            //Record border style and append to BorderStyle tracker
            foreach (var groupEntity in firstLabel.LabelEntities)
            {
                // Logs the name of each entity that is a rectangle frame, a rounded rectangle
                // frame polyline, or a group whose name contains "Border". An event is logged for
                // each match.
                if ((groupEntity is RectangleEntity &&
                     groupEntity.Name.Equals(FrameTypes.RectangleFrame.ToString()))
                    || (groupEntity is PolyPolyLineEntity &&
                        groupEntity.Name.Equals(FrameTypes.RoundedRectangleFrame.ToString()))
                    || (groupEntity is GroupEntity group &&
                        group.Name.Contains("Border")))
                {
                    string borderValue = $"{groupEntity.Name}";
                    Common.Analytics?.LogEvent("Printing", "BorderStyle", borderValue);
                }
            }

            //Send total objects count of objects to analytics
            Common.Analytics?.LogEvent("Printing", "Objects Count", countOfObjects);
        }

        /// <summary>
        /// This method will calculate the length of current print job. It will start with each
        /// label length, then adds the lead amd trailers according to the supply, after this, it sums all these lengths in on place.
        /// Then, it mutiplies all of it with the number of copies.
        /// </summary>
        private double GetCurrentPrintJobLengthInInches(LabelContentCollection labelContentCollection, LabelPartInfo partInEditor, PrintOptions printOptions)
        {
            // define lead and trailers length according the supply.
            int leadAndTrailerLengthMultiplyer;

            // Arrow tape labels use a multiplier of 1, so only one lead length is added per label.
            if (LabelRegion.LabelEntities.OfType<EntityWithDynamicProperties>().Any(p => p.ContainsBooleanPropertyKey("IsArrowTapeEntity") && p.GetBoolProperty("IsArrowTapeEntity")))
            {
                // Arrow Tapes should never have trailers.  Therefore, set it to 1 to prevent trailer length being factored in.
                leadAndTrailerLengthMultiplyer = 1;
            }
            else
            {
                // A part that does not disable trailers counts the unprintable top length twice,
                // once for the lead and once for the trailer. When DontPrintTrailer is true it is
                // counted once.
                leadAndTrailerLengthMultiplyer = partInEditor.DontPrintTrailer is null or false ? 2 : 1;
            }

            double totalPrintJobSize = 0; // the length of the printed item

            // Define pages count according to the type of print
            IEnumerable<int> labelNumbers;
            // Print-all shifts zero-based label numbers to one-based page numbers. Ranges are
            // expanded inclusively, so a range from 2 to 4 yields pages 2, 3 and 4.
            if (printOptions.LabelsToPrint == LabelsToPrint.AllLabels)
            {
                // if print all, then add all pages to the count
                labelNumbers = labelContentCollection.Select(lc => lc.LabelNumber + 1);
            }
            else
            {
                // if it print range or selection, then add only these pages to the count
                labelNumbers = printOptions.PrintRanges.SelectMany(pr => Enumerable.Range(pr.StartLabel, pr.EndLabel - pr.StartLabel + 1));
            }

            // Distinct makes overlapping ranges count each page once. Copies are applied per page
            // below.
            foreach (int pageNumber in labelNumbers.Distinct())
            {
                double currentLabelLength = 0;
                // Pages are one-based here, so page 1 reads index 0. A page with no label at that
                // index adds nothing.
                LabelContent currentLabel = labelContentCollection[pageNumber - 1]; // enumerations are zero based and pages arr one based
                if (currentLabel != null)
                {
                    if (currentLabel.OverrideLabelLength.HasValue)
                    {
                        // An override length is divided by 10000 to get inches, so 25000 becomes
                        // 2.5.
                        currentLabelLength = currentLabel.OverrideLabelLength.Value / 10000d;
                    }
                    else
                    {
                        currentLabelLength = partInEditor.LabelPagePrintableLength;
                    }

                    // For example, an unprintable top of 0.25 inches with multiplier 2 adds 0.5
                    // inches per label.
                    double leadAndTrailerLength = partInEditor.UnPrintableTop.PartDimensionInInches() * leadAndTrailerLengthMultiplyer;

                    // Continuing the example, a 2.5 inch label plus 0.5 inches of lead and
                    // trailer, times 3 copies, adds 9.0 to the total.
                    totalPrintJobSize += (currentLabelLength + leadAndTrailerLength) * printOptions.LabelCopies;
                }
            }

            // Returns 0 when no page resolved to a label.
            return totalPrintJobSize;
        }

        /// <summary>
        /// Returns a tuple of hypen seperated list of attributes for Font and paragraph at first label
        /// </summary>
        /// <param name="region"></param>
        /// <returns>tuple of (FontAttributes, ParagraphAttributes) </returns>
        private (string, string) GetRichTextEntityFontAttributesForFirstLabel(Region region)
        {
            // Returns two empty strings when there is no label at number 0, so the caller still
            // logs both events, with empty values.
            var firstLabel = region.LabelContents.Find(0);
            if (firstLabel == null)
            {
                return (string.Empty, string.Empty);
            }

            string pageType;
            // The LM- or GM- prefix is decided by zone containers anywhere in the region. The
            // LineMode flag further down checks only the first label's direct entities.
            var isLineModeLabel = region.LabelEntities.GetAllEntities().OfType<ZoneContainerEntity>().Any();
            if (isLineModeLabel)
            {
                pageType = "LM-";
            }
            else
            {
                pageType = "GM-";
            }

            // Rich text inside zone containers on the first label is also collected, without
            // wiremark duplicates. The Union then removes text entities that appear both directly
            // and inside a container.
            var labelContainsRichTextEntity = firstLabel.LabelEntities.OfType<ZoneContainerEntity>()
                                              .Select(
                                                  e => e.GetLabelObjectsWithoutWiremarkDuplicates().OfType<RichTextEntity>())
                                              .SelectMany(e => e.ToList()); ;

            var richTextLines = firstLabel.LabelEntities.OfType<RichTextEntity>()
                .Union(labelContainsRichTextEntity).ToList();

            // Flattens every paragraph of every collected text entity into one list of runs. The
            // font, size and style checks below use this list.
            var runsList = richTextLines.Select(e => e.Value.Paragraphs)
                .SelectMany(p => p.Select(pp => pp)).SelectMany(r => r.Runs.Select(rr => rr)).ToList();
            // Each run's font is mapped to a font file. Families are listed only when the first
            // mapped font is not null.
            var fonts = runsList.Select(r => FontMapper.GetCachedOrMappedFont(r.Font.CreateFontFileFromUdfFont(), false))
                .ToList();

            string fontTag = null;

            // Filter out duplicate font families and find distinct
            if (fonts != null && fonts.Any() && fonts[0] != null)
            {
                var distinctFonts = fonts.Select(f => f.FontFamily).Distinct();
                fontTag = string.Join(";", distinctFonts);
            }

            // Sizes are converted from dots to points, made distinct, and formatted with one
            // decimal, for example "8.0;12.0".
            var fontSizes = runsList.Select(r => r.Font.Size.DotsToPoints()).Distinct();
            var fontSizeTag = string.Join(";", fontSizes.Select(f => f.ToString("F1")));
            bool autoFit = richTextLines.Any(e => e.AutoFit);
            bool fontBold = runsList.Any(r => r.Font.Bold);
            bool fontItalic = runsList.Any(r => r.Font.Italic);
            bool fontUnderline = runsList.Any(r => r.Font.Underline);
            bool underline69 = richTextLines.Any(e => e.Underline6And9);
            // Condensing is flagged when any text entity's expand/condense percentage is not 100.
            // Its list then includes every distinct percentage, including 100.
            bool letterCondense = richTextLines.Any(r => r.ExpandCondensePercentage != 100);
            bool reverseColor = richTextLines.Any(e => e.IsReverseColor);
            bool spacing = richTextLines.Any(p => p.Value.Paragraphs.Any(pp => pp.LineSpacing != 0));
            // With no fonts, the family list is empty. For example, a graphic-mode label with bold
            // 8 and 12 point text gives "GM-F:families,S:8.0;12.0,A:False,B".
            fontTag = pageType + $"F:{fontTag},S:{fontSizeTag},A:{autoFit}";
            if (fontBold)
            {
                fontTag += ",B";
            }
            if (fontItalic)
            {
                fontTag += ",I";
            }
            if (fontUnderline)
            {
                fontTag += ",U";
            }
            if (underline69)
            {
                fontTag += ",69";
            }
            if (letterCondense)
            {
                var distinctLetterCondense = richTextLines
                .Select(r => r.ExpandCondensePercentage).Distinct();
                var letterCondenseList = string.Join(";", distinctLetterCondense);
                fontTag += ",EC:" + letterCondenseList;
            }
            if (spacing)
            {
                var distinctLineSpace = richTextLines
                                        .SelectMany(p => p.Value.Paragraphs.Select(pp => pp.LineSpacing.Round(2))).Distinct();
                var distinctLineSpaceList = string.Join(";", distinctLineSpace);
                fontTag += ",Sp:" + distinctLineSpaceList;
            }
            if (reverseColor)
            {
                fontTag += ",R";
            }

            // The paragraph tag starts with LineMode or GraphicMode. Alignment and layout flags
            // are then appended for every kind present, for example "GraphicMode, L Just, T Align,
            // Bounded, Horiz text".
            string paraTags = string.Empty;

            bool alignLeft = richTextLines
                             .Any(e => e.Value.TextAlignment == TextAlignment.Left);
            bool alignCenter = richTextLines
                               .Any(e => e.Value.TextAlignment == TextAlignment.Center);
            bool alignRight = richTextLines
                              .Any(e => e.Value.TextAlignment == TextAlignment.Right);
            bool alignTop = richTextLines
                            .Any(e => e.VerticalTextAlignment == VerticalAlignment.Top);
            bool alignMiddle = richTextLines
                               .Any(e => e.VerticalTextAlignment == VerticalAlignment.Center);
            bool alignBottom = richTextLines
                               .Any(e => e.VerticalTextAlignment == VerticalAlignment.Bottom);
            bool lineMode = false;

            // Checked on the first label's direct entities only. For a line-mode label, the wrap
            // and direction flags below are left out.
            if (firstLabel.LabelEntities.OfType<ZoneContainerEntity>().Any())
            {
                lineMode = true;
                paraTags += "LineMode";
            }
            else
            {
                paraTags += "GraphicMode";
            }

            if (alignLeft)
            {
                paraTags += ", L Just";
            }
            if (alignCenter)
            {
                paraTags += ", C Just";
            }
            if (alignRight)
            {
                paraTags += ", R Just";
            }
            if (alignTop)
            {
                paraTags += ", T Align";
            }
            if (alignMiddle)
            {
                paraTags += ", M Align";
            }
            if (alignBottom)
            {
                paraTags += ", B Align";
            }
            if (!lineMode)
            {
                // Text with IsWrapText set is tagged Bounded and text without it Unbounded, so
                // mixed labels carry both tags. The horizontal and vertical tags work the same way
                // from IsVerticalInputEnabled.
                var falseBounded = richTextLines.Any(e => e.IsWrapText);
                var trueBounded = richTextLines.Any(e => !e.IsWrapText);
                var horizontalFlag = richTextLines.Any(e => !e.IsVerticalInputEnabled);
                var textVerticalFlag = richTextLines.Any(e => e.IsVerticalInputEnabled);

                if (falseBounded)
                {
                    paraTags += ", Bounded";
                }
                if (trueBounded)
                {
                    paraTags += ", Unbounded";
                }
                if (horizontalFlag)
                {
                    paraTags += ", Horiz text";
                }
                if (textVerticalFlag)
                {
                    paraTags += ", Vert text";
                }
            }
            // The first item feeds the "First Label Font Info" event and the second feeds "First
            // Label Paragraph Info".
            return (fontTag, paraTags);
        }

        #endregion Private Methods
    }

}
