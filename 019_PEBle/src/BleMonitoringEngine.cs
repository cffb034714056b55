/*
 * Drives one BLE printer connection at a time through a cycle of connect, monitor, disconnect and
 * possibly reconnect on a background task. It also routes printer operations only to that
 * connection. StartMonitoring creates the connection through the factory and starts the loop. The
 * loop connects, then waits for a disconnect, a PICL state change, or cancellation from
 * StopMonitoring. Disconnect then either prepares a new connection for another round or completes
 * the task that StopMonitoring returned. Static state shared by caller threads and the loop is
 * guarded by _bleMonitoringEngineLock. Each change handler fires at most once until its matching
 * Get method is called.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PE.MonitoringEngine;
using PE.PrinterServices;
using PE.Printing;
using CymeNia.Common;
using static CymeNia.Common.DI;
using CymeNia.Logging;

namespace PE.Ble
{
    public static class BleMonitoringEngine
    {
        /// <summary>
        /// Receives the printer info only; the handler must call GetMonitoringEngineState to read
        /// the new state, which also rearms it.
        /// </summary>
        public static Action< PrinterInformation > MonitoringEngineStateChangedHandler { get; set; } = null;
        public static Action< PrinterInformation > MonitoringEngineBlePiclStateChangedHandler { get; set; } = null;
        /// <summary>
        /// Assigned on every BLE StartMonitoring call, even one then rejected, and used for every
        /// connection created, including reconnects.
        /// </summary>
        public static PiclBmpService CurrentPiclBmpService { get; set; } = null; 

        private static object _bleMonitoringEngineLock = new object();
        /// <summary>
        /// Non-null from SetupNewConnection until Disconnect clears it; while set, StartMonitoring
        /// will not open another connection and operations are routed here.
        /// </summary>
        private static BleDeviceConnection _currentMonitoringEngineConnection = null;
        /// <summary>
        /// Cancelled by StopMonitoring to break the loop's waits, and by Disconnect at the end of
        /// every round; each round gets a new one.
        /// </summary>
        private static CancellationTokenSource _stopMonitoringEvent = null;
        /// <summary>
        /// Recreated for every connection round and completed with that round's connect result; a
        /// repeated start for the same printer gets this same task.
        /// </summary>
        private static TaskCompletionSource< BleConnectResult > _monitoringStartedEvent = null;
        private static TaskCompletionSource< BleDisconnectResult > _monitoringStoppedEvent = null;
        /// <summary>
        /// Volatile because StopMonitoring sets it on caller threads while Disconnect reads it on
        /// the loop thread; once set, Disconnect will not reconnect.
        /// </summary>
        private static volatile bool _stopMonitoringExecuted = false;
        /// <summary>
        /// 0 before the first connect, 1000 ms before each reconnect.
        /// </summary>
        private static int _reconnectDelay = 0;
        private static MonitoringEngineState _monitoringEngineState = MonitoringEngineState.Initial;
        /// <summary>
        /// Maps printer name to the session Guid string that lost ownership; StartMonitoring
        /// refuses that exact pair but accepts a different Guid for the same printer.
        /// </summary>
        private static readonly Dictionary< string, string > _invalidSessionMap = new Dictionary< string, string >();
        private static BlePiclState _blePiclState = null;
        /// <summary>
        /// Suppresses repeated state notifications until GetMonitoringEngineState is called.
        /// </summary>
        private static bool _sentMonitoringEngineStateChanged = false;
        private static bool _sentBlePiclStateChanged = false;

        /// <summary>
        /// A non-BLE printerInfo starts nothing and just returns the current started task, or null
        /// when idle. For a BLE printer, an idle engine starts a new loop, the same printer gets
        /// the existing task, and a different printer is refused with ConnectedToDifferentPrinter.
        /// </summary>
        public static Task< BleConnectResult > StartMonitoring( PrinterInformation printerInfo, PiclBmpService piclBmpService, bool appIniting = false )
        {
            if (printerInfo is BleGenericPrinterInformation blePrinterInfo)
            {
                string initialPrinterName = blePrinterInfo.InitialPrinterName;
                string sessionOwnershipGuid = blePrinterInfo.SessionOwnershipGuid.ToString();

                CurrentPiclBmpService = piclBmpService;
                Task< BleConnectResult > startedTask;
                lock( _bleMonitoringEngineLock )
                {
                    // Refused only when both printer name and session Guid match the pair recorded
                    // when ownership was taken away.
                    if( _invalidSessionMap.ContainsKey( initialPrinterName ) )
                    {
                        if( _invalidSessionMap[ initialPrinterName ] == sessionOwnershipGuid )
                        {
                            return Task.FromResult( new BleConnectResult( false, BleConnectError.RemoteOwnershipWasPreviouslyTakenAway, false ) );
                        }
                    }

                    if( _currentMonitoringEngineConnection == null )
                    {
                        blePrinterInfo.AppIniting = appIniting;
                        // Runs under the lock, so the started task read on the next line is the
                        // one belonging to this connection.
                        SetupNewConnection( printerInfo, firstTime: true );
                        startedTask = _monitoringStartedEvent.Task;
                    }
                    else
                    {
                        if( _currentMonitoringEngineConnection.PrinterInformation.InitialPrinterName == initialPrinterName )
                        {
                            //Already the request printer switch is connected.
                            return _monitoringStartedEvent.Task;
                        }

                        string debugMessage = _currentMonitoringEngineConnection.PrinterInformation.DebugName;
                        return Task.FromResult( new BleConnectResult( false, BleConnectError.ConnectedToDifferentPrinter, false ) );
                    }
                }

                // Started outside the lock; the loop takes the lock itself when it needs it.
                Task task = new Task( MainMonitoringEngineTask );
                task.Start();
                return startedTask;
            }
            lock( _bleMonitoringEngineLock )
            {
                return _monitoringStartedEvent?.Task;
            }
        }

        /// <summary>
        /// Runs the operation under the engine lock, so Disconnect cannot clear the connection
        /// mid-call. On refusal it builds T through a constructor that takes one
        /// ApolloOperationRequestResult, so every T used here needs such a public constructor or
        /// Activator throws.
        /// </summary>
        private static T TryToRunAsyncPrinterOperation< T >( PrinterInformation printerInfo, Func< T > runAsyncPrinterOperation )
        {
            lock( _bleMonitoringEngineLock )
            {
                if (_currentMonitoringEngineConnection == null)
                {
                    return (T)Activator.CreateInstance(typeof(T), ApolloOperationRequestResult.NotConnected);
                }

                if (printerInfo.InitialPrinterName != _currentMonitoringEngineConnection.PrinterInformation.InitialPrinterName)
                {
                    return (T)Activator.CreateInstance(typeof(T), ApolloOperationRequestResult.WrongPrinter);
                }

                return runAsyncPrinterOperation();
            }
        }

        public static ClearApolloSessionIdentifierOperation ClearSessionIdentifierOnPrinter( PrinterInformation printerInfo )
        {
            return TryToRunAsyncPrinterOperation< ClearApolloSessionIdentifierOperation >( printerInfo, ()=>
            {
                return _currentMonitoringEngineConnection.ClearSessionIdentifier();
            } );
        }

        /// <summary>
        /// getNextPrintJob is passed to the connection, which pulls jobs from it.
        /// </summary>
        public static PrintJobOperation Print( PrinterInformation printerInfo, Func < Tuple< string, byte[], PrintOptions > > getNextPrintJob )
        {
            PrintJobOperation po = TryToRunAsyncPrinterOperation< PrintJobOperation >( printerInfo, ()=>
            {
                return _currentMonitoringEngineConnection.Print( getNextPrintJob );
            } );

            // Also logs refusals built by TryToRunAsyncPrinterOperation, which carry no JobStatus
            // unless their constructor sets one.
            if (po.WasAccepted == false)
            {
                if (po.JobStatus != null)
                {
                    ProxyLogger.Instance.Error( typeof( BleMonitoringEngine ), null, $"Printing Error - {po.JobStatus.Value}" );
                }
                else
                {
                    ProxyLogger.Instance.Error( typeof( BleMonitoringEngine ), null, $"Printing Error - No JobStatus Provided" );
                }
            }

            return po;
        }

        public static PrivatePiclRequestOperation UploadAnalyticsFile( string filePath, PrinterInformation printerInfo, string analyticsFileName )
        {
            return TryToRunAsyncPrinterOperation< PrivatePiclRequestOperation >( printerInfo, ()=>
            {
                return _currentMonitoringEngineConnection.UploadAnalyticsFile( filePath, analyticsFileName );
            } );
        }

        public static CutLabelOperation CutLabel( PrinterInformation printerInfo )
        {
            return TryToRunAsyncPrinterOperation< CutLabelOperation >( printerInfo, ()=>
            {
                return _currentMonitoringEngineConnection.CutLabel();
            } );
        }

        public static FeedLabelOperation FeedLabel( PrinterInformation printerInfo )
        {
            return TryToRunAsyncPrinterOperation< FeedLabelOperation >( printerInfo, ()=>
            {
                return _currentMonitoringEngineConnection.FeedLabel();
            } );
        }

        public static ClearDismissableErrorsOperation ClearDismissableErrors( PrinterInformation printerInfo )
        {
            return TryToRunAsyncPrinterOperation< ClearDismissableErrorsOperation >( printerInfo, ()=>
            {
                return _currentMonitoringEngineConnection.ClearDismissableErrors();
            } );
        }

        public static SetPrinterShutdownTimeoutOperation SetPrinterShutdownTimeout( PrinterInformation printerInfo, int timeout )
        {
            return TryToRunAsyncPrinterOperation< SetPrinterShutdownTimeoutOperation >( printerInfo, ()=>
            {
                return _currentMonitoringEngineConnection.SetPrinterShutdownTimeout( timeout );
            } );
        }

        /// <summary>
        /// A stop happens unless the strategy says to ignore. bothMatch needs the name to match
        /// and, when verifySessionOwnershipGuid is true, the Guid as well. For example, with
        /// DontStopIfBeingMonitored and a matching name and Guid, nothing is stopped and
        /// IgnoredSinceOk comes back. With Always, every call stops. A null deviceName never
        /// matches.
        /// </summary>
        public static Task< BleDisconnectResult > StopMonitoring( string deviceName = null, byte[] sessionOwnershipGuidAsBytes = null, StopMonitoringStrategy stopMonitoringStrategy = StopMonitoringStrategy.Always, bool verifySessionOwnershipGuid = true )
        {
            lock( _bleMonitoringEngineLock )
            {
                if (_currentMonitoringEngineConnection == null)
                {
                    return Task.FromResult( new BleDisconnectResult( true, DisconnectReason.NoConnection ) );
                }

                string initialPrinterName = _currentMonitoringEngineConnection.PrinterInformation.InitialPrinterName;
                byte[] sessionOwnershipGuidAsBytesOfConnection = _currentMonitoringEngineConnection.PrinterInformation.SessionOwnershipGuidAsBytes();

                bool deviceNameMatch = false;
                if (deviceName != null && deviceName == initialPrinterName)
                {
                    deviceNameMatch = true;
                }

                // The session ownership guid only has to match the one of the connection when verifySessionOwnershipGuid is set.
                bool guidMatch = sessionOwnershipGuidAsBytes != null && new Guid(sessionOwnershipGuidAsBytes) == new Guid(sessionOwnershipGuidAsBytesOfConnection);
                bool bothMatch = deviceNameMatch && ( verifySessionOwnershipGuid == false || guidMatch );
                bool dontStopIfBeingMonitored = stopMonitoringStrategy == StopMonitoringStrategy.DontStopIfBeingMonitored;
                bool dontStopIfNotMonitored= stopMonitoringStrategy == StopMonitoringStrategy.DontStopIfNotBeingMonitored;

                if (bothMatch && dontStopIfBeingMonitored)
                {
                    return Task.FromResult( new BleDisconnectResult( true, DisconnectReason.IgnoredSinceOk ) );
                }

                if ((bothMatch == false) && dontStopIfNotMonitored)
                {
                    return Task.FromResult( new BleDisconnectResult( true, DisconnectReason.IgnoredSinceOk ) );
                }

                // Cancels only once; repeated calls just return the same stopped task, which
                // completes when Disconnect gives up reconnecting.
                if (_stopMonitoringExecuted == false)
                {
                    _stopMonitoringEvent.Cancel();
                }

                // Set before returning so Disconnect, which reads it under this lock, will not
                // start another round.
                _stopMonitoringExecuted = true;
                return _monitoringStoppedEvent.Task;
            }
        }

        /// <summary>
        /// Reading the state rearms the state handler.
        /// </summary>
        public static MonitoringEngineState GetMonitoringEngineState()
        {
            lock( _bleMonitoringEngineLock )
            {
                _sentMonitoringEngineStateChanged = false;
                return _monitoringEngineState;
            }
        }

        /// <summary>
        /// Reading the PICL state rearms the PICL handler.
        /// </summary>
        public static BlePiclState GetBlePiclState()
        {
            lock( _bleMonitoringEngineLock )
            {
                _sentBlePiclStateChanged = false;
                return _blePiclState;
            }
        }

        /// <summary>
        /// Callers must hold the engine lock; both callers do. The completion sources use
        /// RunContinuationsAsynchronously because Disconnect completes them under the lock, so
        /// awaiting callers do not run inline on the loop thread.
        /// </summary>
        private static void SetupNewConnection( PrinterInformation printerInfo, bool firstTime )
        {
            FireMonitoringEngineStateChanged( printerInfo, firstTime ? MonitoringEngineState.PreparedToConnect : MonitoringEngineState.PreparedToConnectAgain );
            // Resets the stop flag so a stop from a previous round does not block this one.
            _stopMonitoringExecuted = false;
            _monitoringStartedEvent = new TaskCompletionSource< BleConnectResult >( TaskCreationOptions.RunContinuationsAsynchronously );
            _monitoringStoppedEvent = new TaskCompletionSource< BleDisconnectResult >( TaskCreationOptions.RunContinuationsAsynchronously );
            _stopMonitoringEvent = new CancellationTokenSource();
            _reconnectDelay = firstTime ? 0 : 1000;

            IBleConnectionFactory bleConnectionFactory = (IBleConnectionFactory)Container.GetInstance( typeof( IBleConnectionFactory ) );
            _currentMonitoringEngineConnection = bleConnectionFactory.CreateConnection( printerInfo, CurrentPiclBmpService );
        }

        private static void MainMonitoringEngineTask()
        {
            try
            {
                MainMonitoringEngineImplementation();
            }
            finally
            {
            }
        }

        /// <summary>
        /// Each round reads _currentMonitoringEngineConnection afresh, because Disconnect replaces
        /// it before returning true.
        /// </summary>
        private static void MainMonitoringEngineImplementation()
        {
            BleGenericPrinterInformation bleGenericPrinterInformation = _currentMonitoringEngineConnection.PrinterInformation;
            string debugName = bleGenericPrinterInformation.DebugName;

            while( true )
            {
                try
                {
                    // If a stop arrives during the delay, the cancellation is swallowed; the next
                    // wait then throws at once and the round ends as UserDisconnect.
                    if( _reconnectDelay > 0 )
                    {
                        //Wait before reconnecting
                        Task.Delay( _reconnectDelay, _stopMonitoringEvent.Token ).GetAwaiter().GetResult();
                    }
                }
                catch( OperationCanceledException )
                {
                }

                FireMonitoringEngineStateChanged( bleGenericPrinterInformation, MonitoringEngineState.Connecting );
                Task< BleConnectResult > connectTask = _currentMonitoringEngineConnection.Connect();

                Task[] tasksConnect = new Task[] { connectTask };
                int indexConnect = -1;

                try
                {
                    // Returns 0 when the connect task finishes, and throws
                    // OperationCanceledException if the stop token is cancelled first.
                    indexConnect = Task.WaitAny( tasksConnect, _stopMonitoringEvent.Token );
                }
                catch( OperationCanceledException )
                {
                    indexConnect = -1;
                }
                catch( ObjectDisposedException )
                {
                    // This can happen sometimes when doing an UploadAnalyticsFile(), no sure why.
                    indexConnect = -1;
                }

                BleConnectResult bleConnectResult;
                if( indexConnect >= 0 )
                {
                    bleConnectResult = connectTask.Result;
                }
                else
                {
                    // User typed button
                    bleConnectResult = new BleConnectResult( false, BleConnectError.UserDisconnect);
                }

                // Completes the task StartMonitoring returned for this round; TrySetResult does
                // not throw if it has already been completed.
                _monitoringStartedEvent.TrySetResult( bleConnectResult );

                if( bleConnectResult.Connected )
                {
                    FireMonitoringEngineStateChanged( bleGenericPrinterInformation, MonitoringEngineState.Connected );
                    // Slot 0 ends monitoring on link loss, and slot 1 is a PICL state change that
                    // is handled and re-armed without leaving the inner loop.
                    Task[] tasks = new Task[] 
                    { 
                        _currentMonitoringEngineConnection.Disconnected, 
                        _currentMonitoringEngineConnection.BlePiclStateChangedEvent
                    };

                    int index = -1;
                    bool disconnected = false;
                    try
                    {
                        while( true )
                        {
                            index = Task.WaitAny( tasks, _stopMonitoringEvent.Token );

                            if( index == 1 )
                            {
                                //Piclstate changed.
                                lock( _bleMonitoringEngineLock )
                                {
                                    // Stores the new state and rearms the connection's event; the
                                    // new event task goes into slot 1 so the next wait does not
                                    // return at once on the old completed one.
                                    _blePiclState = _currentMonitoringEngineConnection.GetBlePiclStateAndRearm();
                                    tasks[ 1 ] = _currentMonitoringEngineConnection.BlePiclStateChangedEvent;
                                    FireBlePiclStateChanged( _currentMonitoringEngineConnection.PrinterInformation );
                                }
                            }
                            else
                            {
                                break;
                            }
                        }

                        // Reached only by link loss; cancellation and other exceptions skip this
                        // and leave disconnected false.
                        disconnected = true;
                    }
                    catch ( OperationCanceledException )
                    {
                        // User requested disconnect
                    }
                    catch ( ObjectDisposedException )
                    {
                        // This is happening during Upload Analytics file.
                    }
                    catch ( Exception )
                    {
                    }

                    FireMonitoringEngineStateChanged( bleGenericPrinterInformation, MonitoringEngineState.Disconnecting );
                    // disconnected becomes attemptToReconnect: a lost link is retried, a cancelled
                    // or failed wait is not.
                    disconnected = Disconnect(bleConnectResult, disconnected);
                    if( disconnected == true )
                    {
                        continue;  // Restack
                    }
                }
                else
                {
                    // Connection FAILED

                    FireMonitoringEngineStateChanged( bleGenericPrinterInformation, MonitoringEngineState.Disconnecting );
                    // A failed connect is retried unless the printer reports it is owned by
                    // someone else.
                    bool attemptToReconnect = bleConnectResult.Ownership != Ownership.OwnedBySomeoneElse;
                    bool disconnected = Disconnect( bleConnectResult, attemptToReconnect);
                    if( disconnected )
                    {
                        continue;  // Restack
                    }
                }

                break;
            }
        }

        /// <summary>
        /// Returns true only when a new connection has been set up and the loop should run again.
        /// It polls the connection's disconnect task every 2000 ms with no overall limit, then
        /// clears the per-connection state under the lock. A stop request, an ownership loss or a
        /// foreign owner ends monitoring and completes the stopped task; anything else leads to a
        /// reconnect.
        /// </summary>
        private static bool Disconnect( BleConnectResult bleConnectResult, bool attemptToReconnect )
        {
            BleGenericPrinterInformation printerInfo = _currentMonitoringEngineConnection.PrinterInformation;
            string initialPrinterName = printerInfo.InitialPrinterName;
            string bleDebugName = printerInfo.DebugName;
            Task< BleDisconnectResult > task = _currentMonitoringEngineConnection.Disconnect();

            while (true)
            {
                const int timeout = 2000;
                if (task.Wait( timeout ))
                {
                    break;
                }
            }

            BleDisconnectResult bleDisconnectResult = task.Result;

            lock( _bleMonitoringEngineLock )
            {
                // Captured before the fields are cleared, so the task that StopMonitoring callers
                // hold can still be completed below.
                TaskCompletionSource< BleDisconnectResult > monitoringStoppedEvent = _monitoringStoppedEvent;

                _currentMonitoringEngineConnection = null;
                _monitoringStartedEvent = null;
                _monitoringStoppedEvent = null;

                // Both flags are reset first, so the PICL handler is always called here, if set,
                // to report the cleared state.
                _sentMonitoringEngineStateChanged = false;
                _sentBlePiclStateChanged = false;
                _blePiclState= null;
                FireBlePiclStateChanged( printerInfo );

                if( _stopMonitoringEvent != null )
                {
                    try
                    {
                        // Cancels this round's token so nothing still waiting on it stays blocked;
                        // SetupNewConnection supplies a new one for a reconnect.
                        _stopMonitoringEvent.Cancel();
                    }
                    catch
                    {
                    }
                }

                // An explicit StopMonitoring overrides any reconnect decision made by the loop.
                if( _stopMonitoringExecuted == true )
                {
                    attemptToReconnect = false;
                }

                if( attemptToReconnect == false )
                {
                    if( bleConnectResult != null && bleConnectResult.Ownership == Ownership.OwnedBySomeoneElse )
                    {
                        FireMonitoringEngineStateChanged( printerInfo, MonitoringEngineState.MonitoringStoppedOwnedBySomeoneElse );
                    }
                    else
                    {
                        FireMonitoringEngineStateChanged( printerInfo, MonitoringEngineState.MonitoringStopped );
                    }

                    monitoringStoppedEvent.TrySetResult(bleDisconnectResult);

                    return false;
                }

                if( bleDisconnectResult.DisconnectReason == DisconnectReason.OwnershipTakenAway )
                {
                    FireMonitoringEngineStateChanged( printerInfo, MonitoringEngineState.MonitoringStoppedLostOwnership );
                    monitoringStoppedEvent.TrySetResult(bleDisconnectResult);

                    // Records the lost session so StartMonitoring refuses it with
                    // RemoteOwnershipWasPreviouslyTakenAway.
                    _invalidSessionMap[ initialPrinterName ] = printerInfo.SessionOwnershipGuid.ToString();

                    return false;
                }

                if( bleConnectResult != null && bleConnectResult.Ownership == Ownership.OwnedBySomeoneElse )
                {
                    FireMonitoringEngineStateChanged( printerInfo, MonitoringEngineState.MonitoringStoppedOwnedBySomeoneElse );

                    monitoringStoppedEvent.TrySetResult(bleDisconnectResult);

                    return false;
                }

                // Reuses the same printer info with a 1000 ms delay; the old stopped task is left
                // pending, since no stop has been requested on this path.
                SetupNewConnection( printerInfo, firstTime: false );
                return true;
            }
        }

        /// <summary>
        /// The state field is updated on every call, even when the notification is suppressed, so
        /// the handler reads the latest state. The handler is read under the lock and invoked after
        /// this method's own lock block, and any exceptions it throws are swallowed.
        /// </summary>
        private static void FireMonitoringEngineStateChanged( PrinterInformation printerInformation, MonitoringEngineState monitoringEngineState )
        {
            Action< PrinterInformation > handler;
            lock( _bleMonitoringEngineLock )
            {
                _monitoringEngineState = monitoringEngineState;
                if( _sentMonitoringEngineStateChanged == true )
                {
                    return;
                }

                _sentMonitoringEngineStateChanged = true;

                handler = MonitoringEngineStateChangedHandler;
            }

            if( handler == null )
            {
                return;
            }

            try
            {
                handler( printerInformation );
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same once-until-read pattern as the state notification, but the state is stored by the
        /// caller; handler exceptions are swallowed.
        /// </summary>
        private static void FireBlePiclStateChanged( PrinterInformation printerInformation )
        {
            Action< PrinterInformation > handler;
            lock( _bleMonitoringEngineLock )
            {
                if( _sentBlePiclStateChanged == true )
                {
                    return;
                }

                _sentBlePiclStateChanged = true;

                handler = MonitoringEngineBlePiclStateChangedHandler;
            }

            if( handler == null )
            {
                return;
            }

            try
            {
                handler( printerInformation );
            }
            catch
            {
            }
        }
    }
}
