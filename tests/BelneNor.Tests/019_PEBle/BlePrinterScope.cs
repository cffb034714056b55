/*
 * Sets up one BLE printer test. It builds a fresh SimpleInjector container with the discovery
 * provider, connection factory, parts and printer data and a PiclBmpService, installs it as the
 * app's global DI container, then adds a printer with the given name at the address. Discover runs
 * the static discovery service until that printer appears, then stops it. Dispose stops monitoring
 * and removes the printer. Each test creates one scope with using, because the container and the
 * engines are static.
 */
using System.Xml;
using System.Xml.Linq;
using BlePrinterStandIn;
using CymeNia.Common;
using CymeNia.Common.Framework;
using CymeNia.LabelPartsDB;
using CymeNia.PrinterSpecificInfo;
using PE.Ble;
using PE.Ble.Droid;
using PE.MonitoringEngine;
using PE.PrinterServices;
using SimpleInjector;
using Xunit;

namespace BelneNor.Tests.Ble;

/// <summary>
/// A stand-in BLE printer in range of the phone and the container with the services the app registers for BLE
/// printers (discovery provider, connection factory, monitoring service). Disposing stops monitoring and takes the
/// printer out of range.
/// </summary>
public sealed class BlePrinterScope : IDisposable
{
    public BlePrinterScope(string name, string address, int activeConnections = 0)
    {
        var container = new Container();
        var context = global::Android.App.Application.Context;
        // Registered as singletons, so every resolve shares one provider and one factory bound to
        // the app context.
        container.Register<IBleDiscoveryProvider>(() => new BleDiscoveryProvider(context), Lifestyle.Singleton);
        container.Register<IBleConnectionFactory>(() => new BleConnectionFactory(context), Lifestyle.Singleton);
        // An empty parts database and printer data with no printer types are enough for these
        // services to load.
        container.RegisterInstance(new PartsDatabase(new XDocument(new XElement("PartsDatabase"))));
        var printerSpecificInfo = new XmlDocument();
        printerSpecificInfo.LoadXml("<PrinterData><PrinterTypes /></PrinterData>");
        var printerSpecificInfoDb = new PrinterSpecificInfoDataBase(printerSpecificInfo);
        printerSpecificInfoDb.Load();
        container.RegisterInstance(printerSpecificInfoDb);
        Service = new PiclBmpService();
        container.RegisterInstance(Service);
        // Replaces the global container, so the most recently created scope is the one in effect.
        DI.Init(container);
        // Points the static lookup at the loaded printer data by driver name; it returns null when
        // nothing matches.
        PrinterInformation.GetPrinterData = driverName => PrinterData.PrinterDataList.FirstOrDefault(p => p.DriverName == driverName);

        Printer = new StandInBlePrinter(name);
        Address = address;
        // Puts the printer in range at the address with the given active connection count.
        Printer.AddToHost(address, activeConnections);
    }

    public StandInBlePrinter Printer { get; }

    public string Address { get; }

    public PiclBmpService Service { get; }

    /// <summary>The printer as discovery reports it.</summary>
    public BleGenericPrinterInformation Discover()
    {
        // RunContinuationsAsynchronously keeps the discovery callback from running the waiting
        // code inline.
        var found = new TaskCompletionSource<Guid>(TaskCreationOptions.RunContinuationsAsynchronously);
        BleDiscoveryService.Start(session => found.TrySetResult(session)).Wait(5000);
        try
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (DateTime.UtcNow < deadline)
            {
                // Each round waits for a notification; if none comes within 5 s the loop ends, and
                // the 10 s deadline bounds the number of rounds.
                if (!found.Task.Wait(5000))
                    break;
                // Reading a list that doesn't yet hold this printer re-arms the notification, so a
                // new source waits for the next one.
                var printer = BleDiscoveryService.QueryDiscoveredDevices(found.Task.Result)?.FirstOrDefault(p => p.InitialPrinterName == Printer.Name);
                if (printer != null)
                    return printer;
                found = new TaskCompletionSource<Guid>(TaskCreationOptions.RunContinuationsAsynchronously);
            }
            // Thrown when the deadline passes or a round gets no notification.
            throw new TimeoutException(Printer.Name + " was not discovered");
        }
        finally
        {
            // Stopped in finally so discovery doesn't keep running into the test.
            Assert.True(BleDiscoveryService.Stop().Wait(5000));
        }
    }

    public void Dispose()
    {
        try
        {
            // StopMonitoringStrategy.Always is used for this printer's name whether or not
            // monitoring was started, with up to 10 s to finish.
            BleMonitoringEngine.StopMonitoring(Printer.Name, null, StopMonitoringStrategy.Always).Wait(10000);
        }
        finally
        {
            // The printer is removed and disposed even if stopping monitoring throws.
            global::Android.StandIn.BluetoothHost.RemoveDevice(Address);
            Printer.Dispose();
        }
    }
}
