using System.Xml;
using System.Xml.Linq;
using CymeNia.Common;
using CymeNia.LabelPartsDB;
using CymeNia.PrinterSpecificInfo;
using PE.MonitoringEngine;
using PE.MonitoringEngine.Droid;
using PE.PrinterServices;
using PE.PrinterServices.Droid;
using PrinterStandIn;
using SimpleInjector;

namespace BelneNor.Tests.MonitoringEngine;

/// <summary>
/// A stand-in printer on 127.0.0.1 and the container the app registers the printer services in. The app
/// prints to the fixed print port (9100) and finds Wi-Fi printers at the fixed status ports, so while a scope
/// is open it holds a machine-wide lock on those ports (other test runs wait for it).
/// </summary>
public sealed class StandInPrinterScope : IDisposable
{
    static readonly string LockPath = Path.Combine(Path.GetTempPath(), "belnenor-printer-ports.lock");
    readonly FileStream _portLock;

    /// <param name="register">Hands DI the program's container with its other services (by default an empty
    /// one); the printer services are registered in it after.</param>
    public StandInPrinterScope(string driverName = "M611", int statusPort = 9102, Action register = null)
    {
        _portLock = TakePortLock();
        try
        {
            StandInPrinterSettings.DriverName = driverName;
            Printer = new StandInPrinter().Start(statusPort, 9100);
        }
        catch
        {
            _portLock.Dispose();
            throw;
        }

        (register ?? (() => DI.Init(new Container())))();
        RegisterPrinterServices(DI.Container);
    }

    void RegisterPrinterServices(Container container)
    {
        container.Collection.Append<IConnectionClientFactory, DroidTcpConnectionClientFactory>();
        container.Collection.AppendInstance<IConnectionClientFactory>(new DroidBluetoothConnectionClientFactory(global::Android.App.Application.Context));
        container.RegisterInstance(new PartsDatabase(new XDocument(new XElement("PartsDatabase"))));
        var printerSpecificInfo = new XmlDocument();
        printerSpecificInfo.LoadXml("<PrinterData><PrinterTypes /></PrinterData>");
        var printerSpecificInfoDb = new PrinterSpecificInfoDataBase(printerSpecificInfo);
        printerSpecificInfoDb.Load();
        container.RegisterInstance(printerSpecificInfoDb);
        Service = new PiclBmpService();
        container.RegisterInstance(Service);
        container.Register<IPrinterFactory, PrinterFactory>();
    }

    public StandInPrinter Printer { get; }

    /// <summary>The app's one monitoring service (registered as a singleton).</summary>
    public PiclBmpService Service { get; private set; }

    public void Dispose()
    {
        try
        {
            Service.StopServiceAndClearCachedConnection(useAsyncDisconnect: true).GetAwaiter().GetResult();
        }
        finally
        {
            Printer.Dispose();
            _portLock.Dispose();
        }
    }

    static FileStream TakePortLock()
    {
        var deadline = DateTime.UtcNow.AddMinutes(3);
        while (true)
        {
            try
            {
                return new FileStream(LockPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException) when (DateTime.UtcNow < deadline)
            {
                Thread.Sleep(200);
            }
        }
    }
}
