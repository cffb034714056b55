using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using BelneNor.Helpers;
using BelneNor.Pages;
using BelneNor.PartialViews;
using BelneNor.ViewModels;
using PE.PrinterServices;
using CymeNia.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace BelneNor.Controls
{
    /// <summary>
    ///     Represents a small status view for the list of printers to
    ///     be seen on the setup page.
    /// </summary>
    public partial class BLEDiscoveredPrinterPreviewControl
    {
        #region Fields

        private float _cornerRadiusForFrame = 10;
        private bool _showWhatsMyPrintersNameText;
        private readonly SemaphoreSlim _threadSafetyLock = new SemaphoreSlim(1, 1);
        private ICommand _onWhatIsMyPrinterNameCommand;

        #endregion

        #region C'tor

        /// <summary>
        ///     Instantiates a new control.
        /// </summary>
        public BLEDiscoveredPrinterPreviewControl()
        {
            InitializeComponent();
            // The control is its own binding context, so the XAML bindings resolve against the
            // properties below rather than any view model set by a parent.
            BindingContext = this;
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets or sets the corner radius for the <see cref="BLEDiscoveredPrinterPreviewControl" />.
        /// </summary>
        public float CornerRadiusForFrame
        {
            get
            {
                return _cornerRadiusForFrame;
            }
            set
            {
                if (_cornerRadiusForFrame == value)
                {
                    return;
                }

                _cornerRadiusForFrame = value;
                OnPropertyChanged();

                // Setting the radius to zero also hides the border and the shadow by painting the
                // border in the background colour; a later non-zero radius does not restore them.
                if (_cornerRadiusForFrame == 0)
                {
                    ParentFrame.BorderColor = PrintersViewColor;
                    ParentFrame.HasShadow = false;
                }
            }
        }


        /// <summary>
        ///     The driver name to filter the printers with.
        /// </summary>
        public string DriverName { get; set; }

        /// <summary>
        /// Gets the printers view color and when you switch to ELMLite it will give whatever the ELMLite printers view color is.
        /// This is done so you don't have to switch the printers view color resource to the ELMLite resource and possibly loose if you need
        /// it else where in the app.
        /// </summary>
        public Color PrintersViewColor
        {
            get
            {
                // Read on every binding evaluation; the resource key must exist in the application
                // resources or the cast fails.
                return Common.IsELMLite ?
                     (Color)Application.Current.Resources["ELMLiteEditorBackgroundColor"] :
                     (Color)Application.Current.Resources["PrintersViewColor"];
            }
        }

        /// <summary>
        /// Gets the printers text color and when you switch to ELMLite it will give whatever the ELMLite black text color is.
        /// This is done so you don't have to switch the printers text color resource to the ELMLite resource and possibly loose if you need
        /// it else where in the app.
        /// </summary>
        public Color TextColor
        {
            get
            {
                return Common.IsELMLite ?
                    (Color)Application.Current.Resources["ELMLiteBlackTextColor"] :
                    (Color)Application.Current.Resources["WhiteTextColor"];
            }
        }

        /// <summary>
        /// Gets or sets if we should show the what's my printer name text.
        /// </summary>
        public bool ShowWhatsMyPrintersNameText
        {
            get
            {
                return _showWhatsMyPrintersNameText;
            }
            set
            {
                if (_showWhatsMyPrintersNameText == value)
                {
                    return;
                }

                _showWhatsMyPrintersNameText = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        ///     If there are any printers in the list or not.
        /// </summary>
        public bool HasDiscoveredPrinters
        {
            get
            {
                // Counts every child control, paired and discovered, and is only re-read when
                // LoadPrinters raises the change notification.
                return VerticalStackLayoutControl.Children.Any();
            }
        }

        /// <summary>
        ///     The event to trigger when a new printer is actually added.
        /// </summary>
        public Func<Task> PrinterAddedDelegate { get; set; }

        /// <summary>
        /// Returns the height to set for the list.
        /// </summary>
        public double ListHeight
        {
            get
            {
                // Each row is counted as 60 units plus 50 for the rest of the list when non-empty;
                // for example three printers give 3 × 60 + 50 = 230, and none gives 0.
                int rowsHeight = VerticalStackLayoutControl.Children.Count() * 60;
                return (rowsHeight <= 0) ? 0 : (rowsHeight + 50);
            }
        }

        /// <summary>
        /// Command for the what's my printer name tapped event.
        /// </summary>
        public ICommand OnWhatIsMyPrinterNameCommand
        {
            get => _onWhatIsMyPrinterNameCommand ?? (_onWhatIsMyPrinterNameCommand = new AsyncCommand(async () =>
            {
                if (Common.IsELMLite)
                {
                    var SVG = new FindMyPrinterIdPopup(new FindMyPrinterIdViewModel("SVG.UI.MM100BT_printer_name.svg"));
                    await Common.CustomNavigation.OpenPopup(SVG);
                    // Already-completed task; awaiting it has no effect.
                    await Task.CompletedTask;
                }
                else
                {
                    var printerInstructionsPopup = new FindMyPrinterIdSelectionView();
                    await Common.CustomNavigation.OpenPopup(printerInstructionsPopup);
                }
            }, null, ex =>
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping on the instructions for where to find printer name.");
            }));
        }
        #endregion

        #region Command Handlers

        private void Printer_TappedEvent(object sender, EventArgs e)
        {
            // The tap handler is synchronous, so the task is started without awaiting and any
            // failure is only logged.
            OnPrinterTapped(sender as PrinterPreviewControl).SafeFireAndForget(ex =>
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to see printer details.");
            });
        }

        private async Task OnPrinterTapped(PrinterPreviewControl preview)
        {
            // Taps are dropped, not queued, while a previous tap or a list load holds the lock, so
            // a double tap cannot open two pages or start two connections at once.
            if (!await _threadSafetyLock.WaitAsync(0))
            {
                return;
            }

            try
            {
                var printer = preview.Printer;
                if (printer == null)
                    return;

                // M610 printers always connect directly; other printers that support PICL or BMP
                // first go to protocol selection, which receives OnClose to pop itself.
                if (printer.DriverName != "M610" && (printer.IsPiclEnabled || printer.IsBmpProtocol))
                {
                    PrinterSetupProtocolSelectionPage protocolSelectionPage = new PrinterSetupProtocolSelectionPage(printer.DriverName, OnClose, PrinterAddedDelegate, printer);
                    await Common.CustomNavigation.PushAsync(protocolSelectionPage);
                    return;
                }

                await PrinterConnectionHelper.ConnectBLEPrinter(printer, PrinterAddedDelegate);
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(GetType(), ex, "Error when the user tapped on a printer.");
            }
            finally
            {
                _threadSafetyLock.Release();
            }
        }

        private static async Task OnClose()
        {
            await Common.CustomNavigation.PopAsync();
        }

        #endregion

        #region Public Functions

        /// <summary>
        ///     Handle the loading of the already paired printers.
        /// </summary>
        public async Task LoadPrinters(List<BleGenericPrinterInformation> printers)
        {
            // Shares the lock with printer taps, so a reload that arrives while a tap is being
            // handled or another load is running is skipped entirely rather than waiting.
            if (!await _threadSafetyLock.WaitAsync(0))
            {
                return;
            }

            try
            {
                try
                {
	                var previewControlsList =
                        VerticalStackLayoutControl.Children.OfType<PrinterPreviewControl>().ToList();

                    // Lazily evaluated and rescans the incoming list for every existing control,
                    // so removal cost is the product of the two counts; it is enumerated only
                    // inside the main-thread block below.
                    var expiredPreviewControlsToRemove =
	                    previewControlsList.Where(ppc => !printers.Select(ble => ble.InitialPrinterName).Contains(ppc.Printer.InitialPrinterName));

                    // Remove any controls that don't match any of the printers that are being sent in.
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        foreach (var printerPreviewControl in expiredPreviewControlsToRemove)
                        {
	                        // Only controls holding a BleGenericPrinterInformation are removed
	                        // here; paired-device controls built from other PrinterInformation
	                        // types stay even when absent from the incoming list.
	                        if (printerPreviewControl.Printer is BleGenericPrinterInformation)
	                        {
		                        VerticalStackLayoutControl.Children.Remove(printerPreviewControl);
	                        }
                        }
                    });

                    // Removal above matched against the unfiltered list, so a control whose
                    // printer has a different driver is not removed by the filter alone.
                    var printerByDriverType = printers;
                    if (!string.IsNullOrEmpty(DriverName))
                    {
                        printerByDriverType = printers.Where(p => p.DriverName == DriverName).ToList();
                    }

                    // Add the controls for printers we don't already have in the layout.
                    for (int i = 0; i < printerByDriverType.Count; i++)
                    {

                        // Lookup uses the snapshot taken before removal, so indexes in it can
                        // differ from the live layout once controls have been removed.
                        var printerPreviewControl =
                            previewControlsList.FirstOrDefault(ppc => ppc.Printer.InitialPrinterName == printerByDriverType[i].InitialPrinterName);

                        if (printerPreviewControl == null)
                        {
                            printerPreviewControl = new PrinterPreviewControl(printerByDriverType[i], false)
                                                    {
                                                        ButtonImage = Common.IsELMLite
                                                            ? "ic_navigate_next_black_24dp.png"
                                                            : "ic_navigate_next_white_24dp.png"
                                                    };
                            printerPreviewControl.TappedEvent += Printer_TappedEvent;
                            // The more-options button takes the same path as tapping the row.
                            printerPreviewControl.MoreOptionsEvent += Printer_TappedEvent;
                            await MainThread.InvokeOnMainThreadAsync(() =>
                            {
                                // Inserting at i places discovered printers first, in the incoming
                                // order; an index past the current child count is not checked
                                // here.
                                VerticalStackLayoutControl.Children.Insert(i, printerPreviewControl);
                            });
                        }
                        else if (previewControlsList.IndexOf(printerPreviewControl) != i)
                        {
                            await MainThread.InvokeOnMainThreadAsync(() =>
                            {
                                VerticalStackLayoutControl.Children.Remove(printerPreviewControl);
                                VerticalStackLayoutControl.Children.Insert(i, printerPreviewControl);
                            });
                        }
                    }

                    // Paired devices are listed after the discovered printers, starting at the
                    // index just past them.
                    IEnumerable<PrinterInformation> bluetoothPrinters = Common.BluetoothPrinterServices.BondedDevices;
                    if(!string.IsNullOrEmpty(DriverName))
                    {
                        bluetoothPrinters = Common.BluetoothPrinterServices.BondedDevices.Where(p => p.DriverName == DriverName).ToList();
                    }

                    int pairedPrinterIndex = printerByDriverType.Count;

                    foreach (var pairedPrinter in bluetoothPrinters)
                    {
                        // Paired printers whose name already appears in the saved printer list are
                        // skipped, but only when a printer is currently selected.
                        if (AppSettings.SelectedPrinterInformation != null && AppSettings.PrinterInformationList.Any(printer => printer.Name.Equals(pairedPrinter.Name)))
                        {
                            continue;
                        }

                        var printerPreviewControl =
                            VerticalStackLayoutControl.Children.OfType<PrinterPreviewControl>().FirstOrDefault(ppc => ppc.Printer.InitialPrinterName == pairedPrinter.InitialPrinterName);

                        if (printerPreviewControl == null)
                        {
                            printerPreviewControl = new PrinterPreviewControl(pairedPrinter, false)
                                                    {
                                                        ButtonImage = "ic_navigate_next_white_24dp.png"
                                                    };
                            printerPreviewControl.TappedEvent += Printer_TappedEvent;
                            printerPreviewControl.MoreOptionsEvent += Printer_TappedEvent;
                            await MainThread.InvokeOnMainThreadAsync(() =>
                            {
                                // pairedPrinterIndex grows for every listed paired printer,
                                // including ones whose control already exists, so new ones keep
                                // the order of the bonded-device enumeration.
                                VerticalStackLayoutControl.Children.Insert(pairedPrinterIndex, printerPreviewControl);
                            });
                        }

                        pairedPrinterIndex++;
                    }
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error(GetType(), ex, "Error when loading BLE printers list.");
                }
            }
            finally
            {
                // Raised even when loading failed, so the empty-state label and list height
                // reflect whatever controls ended up in the layout.
                OnPropertyChanged(nameof(HasDiscoveredPrinters));
                OnPropertyChanged(nameof(ListHeight));
                _threadSafetyLock.Release();
            }
        }

        #endregion
    }
}
