/*
 * Runs one background BLE scan session at a time. It keeps a list of printers whose advertised
 * names contain a known BLE driver name, and drops entries not seen within the last six seconds.
 * The static facade holds the single implementation instance under a lock. Start creates the
 * instance and returns a task that completes once the scan loop begins. Stop signals the loop and
 * returns a task that completes after the loop has cleared the instance. The discovery provider
 * feeds devices into HandleDiscoveredBleDevices. The caller's callback gets the session Guid once
 * per run of changes, and is rearmed only when the list is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PE.PrinterServices;
using CymeNia.Common;
using static CymeNia.Common.DI;
using CymeNia.Common.Framework;

namespace PE.Ble
{
    public static class BleDiscoveryService
    {
        /// <summary>
        /// Guards the static instance and stopped-task fields; every public entry point takes it.
        /// </summary>
        private static object _bleDiscoveryServiceLock = new object();
        /// <summary>
        /// Set by Start and cleared only by OnStopped at the end of the scan loop, so a stopping
        /// session still counts as running.
        /// </summary>
        private static BleDiscoveryServiceImplementation _bleDiscoveryServiceImplementation = null;
        /// <summary>
        /// Replaced on each Start and completed by OnStopped, so awaiting Stop's task means the
        /// instance has already been cleared.
        /// </summary>
        private static TaskCompletionSource< bool > _bleDiscoveryServiceStopped = null;

        /// <summary>
        /// Runs on the scan loop's thread as its last step; clearing the instance here is what lets
        /// the next Start succeed.
        /// </summary>
        private static void OnStopped()
        {
            lock(_bleDiscoveryServiceLock)
            {
                _bleDiscoveryServiceImplementation = null;
                _bleDiscoveryServiceStopped.TrySetResult( true );
            }
        }

        /// <summary>
        /// Throws if a session exists, including one whose Stop was requested but whose loop has
        /// not yet finished; awaiting Stop's task first avoids this.
        /// </summary>
        public static Task< bool > Start( Action< Guid > bleDeviceDiscovered )
        {
            lock(_bleDiscoveryServiceLock)
            {
                if (_bleDiscoveryServiceImplementation != null)
                {
                    throw new InvalidOperationException("unexpected");
                }

                _bleDiscoveryServiceStopped = new TaskCompletionSource< bool >();
                _bleDiscoveryServiceImplementation = new BleDiscoveryServiceImplementation( bleDeviceDiscovered );
                _bleDiscoveryServiceImplementation.Start();
                return _bleDiscoveryServiceImplementation.Started;
            }
        }

        /// <summary>
        /// Returns a copy, and reading it rearms the callback for the next change. Returns null
        /// when no session exists or the Guid belongs to another session, so a stale caller never
        /// sees a newer session's list.
        /// </summary>
        public static List< BleGenericPrinterInformation > QueryDiscoveredDevices( Guid sessionGuid )
        {
            lock(_bleDiscoveryServiceLock)
            {
                if (_bleDiscoveryServiceImplementation == null)
                {
                    return null;
                }

                if (_bleDiscoveryServiceImplementation.SessionGuid != sessionGuid)
                {
                    return null;
                }

                return _bleDiscoveryServiceImplementation.DiscoveredBleDevices;
            }
        }

        /// <summary>
        /// Matches InitialPrinterName exactly and returns null when no session runs or nothing
        /// matches; like QueryDiscoveredDevices, it rearms the notification.
        /// </summary>
        public static BleGenericPrinterInformation GetDiscoveredDevice(string initialPrinterName)
        {
            lock(_bleDiscoveryServiceLock)
            {
                return _bleDiscoveryServiceImplementation?.DiscoveredBleDevices.FirstOrDefault(p => p.InitialPrinterName == initialPrinterName);
            }
        }

        /// <summary>
        /// With no session it completes at once with true; otherwise the task completes only after
        /// the loop notices the stop signal and calls OnStopped.
        /// </summary>
        public static Task< bool > Stop()
        {
            lock(_bleDiscoveryServiceLock)
            {
                if (_bleDiscoveryServiceImplementation == null)
                {
                    return Task.FromResult( true );
                }

                _bleDiscoveryServiceImplementation.Stop();
                return _bleDiscoveryServiceStopped.Task;
            }
        }

        /// <summary>
        /// Exposed to the discovery provider as IDiscoveredBleDevices, which reports devices back
        /// through HandleDiscoveredBleDevices.
        /// </summary>
        private class BleDiscoveryServiceImplementation : IDiscoveredBleDevices
        {
            /// <summary>
            /// New for each instance; callers must present it to QueryDiscoveredDevices to get this
            /// session's list.
            /// </summary>
            private Guid _sessionGuid = Guid.NewGuid();
            private Task _bleServiceDiscoveryTask = null;
            private Action< Guid > _bleDeviceDiscovered;
            /// <summary>
            /// Completed by MainTask as soon as the loop thread runs, before the first scan.
            /// </summary>
            private TaskCompletionSource< bool > _bleDiscoveryServiceStarted = new TaskCompletionSource< bool >();
            /// <summary>
            /// Handed to each scan call and checked between scans; Stop completes it.
            /// </summary>
            private TaskCompletionSource< bool > _bleDiscoveryServiceStop = new TaskCompletionSource< bool >();
            /// <summary>
            /// Separate from the static lock; protects the device list, the notification flag and
            /// the callback.
            /// </summary>
            private object _bleDiscoveryServiceImplementationLock = new object();
            private IBleDiscoveryProvider _bleDiscoveryServiceInterface = null;
            private List< BleGenericPrinterInformation > _discoveredBleDevices = new List< BleGenericPrinterInformation >();
            /// <summary>
            /// Set when the callback fires and cleared when DiscoveredBleDevices is read, so the
            /// application gets one call per unread change rather than one per scan batch.
            /// </summary>
            private bool _notificationWasSent = false;
            /// <summary>
            /// Taken from PrinterData once at construction; later changes to that data do not
            /// affect a running session.
            /// </summary>
            private List< string > _blePrinterDriverNames;

            internal BleDiscoveryServiceImplementation( Action< Guid > bleDeviceDiscovered )
            {
                _bleDiscoveryServiceInterface = Container.GetInstance( typeof(IBleDiscoveryProvider) ) as IBleDiscoveryProvider;
                _bleDeviceDiscovered = bleDeviceDiscovered;
                _blePrinterDriverNames = PrinterData.PrinterDataList.Where( p => p.IsBle ).Select( d => d.DriverName ).ToList();
            }

            public Task< bool > Started
            {
                get
                {
                    return _bleDiscoveryServiceStarted.Task;
                }
            }

            public Task< bool > Stopped
            {
                get
                {
                    return BleDiscoveryService._bleDiscoveryServiceStopped.Task;
                }
            }

            /// <summary>
            /// Works on a copy so removing from the live list does not disturb the enumeration.
            /// </summary>
            private void RemovePrintersThatWereNotSeen()
            {
                lock(_bleDiscoveryServiceImplementationLock)
                {
                    List< BleGenericPrinterInformation > discoveredBleDevicesCopy = new List< BleGenericPrinterInformation >( _discoveredBleDevices );
                    bool removed = false;

                    foreach (BleGenericPrinterInformation bleDevice in discoveredBleDevicesCopy)
                    {
                        int seconds =  6;
                        // Cutoff is now minus six seconds; a check at t=10 s uses t=4 s as the
                        // limit.
                        var dateTimeForMatch = DateTime.UtcNow.Subtract( new TimeSpan( 0, 0, seconds ) );
                        if (bleDevice.WasNotSeenSince( dateTimeForMatch ))
                        {
                            _discoveredBleDevices.Remove( bleDevice );
                            removed = true;
                        }
                    }

                    // Only a removal notifies here; an unchanged list stays silent.
                    if (removed)
                    {
                        NotifyApplication();
                    }
                }
            }

            /// <summary>
            /// The two arrays are paired by index, so the information array must be at least as
            /// long as the device array.
            /// </summary>
            public void HandleDiscoveredBleDevices( BleDevice[] bleDevices, BleGenericPrinterInformation[] informationAboutBleDevices )
            {
                lock(_bleDiscoveryServiceImplementationLock)
                {
                    // The loop clears the callback after stopping, so batches that arrive late are
                    // dropped here.
                    if (_bleDeviceDiscovered == null)
                    {
                        return;
                    }

                    bool newPrinterInListOfBleDevices = false;
                    for (int i = 0; i < bleDevices.Length; i++)
                    {
                        BleDevice bleDevice = bleDevices[i];
                        BleGenericPrinterInformation bleInformation = informationAboutBleDevices[i];
                         string printerName = bleInformation.InitialPrinterName;
                        if (string.IsNullOrWhiteSpace(printerName))
                        {
                            continue;
                        }

                        bool isApolloPrinter = false;
                        // Substring match: a name is accepted if it contains any driver name
                        // anywhere in it.
                        foreach(string printerDriverName in _blePrinterDriverNames)
                        {
                            if (printerName.Contains(printerDriverName))
                            {
                                isApolloPrinter = true;
                                break;
                            }
                        }

                        if (!isApolloPrinter )
                        {
                            continue;
                        }

                        // An existing entry is kept as the same object and refreshed rather than
                        // replaced, so references held from earlier copies still see the new
                        // connection count.
                        int n = _discoveredBleDevices.FindIndex( (item) => item.InitialPrinterName == printerName );
                        if (n >= 0)
                        {
                            _discoveredBleDevices[ n ].ActiveConnections = bleInformation.ActiveConnections;
                            _discoveredBleDevices[ n ].Touch(); 
                            // Refreshes also set this flag, so every accepted device leads to a
                            // notification unless one is already pending unread.
                            newPrinterInListOfBleDevices = true;
                        }
                        else
                        {
                            newPrinterInListOfBleDevices = true;
                            bleInformation.Touch();
                            _discoveredBleDevices.Add( bleInformation );
                        }
                    }

                    if (!newPrinterInListOfBleDevices)
                    {
                        return;
                    }

                    NotifyApplication();
                }
            }

            /// <summary>
            /// Always called with the implementation lock held, so the callback runs inside that
            /// lock.
            /// </summary>
            private void NotifyApplication()
            {
                if (_notificationWasSent == false)
                {
                    _notificationWasSent = true;
                    _bleDeviceDiscovered( _sessionGuid );
                }
            }

            /// <summary>
            /// A second call on the same instance does nothing; LongRunning asks the scheduler for
            /// a dedicated thread for the loop.
            /// </summary>
            public void Start()
            {
                lock (_bleDiscoveryServiceImplementationLock)
                {
                    if (_bleServiceDiscoveryTask != null)
                    {
                        return;
                    }
                    _bleServiceDiscoveryTask = new Task( MainTask, CancellationToken.None, TaskCreationOptions.LongRunning );
                    _bleServiceDiscoveryTask.Start();
                }
            }

            /// <summary>
            /// Only signals the loop; the loop reacts after its current scan and prune finish, or
            /// within its 250 ms wait.
            /// </summary>
            public void Stop()
            {
                _bleDiscoveryServiceStop.TrySetResult(true);
            }

            public Guid SessionGuid
            {
                get
                {
                    return _sessionGuid;
                }
            }

            /// <summary>
            /// Reading this has a side effect: it clears the notification flag so the next change
            /// calls back again.
            /// </summary>
            public List< BleGenericPrinterInformation > DiscoveredBleDevices
            {
                get
                {
                    lock(_bleDiscoveryServiceImplementationLock)
                    {
                        _notificationWasSent = false;
                        return new List< BleGenericPrinterInformation >( _discoveredBleDevices );
                    }
                }
            }

            /// <summary>
            /// Each round scans with a timeToScan of 30000, prunes stale entries, then waits up to
            /// 250 ms for the stop signal. Once stopped, it clears the callback under the lock and
            /// then calls OnStopped.
            /// </summary>
            private async void MainTask()
            {
                _bleDiscoveryServiceStarted.SetResult( true );

                while (true)
                {
                    _bleDiscoveryServiceInterface.ScanForBleDevices( this, _bleDiscoveryServiceStop, timeToScan: 30000 );
                    RemovePrintersThatWereNotSeen();

                    Task[] tasks = new Task[] 
                    { 
                        _bleDiscoveryServiceStop.Task
                    };
                    int index = -1;

                    // Returns 0 when the stop task has completed, or -1 after the 250 ms timeout,
                    // which starts another round.
                    index = Task.WaitAny( tasks, 250 );
                    if (0 <= index)
                    {
                        // The task is already complete, so this await only observes it before
                        // leaving the loop.
                        await tasks[ index ];
                        break;
                    }
                }

                lock(_bleDiscoveryServiceImplementationLock)
                {
                    _bleDeviceDiscovered = null;
                }

                BleDiscoveryService.OnStopped();
            }
        }
    }
}
