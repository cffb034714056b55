/*
 * Runs one connection session with a device and drives it through a one-way state machine that
 * starts at ReadyToConnect and ends at Disconnected. The connection client comes from the first
 * matching factory in the dependency-injection container. Start and WaitForConnection both go
 * through StartOrWait, which either runs setup on a worker thread or awaits a connect or
 * disconnect that is already under way. Setup exchanges boot and subscription packets and then
 * starts long-running read and write tasks. A PICL or BMP packet manager, chosen in the
 * constructor, builds and parses every packet, while this class owns the link, the state and the
 * locks. DisconnectAsync tears everything down and completes the connect and disconnect task
 * sources that every waiter depends on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.Serialization.Json;
using System.IO;
using SimpleInjector;
using CymeNia.Common;
using CymeNia.Common.Framework;
using CymeNia.Logging;

namespace PE.MonitoringEngine
{
    /// <summary>
    /// One instance covers one connect attempt and its teardown; nothing leads out of Disconnected,
    /// so reconnecting needs a new ServiceSession.
    /// </summary>
    internal class ServiceSession
    {
        /// <summary>
        /// Seconds that each private request, upload, delete or directory browse waits for its
        /// answer before it returns a false result.
        /// </summary>
        private const int _waitForResponseTimeoutSeconds = 10;
        /// <summary>
        /// Number of subscription writes attempted during setup; with 5, setup fails only after
        /// five writes whose reads all came back null or empty.
        /// </summary>
        private const int _writeTries = 5;

        /// <summary>
        /// Identifies this instance; it is fixed at construction and is separate from the
        /// per-connect ids drawn from the shared protocol helper.
        /// </summary>
        private readonly Guid _sessionId = Guid.NewGuid();
        /// <summary>
        /// Guards _currentSessionState and the task list; TransitionSessionState throws if the
        /// calling thread does not hold it.
        /// </summary>
        private readonly object _sessionStateLock = new object();
        /// <summary>
        /// Serializes use of the link: creating and opening the client in setup, each BMP polling
        /// cycle, SendPrintData, and the state switch in DisconnectAsync.
        /// </summary>
        private readonly object _sessionConnectLock = new object();
        /// <summary>
        /// Lets only one private request, upload, delete or browse wait at a time; it is always
        /// taken before _sessionStateLock.
        /// </summary>
        private readonly object _privatePiclRequestLock = new object();
        /// <summary>
        /// Serializes state-change callbacks so each notification compares and reports the state
        /// without another notification running in between.
        /// </summary>
        private readonly object _statusChangedNotificationLock = new object();
        /// <summary>
        /// Volatile so that unlocked readers, such as IsConnectionActive,
        /// ThrowIfDisconnectingOrDisconnected and the loops, see the latest value; writes still
        /// happen under _sessionStateLock.
        /// </summary>
        private volatile SessionState _currentSessionState = SessionState.ReadyToConnect;
        /// <summary>
        /// Created during setup by the matching factory and null until then, which is why
        /// DisconnectAsync calls it with a null check.
        /// </summary>
        private ConnectionClient _clientConnection = null;

        private readonly ConnectionContext _connectionContext;
        /// <summary>
        /// Read and write tasks started by setup; DisconnectAsync takes a snapshot under the state
        /// lock, waits on it and then clears the list.
        /// </summary>
        private readonly List<Task> _readWriteTasks = new List<Task>();
        /// <summary>
        /// Completed once: with true when setup finishes, with false when setup throws or the
        /// session disconnects first. Callers that arrive during Connecting or Connected await it.
        /// </summary>
        private readonly TaskCompletionSource<bool> _taskCompletionSourceForConnect = new TaskCompletionSource<bool>();
        /// <summary>
        /// Completed with true at the end of DisconnectAsync; repeat disconnect calls, StartOrWait
        /// during Disconnecting, the write loop and every pending request wait observe it.
        /// </summary>
        private readonly TaskCompletionSource<bool> _taskCompletionSourceForDisconnect = new TaskCompletionSource<bool>();

        private readonly ServiceSessionHandlers _serviceCallbacks;
        private readonly IPacketManager _packetManager;

        /// <summary>
        /// Static, so every session draws its connect ids from the same helper.
        /// </summary>
        private static BluetoothProtocolHelper _bluetoothProtocolHelper = new BluetoothProtocolHelper();

        /// <summary>
        /// Picks PICL over BMP handling for the whole session and is also passed to the client
        /// factory.
        /// </summary>
        private bool _isPiclEnabled;

        /// <summary>
        /// Bytes still expected for an analytics upload; while it is above zero, the PICL read loop
        /// writes incoming data to _uploadFile instead of dispatching it.
        /// </summary>
        private int _uploadSize;
        private BinaryWriter _uploadFile;
        private string _uploadFilePath;
        /// <summary>
        /// Created by the upload request body and released by the read loop once the last byte has
        /// been written.
        /// </summary>
        private SemaphoreSlim _uploadSemaphore;
        /// <summary>
        /// Pause between BMP polling cycles in milliseconds; the longer value below applies only
        /// when the driver name is BMP61.
        /// </summary>
        private const int _millisecondsToGetBMPData = 3000;
        private const int _millisecondsToGetBMPDataNoLockup = 60000;

        /// <summary>
        /// The context is stored before the callbacks are checked, and null callbacks throw
        /// ArgumentException. The packet manager is bound to this session's private update methods,
        /// so parsed properties flow back out through the callbacks.
        /// </summary>
        public ServiceSession(ConnectionContext connectionContext, ServiceSessionHandlers serviceCallbacks, bool lightweightConnection, string driverName, bool isPiclEnabled = true)
        {
            _connectionContext = connectionContext;

            if (serviceCallbacks == null)
            {
                throw new ArgumentException("invalid service callbacks argument");
            }

            _serviceCallbacks = serviceCallbacks;

            _isPiclEnabled = isPiclEnabled;

            if (isPiclEnabled)
            {
                _packetManager = new PiclPacketManager(UpdateBidiProperties, UpdatePrintQueueProperties, lightweightConnection, driverName);
            }
            else
            {
                // The BMP manager is told whether the context's runtime type is
                // DroidBluetoothConnectionContext.
                _packetManager = new BmpPacketManager(UpdateBMPBidiProperties, driverName, connectionContext is DroidBluetoothConnectionContext);
            }
        }

        public Guid SessionId => _sessionId;
        /// <summary>
        /// Read under _sessionStateLock so the caller waits for any transition or check already
        /// running under that lock.
        /// </summary>
        public SessionState SessionState
        {
            get
            {
                lock (_sessionStateLock)
                {
                    return _currentSessionState;
                }
            }
        }
        public ConnectionContext ConnectionContext => _connectionContext;
        /// <summary>
        /// Reads the volatile field without the lock. Connecting counts as active;
        /// PrinterNotResponding does not.
        /// </summary>
        public bool IsConnectionActive
        {
            get
            {
                switch (_currentSessionState)
                {
                    case SessionState.Connecting:
                    case SessionState.Connected:
                    case SessionState.FullyConnected:
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Unlocked check that the loops and error handlers use to tell failures expected during
        /// shutdown from real ones.
        /// </summary>
        private bool IsDisconnectingOrDisconnected
        {
            get
            {
                switch (_currentSessionState)
                {
                    case SessionState.Disconnecting:
                    case SessionState.Disconnected:
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// These values are read from the packet manager and are null whenever it has not set them
        /// or does not exist.
        /// </summary>
        internal string PrinterSerialNumber => _packetManager?.PrinterSerialNumber;
        internal int? DotsPerInch => _packetManager?.DotsPerInch;
        internal int? PostPrintAccessoryType => _packetManager?.PostPrintAccessoryType;
        internal string FirmwareVersionNumber => _packetManager?.FirmwareVersionNumber;
        internal string WiFiVersionNumber => _packetManager?.WiFiVersionNumber;
        internal string BluetoothVersionNumber => _packetManager?.BluetoothVersionNumber;
        internal string YBFileVersionNumber => _packetManager?.YBFileVersionNumber;
        /// <summary>
        /// A null manager or a null list makes the lifted comparison false, so the files read as
        /// unavailable.
        /// </summary>
        internal bool AnalyticsArchivedFilesAvailable => _packetManager?.AnalyticsArchivedFiles?.Count > 0;
        /// <summary>
        /// The setter does nothing when there is no packet manager.
        /// </summary>
        public List<string> AnalyticsArchivedFiles
        {
            get => _packetManager?.AnalyticsArchivedFiles;
            set
            {
                if (_packetManager != null)
                {
                    _packetManager.AnalyticsArchivedFiles = value;
                }
            }
        }

        /// <summary>
        /// These wrappers only forward to the packet manager and return null when there is none;
        /// they send nothing over the link.
        /// </summary>
        public byte[] GetBootPacket()
        {
            return _packetManager?.GetBootPacket();
        }

        public byte[] GetStoreCommand()
        {
            return _packetManager?.GetStoreCommand();
        }

        /// <summary>
        /// filePath is passed by reference so the packet manager can rewrite it;
        /// UploadAnalyticsFile relies on this to decide where the read loop saves the file.
        /// </summary>
        public byte[] GetUploadAnalyticsFileCommand(ref string filePath, string analyticsFileName)
        {
            return _packetManager?.GetUploadAnalyticsFileCommand(ref filePath, analyticsFileName);
        }

        public byte[] GetDeleteAnalyticsFileCommand(string analyticsFileName)
        {
            return _packetManager?.GetDeleteAnalyticsFileCommand(analyticsFileName);
        }

        public byte[] GetAnalyticsDirectoryBrowsePacket()
        {
            return _packetManager?.GetAnalyticsDirectoryBrowsePacket();
        }

        public byte[] GetDirectoryBrowseCommand(string location)
        {
            return _packetManager?.GetDirectoryBrowseCommand(location);
        }

        public byte[] ParseBootPropertiesAndBuildSubscribeRequests(byte[] incomingPacket, bool stripHeader)
        {
            return _packetManager?.ParseBootPropertiesAndBuildSubscribeRequests(incomingPacket, stripHeader);
        }

        /// <summary>
        /// size is set to 0 first so it holds a defined value even when there is no packet manager
        /// and the call is skipped.
        /// </summary>
        public List<byte[]> DispatchPacket(byte[] bytes, out int? size)
        {
            size = 0;
            return _packetManager?.DispatchPacket(bytes, out size);
        }

        /// <summary>
        /// Compares the stored context with Equals; a null stored context never matches.
        /// </summary>
        public bool IsSameConnectionContext(ConnectionContext connectionContext)
        {
            if (_connectionContext != null && _connectionContext.Equals(connectionContext))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true once the session is FullyConnected or PrinterNotResponding and false when
        /// it ends disconnected. A setup failure is rethrown, but only after the session has been
        /// disconnected.
        /// </summary>
        public async Task<bool> Start(bool showAccessoryPicker)
        {
            return await StartOrWait(showAccessoryPicker);
        }

        /// <summary>
        /// A null showAccessoryPicker marks a wait-only caller: it can join a connect or disconnect
        /// that is already running but cannot start one.
        /// </summary>
        private async Task<bool> StartOrWait(bool? showAccessoryPicker = null)
        {
            TaskCompletionSource<bool> connectionCompletedTask = null;
            TaskCompletionSource<bool> disconnectCompletedTask = null;

            try
            {
                // The state is read and switched to Connecting in one locked step, so only one
                // caller reaches the setup branch; every other caller gets a task source to await.
                lock (_sessionStateLock)
                {
                    switch (_currentSessionState)
                    {
                        case SessionState.ReadyToConnect:
                            // If the switch is refused, setup is not started, and the check below
                            // throws when a disconnect is the reason.
                            if (!TransitionSessionState(SessionState.Connecting))
                            {
                                ThrowIfDisconnectingOrDisconnected();
                            }
                            break;
                        case SessionState.Connecting:
                        case SessionState.Connected:
                            // Connected still means setup is running, so these callers share the
                            // outcome of that setup.
                            connectionCompletedTask = _taskCompletionSourceForConnect;
                            break;
                        case SessionState.FullyConnected:
                        // PrinterNotResponding still counts as started; the link stays up and the
                        // loops keep polling.
                        case SessionState.PrinterNotResponding:
                            return true;
                        case SessionState.Disconnecting:
                            // A disconnect is running, so the caller waits for it to finish and
                            // then reports false.
                            disconnectCompletedTask = _taskCompletionSourceForDisconnect;
                            break;
                        case SessionState.Disconnected:
                            return false;
                        default:
                            throw new InvalidOperationException("invalid state");
                    }
                }

                // Awaiting happens after the lock is released, because a Monitor lock cannot be
                // held across an await.
                if (disconnectCompletedTask != null)
                {
                    await disconnectCompletedTask.Task;
                    return false;
                }

                bool started;
                if (connectionCompletedTask != null)
                {
                    started = await connectionCompletedTask.Task;
                }
                else
                {
                    // Example: WaitForConnection on a fresh session switches it to Connecting
                    // above, reaches this point with null and throws; the catch below then
                    // disconnects the session.
                    if (showAccessoryPicker == null)
                    {
                        throw new ArgumentException("invalid parameters");
                    }

                    // Reported before setup runs; FireStatusChangedEvent drops it if a disconnect
                    // has already moved the state on.
                    FireStatusChangedEvent(SessionState.Connecting);

                    // Setup blocks on reads and writes, so it runs on a thread-pool thread while
                    // this method awaits it.
                    started = await Task.Factory.StartNew(() =>
                    {
                        return SetupSession(showAccessoryPicker.Value);
                    });
                }

                return started;
            }
            catch (Exception unexpectedStartOrWaitException)
            {
                // Any failure, including an aborted setup or the ArgumentException above,
                // disconnects the whole session before the exception reaches the caller.
                await DisconnectAsync(nameof(StartOrWait), unexpectedStartOrWaitException);
                throw;
            }
        }
        /// <summary>
        /// Calls StartOrWait without a picker value, so it only waits on a connect or disconnect
        /// started elsewhere.
        /// </summary>
        public async Task<bool> WaitForConnection()
        {
            return await StartOrWait();
        }

        /// <summary>
        /// Reads the volatile state without the lock; setup calls it between steps so that a
        /// disconnect requested in the meantime stops setup with an exception.
        /// </summary>
        private void ThrowIfDisconnectingOrDisconnected()
        {
            if (_currentSessionState == SessionState.Disconnected ||
                _currentSessionState == SessionState.Disconnecting)
            {
                throw new Exception("Connection Aborted Due To Disconnect");
            }
        }

        /// <summary>
        /// Uses the first registered factory whose CanCreateClient accepts the context and throws
        /// when there is none. The client is created and opened under _sessionConnectLock, so
        /// DisconnectAsync cannot change the state between creation and Connect. The return value
        /// is the connect task source's result: true after a full setup, or false if a disconnect
        /// completed the source first.
        /// </summary>
        private bool SetupSession(bool showAccessoryPicker)
        {
            try
            {
                var connectionClientFactories = DI.Container.GetAllInstances<IConnectionClientFactory>();
                var connectionClientFactory = connectionClientFactories.FirstOrDefault(factory => factory.CanCreateClient(_connectionContext));
                if (connectionClientFactory == null)
                {
                    ProxyLogger.Instance.Warn(typeof(ServiceSession), "Connection client factory not found");
                    throw new Exception("Connection client factory not found");
                }

                lock (_sessionConnectLock)
                {
                    _clientConnection = connectionClientFactory.CreateConnectionClient(_connectionContext, _isPiclEnabled);
                    // Checked after the client is created but before it is opened, so a disconnect
                    // that won the race keeps the link from being opened.
                    ThrowIfDisconnectingOrDisconnected();

                    _clientConnection.Connect(_bluetoothProtocolHelper.GetNextSessionId(), showAccessoryPicker);
                }

                // If a disconnect started in the meantime, the switch from Disconnecting to
                // Connected is refused and the check on the next line throws.
                TransitionSessionStateWithNotification(SessionState.Connected);
                ThrowIfDisconnectingOrDisconnected();
            }
            catch (Exception)
            {
                throw;
            }

            try
            {
                SetupSessionImpl();
            }
            finally
            {
                // With RequiresConnectBeforeWrite, the link is only open around each exchange. It is
                // reopened for setup and closed again after it, also when setup fails.
                if (_packetManager.RequiresConnectBeforeWrite)
                {
                    _clientConnection.Disconnect();
                }
            }
            // SetupSessionImpl set this in its finally. Any exception from it has already left
            // this method, so reaching this line means true, unless DisconnectAsync had already
            // completed the source with false.
            return _taskCompletionSourceForConnect.Task.Result;
        }

        /// <summary>
        /// Runs the handshake on the open link: an optional boot packet and its reply, the
        /// subscription request built from that reply, an optional analytics listing, and the first
        /// property reply, which is dispatched before any loop starts. It then starts the read task
        /// and, for PICL only, the write task. The finally completes the connect source, with false
        /// when anything threw.
        /// </summary>
        private void SetupSessionImpl()
        {
            var started = false;
            try
            {
                // Opens the link for the handshake; the finally in SetupSession closes it again
                // afterwards.
                if (_packetManager.RequiresConnectBeforeWrite)
                {
                    _clientConnection.Connect(_bluetoothProtocolHelper.GetNextSessionId(), false);
                }

                var bmpPacketManager = _packetManager as BmpPacketManager;
                // Only a BMP manager can ask for the new packet format; PICL sessions always read
                // with it off.
                bool isNewPacketFormat = bmpPacketManager != null && bmpPacketManager.NewPacketFormat;

                byte[] bootResponse = null;
                var bootPacket = _packetManager.GetBootPacket();

                if (bootPacket != null)
                {
                    _clientConnection.Write(bootPacket);
                    bootResponse = _clientConnection.Read(_packetManager is BmpPacketManager, isNewPacketFormat);
                    if (bootResponse == null)
                    {
                        throw new Exception("No response from boot packet");
                    }

                    ThrowIfDisconnectingOrDisconnected();
                }


                // bootResponse stays null when the manager has no boot packet, and
                // GetSubscribeRequests receives that null; a null request aborts setup.
                byte[] subscriptionRequest = _packetManager.GetSubscribeRequests(bootResponse);
                if (subscriptionRequest == null)
                {
                    throw new Exception("Null response from boot packet");
                }

                // The archived analytics list is fetched only when PrinterSpecificInfoDataBase
                // reports this driver name and firmware version as analytics capable. It runs on
                // the raw link before the subscription request.
                if (DI.Container.GetInstance<CymeNia.PrinterSpecificInfo.PrinterSpecificInfoDataBase>().IsAnalyticsCapable(_packetManager.DriverName, FirmwareVersionNumber))
                {
                    GetAnalyticsArchivedFiles(isNewPacketFormat);
                }

                var tries = _writeTries;
                byte[] initialResponse;

                // Example: with _writeTries at 5, the request is written up to five times; if all
                // five reads return null or an empty array, setup fails below.
                do
                {
                    _clientConnection.Write(subscriptionRequest);
                    initialResponse = _clientConnection.Read(isNewPacketFormat: isNewPacketFormat);
                } while ((initialResponse == null || initialResponse.Length == 0) && --tries > 0);

                if (initialResponse == null || initialResponse.Length == 0)
                {
                    throw new Exception("No initial property response");
                }

                ThrowIfDisconnectingOrDisconnected();

                int? size;
                // Dispatching passes the first property values to the manager's callbacks; the
                // size it reports is not used here.
                _packetManager.DispatchPacket(initialResponse, out size);

                // Held while the tasks are created and started, so a disconnect's snapshot of
                // _readWriteTasks sees either none of them or all of them together with
                // FullyConnected.
                lock (_sessionStateLock)
                {
                    ThrowIfDisconnectingOrDisconnected();

                    // Start to listen for received packets asynchronously.
                    var readTask = new Task(_packetManager is BmpPacketManager ? TaskActionThatReadsBmpData : (Action)TaskActionThatReadsPiclPackets, TaskCreationOptions.LongRunning);

                    // The continuation logs only faults that happen outside a disconnect, because
                    // failures during shutdown are expected.
                    readTask.ContinueWith(
                        (Task previous) =>
                        {
                            if (!IsDisconnectingOrDisconnected)
                            {
                                ProxyLogger.Instance.Error(typeof(ServiceSession), previous.Exception, "Read task error");
                            }
                        },
                        TaskContinuationOptions.OnlyOnFaulted
                    );
                    _readWriteTasks.Add(readTask);

                    // Start to listen for sent packets asynchronously
                    Task writeTask = null;
                    // BMP sessions write and read inside their polling loop, so they get no
                    // separate writer.
                    if (!(_packetManager is BmpPacketManager))
                    {
                        writeTask = new Task(TaskActionThatWritesPackets, TaskCreationOptions.LongRunning);
                        writeTask.ContinueWith(
                            (Task previous) =>
                            {
                                if (!IsDisconnectingOrDisconnected)
                                {
                                    ProxyLogger.Instance.Error(typeof(ServiceSession), previous.Exception, "Write task error");
                                }
                            },
                            TaskContinuationOptions.OnlyOnFaulted
                        );
                        _readWriteTasks.Add(writeTask);
                    }

                    // The state switches before the tasks start, so neither loop runs while the
                    // state is still Connected.
                    TransitionSessionState(SessionState.FullyConnected);
                    readTask.Start();
                    writeTask?.Start();
                }
                ThrowIfDisconnectingOrDisconnected();

                // Notified outside the state lock, and dropped if a disconnect has already moved
                // the state.
                FireStatusChangedEvent(SessionState.FullyConnected);
                started = true;
            }
            catch (Exception x)
            {
                ProxyLogger.Instance.Error(GetType(), x, "Connection error");
                throw;
            }
            finally
            {
                // TrySetResult leaves an earlier false from DisconnectAsync in place; any
                // exception still propagates after this runs.
                var setResultSucceeded = _taskCompletionSourceForConnect.TrySetResult(started);
            }
        }

        private void LogInvalidSessionStateTransition(SessionState nextSessionState)
        {
            // The :G format prints the enum member names.
            ProxyLogger.Instance.Warn(GetType(), $"Cannot Transition from {_currentSessionState:G} to {nextSessionState:G}");
        }

        // NOTE: Assumes lock is already held on _sessionStateLock
        private bool TransitionSessionState(SessionState newSessionState)
        {
            // Returns true only when the state actually changes. A same-state request returns
            // false before the table is read, so FullyConnected to FullyConnected produces no
            // notification. Moves out of Disconnecting or Disconnected toward a connected state
            // are refused without logging, while other refused moves are logged. Nothing leads
            // back to ReadyToConnect or out of Disconnected.
            CheckSessionServiceStateLock();

            if (newSessionState == _currentSessionState)
            {
                return false;
            }

            switch (_currentSessionState)
            {
                case SessionState.ReadyToConnect:
                    switch (newSessionState)
                    {
                        case SessionState.Connecting:
                        case SessionState.Disconnecting:
                            break;
                        default:
                            LogInvalidSessionStateTransition(newSessionState);
                            return false;
                    }
                    break;
                case SessionState.Connecting:
                    switch (newSessionState)
                    {
                        case SessionState.Connected:
                        case SessionState.Disconnecting:
                            break;
                        default:
                            LogInvalidSessionStateTransition(newSessionState);
                            return false;
                    }
                    break;
                case SessionState.Connected:
                    switch (newSessionState)
                    {
                        case SessionState.FullyConnected:
                        case SessionState.Disconnecting:
                            break;
                        default:
                            LogInvalidSessionStateTransition(newSessionState);
                            return false;
                    }
                    break;
                case SessionState.FullyConnected:
                // FullyConnected and PrinterNotResponding may switch back and forth as replies
                // stop and resume.
                case SessionState.PrinterNotResponding:
                    switch (newSessionState)
                    {
                        case SessionState.Disconnecting:
                        case SessionState.FullyConnected:
                        case SessionState.PrinterNotResponding:
                            break;
                        default:
                            LogInvalidSessionStateTransition(newSessionState);
                            return false;
                    }
                    break;
                case SessionState.Disconnecting:
                    switch (newSessionState)
                    {
                        case SessionState.Connecting:
                        case SessionState.Connected:
                        case SessionState.FullyConnected:
                        case SessionState.PrinterNotResponding:
                            return false;
                        case SessionState.Disconnected:
                            break;
                        default:
                            LogInvalidSessionStateTransition(newSessionState);
                            return false;
                    }
                    break;
                case SessionState.Disconnected:
                    switch (newSessionState)
                    {
                        case SessionState.Connecting:
                        case SessionState.Connected:
                        case SessionState.FullyConnected:
                        case SessionState.PrinterNotResponding:
                            return false;
                        case SessionState.Disconnected:
                            return true;
                        default:
                            LogInvalidSessionStateTransition(newSessionState);
                            return false;
                    }
                // Throws for any state value the cases above do not handle.
                default:
                    throw new Exception("unexpected state");
            }

            _currentSessionState = newSessionState;
            return true;
        }

        // NOTE: Assumes lock is NOT already held on _statusChangedNotificationLock
        // This guarantees we will only notify of shipped state transtitons
        private void FireStatusChangedEvent(SessionState expectedSessionState)
        {
            lock (_statusChangedNotificationLock)
            {
                // The state is compared at call time, so a notification for a state already left,
                // such as Connecting after a quick disconnect, is dropped rather than reported
                // late.
                if (_currentSessionState == expectedSessionState)
                {
                    try
                    {
                        // Callback exceptions are logged and swallowed, so a handler that throws
                        // does not stop a transition or a loop.
                        _serviceCallbacks?.UpdateSessionState?.Invoke(expectedSessionState);
                    }
                    catch (Exception x)
                    {
                        ProxyLogger.Instance.Error(GetType(), x, "ServiceStatusChanged error");
                    }
                }
            }
        }

        // NOTE: Assumes lock is NOT already held on _sessionStateLock
        // NOTE: Assumes lock is NOT already held on _statusChangedNotificationLock
        // This guarantees we will only notify of shipped state transtitons
        private bool TransitionSessionStateWithNotification(SessionState newSessionState)
        {
            var stateTransitioned = false;
            lock (_sessionStateLock)
            {
                stateTransitioned = TransitionSessionState(newSessionState);
            }

            // The callback runs after the state lock is released, so other threads are not blocked
            // on that lock while it runs.
            if (stateTransitioned)
            {
                FireStatusChangedEvent(newSessionState);
            }

            return stateTransitioned;
        }

        /// <summary>
        /// These three methods are handed to the packet manager in the constructor and pass parsed
        /// properties on to the session callbacks.
        /// </summary>
        private void UpdateBidiProperties(List<PropertyGetResponse> properties)
        {
            _serviceCallbacks?.UpdateBidiProperties(properties);
        }

        private void UpdateBMPBidiProperties(Protocol.BMP.BmpData properties)
        {
            _serviceCallbacks?.UpdateBMPBidiProperties(properties);
        }

        private void UpdatePrintQueueProperties(List<PropertyGetResponse> properties)
        {
            _serviceCallbacks?.UpdatePrintQueueProperties(properties);
        }
        /// <summary>
        /// Polls a BMP device. Each cycle waits, takes the link lock if it is free, reruns the boot
        /// and subscription exchange and dispatches the reply. Six null replies in a row, or any
        /// exception, switch the state to PrinterNotResponding, and any reply switches it back. As
        /// an async void method, its Task completes at the first await; the loop itself ends only
        /// when an exception arises while the session is disconnecting or disconnected.
        /// </summary>
        private async void TaskActionThatReadsBmpData()
        {
            int errorCount = 0;

            try
            {
                while (true)
                {
                    bool enteredSessionConnectLock = false;
                    var bmpPacketManager = _packetManager as BmpPacketManager;
                    bool isNewPacketFormat = bmpPacketManager != null && bmpPacketManager.NewPacketFormat;

                    // BMP61 waits 60000 ms per cycle; every other driver waits 3000 ms.
                    await Task.Delay(_packetManager.DriverName != "BMP61" ? _millisecondsToGetBMPData : _millisecondsToGetBMPDataNoLockup);

                    try
                    {

                        // TryEnter skips the exchange for this cycle when SendPrintData, setup or
                        // DisconnectAsync holds the link, instead of blocking behind it.
                        if (Monitor.TryEnter(_sessionConnectLock))
                        {
                            // Recorded so the finally releases only a lock that this cycle
                            // actually took.
                            enteredSessionConnectLock = true;

                            // Connect-per-exchange links are opened for each cycle and closed
                            // again below.
                            if (_packetManager.RequiresConnectBeforeWrite)
                            {
                                _clientConnection.Connect(_bluetoothProtocolHelper.GetNextSessionId(), false);
                            }

                            byte[] bootResponse = null;
                            var bootPacket = _packetManager.GetBootPacket();

                            if (bootPacket != null)
                            {
                                _clientConnection.Write(bootPacket);
                                bootResponse = _clientConnection.Read(_packetManager is BmpPacketManager, isNewPacketFormat);
                                if (bootResponse == null)
                                {
                                    throw new Exception("No response from boot packet");
                                }

                                ThrowIfDisconnectingOrDisconnected();
                            }

                            // With no boot packet, GetSubscribeRequests receives null, as in
                            // setup.
                            var subscriptionRequest = _packetManager.GetSubscribeRequests(bootResponse);
                            if (subscriptionRequest == null)
                            {
                                throw new Exception("Null response from boot packet");
                            }

                            _clientConnection.Write(subscriptionRequest);

                            var initialResponse = _clientConnection.Read(isNewPacketFormat: isNewPacketFormat);
                            ThrowIfDisconnectingOrDisconnected();

                            if (initialResponse != null)
                            {
                                // Any reply resets the count; FullyConnected is reported only when
                                // the state was PrinterNotResponding, because a same-state move
                                // changes nothing.
                                errorCount = 0;
                                int? size;
                                _packetManager.DispatchPacket(initialResponse, out size);
                                TransitionSessionStateWithNotification(SessionState.FullyConnected);
                            }
                            else
                            {
                                // Example: the first five null replies only count up; the sixth
                                // makes errorCount 6 and reports PrinterNotResponding.
                                if (++errorCount > 5)
                                {
                                    TransitionSessionStateWithNotification(SessionState.PrinterNotResponding);
                                }
                            }

                            if (_packetManager.RequiresConnectBeforeWrite)
                            {
                                _clientConnection.Disconnect();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Exception unexpectedReadError = e;
                        // A connect-per-exchange link is closed after a failure only if this cycle
                        // opened it, which it can do only while holding the lock.
                        if (enteredSessionConnectLock && _packetManager.RequiresConnectBeforeWrite)
                        {
                            try
                            {
                                _clientConnection.Disconnect();
                            }
                            catch (Exception closeError)
                            {
                                ProxyLogger.Instance.Error(GetType(), closeError, "Client Connection Disconnect error");
                            }
                        }
                        // Outside a disconnect, a failure marks the device as not responding and
                        // polling continues; the error is logged only on the first such switch.
                        if (!IsDisconnectingOrDisconnected)
                        {
                            if (TransitionSessionStateWithNotification(SessionState.PrinterNotResponding))
                            {
                                ProxyLogger.Instance.Error(GetType(), unexpectedReadError, "Read error");
                            }
                        }
                        else
                        {
                            // During shutdown the exception is rethrown to the outer catch, which
                            // ends the loop.
                            throw;
                        }
                    }
                    finally
                    {
                        if (enteredSessionConnectLock)
                        {
                            Monitor.Exit(_sessionConnectLock);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Swallowed because nothing awaits this async void method; reaching here means the
                // loop has ended.
                Exception unreportedException = e;
            }
            finally
            {

            }
        }
        /// <summary>
        /// Asynchronously poll for received data.
        /// </summary>
        private void TaskActionThatReadsPiclPackets()
        {
            // Reads PICL data until a read fails. Ordinary packets are dispatched through the
            // manager. A dispatch that reports a size starts an analytics upload, and the
            // following bytes, up to that size, are written to _uploadFilePath. A null read first
            // sends a heartbeat, and a second null in a row reports PrinterNotResponding. Any
            // exception disconnects the session and ends the loop through the outer catch.
            try
            {
                var requestedPropertiesNotResponding = false;

                while (true)
                {
                    try
                    {
                        // Example: for a 2500-byte upload, if each read returns what was asked,
                        // the caps are 1024, 1024 and then 452 bytes; with no upload in progress,
                        // 0 is passed.
                        var dataToRead = _clientConnection.Read(isNewPacketFormat: false, fileUploadSize: _uploadSize >= 1024 ? 1024 : _uploadSize);
                        if (dataToRead != null)
                        {
                            if (_uploadSize > 0)
                            {
                                // The remaining count drops by what actually arrived, and the file
                                // is closed only when the count reaches exactly 0.
                                _uploadSize -= dataToRead.Length;
                                _uploadFile.Write(dataToRead, 0, dataToRead.Length);
                                if (_uploadSize == 0)
                                {
                                    _uploadFile.Flush();
                                    _uploadFile.Close();
                                    _uploadFile = null;

                                    try
                                    {
                                        _uploadSemaphore.Release();
                                    }
                                    catch (ObjectDisposedException)
                                    {
                                        // The waiting request already ended by timeout or disconnect.
                                    }


                                    // After an .lz4 file is saved, the same file name under
                                    // /Store/Analytics/Archived is deleted through a queued
                                    // request that is not awaited.
                                    if (_uploadFilePath.EndsWith(".lz4"))
                                    {
                                        string deleteFilePath = "/Store/Analytics/Archived/" + Path.GetFileName(_uploadFilePath);
                                        DeleteAnalyticsFile(deleteFilePath);
                                    }

                                }
                            }
                            else
                            {
                                // Any data shows the link is alive, so the heartbeat flag resets
                                // and a PrinterNotResponding state switches back.
                                requestedPropertiesNotResponding = false;
                                TransitionSessionStateWithNotification(SessionState.FullyConnected);
                                _packetManager.DispatchPacket(dataToRead, out var size);
                                // A reported size means the manager saw the start of an upload;
                                // FileMode.Create replaces any existing file at _uploadFilePath.
                                if (size.HasValue)
                                {
                                    _uploadSize = size.Value;
                                    _uploadFile = new BinaryWriter(File.Open(_uploadFilePath, FileMode.Create));
                                }
                            }
                        }
                        else
                        {
                            // Example: the first null read sends a heartbeat; if the next read is
                            // also null, the state becomes PrinterNotResponding.
                            if (!requestedPropertiesNotResponding)
                            {
                                _packetManager.SendHeartbeat();
                                requestedPropertiesNotResponding = true;
                            }
                            else
                            {
                                TransitionSessionStateWithNotification(SessionState.PrinterNotResponding);
                            }
                        }
                    }
                    catch (Exception unexpectedReadError)
                    {
                        if (!IsDisconnectingOrDisconnected)
                        {
                            ProxyLogger.Instance.Error(GetType(), unexpectedReadError, "Read error");
                        }
                        // The synchronous disconnect avoids awaiting on this long-running thread;
                        // the rethrow then leaves the loop.
                        SynchronousDisconnectWithoutUsingAwait("read task", exceptionThatCausedDisconnect: unexpectedReadError);
                        throw;
                    }
                }
            }
            catch (Exception e)
            {
                Exception unreportedException = e;
            }
            finally
            {

            }
        }


        /// <summary>
        /// Asynchronously poll for data to be sent.
        /// </summary>
        private void TaskActionThatWritesPackets()
        {
            // Writes each packet the manager hands out and passes the disconnect task source to
            // GetNextOutputPacket. The loop exits quietly once the session is disconnecting, and a
            // write failure disconnects the session and ends the loop through the outer catch.
            try
            {
                while (true)
                {
                    try
                    {
                        var packetToSend = _packetManager.GetNextOutputPacket(_taskCompletionSourceForDisconnect);

                        // Checked after the call returns, so a packet obtained during shutdown is
                        // dropped instead of written.
                        if (IsDisconnectingOrDisconnected)
                        {
                            break;
                        }

                        // A null packet is skipped and the loop asks again.
                        if (packetToSend != null)
                        {
                            _clientConnection.Write(packetToSend);
                        }
                    }
                    catch (Exception unexpectedWriteError)
                    {
                        if (!IsDisconnectingOrDisconnected)
                        {
                            ProxyLogger.Instance.Error(GetType(), unexpectedWriteError, "Write thread error");
                        }
                        SynchronousDisconnectWithoutUsingAwait("write task", exceptionThatCausedDisconnect: unexpectedWriteError);
                        throw;
                    }
                }
            }
            catch (Exception e)
            {
                var unreportedException = e;
            }
            finally
            {

            }
        }

        /// <summary>
        /// Monitor.IsEntered looks only at the current thread, so this throws when the caller does
        /// not hold the lock, even if another thread does.
        /// </summary>
        private void CheckSessionServiceStateLock()
        {
            if (!Monitor.IsEntered(_sessionStateLock))
            {
                throw new InvalidOperationException("Session State Lock");
            }
        }

        /// <summary>
        /// With the flag set, DisconnectAsync reaches no await and any waiting inside it blocks, so
        /// the returned Task is complete when GetResult runs. The read and write loops use this
        /// form.
        /// </summary>
        public bool SynchronousDisconnectWithoutUsingAwait(string name, Exception exceptionThatCausedDisconnect = null)
        {
            return DisconnectAsync(name, exceptionThatCausedDisconnect, true).GetAwaiter().GetResult();

        }
        /// <summary>
        /// Moves the session to Disconnecting, closes the client, waits up to 1000 ms for the read
        /// and write tasks, and then moves to Disconnected. A second caller during Disconnecting
        /// waits for the first to finish, and a call after Disconnected returns true at once.
        /// Completing the connect source with false and the disconnect source with true releases
        /// StartOrWait, the write loop and pending requests.
        /// </summary>
        public async Task<bool> DisconnectAsync(string name, Exception exceptionThatCausedDisconnect = null, bool synchronousDisconnectWithoutUsingAwait = false)
        {
            ProxyLogger.Instance.Debug(GetType(), $"Entering {nameof(DisconnectAsync)}() [{name}]");

            TaskCompletionSource<bool> taskCompletionSourceForDisconnect = null;
            try
            {
                var enteredSessionConnectLock = false;


                Task[] tasksToAwait;

                try
                {
                    // The link lock is polled rather than taken with lock, so the async form does
                    // not block a thread while the lock is busy; the synchronous form sleeps 50 ms
                    // between tries instead.
                    while (!Monitor.TryEnter(_sessionConnectLock))
                    {
                        if (synchronousDisconnectWithoutUsingAwait)
                        {
                            System.Threading.Thread.Sleep(50);
                        }
                        else
                        {
                            await Task.Delay(50);
                        }
                    }

                    enteredSessionConnectLock = true;

                    lock (_sessionStateLock)
                    {
                        switch (_currentSessionState)
                        {
                            case SessionState.Disconnecting:
                                taskCompletionSourceForDisconnect = _taskCompletionSourceForDisconnect;
                                break;
                            case SessionState.Disconnected:
                                return true;
                            default:
                                // Every other state, ReadyToConnect included, may move to
                                // Disconnecting.
                                TransitionSessionState(SessionState.Disconnecting);
                                break;
                        }

                        // NOTE:  You must not yield (or await or Task.Delay or Task.Wait or etc..) in side a lock
                        // For that reason array created here
                        tasksToAwait = _readWriteTasks.ToArray();
                    }
                }
                finally
                {
                    if (enteredSessionConnectLock)
                    {
                        Monitor.Exit(_sessionConnectLock);
                    }
                }

                // Only the first caller runs the teardown below; later callers return the first
                // caller's result.
                if (taskCompletionSourceForDisconnect != null)
                {
                    if (synchronousDisconnectWithoutUsingAwait)
                    {
                        return taskCompletionSourceForDisconnect.Task.GetAwaiter().GetResult();
                    }
                    return await taskCompletionSourceForDisconnect.Task;
                }

                // Sent after both locks are released.
                FireStatusChangedEvent(SessionState.Disconnecting);
                try
                {
                    _clientConnection?.Disconnect();
                }
                catch (Exception unexpectedDisconnectException)
                {
                    // Disconnect errors are logged so that teardown still reaches the final state.
                    ProxyLogger.Instance.Error(GetType(), unexpectedDisconnectException, "Client Connection Disconnect error");
                }

                ProxyLogger.Instance.Debug(GetType(), $"About to call Task.WaitAll with {tasksToAwait.Length} tasks");

                try
                {
                    if (tasksToAwait.Length > 0)
                    {
                        // The 1000 ms limit bounds the wait, and WaitAll returns false on timeout
                        // without throwing. When a read or write task is the caller, it is itself
                        // in the array and cannot finish meanwhile, so the wait runs to the limit.
                        Task.WaitAll(tasksToAwait, 1000);
                    }
                }
                catch (AggregateException taskExceptions)
                {
                    // Faulted tasks surface as one AggregateException; cancellations are logged as
                    // info and anything else as an error.
                    AggregateException exFlat = taskExceptions.Flatten();
                    if (exFlat.InnerExceptions.OfType<TaskCanceledException>().Any())
                        ProxyLogger.Instance.Info(GetType(), "Stop service caught task cancelled exception.");
                    else
                        ProxyLogger.Instance.Error(GetType(), exFlat, "Disconnect error");
                }
                catch (Exception unexpectedExceptions)
                {
                    ProxyLogger.Instance.Error(GetType(), unexpectedExceptions, "Task WaitAll Disconnect error");
                }
                finally
                {
                    // Runs whether or not the wait succeeded. The state is Disconnecting here and
                    // nothing can move it elsewhere, so the session ends Disconnected and every
                    // waiter is released.
                    _readWriteTasks.Clear();

                    lock (_sessionStateLock)
                    {
                        TransitionSessionState(SessionState.Disconnected);
                    }

                    // TrySetResult leaves an earlier true from a completed setup in place;
                    // otherwise pending StartOrWait callers receive false.
                    var connectSuccess = _taskCompletionSourceForConnect.TrySetResult(false);
                    var disconnectSuccess = _taskCompletionSourceForDisconnect.TrySetResult(true);

                    FireStatusChangedEvent(SessionState.Disconnected);
                }
            }
            finally
            {
                ProxyLogger.Instance.Debug(GetType(), $"Exiting {nameof(DisconnectAsync)}() [{name}]");
            }

            return true;
        }

        /// <summary>
        /// Sends the manager's part-definition requests as a private request. An empty array means
        /// there was no matching reply within 10 seconds, the session was not in a usable state, or
        /// the request failed.
        /// </summary>
        public async Task<PropertyGetResponse[]> RequestPartInformation()
        {
            var result = await StartPrivatePiclRequestTask(_packetManager.GetPartDefinitionPropertyRequests());
            return result.Item2.ToArray();
        }

        /// <summary>
        /// The task is not awaited, so its result and any logged error stay inside it.
        /// </summary>
        public void RequestAllJobsGroup()
        {
            StartPrivatePiclRequestTask(_packetManager.GetAllJobsGroupRequests());
        }

        /// <summary>
        /// The path is stored in the shared field before the command is built, because the manager
        /// may rewrite it through the ref and the read loop saves the file at that path.
        /// </summary>
        public async Task<FileUploadResponseStructure[]> UploadAnalyticsFile(string filePath, string analyticsFileName)
        {
            _uploadFilePath = filePath;
            var result = await StartFileUploadAnalyticsRequestTask(_packetManager.GetUploadAnalyticsFileCommand(ref _uploadFilePath, analyticsFileName));
            return result.Item2.ToArray();
        }
        /// <summary>
        /// Waits for the delete to finish or time out. The delete body never fills its list, so the
        /// array returned is empty in both cases.
        /// </summary>
        public async Task<FileDeleteResponseStructure[]> DeleteAnalyticsFile(string analyticsFileName)
        {
            var result = await StartFileDeleteAnalyticsRequestTask(_packetManager.GetDeleteAnalyticsFileCommand(analyticsFileName));
            return result.Item2.ToArray();
        }

        /// <summary>
        /// Returns false without sending unless the session is FullyConnected. The state is checked
        /// under the state lock, which is released before the link lock is taken.
        /// </summary>
        public bool SendPrintData(byte[] printData, bool waitForResponse = false, bool readResult = false)
        {
            lock (_sessionStateLock)
            {
                if (_currentSessionState != SessionState.FullyConnected)
                {
                    ProxyLogger.Instance.Info(typeof(ServiceSession), "Unable to send print data - The Service Session is not fully connected");
                    return false;
                }
            }
            // Holding the link lock keeps BMP polling and DisconnectAsync off the link during the
            // lock packet, the data and the optional wait.
            lock (_sessionConnectLock)
            {
                try
                {
                    // When the manager supplies a lock packet, it is written first and its reply
                    // is read and discarded before the data goes out.
                    var lockPacket = _packetManager.GetLockPacket();
                    if (lockPacket != null)
                    {
                        if (_packetManager.RequiresConnectBeforeWrite)
                        {
                            _clientConnection.Connect(_bluetoothProtocolHelper.GetNextSessionId(), false);
                        }
                        _clientConnection.Write(lockPacket);
                        _clientConnection.Read(_packetManager is BmpPacketManager);
                    }

                    var result = _clientConnection.SendPrintData(printData, readResult);

                    // The private request with null properties waits up to 10 seconds while the
                    // link lock is held. Its first tuple value is true only if a matching reply
                    // arrived in time, so the result is true only when both the send and the wait
                    // succeeded.
                    if (waitForResponse)
                    {
                        var privatePiclRequestResult = StartPrivatePiclRequestTask(null).GetAwaiter().GetResult();
                        var timedOut = privatePiclRequestResult.Item1;
                        return result && timedOut;
                    }

                    return result;
                }
                finally
                {

                }
            }
        }

        /// <summary>
        /// Runs the request body on the thread pool; any exception from it is logged and becomes a
        /// false result with an empty list, so callers never see it thrown.
        /// </summary>
        private Task<Tuple<bool, List<PropertyGetResponse>>> StartPrivatePiclRequestTask(IEnumerable<PropertyGetRequest> propertyGetRequests)
        {
            return Task.Run(() =>
            {
                try
                {
                    return TaskBodyForMakingPrivatePiclRequest(propertyGetRequests);
                }
                catch (Exception unexpectedPiclRequestError)
                {
                    ProxyLogger.Instance.Error(GetType(), unexpectedPiclRequestError, "PiclRequestTask error");
                }

                return new Tuple<bool, List<PropertyGetResponse>>(false, new List<PropertyGetResponse>());
            });
        }

        /// <summary>
        /// Returns (true, responses) when the manager delivers a property list containing the
        /// generated request property within 10 seconds, and (false, empty) otherwise. Requests are
        /// accepted only in Connected, FullyConnected and PrinterNotResponding.
        /// </summary>
        private Tuple<bool, List<PropertyGetResponse>> TaskBodyForMakingPrivatePiclRequest(IEnumerable<PropertyGetRequest> propertyGetRequests)
        {
            List<PropertyGetResponse> responses = new List<PropertyGetResponse>(0);
            // Taken before the state lock, as in the other request bodies, so only one request
            // waits at a time.
            lock (_privatePiclRequestLock)
            {
                lock (_sessionStateLock)
                {
                    var sessionState = _currentSessionState;
                    switch (sessionState)
                    {
                        case SessionState.Connected:
                        case SessionState.FullyConnected:
                        case SessionState.PrinterNotResponding:
                            break;
                        default:
                            return new Tuple<bool, List<PropertyGetResponse>>(false, responses);
                    }
                }

                // The count starts at zero, so WaitAsync completes only after the callback
                // releases it.
                var semaphore = new SemaphoreSlim(0);
                DetachableCallback<List<PropertyGetResponse>> onPrivatePiclRequestAction = null;
                try
                {
                    _packetManager.GeneratePrivatePropertyRequest(propertyGetRequests, out byte[] privatePiclRequestPacket, out var privatePiclRequestProperty);
                    // The callback scans each delivered list and keeps the first list that
                    // contains this request's own property, so unrelated property updates do not
                    // complete the wait.
                    onPrivatePiclRequestAction = new DetachableCallback<List<PropertyGetResponse>>((propertyGetResponses) =>
                    {
                        foreach (var p in propertyGetResponses)
                        {
                            if (p.EqualTo(privatePiclRequestProperty))
                            {
                                responses = propertyGetResponses;
                                semaphore.Release();
                                break;
                            }
                        }
                    });

                    // Only the PICL manager exposes this hook; with a BMP manager nothing releases
                    // the semaphore, and the wait ends by timeout or disconnect.
                    if (_packetManager is PiclPacketManager pm)
                    {
                        pm.OnPrivatePiclRequestAction = onPrivatePiclRequestAction;
                    }

                    _packetManager.EnqueuePiclPacket(privatePiclRequestPacket);

                    var waitTime = TimeSpan.FromSeconds(_waitForResponseTimeoutSeconds);
                    // WaitAny index 0 is the reply, 1 the 10-second timeout and 2 the disconnect;
                    // only 0 counts as success. This blocks the pool thread rather than awaiting.
                    var completedIndex = Task.WaitAny(
                        semaphore.WaitAsync(),
                        Task.Delay(waitTime),
                        _taskCompletionSourceForDisconnect.Task);

                    var success = (completedIndex == 0);
                    if (success)
                    {
                        return new Tuple<bool, List<PropertyGetResponse>>(true, responses);
                    }

                    return new Tuple<bool, List<PropertyGetResponse>>(false, new List<PropertyGetResponse>());
                }
                finally
                {
                    // The hook is cleared, so later replies are no longer matched against this
                    // finished request.
                    onPrivatePiclRequestAction?.Detach();
                    if (_packetManager is PiclPacketManager pm)
                    {
                        pm.OnPrivatePiclRequestAction = null;
                    }

                    semaphore.Dispose();
                }
            }
        }

        /// <summary>
        /// Same wrapper pattern as StartPrivatePiclRequestTask, for an upload command.
        /// </summary>
        private Task<Tuple<bool, List<FileUploadResponseStructure>>> StartFileUploadAnalyticsRequestTask(byte[] fileUploadRequest)
        {
            return Task.Run(() =>
            {
                try
                {
                    return TaskBodyForMakingFileUploadAnalyticsPiclRequest(fileUploadRequest);
                }
                catch (Exception unexpectedPiclRequestError)
                {
                    ProxyLogger.Instance.Error(GetType(), unexpectedPiclRequestError, "PiclRequestTask error");
                }

                return new Tuple<bool, List<FileUploadResponseStructure>>(false, new List<FileUploadResponseStructure>());
            });
        }

        private Task<Tuple<bool, List<FileDeleteResponseStructure>>> StartFileDeleteAnalyticsRequestTask(byte[] fileDeleteRequest)
        {
            return Task.Run(() =>
            {
                try
                {
                    return TaskBodyForMakingFileDeleteAnalyticsPiclRequest(fileDeleteRequest);
                }
                catch (Exception unexpectedPiclRequestError)
                {
                    ProxyLogger.Instance.Error(GetType(), unexpectedPiclRequestError, "PiclRequestTask error");
                }

                return new Tuple<bool, List<FileDeleteResponseStructure>>(false, new List<FileDeleteResponseStructure>());
            });
        }

        private Task<Tuple<bool, List<DirectoryBrowseResponseStructure>>> StartDirectoryBrowseRequestTask(byte[] directoryBrowseRequest)
        {
            return Task.Run(() =>
            {
                try
                {
                    return TaskBodyForMakingDirectoryBrowsePiclRequest(directoryBrowseRequest);
                }
                catch (Exception unexpectedPiclRequestError)
                {
                    ProxyLogger.Instance.Error(GetType(), unexpectedPiclRequestError, "PiclRequestTask error");
                }

                return new Tuple<bool, List<DirectoryBrowseResponseStructure>>(false, new List<DirectoryBrowseResponseStructure>());
            });
        }

        /// <summary>
        /// A null command fails at once. Success means the read loop received the whole announced
        /// file and released _uploadSemaphore within 10 seconds; responses is never filled, so only
        /// the flag carries the outcome.
        /// </summary>
        private Tuple<bool, List<FileUploadResponseStructure>> TaskBodyForMakingFileUploadAnalyticsPiclRequest(byte[] fileUploadRequest)
        {
            List<FileUploadResponseStructure> responses = new List<FileUploadResponseStructure>(0);

            if (fileUploadRequest == null)
            {
                return new Tuple<bool, List<FileUploadResponseStructure>>(false, responses);
            }
            lock (_privatePiclRequestLock)
            {
                lock (_sessionStateLock)
                {
                    var sessionState = _currentSessionState;
                    switch (sessionState)
                    {
                        case SessionState.Connected:
                        case SessionState.FullyConnected:
                        case SessionState.PrinterNotResponding:
                            break;
                        default:
                            return new Tuple<bool, List<FileUploadResponseStructure>>(false, responses);
                    }
                }

                // Kept in a field because the read loop, not this method, releases it once the
                // last upload byte is written.
                _uploadSemaphore = new SemaphoreSlim(0);
                try
                {
                    _packetManager.EnqueuePiclPacket(fileUploadRequest);

                    var waitTime = TimeSpan.FromSeconds(_waitForResponseTimeoutSeconds);

                    var completedIndex = Task.WaitAny(
                        _uploadSemaphore.WaitAsync(),
                        Task.Delay(waitTime),
                        _taskCompletionSourceForDisconnect.Task);

                    var success = (completedIndex == 0);
                    if (success)
                    {
                        return new Tuple<bool, List<FileUploadResponseStructure>>(true, responses);
                    }

                    return new Tuple<bool, List<FileUploadResponseStructure>>(false, new List<FileUploadResponseStructure>());
                }
                finally
                {
                    // After disposal, a late release from the read loop throws
                    // ObjectDisposedException, which that loop catches.
                    _uploadSemaphore.Dispose();
                }
            }
        }

        /// <summary>
        /// Follows the upload body, but the semaphore goes to the PICL manager as
        /// OnRequestDoneSemaphore. With a BMP manager, only the timeout or a disconnect ends the
        /// wait.
        /// </summary>
        private Tuple<bool, List<FileDeleteResponseStructure>> TaskBodyForMakingFileDeleteAnalyticsPiclRequest(byte[] fileDeleteRequest)
        {
            List<FileDeleteResponseStructure> responses = new List<FileDeleteResponseStructure>(0);

            if (fileDeleteRequest == null)
            {
                return new Tuple<bool, List<FileDeleteResponseStructure>>(false, responses);
            }
            lock (_privatePiclRequestLock)
            {
                lock (_sessionStateLock)
                {
                    var sessionState = _currentSessionState;
                    switch (sessionState)
                    {
                        case SessionState.Connected:
                        case SessionState.FullyConnected:
                        case SessionState.PrinterNotResponding:
                            break;
                        default:
                            return new Tuple<bool, List<FileDeleteResponseStructure>>(false, responses);
                    }
                }

                SemaphoreSlim onRequestDone = new SemaphoreSlim(0);
                try
                {
                    if (_packetManager is PiclPacketManager pm)
                    {
                        pm.OnRequestDoneSemaphore = onRequestDone;
                    }
                    _packetManager.EnqueuePiclPacket(fileDeleteRequest);

                    var waitTime = TimeSpan.FromSeconds(_waitForResponseTimeoutSeconds);

                    var completedIndex = Task.WaitAny(
                        onRequestDone.WaitAsync(),
                        Task.Delay(waitTime),
                        _taskCompletionSourceForDisconnect.Task);

                    var success = (completedIndex == 0);
                    if (success)
                    {
                        return new Tuple<bool, List<FileDeleteResponseStructure>>(true, responses);
                    }

                    return new Tuple<bool, List<FileDeleteResponseStructure>>(false, new List<FileDeleteResponseStructure>());
                }
                finally
                {
                    onRequestDone.Dispose();
                }
            }
        }

        /// <summary>
        /// Applies the same state check and three-way wait as the other request bodies to a
        /// directory browse command.
        /// </summary>
        private Tuple<bool, List<DirectoryBrowseResponseStructure>> TaskBodyForMakingDirectoryBrowsePiclRequest(byte[] directoryBrowseRequest)
        {
            List<DirectoryBrowseResponseStructure> responses = new List<DirectoryBrowseResponseStructure>(0);

            lock (_privatePiclRequestLock)
            {
                lock (_sessionStateLock)
                {
                    var sessionState = _currentSessionState;
                    switch (sessionState)
                    {
                        case SessionState.Connected:
                        case SessionState.FullyConnected:
                        case SessionState.PrinterNotResponding:
                            break;
                        default:
                            return new Tuple<bool, List<DirectoryBrowseResponseStructure>>(false, responses);
                    }
                }

                SemaphoreSlim semaphore = new SemaphoreSlim(0);
                try
                {
                    _packetManager.EnqueuePiclPacket(directoryBrowseRequest);

                    var waitTime = TimeSpan.FromSeconds(_waitForResponseTimeoutSeconds);

                    var completedIndex = Task.WaitAny(
                        semaphore.WaitAsync(),
                        Task.Delay(waitTime),
                        _taskCompletionSourceForDisconnect.Task);

                    var success = (completedIndex == 0);
                    if (success)
                    {
                        return new Tuple<bool, List<DirectoryBrowseResponseStructure>>(true, responses);
                    }

                    return new Tuple<bool, List<DirectoryBrowseResponseStructure>>(false, new List<DirectoryBrowseResponseStructure>());
                }
                finally
                {
                    semaphore.Dispose();
                }
            }
        }

        /// <summary>
        /// Lists analytics directories on the raw link during setup, before the read loop exists,
        /// so it writes and reads directly instead of queueing. The first entry whose name contains
        /// Archived is browsed next, and that listing becomes the manager's AnalyticsArchivedFiles.
        /// </summary>
        private void GetAnalyticsArchivedFiles(bool isNewPacketFormat)
        {
            var packet = _packetManager.GetAnalyticsDirectoryBrowsePacket();

            if (packet != null)
            {
                _clientConnection.Write(packet);
                var bootResponse = _clientConnection.Read(_packetManager is BmpPacketManager, isNewPacketFormat);
                _clientConnection.IsFileUploadPacket = false;

                if (bootResponse != null)
                {
                    string archivedFolderPath = null;
                    // The reply is parsed as JSON into a JSONPICLFileObject, whose directory
                    // browse file list names the entries.
                    var response = JsonDataContractBase<JSONPICLFileObject>.DeserializeFromJson(bootResponse, true);
                    foreach (var file in response.DirectoryBrowseResponse.DirectoryFiles)
                    {
                        if (file.Contains("Archived"))
                        {
                            archivedFolderPath = file;
                            break;
                        }
                    }

                    ThrowIfDisconnectingOrDisconnected();

                    if (archivedFolderPath != null)
                    {
                        packet = _packetManager.GetDirectoryBrowseCommand(archivedFolderPath);
                        if (packet != null)
                        {
                            _clientConnection.Write(packet);
                            bootResponse = _clientConnection.Read(_packetManager is BmpPacketManager, isNewPacketFormat);
                            _clientConnection.IsFileUploadPacket = false;
                            if (bootResponse != null)
                            {
                                response = JsonDataContractBase<JSONPICLFileObject>.DeserializeFromJson(bootResponse, true);
                                if (response != null)
                                {
                                    // Replaces the manager's whole list.
                                    _packetManager.AnalyticsArchivedFiles = response.DirectoryBrowseResponse.DirectoryFiles;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The packet is only queued. In PICL sessions the write task sends it; BMP sessions have
        /// no write task.
        /// </summary>
        public void SendSubscriptionRequest(List<Protocol.PICL.PICLProperty> piclProperties)
        {
            var subscribePacket = _packetManager.BuildSubscribeRequests(new Protocol.PICL.PICLProperties(piclProperties.ToArray()));
            _packetManager.EnqueuePiclPacket(subscribePacket);
        }
    }
}
