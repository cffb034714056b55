namespace CymeNia.Common.Framework;

/// <summary>
/// What the program knows of one printer model, keyed by its driver name: how it is reached, its
/// colour, cutting and feeding abilities and its limits.
/// </summary>
public class PrinterData
{
    public string DriverName { get; init; }

    public ColorType ColorType { get; init; }

    /// <summary>
    /// Speaks the AEPP protocol (PICL, reached on TCP port 9102, or the small printers' own packets over Bluetooth
    /// LE); the others speak BMP.
    /// </summary>
    public bool IsAepp { get; init; }

    /// <summary>
    /// Reached over Bluetooth LE.
    /// </summary>
    public bool IsBle { get; init; }

    /// <summary>
    /// Reached over Bluetooth LE and nothing else.
    /// </summary>
    public bool IsOnlyBle { get; init; }

    /// <summary>
    /// Reached over classic Bluetooth.
    /// </summary>
    public bool IsBluetooth { get; init; }

    public bool IsBncPrinter { get; init; }

    /// <summary>
    /// Largest print job in bytes the printer takes; 0 means no limit.
    /// </summary>
    public int MaxPrinterJobSize { get; init; }

    /// <summary>
    /// The printer needs its staged data flushed at fixed points of a BLE transfer.
    /// </summary>
    public bool FlushStagedData { get; init; }

    /// <summary>
    /// The printer cuts after every label whatever the job says.
    /// </summary>
    public bool WillAlwaysCut { get; init; }

    /// <summary>
    /// Shortest continuous label in inches; 0 means the part's own minimum applies.
    /// </summary>
    public double MinContinuousLength { get; init; }

    public bool SupportsNeverCutting { get; init; }

    public bool SupportsCuttingTearOffSupplies { get; init; }

    public bool SupportsSendingFeedCommands { get; init; }

    public bool SupportsSendingCutCommands { get; init; }

    public bool SupportsPostPrintAccessories { get; init; }

    public bool SupportsRibbonColorInMonoPrintMode { get; init; }

    public bool DontShowTrailerForPortaitWiremarked { get; init; }

    public bool ShowRibbonPercent { get; init; }

    /// <summary>
    /// The printer reports errors the user may dismiss and go on printing.
    /// </summary>
    public bool HasDismissableError { get; init; }

    /// <summary>
    /// The last used part is remembered per application for this printer.
    /// </summary>
    public bool SaveLastUsed { get; init; }

    /// <summary>
    /// The printer takes one part only, so one saved printer stands for that part.
    /// </summary>
    public bool OneToOnePrinter { get; init; }

    /// <summary>
    /// Every printer model the program supports; driver names are unique.
    /// </summary>
    public static IReadOnlyList<PrinterData> PrinterDataList { get; } = new List<PrinterData>
    {
        new PrinterData
        {
            DriverName = "MM100BT", ColorType = ColorType.MonoColor, IsBle = true, IsAepp = true, IsOnlyBle = true,
            SaveLastUsed = true, OneToOnePrinter = true,
        },
        new PrinterData
        {
            DriverName = "M211", ColorType = ColorType.MonoColor, IsBle = true, IsAepp = true, IsOnlyBle = true,
            FlushStagedData = true, MaxPrinterJobSize = 1048576, SaveLastUsed = true,
        },
        new PrinterData
        {
            DriverName = "M511", ColorType = ColorType.MonoColor, IsBle = true, IsAepp = true, IsOnlyBle = true,
            FlushStagedData = true, MaxPrinterJobSize = 1048576, SaveLastUsed = true,
        },
        new PrinterData
        {
            DriverName = "M611", ColorType = ColorType.MonoColor, IsBle = true, IsAepp = true, IsBluetooth = true,
            SupportsNeverCutting = true, SupportsCuttingTearOffSupplies = true, SupportsSendingFeedCommands = true,
            SupportsSendingCutCommands = true, ShowRibbonPercent = true, HasDismissableError = true, SaveLastUsed = true,
        },
        new PrinterData
        {
            DriverName = "i5300", ColorType = ColorType.MonoColor, IsAepp = true,
            SupportsNeverCutting = true, SupportsCuttingTearOffSupplies = true, SupportsSendingFeedCommands = true,
            SupportsSendingCutCommands = true, ShowRibbonPercent = true, HasDismissableError = true,
            DontShowTrailerForPortaitWiremarked = true, SaveLastUsed = true,
        },
        new PrinterData
        {
            DriverName = "i7500", ColorType = ColorType.MonoColor, IsBle = true, IsAepp = true,
            SupportsNeverCutting = true, SupportsCuttingTearOffSupplies = true, SupportsSendingFeedCommands = true,
            SupportsSendingCutCommands = true, SupportsPostPrintAccessories = true, ShowRibbonPercent = true,
            HasDismissableError = true, SaveLastUsed = true,
        },
        new PrinterData
        {
            DriverName = "S3700", ColorType = ColorType.MonoColorWithSpotColors, IsBle = true, IsAepp = true,
            SupportsNeverCutting = true, SupportsCuttingTearOffSupplies = true, SupportsSendingFeedCommands = true,
            SupportsSendingCutCommands = true, SupportsRibbonColorInMonoPrintMode = true, ShowRibbonPercent = true,
            HasDismissableError = true, MinContinuousLength = 1.0, SaveLastUsed = true,
        },
        new PrinterData
        {
            DriverName = "M610", ColorType = ColorType.MonoColor, IsBle = true, IsBluetooth = true,
            SupportsCuttingTearOffSupplies = true, SaveLastUsed = true,
        },
        new PrinterData
        {
            DriverName = "M710", ColorType = ColorType.MonoColor, IsBle = true, IsBluetooth = true, WillAlwaysCut = true,
            SaveLastUsed = true,
        },
        new PrinterData
        {
            DriverName = "BMP61", ColorType = ColorType.MonoColor, IsBluetooth = true,
            SupportsCuttingTearOffSupplies = true, SaveLastUsed = true,
        },
        new PrinterData
        {
            DriverName = "BMP51(53)", ColorType = ColorType.MonoColor, IsBluetooth = true, IsBncPrinter = true,
            SaveLastUsed = true,
        },
    };
}
