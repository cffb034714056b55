/*
 * Shows one printer's image, model and editable name, and lets the user rename it or open the
 * printer registration link. The constructor picks the image by matching the driver name and sets
 * the name. It then builds the XAML with the view as its own binding context and applies any saved
 * friendly name. Every rename goes through ChangeName, which updates the shown text, the
 * PrinterInformation object, the saved friendly name keyed by InitialPrinterName and the matching
 * record in the stored printer list. Colors switch on Common.IsELMLite.
 */
using System.Windows.Input;
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using BelneNor.Data;
using BelneNor.ExtensionMethods;
using BelneNor.ViewModels;
using BelneNor.Resources.Translations;
using CymeNia.Logging;
using PrinterServices = PE.PrinterServices;

namespace BelneNor.PartialViews;

public partial class NewPrinterView : BaseSVGDrawableView
{
    ICommand _editNameCommand;
    private string _printerNameText = "test";
    private PrinterServices.PrinterInformation _printerInfo;
    private bool _isDefaultPrinter = true;
    
    /// <summary>
    /// The command is created on first read and then cached, and exceptions thrown by EditName are
    /// logged instead of escaping.
    /// </summary>
    public ICommand EditNameCommand => _editNameCommand ??= new AsyncCommand(EditName, onException: ex =>
        ProxyLogger.Instance.Error(GetType(), ex, "Error when tapping to rename the printer."));

    /// <summary>
    /// A new Command instance is returned on every read.
    /// </summary>
    public Command RegistrationTapped => new Command(OnRegistrationTapped);
    
    public string PrinterImage { get; }
    
    /// <summary>
    /// The resource value is cast to Color, so the key must hold a Color in the application
    /// resources.
    /// </summary>
    public Color TextColor
    {
        get
        {
            if (Common.IsELMLite)
            {
                return (Color)Application.Current.Resources["ELMLiteBlackTextColor"];
            }
            else
            {
                return (Color)Application.Current.Resources["WhiteTextColor"];
            }
        }
    }

    public Color PrinterDetailsTextColor
    {
        get
        {
            if (Common.IsELMLite)
            {
                return (Color)Application.Current.Resources["ELMLiteBlackTextColor"];
            }
            else
            {
                return (Color)Application.Current.Resources["BlackTextColor"];
            }
        }
    }

    public string PrinterNameText
    {
        get => _printerNameText;
        private set
        {
            // Notification is raised only when the text really changes, using an ordinal
            // comparison, so renaming to the same name raises no PropertyChanged.
            if (!string.Equals(value, _printerNameText))
            {
                _printerNameText = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// This is recomputed on every read, for example a label "Model" and driver "X" give "Model X".
    /// </summary>
    public string PrinterModelText => AppResource.PrinterModel.Localize() + " " + PrinterInfo.DriverName;
    
    public Color PrintersViewColor
    {
        get
        {
            if (Common.IsELMLite)
            {
                return (Color)Application.Current.Resources["EditorBackgroundColor"];
            }
            else
            {
                return (Color)Application.Current.Resources["PrintersViewColor"];
            }
        }
    }
    
    public bool IsDefaultPrinter
    {
        get => _isDefaultPrinter;
        set
        {
            if (_isDefaultPrinter != value)
            {
                _isDefaultPrinter = value;
            }
        }
    }

    public PrinterServices.PrinterInformation PrinterInfo
    {
        get => _printerInfo;
        set
        {
            if (_printerInfo != value)
            {
                _printerInfo = value;
            }
        }
    }

    public bool IsConnectedToInternet { get; set; }
    /// <summary>
    /// Registration is offered only when the device is online and the app is not in ELM Lite mode.
    /// </summary>
    public bool ShowRegisterPrinter => IsConnectedToInternet && !Common.IsELMLite;

        public NewPrinterView(PrinterServices.PrinterInformation printerInfo, bool showDefaultPrinterSwitch, bool connectedToInternet = true)
    {
        IsConnectedToInternet = connectedToInternet;
        // First throws if no list entry has exactly the same driver name, since the comparison is
        // case-sensitive.
        PrinterImage = ExpressLabelsPrinterData.ExpressLabelsPrinterDataList.First(pd
            => pd.PrinterData.DriverName.Equals(printerInfo.DriverName, StringComparison.InvariantCulture)).ImageFile;
        PrinterNameText = printerInfo.Name;
        PrinterInfo = printerInfo;
            
        // The properties are set before InitializeComponent so that the first binding pass reads
        // real values.
        InitializeComponent();
        BindingContext = this;

        // DefaultPrinterSwitch exists only after InitializeComponent, so this step must come after
        // it.
        DefaultPrinterSwitch.IsVisible = showDefaultPrinterSwitch;

        // A saved friendly name replaces the reported name, and routing it through ChangeName also
        // refreshes the stored list record.
        var name = AppSettings.GetPreviousFriendlyPrinterName(printerInfo.InitialPrinterName);
        if (name != null)
        {
            ChangeName(name);
        }
    }

    private async Task EditName()
    {
        // Input is required, and the entered text is passed to ChangeName.
        EntryInputPopup entryInputPopup = new(new EntryInputViewModel(
            "PrinterSetup_RenamePrinter".Localize(),
            PrinterNameText,
            ChangeName, Keyboard.Default,
            false,
            false)
        { RequireInput = true});
        // A landscape view, wider than it is tall, gets a horizontal popup margin of 25.
        if (Width > Height)
        {
            await Common.CustomNavigation.OpenPopup(entryInputPopup, new Thickness(25, 0));
        }
        else
        {
            await Common.CustomNavigation.OpenPopup(entryInputPopup);
        }
    }

    private void ChangeName(string input)
    {
        PrinterNameText = input;

        //Change the current active DeviceInformation
        PrinterInfo.Name = input;
        AppSettings.SetPreviousFriendlyPrinterName(PrinterInfo.InitialPrinterName, input);

        //Change the record on the stored list as well. Cannot be done automatically
        //since the current DeviceInformation might not have been assign to the list yet.
        //This can happen if you change the name and transition to the next page without
        //proceeding to the next page.
        var printerInformations = AppSettings.PrinterInformationList;
        // The match uses InitialPrinterName because Name itself is what is being changed.
        var printerInRecord = printerInformations.FirstOrDefault(p => p.InitialPrinterName == PrinterInfo.InitialPrinterName);
        if (printerInRecord != null)
        {
            printerInRecord.Name = input;
            // The list is assigned back to the setting so that the edited record is stored.
            AppSettings.PrinterInformationList = printerInformations;
        }
    }

    private void OnRegistrationTapped()
    {
        // The launch is not awaited, so analytics logging runs at once and any launch failure is
        // only logged.
        Launcher.OpenAsync(new Uri(AppConstants.RegistrationLink))
            .SafeFireAndForget(ex => ProxyLogger.Instance.Error(GetType(), ex, "Error launching privacy policy in browser."));
 
            Helpers.AnalyticsHelper.TryLogAnalytics(() =>
            {
                var message = PrinterInfo.DriverName + " Registration from Printer Setup";
                // Analytics may be null, in which case no event is sent.
                Common.Analytics?.LogEvent("Environment", "Register printer", message);
            });
    }
}
