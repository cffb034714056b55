/*
 * Manages one BLE session with a printer. A dedicated long-running task opens the link, claims
 * session ownership for some drivers and subscribes to PICL property updates. It then loops,
 * running at most one queued printer operation at a time until a user or system disconnect
 * arrives. Public methods such as Print, CutLabel or PrivatePiclRequest only queue an operation
 * under _connectionLock and complete _currentOperationQueued to wake that loop, which performs the
 * writes and resolves the operation's Completed task. Outgoing data is split into MTU-sized chunks
 * with a 3-byte routing header and written through the abstract WriteCharacteristicValue,
 * rewinding to the last flush point when a write fails. Received bytes enter through
 * HandleIncomingPiclPacketData, are parsed into the shared BlePiclState under its lock, and
 * complete two change signals so that both the loop and outside observers see updates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PE.MonitoringEngine;
using PE.Printing;
using PE.PrinterServices;
using LZ4ps;
using CymeNia.Logging;
using CymeNia.Common.Framework;

namespace PE.Ble
{
    /// <summary>
    /// Each instance serves a single session. _connectionTask is never cleared and each result
    /// source below can complete only once, so after a session ends Connect keeps returning the
    /// same finished _connected task. A Disconnect issued before any Connect makes later Connect
    /// calls fail with AlreadyDisconnected.
    /// </summary>
    public abstract class BleDeviceConnection
    {
        /// <summary>
        /// Guards the connection task, the disconnect flag in Connect and Disconnect, and the
        /// current-operation slot, so that queuing an operation and finishing one never interleave.
        /// </summary>
        private object _connectionLock = new object();

        /// <summary>
        /// Published connect outcome. Only the first TrySetResult counts, so whichever runs first
        /// decides what callers see: a connect or ownership failure, Disconnect before connect, the
        /// success path, or the wrapper's Unknown fallback. RunContinuationsAsynchronously keeps
        /// awaiting code from running inline on the thread that completes the source.
        /// </summary>
        private readonly TaskCompletionSource<BleConnectResult> _connected = new TaskCompletionSource<BleConnectResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        /// <summary>
        /// Final session outcome. MainConnectionTask completes it after the loop and its cleanup
        /// have finished; Disconnect completes it directly when no connection task was ever
        /// started.
        /// </summary>
        private readonly TaskCompletionSource<BleDisconnectResult> _disconnected = new TaskCompletionSource<BleDisconnectResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        /// <summary>
        /// Completed by Disconnect and by connect or ownership failures. The main loop watches it
        /// to end the session and takes its result as the disconnect result.
        /// </summary>
        private readonly TaskCompletionSource<BleDisconnectResult> _userDisconnect = new TaskCompletionSource<BleDisconnectResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        /// <summary>
        /// Completed for failures found by the connection itself: subscription failures here, and
        /// anything a subclass reports through SystemDisconnectTaskCompletionSource. The loop
        /// checks it before the user source, so its result wins when both are set.
        /// </summary>
        private readonly TaskCompletionSource<BleDisconnectResult> _systemDisconnect = new TaskCompletionSource<BleDisconnectResult>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// Non-null once Connect has started the session and never reset, so later Connect calls
        /// return the same _connected task.
        /// </summary>
        private Task _connectionTask;
        /// <summary>
        /// Set by Disconnect and by the loop just before it calls OnDisconnect. The implementation
        /// resets it once setup is done, and the cleanup reads it so that OnDisconnect is not
        /// called twice.
        /// </summary>
        private bool _disconnectWasCalled;

        /// <summary>
        /// Tri-state ownership: null when the session-ID write reported no status, true when it
        /// reported 0 or the driver needs no claim, false for any other status.
        /// </summary>
        private bool? _haveOwnership = null;

        /// <summary>
        /// The single operation in flight, or null. StartAsyncPrinterOperation sets it, and the
        /// loop clears it once the operation is done.
        /// </summary>
        private ApolloOperation _currentOperation = null;
        /// <summary>
        /// True only between a successful setup and the start of cleanup; operations requested
        /// outside that window are answered with NotReady.
        /// </summary>
        private volatile bool _operationQueueReady = false;
        /// <summary>
        /// Completed when an operation is queued. The loop waits on it and replaces it with a fresh
        /// source after each finished operation. It stays completed while a multi-step operation is
        /// still running, so the loop returns to that operation at once.
        /// </summary>
        private TaskCompletionSource<bool> _currentOperationQueued = new TaskCompletionSource<bool>();
        private PiclBmpService _piclBmpService;
        /// <summary>
        /// Change signal for outside observers. GetBlePiclStateAndRearm replaces it, and
        /// HandleIncomingPiclPacket completes it.
        /// </summary>
        private TaskCompletionSource<bool> _piclChangedExternalManualResetEvent = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        /// <summary>
        /// Change signal for the connection loop. It is replaced before each wait on a printer
        /// reply and completed by both incoming-packet handlers.
        /// </summary>
        private TaskCompletionSource<bool> _piclChangedInternalManualResetEvent = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// Reassembles notification bytes into PICL packets. Its HeaderType also switches between
        /// normal parsing and raw upload mode.
        /// </summary>
        private PiclDataProcessor _piclDataProcessor = new PiclDataProcessor();
        /// <summary>
        /// Latest known printer property values. The lock on this object also serializes all
        /// incoming-packet handling.
        /// </summary>
        private BlePiclState _bleBidi = new BlePiclState();
        /// <summary>
        /// Subscribe request built from the printer's boot reply. It stays null until that reply is
        /// parsed, and while it is null the next full packet is treated as the boot reply. For BMP
        /// printers it is also resent as the keepalive.
        /// </summary>
        private byte[] _fullPiclsubscribeRequests = null;

        /// <summary>
        /// Bytes of an analytics upload still expected. While this is positive, incoming full
        /// packets are written to _uploadFile instead of being parsed.
        /// </summary>
        private int _uploadSize = 0;
        private BinaryWriter _uploadFile = null;
        /// <summary>
        /// Destination file for uploads. UploadAnalyticsFile sets it, and the service may rewrite
        /// it through ref.
        /// </summary>
        private string _uploadFilePath;

        /// <summary>
        /// When true, the next full packet is stored in _directoryResponse as a directory listing.
        /// </summary>
        private bool _gettingDirectory = false;
        private byte[] _directoryResponse;

        /// <summary>
        /// Creates a new connection object for the given printer
        /// </summary>
        /// <param name="printerInformation">Printer info (Created by discovery objects)</param>
        public BleDeviceConnection(PrinterInformation printerInformation, PiclBmpService piclBmpService)
        {
            // printerInformation must be a BleGenericPrinterInformation: the as-cast yields null
            // for any other type, and Connect, Disconnect and every send path read
            // PrinterInformation.
            PrinterInformation = printerInformation as BleGenericPrinterInformation;
            _piclBmpService = piclBmpService;
        }

        /// <summary>
        /// Starts the session on the first call and returns the shared _connected task on later
        /// calls. The task is created LongRunning because the loop blocks in Task.WaitAny for the
        /// whole session. If Disconnect came first, it returns a failed AlreadyDisconnected result
        /// without starting anything.
        /// </summary>
        public Task<BleConnectResult> Connect()
        {
            var deviceName = PrinterInformation.DebugName;

            lock (_connectionLock)
            {
                if (_connectionTask == null)
                {
                    if (_disconnectWasCalled)
                    {
                        return Task.FromResult(new BleConnectResult(false, BleConnectError.AlreadyDisconnected, false));
                    }
                }
                else
                {
                    return _connected.Task;
                }

                _connectionTask = new Task(MainConnectionTaskForPlatformWrapper, CancellationToken.None, TaskCreationOptions.LongRunning);
                _connectionTask.Start();

                return _connected.Task;
            }
        }

        /// <summary>
        /// Admits one operation at a time under _connectionLock. A rejected request still returns a
        /// T, built by Activator with only the request result, so T needs a public constructor that
        /// takes a single ApolloOperationRequestResult. The factory runs only when the request is
        /// accepted. Completing _currentOperationQueued wakes the connection loop, which picks the
        /// operation up by its type.
        /// </summary>
        private T StartAsyncPrinterOperation<T>(Func<T> createAsyncApolloOperation)
            where T : ApolloOperation
        {
            lock (_connectionLock)
            {
                if (_currentOperation != null)
                {
                    return (T)Activator.CreateInstance(typeof(T), ApolloOperationRequestResult.Busy);
                }

                if (!_operationQueueReady)
                {
                    // This is an error
                    return (T)Activator.CreateInstance(typeof(T), ApolloOperationRequestResult.NotReady);
                }

                var operation = createAsyncApolloOperation();
                _currentOperation = operation;
                _currentOperationQueued.TrySetResult(true);

                return operation;
            }
        }

        /// <summary>
        /// The loop performs this by writing the empty GUID to the session-ID characteristic with a
        /// 5-second wait, which also updates _haveOwnership from the write status.
        /// </summary>
        public ClearApolloSessionIdentifierOperation ClearSessionIdentifier()
        {
            return StartAsyncPrinterOperation(() =>
            {
                return new ClearApolloSessionIdentifierOperation(ApolloOperationRequestResult.Accepted);
            });
        }

        /// <summary>
        /// The loop calls getNextPrintJob repeatedly. Each tuple holds the job ID, the job bytes
        /// and the options, and returning an empty byte array ends the operation as successful.
        /// </summary>
        public PrintJobOperation Print(Func<Tuple<string, byte[], PrintOptions>> getNextPrintJob)
        {
            return StartAsyncPrinterOperation(
                () => new PrintJobOperation(ApolloOperationRequestResult.Accepted, getNextPrintJob));
        }

        /// <summary>
        /// Issue the command to set the Printer Shut Down Timeout. A value of zero indicates that the printer will not shutdown when idle.
        /// </summary>
        /// <param name="timeout">Timeout value in seconds.</param>
        public SetPrinterShutdownTimeoutOperation SetPrinterShutdownTimeout(int timeout)
        {
            // The loop sends the timeout as a quoted decimal string, so 300 becomes "Value":"300"
            // in the set request.
            return StartAsyncPrinterOperation(
                () => new SetPrinterShutdownTimeoutOperation(ApolloOperationRequestResult.Accepted, timeout));
        }

        /// <summary>
        /// Like FeedLabel and ClearDismissableErrors, this carries no data. The loop maps the
        /// operation type to a PICL property set request.
        /// </summary>
        public CutLabelOperation CutLabel()
        {
            return StartAsyncPrinterOperation(
                () => new CutLabelOperation(ApolloOperationRequestResult.Accepted));
        }

        public FeedLabelOperation FeedLabel()
        {
            return StartAsyncPrinterOperation(
                () => new FeedLabelOperation(ApolloOperationRequestResult.Accepted));
        }

        public ClearDismissableErrorsOperation ClearDismissableErrors()
        {
            return StartAsyncPrinterOperation(
                () => new ClearDismissableErrorsOperation(ApolloOperationRequestResult.Accepted));
        }

        /// <summary>
        /// The loop sends each entry on its own pass, in list order, removing entries from the list
        /// as it sends them. A 4-byte entry is treated as a property ID and wrapped into a get
        /// request.
        /// </summary>
        public PrivatePiclRequestOperation PrivatePiclRequest(List<byte[]> propertyGetRequests)
        {
            return StartAsyncPrinterOperation(
                () => new PrivatePiclRequestOperation(ApolloOperationRequestResult.Accepted, propertyGetRequests));
        }
        
        /// <summary>
        /// Returns null without queuing when the service builds no command. _uploadFilePath is
        /// stored first because the service may adjust it through ref, and because the
        /// incoming-packet handlers open that path once the printer starts sending the file.
        /// </summary>
        public PrivatePiclRequestOperation UploadAnalyticsFile(string filePath, string analyticsFileName)
        {
            _uploadFilePath = filePath;


            List<byte[]> propertyGetRequests = new List<byte[]>();
            byte[] uploadAnalyticsCommand = _piclBmpService.GetUploadAnalyticsFileCommand(ref _uploadFilePath,analyticsFileName);

            if (uploadAnalyticsCommand == null)
                return null;
            
            propertyGetRequests.Add(uploadAnalyticsCommand);
            
            return StartAsyncPrinterOperation(
                () => new PrivatePiclRequestOperation(ApolloOperationRequestResult.Accepted, propertyGetRequests));
        }

        /// <summary>
        /// Returns null for a null name or when no command is built; otherwise it queues a
        /// one-entry private request. It is called after a completed .lz4 upload to remove the
        /// printer's copy.
        /// </summary>
        public PrivatePiclRequestOperation DeleteAnalyticsFile(string analyticsFileName)
        {
            if (analyticsFileName == null)
                return null;

            List<byte[]> propertyGetRequests = new List<byte[]>();
            byte[] deleteAnalyticsCommand = _piclBmpService.GetDeleteAnalyticsFileCommand(analyticsFileName);
            
            if (deleteAnalyticsCommand == null)
                return null;
            
            propertyGetRequests.Add(deleteAnalyticsCommand);
            
            return StartAsyncPrinterOperation(
                () => new PrivatePiclRequestOperation(ApolloOperationRequestResult.Accepted, propertyGetRequests));
        }

        /// <summary>
        /// Only the first call completes _userDisconnect; repeated calls still stop the service and
        /// return the current state. With no connection task there is no loop to settle Connected
        /// and Disconnected, so this method settles them itself and returns NoConnection. Otherwise
        /// it returns the task the loop completes after cleanup.
        /// </summary>
        public Task<BleDisconnectResult> Disconnect()
        {
            var deviceName = PrinterInformation.DebugName;
            
            lock (_connectionLock)
            {
                var disconnectWasCalledWhenAlreadyTrue = _disconnectWasCalled;
                _disconnectWasCalled = true;

                if (_piclBmpService != null)
                {
                    _piclBmpService.StopService(true, true);
                }
                if (!disconnectWasCalledWhenAlreadyTrue)
                {
                    TrySetUserDisconnectResult(new BleDisconnectResult(true, DisconnectReason.UserDisconnect));
                }

                if (_connectionTask == null)
                {
                    // No connection, no need for disconnect
                    if (!disconnectWasCalledWhenAlreadyTrue)
                    {
                        _connected.TrySetResult(new BleConnectResult(true, BleConnectError.DisconnectBeforeConnect));
                        _disconnected.TrySetResult(new BleDisconnectResult(true, DisconnectReason.NoConnection));
                    }

                    return Task.FromResult(new BleDisconnectResult(true, DisconnectReason.NoConnection));
                }

                return _disconnected.Task;
            }
        }

        /// <summary>
        /// Connected and Disconnected let observers await the outcomes without starting or stopping
        /// anything; each completes once per instance.
        /// </summary>
        public Task<BleConnectResult> Connected
        {
            get { return _connected.Task; }
        }

        public Task<BleDisconnectResult> Disconnected
        {
            get
            {
                return _disconnected.Task;
            }
        }

        public BleGenericPrinterInformation PrinterInformation { get; }
        /// <summary>
        /// Replaces the outside change signal and returns a copy of the state in one locked step,
        /// so any change after the snapshot completes the new BlePiclStateChangedEvent task. Read
        /// BlePiclStateChangedEvent after this call to wait for the next change.
        /// </summary>
        public BlePiclState GetBlePiclStateAndRearm()
        {
            lock (_bleBidi)
            {
                _piclChangedExternalManualResetEvent = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                return _bleBidi.Clone();
            }
        }

        /// <summary>
        /// Returns the current external signal. Its task completes on the first state change after
        /// the last rearm and stays completed until GetBlePiclStateAndRearm replaces it.
        /// </summary>
        public Task<bool> BlePiclStateChangedEvent
        {
            get
            {
                lock (_bleBidi)
                {
                    return _piclChangedExternalManualResetEvent.Task;
                }
            }
        }

        /// <summary>
        /// Subtracted from MTU together with the 3-byte routing header to size each write's
        /// payload; for example, an MTU of 185 gives 177 payload bytes per chunk.
        /// </summary>
        protected const int _attMtuOverhead = 5;
        protected uint MTU { get; set; }
        
        /// <summary>
        /// Runs on the LongRunning task started by Connect. If no connect result has been set by
        /// the time MainConnectionTaskForPlatform returns or throws, the finally reports Unknown
        /// failure; otherwise the earlier result stands.
        /// </summary>
        protected void MainConnectionTaskForPlatformWrapper()
        {
            var deviceName = PrinterInformation.DebugName;

            try
            {
                MainConnectionTaskForPlatform();
            }
            finally
            {
                TrySetConnectResult(new BleConnectResult(false, BleConnectError.Unknown));
            }
        }
        
        protected abstract void MainConnectionTaskForPlatform();
        /// <summary>
        /// Returns null when the link is up, or the error to publish as the connect result.
        /// </summary>
        protected abstract BleConnectError? MakeBleConnection();
        protected abstract void OnDisconnect();
        protected abstract void OnClose();
        /// <summary>
        /// Consulted only on a system disconnect, and only for the three drivers that claim
        /// ownership.
        /// </summary>
        protected abstract bool WasOwnershipTakenAway();
        /// <summary>
        /// Writes one value and returns (ok, platform status code, completed). The wait callback
        /// receives the write's task and returns false on timeout; both callers here wait a fixed
        /// time and end early on a user or system disconnect.
        /// </summary>
        protected abstract Tuple<bool, int, bool> WriteCharacteristicValue(string attributeUUID, byte[] data, bool writeWithResponse, Func<Task, bool> wait);
        
        /// <summary>
        /// Runs the session and then publishes a disconnect result. If an exception escapes the
        /// implementation after its finally cleanup, disconnectResult stays null and callers see
        /// false with Unknown. Being async void, it returns to its caller at the first incomplete
        /// await.
        /// </summary>
        protected async void MainConnectionTask(string deviceName)
        {
            BleDisconnectResult disconnectResult = null;
            try
            {
                disconnectResult = await MainConnectionTaskImplementationAsync();
            }
            catch (Exception)
            {
            }

            if (disconnectResult == null)
                disconnectResult = new BleDisconnectResult(false, DisconnectReason.Unknown);
            TrySetDisconnectResult(disconnectResult);
        }

        /// <summary>
        /// These UUID strings are passed as characteristicGuid: the session-ID one for ownership
        /// writes, the print-job one for raw job data, and the PICL-request one for all commands
        /// and subscriptions.
        /// </summary>
        public const string APOLLO_SERVICE_UUID = "0000fd1c-0000-1000-8000-00805f9b34fb";
        public const string APOLLO_SERVICE_SESSION_ID_CHARACTERISTIC_UUID = "fc0018d8-cf12-46be-87b1-cce29b1e6c34";
        public const string APOLLO_SERVICE_PRINT_JOB_CHARACTERISTIC_UUID = "7d9d9a4d-b530-4d13-8d61-e0ff445add19";
        public const string APOLLO_SERVICE_PICL_REQUEST_CHARACTERISTIC_UUID = "a61ae408-3273-420c-a9db-0669f4f23b69";
        public const string APOLLO_SERVICE_PICL_RESPONSE_CHARACTERISTIC_UUID = "786af345-1b68-c594-c643-e2867da117e3";
        public const string APOLLO_SERVICE_PICL_RESPONSE_CONFIG_DESCRIPTOR_UUID = "00002902-0000-1000-8000-00805f9b34fb";

        /// <summary>
        /// Sequence: connect, claim ownership where the driver needs it, subscribe and wait for the
        /// first property update, publish success, then serve operations until a disconnect.
        /// Failures before the loop complete _userDisconnect or _systemDisconnect instead of
        /// returning. The loop then runs once, calls OnDisconnect and yields that failure as the
        /// result, and the finally closes the link.
        /// </summary>
        private async Task<BleDisconnectResult> MainConnectionTaskImplementationAsync()
        {
            string deviceName = PrinterInformation.DebugName;
            BleDisconnectResult disconnectResult = null;
            
                try
                {
                    var connectError = MakeBleConnection();
                bool ok = !connectError.HasValue;

                    if (ok)
                    {
                        // Built for every driver but written only for the three drivers below; the
                        // others are treated as owned.
                        var sessionOwnershipGuidAsBytes = PrinterInformation.SessionOwnershipGuidAsBytesWithPrinterExtension();

                        if (PrinterInformation.DriverName == "M211" || PrinterInformation.DriverName == "M610" ||
                            PrinterInformation.DriverName == "MM100BT")
                        {
                            // WriteSessionOwnershipGuid also sets _haveOwnership from the write
                            // status, and the check below reads it.
                            ok = WriteSessionOwnershipGuid(sessionOwnershipGuidAsBytes, 5000);
                        }
                        else
                        {
                            _haveOwnership = true;
                            ok = true;
                        }
                        // With _haveOwnership null or false, the session is ended as a user
                        // disconnect carrying the read or claim reason, and _connected receives
                        // DontHaveOwnership. The success result published after setup is then
                        // ignored, because the first result wins.
                        if (!_haveOwnership.HasValue || _haveOwnership.Value == false)
                        {
                            TrySetUserDisconnectResult(
                                new BleDisconnectResult(false,
                                    !_haveOwnership.HasValue
                                        ? DisconnectReason.CouldNotReadSessionOwnership
                                        : DisconnectReason.CouldNotClaimSessionOwnership));
                            _connected.TrySetResult(new BleConnectResult(false, BleConnectError.DontHaveOwnership,
                                _haveOwnership));
                        }

                    }
                    else
                    {
                        // The reason is set before the failure is published, so a caller that disconnects
                        // on it finds the session already ended as a ConnectionError.
                        TrySetUserDisconnectResult(new BleDisconnectResult(false, DisconnectReason.ConnectionError));
                        _connected.TrySetResult(new BleConnectResult(false, connectError.Value));
                    }

                    // Subscribe to the desired property changes
                    if (ok)
                    {
                    // PICL-enabled and BMP printers go through the service-driven boot and
                    // subscribe handshake. Other printers get a fixed JSON subscription, with a
                    // separate ID list for M511.
                    if (PrinterInformation.IsPiclEnabled || PrinterInformation.IsBmpProtocol)
                    {
                        ok = await SetupPrinterAsync();
                    }
                    else
                    {
                        if ((PrinterInformation.DriverName == "M511"))
                        {
                            ok = SubscribeToTheDesiredPiclPropertiesM511();
                        }
                        else
                        {
                            ok = SubscribeToTheDesiredPiclProperties();
                        }
                    }

                    if (!ok)
                        {
                            TrySetSystemDisconnectResult(new BleDisconnectResult(false,
                                DisconnectReason.CouldNotSubscribeToPiclProperties));
                        }
                        else
                        {
                            // Opens the queue before the first update arrives, so an operation
                            // requested now is accepted and waits for the loop.
                            _operationQueueReady = true;

                            lock (_bleBidi)
                            {
                                // Rearmed after the subscription was sent, so the 5-second wait
                                // below needs a property update that is handled after this point.
                                _piclChangedInternalManualResetEvent =
                                    new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                            }

                            var index = Task.WaitAny(
                                new[]
                                {
                                    _piclChangedInternalManualResetEvent.Task
                                }, 5000);

                            // WaitAny returns -1 on timeout. No update within 5 seconds is treated
                            // as a failed subscription and ends the session through the system
                            // source.
                            if (index != 0)
                            {
                                TrySetSystemDisconnectResult(new BleDisconnectResult(false,
                                    DisconnectReason.CouldNotSubscribeToPiclProperties));
                                ok = false;
                            }
                        }
                    }

                    if (ok)
                    {
                        // ok also covers the update wait, so Connected reports success only after
                        // the printer has sent data.
                        _connected.TrySetResult(new BleConnectResult(true, BleConnectError.Connected, _haveOwnership));
                    }
                    

                    // Reset to false, Disconnect() may have been called before by the user
                    _disconnectWasCalled = false;

                    // Every path, including a failed connect, reaches this loop. An index of 2
                    // runs the queued operation; any other completion is examined through
                    // IsCompleted, with the system source checked before the user source.
                    for (; ; )
                    {
                        var tasks = new Task[]
                        {
                            _userDisconnect.Task, _systemDisconnect.Task, _currentOperationQueued.Task
                        };
                        // After 3 seconds with nothing completed, WaitAny returns -1, which drives
                        // the keepalive below.
                        var index = Task.WaitAny(tasks, 3000);
                        var queuedOperationCompleted = (index == 2);

                        if (index < 0)
                        {
                        //send keepalive command - a repeat of the subscribe request
                        if (PrinterInformation.IsBmpProtocol)
                        {
                            if(_fullPiclsubscribeRequests != null)
                                SendDataToPrinter(APOLLO_SERVICE_PICL_REQUEST_CHARACTERISTIC_UUID,_fullPiclsubscribeRequests);
                        }
                        }
                        else if (queuedOperationCompleted)
                        {
                            bool operationResult = false;
                            var currentOperationDone = true;

                            if (_currentOperation is ClearApolloSessionIdentifierOperation)
                            {
                                var writeSessionOwnershipGuidOk = WriteSessionOwnershipGuid(Guid.Empty.ToByteArray(), 5000);
                                operationResult = writeSessionOwnershipGuidOk;
                            }
                            else if (_currentOperation is PrintJobOperation printJobOperation)
                            {
                                // Jobs are taken from the operation one at a time. Every exit path
                                // sets keepProcessingPrintJobs to false and uses continue, which
                                // in a do-while jumps to the loop test and so ends the loop.
                                var keepProcessingPrintJobs = true;

                                lock (_bleBidi)
                                {
                                    // Rearmed once before the first job, so an update that arrives
                                    // while the first job is still being written completes the
                                    // wait below.
                                    _piclChangedInternalManualResetEvent =
                                        new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                                }

                                do
                                {
                                    var printJob = printJobOperation.GetNextPrintJob();

                                    PrintJobOperation.PrintJobErrorDetail errorDetail;
                                    // Printer errors already present in the shared state stop the
                                    // operation before anything is sent; the job just fetched is
                                    // not sent.
                                    if (ThereAreShowStoppingPrinterErrors(out errorDetail))
                                    {
                                        ProxyLogger.Instance.Error(typeof(BleDeviceConnection), null, $"Printing Error - {errorDetail}");

                                        printJobOperation.TrySetErrorDetails(errorDetail);
                                        keepProcessingPrintJobs = false;
                                        operationResult = false;
                                        continue;
                                    }
                                    else if (ThePrinterIsBusy())
                                    {
                                        printJobOperation.TrySetErrorDetails(PrintJobOperation.PrintJobErrorDetail.PrinterBusy);
                                        keepProcessingPrintJobs = false;
                                        operationResult = false;
                                        continue;
                                    }

                                    var printJobId = printJob.Item1;
                                    var printJobBytes = printJob.Item2;
                                    var printOptions = printJob.Item3;
                                    // An empty job is the end marker: the operation finishes as
                                    // successful without another write.
                                    if (printJobBytes.Length == 0)
                                    {
                                        operationResult = true;
                                        keepProcessingPrintJobs = false;
                                        continue;
                                    }

                                    // A limit of 0 or less disables the size check. The limit
                                    // value itself is already rejected, so with 65536 a job of
                                    // exactly 65536 bytes fails as PrintJobTooLarge.
                                    if (PrinterInformation.PrinterData.MaxPrinterJobSize > 0 &&
                                        printJobBytes.Length >= PrinterInformation.PrinterData.MaxPrinterJobSize)
                                    {
                                        ProxyLogger.Instance.Error(typeof(BleDeviceConnection), null,
                                            $"Printing Error - Send Print Job too large, User Disconnect = {_userDisconnect.Task.IsCompleted}, System Disconnect = {_systemDisconnect.Task.IsCompleted}");

                                        printJobOperation.TrySetErrorDetails(PrintJobOperation.PrintJobErrorDetail
                                            .PrintJobTooLarge);
                                        operationResult = false;
                                        keepProcessingPrintJobs = false;
                                        continue;
                                    }

                                    byte[] command = null;

                                    // Jobs stored on the printer are wrapped by the service and
                                    // sent over the PICL request characteristic; all other jobs go
                                    // raw to the print-job characteristic. A null result from the
                                    // service falls back to the raw path.
                                    if (printOptions != null && printOptions.StoreToPrinter)
                                    {
                                        command = _piclBmpService.AddStoreOnPrinterHeader(printJobBytes,
                                            printOptions.DocumentName,
                                            printOptions.SubstratePart, printOptions.TotalLabelCount);
                                    }

                                    

                                    bool printerIsBusyError;
                                    bool sendPrintJobResult = false;
                                    if (command != null)
                                    {
                                        sendPrintJobResult = SendDataToPrinter(APOLLO_SERVICE_PICL_REQUEST_CHARACTERISTIC_UUID,
                                            command, command.Length, true, /* checkPrinterIsBusyError */ out printerIsBusyError);
                                     }
                                    else
                                    {
                                        sendPrintJobResult = SendDataToPrinter(APOLLO_SERVICE_PRINT_JOB_CHARACTERISTIC_UUID, printJobBytes,
                                        printJobBytes.Length,
                                        true, /* checkPrinterIsBusyError */ out printerIsBusyError);
                                    }

                                    operationResult = sendPrintJobResult == true;

                                    // printerIsBusyError is set only when the first chunk's write
                                    // completed but failed; any other send failure is reported as
                                    // CouldNotSendPrintJob.
                                    if (!operationResult)
                                    {
                                        if (printerIsBusyError)
                                        {
                                            ProxyLogger.Instance.Error(typeof(BleDeviceConnection), null, "Printing Error - Printer Busy");
                                            printJobOperation.TrySetErrorDetails(PrintJobOperation.PrintJobErrorDetail.PrinterBusy);
                                        }
                                        else
                                        {
                                            ProxyLogger.Instance.Error(typeof(BleDeviceConnection), null,
                                                $"Printing Error - Could Not Send Print Job, User Disconnect = {_userDisconnect.Task.IsCompleted}, System Disconnect = {_systemDisconnect.Task.IsCompleted}");

                                            printJobOperation.TrySetErrorDetails(PrintJobOperation.PrintJobErrorDetail.CouldNotSendPrintJob);
                                        }

                                        keepProcessingPrintJobs = false;
                                        continue;
                                    }

                                    // Only printers on the fixed JSON subscription (not
                                    // PICL-enabled, not BMP, not M511) are waited on for a per-job
                                    // status. The others move to the next job once the data is
                                    // written.
                                    if (!PrinterInformation.IsPiclEnabled && !PrinterInformation.IsBmpProtocol &&
                                        PrinterInformation.DriverName != "M511")
                                    {
                                        // The timeout task is created once per job, so 30 seconds
                                        // bounds the whole wait for a matching status rather than
                                        // each individual update.
                                        var delayMilleseconds = 30000;

                                        var piclUpdateTimeoutTask = Task.Delay(delayMilleseconds);
                                        var waitForPiclUpdateTasks = new[]
                                        {
                                            (Task) null, _userDisconnect.Task, _systemDisconnect.Task,
                                            piclUpdateTimeoutTask
                                        };
                                        for (; ; )
                                        {
                                            // Refreshed on each pass because the locked block
                                            // below replaces the source after every update. Any
                                            // result other than 0 aborts the job: a disconnect,
                                            // the overall timeout task, or -1 from the 30-second
                                            // WaitAny timeout.
                                            waitForPiclUpdateTasks[0] = _piclChangedInternalManualResetEvent.Task;
                                            var waitForPiclUpdateTaskIndex = Task.WaitAny(waitForPiclUpdateTasks, delayMilleseconds);
                                            if (waitForPiclUpdateTaskIndex != 0)
                                            {
                                                ProxyLogger.Instance.Error(typeof(BleDeviceConnection), null, "Printing Error - Print Job Aborted");

                                                printJobOperation.TrySetErrorDetails(PrintJobOperation.PrintJobErrorDetail.PrintJobAborted);
                                                keepProcessingPrintJobs = false;
                                                operationResult = false;
                                                break;
                                            }

                                            lock (_bleBidi)
                                            {
                                                _piclChangedInternalManualResetEvent =
                                                    new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

                                                // The status property is read as "id:status", and
                                                // Split keeps only the first two parts. Empty or
                                                // colon-less values and statuses for other job IDs
                                                // are skipped to wait for the next update. For job
                                                // J7, "J7:Successful" ends the wait; "J7" with any
                                                // other status word fails the job.
                                                if (_bleBidi.TryGetValue(BlePiclState.PropertyKey.PrintJobIdAndStatus, out BlePiclState.StringPiclValue printJobIdAndStatus))
                                                {
                                                    if (string.IsNullOrEmpty(printJobIdAndStatus.Value))
                                                    {
                                                        continue;
                                                    }

                                                    var printJobIdAndStatusParts = printJobIdAndStatus.Value.Split(':');
                                                    if (printJobIdAndStatusParts.Length < 2)
                                                    {
                                                        continue;
                                                    }

                                                    var unpackedPrintJobId = printJobIdAndStatusParts[0];
                                                    var unpackedStatus = printJobIdAndStatusParts[1];

                                                    bool printJobWasSuccessful = false;
                                                    bool printJobFailed = false;

                                                    if (unpackedStatus == "Successful")
                                                    {
                                                        printJobWasSuccessful = true;
                                                    }
                                                    else if (unpackedStatus == "Failed")
                                                    {
                                                        printJobFailed = true;
                                                    }

                                                    if (printJobId == unpackedPrintJobId)
                                                    {
                                                        if (printJobWasSuccessful)
                                                        {
                                                            break;
                                                        }

                                                        ProxyLogger.Instance.Error(typeof(BleDeviceConnection), null, "Printing Error - Print Job Failed");

                                                        // The failure is reported with the most specific
                                                        // printer error present, or PrintJobFailed when
                                                        // there is none.
                                                        if (ThereAreShowStoppingPrinterErrors(out errorDetail))
                                                        {
                                                            printJobOperation.TrySetErrorDetails(errorDetail);
                                                        }
                                                        else
                                                        {
                                                            printJobOperation.TrySetErrorDetails(
                                                                PrintJobOperation.PrintJobErrorDetail.PrintJobFailed);
                                                        }

                                                        keepProcessingPrintJobs = false;
                                                        operationResult = false;
                                                        break;
                                                    }

                                                    // A Failed status for the ID Unknown fails the
                                                    // current job too, because it can't be matched to
                                                    // any job.
                                                    if ((unpackedPrintJobId == "Unknown") && printJobFailed)
                                                    {
                                                        ProxyLogger.Instance.Error(typeof(BleDeviceConnection), null, "Printing Error - Print Job Corrupted");

                                                        printJobOperation.TrySetErrorDetails(
                                                            PrintJobOperation.PrintJobErrorDetail.PrintJobFailed);
                                                        keepProcessingPrintJobs = false;
                                                        operationResult = false;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    command = null;

                                } while (keepProcessingPrintJobs);

                                // Any failure is reported as NeedsReprint. The specific cause was
                                // already set through TrySetErrorDetails.
                                printJobOperation.TrySetJobStatus(operationResult
                                    ? PrintJobOperation.PrintJobStatus.PrintedOk
                                    : PrintJobOperation.PrintJobStatus.NeedsReprint);
                            }
                            else if (_currentOperation is CutLabelOperation)
                            {
                                // Each set command below sends one property ID with a quoted value
                                // through SendSetCommand; the result only says whether the write
                                // reached the printer.
                                operationResult = SendSetCommand("0004", "True", /* useQuotes */ true);
                            }
                            else if (_currentOperation is FeedLabelOperation)
                            {
                                operationResult = SendSetCommand("0007","True", /* useQuotes */ true);
                            }
                            else if (_currentOperation is ClearDismissableErrorsOperation)
                            {
                                operationResult = SendSetCommand("0025","False", /* useQuotes */ true);
                            }
                            else if (_currentOperation is SetPrinterShutdownTimeoutOperation)
                            {
                                var setPrinterShutdownTimeoutOperation = _currentOperation as SetPrinterShutdownTimeoutOperation;
                                operationResult = SendSetCommand("0026",setPrinterShutdownTimeoutOperation.Timeout.ToString(), /* useQuotes */ true);
                            }
                            else if (_currentOperation is PrivatePiclRequestOperation privatePiclRequestOperation)
                            {
                                // Sends one queued request per pass and removes it first. An
                                // operation that arrives with an empty list completes at once with
                                // false.
                                if (privatePiclRequestOperation.PropertyGetRequests.Count > 0)
                                {
                                    var request = privatePiclRequestOperation.PropertyGetRequests[0];
                                    privatePiclRequestOperation.PropertyGetRequests.Remove(request);

                                    operationResult = SendGetRequest(request);
                                }

                                // With requests left, the operation stays current and
                                // _currentOperationQueued stays completed, so the next pass sends
                                // the next request immediately. For example, three requests take
                                // three passes, and Completed is set after the third.
                                currentOperationDone = privatePiclRequestOperation.PropertyGetRequests.Count == 0;
                            }

                            if (currentOperationDone)
                            {
                                // Completing and clearing under the lock means a new request sees
                                // either the busy slot or a fresh queue signal, never a half-reset
                                // state.
                                lock (_connectionLock)
                                {
                                    _currentOperation.Completed.TrySetResult(operationResult);
                                    _currentOperation = null;
                                    _currentOperationQueued = new TaskCompletionSource<bool>();
                                }
                            }
                        }
                        else if (_systemDisconnect.Task.IsCompleted)
                        {
                            // Setting the flag keeps the finally from calling OnDisconnect a
                            // second time.
                            _disconnectWasCalled = true;
                            OnDisconnect();
                            disconnectResult = _systemDisconnect.Task.Result;

                            // Ownership loss changes only the reason and keeps the Success value,
                            // and only for the three drivers that claim ownership.
                            if (WasOwnershipTakenAway() && (PrinterInformation.DriverName == "M211" || PrinterInformation.DriverName == "M610" ||
                                PrinterInformation.DriverName == "MM100BT"))
                            {
                                disconnectResult = new BleDisconnectResult(disconnectResult.Success, DisconnectReason.OwnershipTakenAway);
                            }
                                break;
                        }
                        else if (_userDisconnect.Task.IsCompleted)
                        {
                            _disconnectWasCalled = true;
                            OnDisconnect();
                            disconnectResult = _userDisconnect.Task.Result;

                            break;
                        }
                    }
                }
                finally
                {
                    try
                    {
                        if (!_disconnectWasCalled)
                        {
                            OnDisconnect();
                        }
                    }
                    catch
                    {
                        // Expect OnDisconnect() to fail
                    }

                    // Close errors are ignored so that the queue shutdown below still runs.
                    try
                    {
                    OnClose();
                    }
                    catch (Exception)
                    {
                }

                    // Closing the queue and failing any pending operation releases callers
                    // awaiting Completed. An operation that has already completed keeps its
                    // result, because TrySetResult keeps the first one.
                    lock (_connectionLock)
                    {
                        _operationQueueReady = false;
                        if (_currentOperation != null)
                        {
                            _currentOperation.Completed.TrySetResult(false);
                        }
                    }

                    if (disconnectResult == null)
                        disconnectResult = new BleDisconnectResult(true, DisconnectReason.Unknown);
                }
            



            return disconnectResult;
        }

        /// <summary>
        /// These helpers are shared with subclasses. Each keeps the first result given to its
        /// source and ignores later ones.
        /// </summary>
        protected void TrySetConnectResult(BleConnectResult bleConnectResult)
        {
            _connected.TrySetResult(bleConnectResult);
        }

        protected void TrySetDisconnectResult(BleDisconnectResult bleDisconnectResult)
        {
            _disconnected.TrySetResult(bleDisconnectResult);
        }

        protected void TrySetSystemDisconnectResult(BleDisconnectResult bleDisconnectResult)
        {
            _systemDisconnect.TrySetResult(bleDisconnectResult);
        }

        protected void TrySetUserDisconnectResult(BleDisconnectResult bleDisconnectResult)
        {
            _userDisconnect.TrySetResult(bleDisconnectResult);
        }

        /// <summary>
        /// Waits for bleRequest and ends early on a user or system disconnect. It returns IsOk only
        /// when the request finished first, otherwise false. A request that finishes with IsOk
        /// false is checked again: extraAttempts is timeout / 3000, so 3000 allows one recheck and
        /// 30000 allows ten, each wait lasting up to timeout ms.
        /// </summary>
        protected bool WaitForRequestToComplete(BleRequest bleRequest, int timeout = 3000)
        {
            var extraAttempts = timeout / 3000;
            int taskIndex;

            do
            {
                var tasks = new Task[] { bleRequest.Completed, _userDisconnect.Task, _systemDisconnect.Task };
                taskIndex = Task.WaitAny(tasks, timeout);
                Task.Delay(3000);
            }while ((extraAttempts-- > 0) && taskIndex == 0 && (!bleRequest.IsOk));

            if (taskIndex == 0)
            {
                return bleRequest.IsOk;
            }
            return false;
        }

        /// <summary>
        /// Uses a 30-second timeout for connection-stage requests.
        /// </summary>
        protected bool WaitForConnectRequestToComplete(BleRequest bleRequest)
        {
            return WaitForRequestToComplete(bleRequest, 30000);
        }

        /// <summary>
        /// Checks properties in a fixed priority and reports only the first hit: substrate
        /// remaining out, substrate out, invalid media, cut, low power, leading edge, stall, fatal.
        /// For example, with both CutError and SubstrateOutError true, SubstrateOut is reported.
        /// All values are read under the state lock, so they come from one consistent state.
        /// </summary>
        protected bool ThereAreShowStoppingPrinterErrors(out PrintJobOperation.PrintJobErrorDetail printJobErrorDetail)
        {
            printJobErrorDetail = PrintJobOperation.PrintJobErrorDetail.None;

            lock (_bleBidi)
            {
                var cutError = _bleBidi.IsPropertyTrue(BlePiclState.PropertyKey.CutError);
                var fatalError = _bleBidi.IsPropertyTrue(BlePiclState.PropertyKey.FatalError);
                var lowPowerError = _bleBidi.IsPropertyTrue(BlePiclState.PropertyKey.LowPowerError);
                var mediaIsInvalid = _bleBidi.IsPropertyTrue(BlePiclState.PropertyKey.MediaIsInvalid);
                var substrateRemainingOut = _bleBidi.IsPropertyTrue(BlePiclState.PropertyKey.SubstrateRemainingOut);
                var leadingEdgeError = _bleBidi.IsPropertyTrue(BlePiclState.PropertyKey.LeadingEdgeError);
                var substrateStallError = _bleBidi.IsPropertyTrue(BlePiclState.PropertyKey.SubstrateStallError);
                var substrateOutError = _bleBidi.IsPropertyTrue(BlePiclState.PropertyKey.SubstrateOutError);

                if (substrateRemainingOut)
                {
                    printJobErrorDetail = PrintJobOperation.PrintJobErrorDetail.SubstrateRemainingOut;
                    return true;
                }

                if (substrateOutError)
                {
                    printJobErrorDetail = PrintJobOperation.PrintJobErrorDetail.SubstrateOut;
                    return true;
                }

                if (mediaIsInvalid)
                {
                    printJobErrorDetail = PrintJobOperation.PrintJobErrorDetail.MediaIsInvalid;
                    return true;
                }

                if (cutError)
                {
                    printJobErrorDetail = PrintJobOperation.PrintJobErrorDetail.CutError;
                    return true;
                }

                if (lowPowerError)
                {
                    printJobErrorDetail = PrintJobOperation.PrintJobErrorDetail.LowPowerError;
                    return true;
                }

                if (leadingEdgeError)
                {
                    printJobErrorDetail = PrintJobOperation.PrintJobErrorDetail.LeadingEdge;
                    return true;
                }

                if (substrateStallError)
                {
                    printJobErrorDetail = PrintJobOperation.PrintJobErrorDetail.SubstrateStall;
                    return true;
                }

                if (fatalError)
                {
                    printJobErrorDetail = PrintJobOperation.PrintJobErrorDetail.FatalError;
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Returns false, so the busy check in the print loop never stops a job; busy printers are
        /// recognized from the first chunk's write status instead.
        /// </summary>
        protected bool ThePrinterIsBusy()
        {
            return false;
        }
       

        /// <summary>
        /// Lets subclasses end the session as a system disconnect. Completing it wakes the
        /// connection loop, which calls OnDisconnect and returns this result.
        /// </summary>
        protected TaskCompletionSource<BleDisconnectResult> SystemDisconnectTaskCompletionSource =>  _systemDisconnect;

        /// <summary>
        /// Subscribes to a fixed set of property IDs in one JSON request, sent uncompressed. It
        /// returns only whether the write succeeded; the setup code then waits for the first
        /// update.
        /// </summary>
        private bool SubscribeToTheDesiredPiclProperties()
        {
            string propertiesToSubscribe = "{\"PropertySubscribeRequests\":[" +
                                           "{\"ID\": \"0006\"}," + // digitizer
                                           "{\"ID\": \"0005\"}," + // retract
                                           "{\"ID\": \"000A\"}," + // tear bar
                                           "{\"ID\": \"001C\"}," + // room temp
                                           "{\"ID\": \"0021\"}," + // board temp
                                           "{\"ID\": \"0027\"}," + // head temp
                                           "{\"ID\": \"0025\"}," + // dismissible pe errors
                                           "{\"ID\": \"0009\"}," + // ext flipper cv
                                           "{\"ID\": \"0029\"}," + // int flipper cv
                                           "{\"ID\": \"0001\"}," + // hw state
                                           "{\"ID\": \"0024\"}," + // low power
                                           "{\"ID\": \"0026\"}," + // shutdown timeout
                                           "{\"ID\": \"000C\"}," + // comp motor
                                           "{\"ID\": \"000D\"}," + // mdm encls
                                           "{\"ID\": \"000E\"}," + // internal flipper
                                           "{\"ID\": \"000F\"}," + // external flipper
                                           "{\"ID\": \"0012\"}," + // comp target angle
                                           "{\"ID\": \"0013\"}," + // calc target angle
                                           "{\"ID\": \"0014\"}," + // curr angle
                                           "{\"ID\": \"0015\" }," + // pc motor temp
                                           "{\"ID\": \"002A\" }," + // print job progress overall
                                           "{\"ID\": \"0016\" }," + // ppi pos cfg
                                           "{\"ID\": \"001F\" }," + // print job id
                                           "{\"ID\": \"0020\" }," + // print job status
                                           "{\"ID\": \"009D\" }" + // consumables type
                                           "]}";

            var subscribeJObject = JSONApolloPICLObject.BuildJsonPiclPacket(propertiesToSubscribe);
            bool ok = SendDataToPrinter(APOLLO_SERVICE_PICL_REQUEST_CHARACTERISTIC_UUID, subscribeJObject);

            return ok;
        }

        /// <summary>
        /// Same shape as the default subscription. It drops the angle, motor temperature, job
        /// progress and consumables IDs and adds the media-advance, mark, gap and label-status IDs
        /// named beside each entry.
        /// </summary>
        private bool SubscribeToTheDesiredPiclPropertiesM511()
        {
            string propertiesToSubscribe = "{\"PropertySubscribeRequests\":[" +
                                           "{\"ID\": \"0006\"}," + // digitizer
                                           "{\"ID\": \"0005\"}," + // retract
                                           "{\"ID\": \"000A\"}," + // tear bar
                                           "{\"ID\": \"001C\"}," + // room temp
                                           "{\"ID\": \"0021\"}," + // board temp
                                           "{\"ID\": \"0027\"}," + // head temp
                                           "{\"ID\": \"0025\"}," + // dismissible pe errors
                                           "{\"ID\": \"0009\"}," + // ext flipper cv
                                           "{\"ID\": \"0029\"}," + // int flipper cv
                                           "{\"ID\": \"0001\"}," + // hw state
                                           "{\"ID\": \"0024\"}," + // low power
                                           "{\"ID\": \"0026\"}," + // shutdown timeout
                                           "{\"ID\": \"000C\"}," + // comp motor
                                           "{\"ID\": \"000D\"}," + // mdm encls
                                           "{\"ID\": \"000E\"}," + // internal flipper
                                           "{\"ID\": \"000F\"}," + // external flipper
                                           "{\"ID\": \"0016\" }," + // ppi pos cfg
                                           "{\"ID\": \"0066\"}," + // Media Advance Baseline
                                           "{\"ID\": \"0061\"}," + // Mark Distance
                                           "{\"ID\": \"005A\"}," + // Gap Distance
                                           "{\"ID\": \"004D\"}," + // Use Gaps or Marks for the Media_advance_sensor metric
                                           "{\"ID\": \"001F\" }," + // print job id
                                           "{\"ID\": \"0020\" }," + // print job status
                                           "{\"ID\": \"0085\" }" + // Label status details
                                           "]}";

            var subscribeJObject = JSONApolloPICLObject.BuildJsonPiclPacket(propertiesToSubscribe);
            bool ok = SendDataToPrinter(APOLLO_SERVICE_PICL_REQUEST_CHARACTERISTIC_UUID, subscribeJObject);

            return ok;
        }

        /// <summary>
        /// Handshake for PICL and BMP printers. It starts the service, sends the boot packet, and
        /// waits up to 10 seconds for the reply that HandleIncomingFullPiclPacket turns into
        /// _fullPiclsubscribeRequests. It then optionally reads the archived analytics list and
        /// sends those requests. Clearing the field first makes the next full packet count as the
        /// boot reply. The method fails if no subscribe requests were built, for example when the
        /// reply did not arrive in time.
        /// </summary>
        async Task<bool> SetupPrinterAsync()
        {
            await _piclBmpService.StartService(PrinterInformation.PiclConnectionContext, /* downloadNetworkPlatformFiles */ false, PrinterInformation.IsPiclEnabled, PrinterInformation.DriverName, false, true);
            byte[] bootPacket = _piclBmpService.GetBootPacket();
            _fullPiclsubscribeRequests = null;
            bool ok = SendDataToPrinter(APOLLO_SERVICE_PICL_REQUEST_CHARACTERISTIC_UUID, CompressPacket(bootPacket));

            if (ok)
            {
                var index = Task.WaitAny(new[] { _piclChangedInternalManualResetEvent.Task }, 10000);

                int activeConnections = 0;
                // The archive list is read only when discovery reports no active connection to
                // this printer, or when discovery doesn't know the printer at all.
                var printer = BleDiscoveryService.GetDiscoveredDevice(PrinterInformation.InitialPrinterName);
                if (printer != null)
                {
                    activeConnections = printer.ActiveConnections;
                }
                if (activeConnections == 0)
                {
                    GetAnalyticsArchivedFileList();
                }
                if (_fullPiclsubscribeRequests != null)
                    ok = SendDataToPrinter(APOLLO_SERVICE_PICL_REQUEST_CHARACTERISTIC_UUID, CompressPacket(_fullPiclsubscribeRequests));
                else
                {
                    ok = false;
                }
            }

            return ok;
        }

        /// <summary>
        /// Two browse round trips: list the analytics directory and take the first entry containing
        /// "Archived", then list that folder and hand its files to the service. Each request sets
        /// _gettingDirectory so the next full packet is captured in _directoryResponse, and each
        /// waits up to 10 seconds. A timeout, a send failure or a missing folder leaves
        /// AnalyticsArchivedFiles unchanged.
        /// </summary>
        private void GetAnalyticsArchivedFileList()
        {

            byte[] command = _piclBmpService.GetAnalyticsDirectoryBrowsePacket();
            if (command != null)
            {
                _gettingDirectory = true;
                _directoryResponse = null;

                _piclChangedInternalManualResetEvent = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

                bool ok = SendDataToPrinter(APOLLO_SERVICE_PICL_REQUEST_CHARACTERISTIC_UUID, command);

                if (ok)
                {
                    string archivedFolder = null;
                    var index = Task.WaitAny(new[] { _piclChangedInternalManualResetEvent.Task }, 10000);
                    if (index == 0)//don't wait on 0 as this puts us in a loop, just check if we have a response
                    {
                        if (_directoryResponse != null)
                        {
                            var jsonObject = JsonDataContractBase<JSONPICLFileObject>.DeserializeFromJson(_directoryResponse, true);

                            if (jsonObject != null && jsonObject.DirectoryBrowseResponse.DirectoryFiles != null)
                            {
                                //get the Archived Directory
                                foreach (var fileEntry in jsonObject.DirectoryBrowseResponse.DirectoryFiles)
                                {
                                    if (fileEntry.Contains("Archived"))
                                    {
                                        archivedFolder = fileEntry;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (archivedFolder != null)//issue again and get list of files
                    {
                        command = _piclBmpService.GetDirectoryBrowseCommand(archivedFolder);
                        if (command != null)
                        {
                            _gettingDirectory = true;
                            _directoryResponse = null;

                            _piclChangedInternalManualResetEvent = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

                            ok = SendDataToPrinter(APOLLO_SERVICE_PICL_REQUEST_CHARACTERISTIC_UUID, command);

                            if (ok)
                            {
                                index = Task.WaitAny(new[] { _piclChangedInternalManualResetEvent.Task }, 10000);
                                if (index == 0)//don't wait on 0 as this puts us in a loop, just check if we have a response
                                {
                                    if (_directoryResponse != null)
                                    {
                                        var jsonObject = JsonDataContractBase<JSONPICLFileObject>.DeserializeFromJson(_directoryResponse, true);
                                        if (jsonObject?.DirectoryBrowseResponse.DirectoryFiles != null)
                                        {
                                            _piclBmpService.AnalyticsArchivedFiles = jsonObject.DirectoryBrowseResponse.DirectoryFiles;
                                        }
                                    }
                                }
                            }
                        }
                    }                    
                }
            }

        }

        /// <summary>
        /// For PICL-enabled printers, LZ4-encodes origPacket from offset 20 on and adds a 10-byte
        /// prefix: two marker bytes, the compressed length plus 4, and the length counted from
        /// offset 20. Both lengths are 4-byte integers in BitConverter byte order, and the first 20
        /// bytes are not carried into the result. For example, a 120-byte packet that compresses to
        /// 60 bytes yields 70 bytes with fields 64 and 100. Other printers get origPacket back
        /// unchanged.
        /// </summary>
        private byte[] CompressPacket(byte[] origPacket)
        {
            if (PrinterInformation.IsPiclEnabled)
            {
                var compressedPacket = LZ4Codec.Encode32(origPacket, 20, origPacket.Length - 20);

                var packetWithCompressionHeader = new byte[10 + compressedPacket.Length];

                packetWithCompressionHeader[0] = 0x8f;
                packetWithCompressionHeader[1] = 0x99;
                byte[] compressedPacketlengthArray = BitConverter.GetBytes(Convert.ToInt32(compressedPacket.Length + 4));

                System.Buffer.BlockCopy(compressedPacketlengthArray, 0, packetWithCompressionHeader, 2, 4);
                byte[] origPacketsizeInbytesArray = BitConverter.GetBytes(Convert.ToInt32(origPacket.Length - 20));

                System.Buffer.BlockCopy(origPacketsizeInbytesArray, 0, packetWithCompressionHeader, 6, 4);

                System.Buffer.BlockCopy(compressedPacket, 0, packetWithCompressionHeader, 10, compressedPacket.Length);

                return packetWithCompressionHeader;
            }

            return origPacket;
        }

        /// <summary>
        /// Builds a one-entry set request and sends it uncompressed. For example, ("0026", "300",
        /// true) produces {"PropertySetRequests":[{"ID": "0026", "Value":"300" }]}. With useQuotes
        /// false, the value is inserted as a bare JSON literal.
        /// </summary>
        private bool SendSetCommand(string command, string value, bool useQuotes = true)
        {
            var quote = "";

            if(useQuotes == true)
            {
                quote = "\"";
            }
            var setRequestJson = "{\"PropertySetRequests\":[" +
                $"{{\"ID\": \"{command}\", \"Value\":{quote}{value}{quote} }}" +
                                 "]}";

            var pclSetPacket = JSONApolloPICLObject.BuildJsonPiclPacket(setRequestJson);
            bool ok = SendDataToPrinter(APOLLO_SERVICE_PICL_REQUEST_CHARACTERISTIC_UUID,
                                        pclSetPacket);

            return ok;
        }

        /// <summary>
        /// Each of the four bytes becomes one character, so the bytes of "001F" produce
        /// {"PropertyGetRequests":[{"ID": "001F"}]}. Requests of any other length are passed on
        /// unchanged. Either form then goes through CompressPacket, which alters it only for
        /// PICL-enabled printers.
        /// </summary>
        private bool SendGetRequest(byte[] getRequest)
        {
            if (getRequest.Length == 4)//a 4 byte request holds a property ID as characters, wrap it in a get request
            {
                var getSubscribeString = string.Empty;

                foreach (var byteValue in getRequest)
                {
                    getSubscribeString += (char)byteValue;
                }

                var getSubscribeRequest = "{\"PropertyGetRequests\":[" +
                     $"{{\"ID\": \"{getSubscribeString}\"}}" +
                                     "]}";

                getRequest = JSONApolloPICLObject.BuildJsonPiclPacket(getSubscribeRequest);
            }

            bool ok = SendDataToPrinter(APOLLO_SERVICE_PICL_REQUEST_CHARACTERISTIC_UUID,
                CompressPacket(getRequest));
            
            return ok;
        }

        /// <summary>
        /// Plain send without busy detection. A null array without a length override fails at once.
        /// </summary>
        private bool SendDataToPrinter(string characteristicGuid, byte[] dataForPrinter, int? dataForPrinterLengthOverride = null)
        {
            return SendDataToPrinter(characteristicGuid, dataForPrinter, dataForPrinterLengthOverride, false, out _);
        }

        /// <summary>
        /// Streams dataForPrinter as numbered chunks, each prefixed by a routing byte and a 16-bit
        /// little-endian chunk index. A failed write rewinds to the last flush point and resends
        /// from there, within the retry limit below. A write that does not complete fails the send
        /// unless its status is -1. Zero-length data sends nothing and returns true.
        /// </summary>
        private bool SendDataToPrinter(string characteristicGuid, byte[] dataForPrinter, int? dataForPrinterLengthOverride, bool checkPrinterIsBusyError, out bool printerIsBusyError)
        {
            printerIsBusyError = false;

            var deviceName = PrinterInformation.DebugName;

            if (!dataForPrinterLengthOverride.HasValue)
            {
                if (dataForPrinter == null)
                    return false;
            }

            var dataLength = dataForPrinterLengthOverride.HasValue
                ? dataForPrinterLengthOverride.Value
                : dataForPrinter.Length;

            // Payload per write is MTU minus the ATT overhead minus the 3-byte routing header. The
            // arithmetic is unsigned, so MTU must be above 8.
            var dataMaxPacketLength = MTU - _attMtuOverhead - 3;
            uint chunkIndex = 0;
            uint index = 0;
            byte[] routingMsgForPrinter = null;

            int retryCount = 0;
            uint rewindIndex = 0;
            uint rewindChunkIndex = 0;
            while (index < dataLength)
            {
                var timeout = 10000;
                // The last chunk carries the remainder. For example, 400 bytes at a payload of 177
                // go out as 177, 177 and 46 bytes, with chunk indexes 0, 1 and 2 and routing bytes
                // 0x01, 0x01 and 0x03.
                var thisChunkSize = index + dataMaxPacketLength > dataLength
                    ? (uint)(dataLength - index)
                    : dataMaxPacketLength;

                // The buffer is reused while the chunk size stays the same and reallocated for a
                // shorter last chunk.
                if ((routingMsgForPrinter == null) || (routingMsgForPrinter.Length != (thisChunkSize + 3)))
                {
                    routingMsgForPrinter = new byte[thisChunkSize + 3];
                }

                const byte middlePiClRoutingByte = 0x01;
                const byte flushPiClRoutingByte = 0x02;
                const byte lastPiClRoutingByte = 0x03;

                const int rewindPacketCount = 0x10;
                const uint maxStagedDataBytes = 0x1000;

                var thisPacketIsLast = (dataLength == (index + thisChunkSize));
                var thisPacketNeedsTheStagedDataFlushed = false;
                // Flush points: with FlushStagedData set, every 16th chunk (indexes 15, 31, ...).
                // Otherwise it is the first chunk that brings the bytes since the last flush point
                // to 4096 or more; at 177 bytes per chunk that is index 23, since 24 × 177 = 4248.
                if (PrinterInformation.PrinterData.FlushStagedData)
                {
                    thisPacketNeedsTheStagedDataFlushed = ((chunkIndex > 0) && ((chunkIndex + 1) % rewindPacketCount == 0));
                }
                else
                {
                    thisPacketNeedsTheStagedDataFlushed = (((index + thisChunkSize) - rewindIndex) >= maxStagedDataBytes);
                }

                // Writes with response for the last chunk, flush points, retries and the first
                // chunk (added in the call below); all other chunks are written without response.
                var requestResponse = thisPacketIsLast || thisPacketNeedsTheStagedDataFlushed || (retryCount > 0);

                if (thisPacketIsLast)
                {
                    routingMsgForPrinter[0] = lastPiClRoutingByte;
                }
                else if (thisPacketNeedsTheStagedDataFlushed)
                {
                    routingMsgForPrinter[0] = flushPiClRoutingByte;
                }
                else
                {
                    routingMsgForPrinter[0] = middlePiClRoutingByte;
                }

                // Only the low 16 bits of the index are sent, so chunk 256 goes out as 0x00 0x01
                // and the index wraps after 65535.
                routingMsgForPrinter[1] = (byte)(chunkIndex & 0xff);
                routingMsgForPrinter[2] = (byte)((chunkIndex >> 8) & 0xff);

                Array.Copy(dataForPrinter, index, routingMsgForPrinter, 3, thisChunkSize);

                // The wait callback gives each write 10 seconds and returns early when either
                // disconnect source completes; it returns false only on timeout.
                var writeCharacteristicValueResult = WriteCharacteristicValue(characteristicGuid,
                routingMsgForPrinter,
                requestResponse || (chunkIndex == 0),
                    writeTask =>
                    {
                        var tasks = new[] { _userDisconnect.Task, _systemDisconnect.Task, writeTask };
                        var index = Task.WaitAny(tasks, new TimeSpan(0, 0, 0, 0, timeout));
                        if (index == -1)
                        {
                            ProxyLogger.Instance.Warn(GetType(), "Timeout from WriteCharacteristicValue");
                            return false;
                        }

                        return true;
                    });

                var writeCharacteristicValueTaskWasOk = writeCharacteristicValueResult.Item1;
                var writeCharacteristicValueTaskWriteError = writeCharacteristicValueResult.Item2;
                var writeCharacteristicValueTaskCompleted = writeCharacteristicValueResult.Item3;

                // When busy checking is on, a completed but failed first chunk is reported as
                // printer busy; other completed failures are retried below.
                if (writeCharacteristicValueTaskCompleted)
                {
                    if (!writeCharacteristicValueTaskWasOk)
                    {
                        if (checkPrinterIsBusyError && chunkIndex == 0)
                        {
                            printerIsBusyError = true;
                            return false;
                        }
                    }
                }
                else
                {
                    if (writeCharacteristicValueTaskWriteError != -1)//BLECharacteristicReadStatusTimeout
                    {
                        return false;
                    }
                }

                // Returns true as soon as the last chunk succeeds. A failed last chunk goes
                // through the rewind path like any other chunk.
                if (thisPacketIsLast)
                {
                    if (writeCharacteristicValueTaskWasOk)
                        return true;
                }
                if (writeCharacteristicValueTaskWasOk)
                {
                    index += thisChunkSize;

                    chunkIndex++;

                    if (thisPacketNeedsTheStagedDataFlushed)
                    {
                        // A flush point becomes the new rewind target, so later failures resend
                        // from here rather than from the start.
                        rewindIndex = index;
                        rewindChunkIndex = chunkIndex;
                        Task.Delay(10);
                    }

                    if (retryCount > 0)
                    {
                        retryCount--;
                    }
                }
                else
                {
                    // Write status 17 waits longer before rewinding. Every failure counts toward
                    // the limit of 10 retries, after which the send fails.
                    if (writeCharacteristicValueTaskWriteError == 17 && retryCount < 10)
                    {
                        Thread.Sleep(5000);
                        retryCount++;
                    }
                    else if (retryCount < 10)
                    {
                        Task.Delay(100);
                        retryCount++;
                    }
                    else
                    {
                        return false;
                    }

                    // The resend starts at the chunk after the last flush point and reuses its
                    // index. For example, with FlushStagedData set, a failure at index 20 after
                    // the flush at index 15 resumes at index 16.
                    index = rewindIndex;
                    chunkIndex = rewindChunkIndex;
                }
            }

            return true;
        }

       
        /// <summary>
        /// Writes the GUID bytes with response and, if the write completed, records ownership from
        /// the platform status: 0 means owned, a positive status means not owned, and a negative
        /// one means unknown (null). It returns the write's own ok flag, which the caller checks
        /// separately from _haveOwnership.
        /// </summary>
        private bool WriteSessionOwnershipGuid(byte[] sessionOwnershipGuidAsBytes, int timeout = 5000)
        {
            var deviceName = PrinterInformation.DebugName;

            var hexBytes = string.Join(' ', sessionOwnershipGuidAsBytes.Select(value => value.ToString("X2")));

            var writeResult = WriteCharacteristicValue(APOLLO_SERVICE_SESSION_ID_CHARACTERISTIC_UUID, sessionOwnershipGuidAsBytes, true, writeTask =>
                {
                    var tasks = new[] { _userDisconnect.Task, _systemDisconnect.Task, writeTask };
                    var index = Task.WaitAny(tasks, new TimeSpan(0, 0, 0, 0, timeout));
                    if (index == -1)
                    {
                        ProxyLogger.Instance.Warn(GetType(), "Timeout from WriteCharacteristicValue");
                        return false;
                    }

                    return true;
                });

            var writeResultOk = writeResult.Item1;
            var writeResultErrorStatus = 
                writeResult.Item2 < 0 ? (bool?)null :
                   writeResult.Item2 == 0 ? (bool?)true : (bool?)false;
            var writeResultCompleted = writeResult.Item3;

            if (writeResultCompleted)
            {
                _haveOwnership = writeResultErrorStatus;
            }

            return writeResultOk;
        }

        /// <summary>
        /// Entry point for received PICL bytes, serialized by the state lock. BMP data is handled
        /// as one full packet per call. Other data is buffered in the processor and drained packet
        /// by packet: compact packets go to the JSON handler, and all other header types, including
        /// raw upload data, go to the full-packet handler.
        /// </summary>
        protected void HandleIncomingPiclPacketData(byte[] piclPacketData)
        {
            lock (_bleBidi)
            {
                if (PrinterInformation.IsBmpProtocol)
                {
                   HandleIncomingFullPiclPacket(piclPacketData);
                }
                else
                {
                    _piclDataProcessor.PushData(piclPacketData);

                    var rejectReason = string.Empty;

                    for (;;)
                    {
                        try
                        {
                            byte[] piclPacket = _piclDataProcessor.GetNextPiclPacket(out rejectReason);
                            if (piclPacket == null)
                            {
                                break;
                            }

                            try
                            {
                                // An error in one packet is dropped so that the following packets
                                // are still handled.
                                switch (_piclDataProcessor.HeaderType)
                                {
                                    case PiclDataProcessor.PICLType.Compact:
                                        HandleIncomingPiclPacket(piclPacket);
                                        break;

                                    default:
                                        HandleIncomingFullPiclPacket(piclPacket);
                                        break;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        catch (Exception)
                        {
                            //Stop processing, this is way deep in notifications, so can't throw back to where was subscribed.
                            break;
                        }
                    }
                }
            }
        }
               

        /// <summary>
        /// Parses a compact JSON packet into the shared state. The nested lock is re-entrant for
        /// the thread that already holds it from HandleIncomingPiclPacketData. A parse error
        /// returns before the change signals, so waiters are not woken by a bad packet.
        /// </summary>
        protected void HandleIncomingPiclPacket(byte[] incomingPiclPacket)
        {
            var jsonPiclPacketObj = JSONApolloPICLObject.UnpackJsonPiclPacket(incomingPiclPacket);

            lock (_bleBidi)
            {
                try
                {
                    //  Removing all the pcl mapping since specifying individual properties in the subscribe request
                    //  will deliver the key under the ID as received via protocol guide
                    _uploadSize = _bleBidi.AddOrUpdatePiclValues(jsonPiclPacketObj.PropertyGetResponses);
                    // A positive size from the state update starts an upload: the file at
                    // _uploadFilePath is created and the processor switches to Upload, so further
                    // bytes reach HandleIncomingFullPiclPacket as file data.
                    if (_uploadSize > 0)
                    {
                        _uploadFile = new BinaryWriter(File.Open(_uploadFilePath, FileMode.Create));
                        _piclDataProcessor.HeaderType = PiclDataProcessor.PICLType.Upload;
                    }
                    else
                    {
                        // Check for PE firmware updates
                        if (_bleBidi.TryGetValue(BlePiclState.PropertyKey.FirmwareVersion, out BlePiclState.StringPiclValue firmwareVersionNumberPiclValue))
                        {
                            // A firmware version that differs from the service's, on a printer
                            // reporting analytics support, makes the service record the new
                            // version and the printer name, stop, and receive a one-entry archived
                            // file list.
                            if (_piclBmpService.FirmwareVersionNumber != firmwareVersionNumberPiclValue.Value)
                            {
                                if (_bleBidi.TryGetValue(BlePiclState.PropertyKey.PrinterAnalyticsSupported, out BlePiclState.BoolPiclValue printerAnalyticsSupportedPiclValue))
                                {
                                    if (printerAnalyticsSupportedPiclValue.Value.Value)
                                    {
                                        _piclBmpService.FirmwareVersionNumber = firmwareVersionNumberPiclValue.Value;
                                        _piclBmpService.PrinterSerialNumber = PrinterInformation.InitialPrinterName;
                                        _piclBmpService.StopService(true, false);
                                        _piclBmpService.AnalyticsArchivedFiles = new List<string> { "009A" };
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    return;
                }

                // Both signals fire after every handled packet, whether or not a value actually
                // changed.
                _piclChangedExternalManualResetEvent?.TrySetResult(true);
                _piclChangedInternalManualResetEvent?.TrySetResult(true);
            }

        }

        /// <summary>
        /// Routes a full packet by state, in this order: a pending directory browse captures it, an
        /// active upload writes it, the first packet after the boot request is parsed into
        /// subscribe requests, and anything else is dispatched to the service. Only the
        /// upload-start case returns without completing the internal signal.
        /// </summary>
        protected void HandleIncomingFullPiclPacket(byte[] incomingPiclPacket)
        {
            if (_gettingDirectory)
            {
                _directoryResponse = incomingPiclPacket;
                _gettingDirectory = false;
                // A fresh processor drops any buffered bytes and header state left over from the
                // browse reply.
                _piclDataProcessor = new PiclDataProcessor();
            }
            else if (_uploadSize > 0)
            {
                // Writing upload file
                _uploadSize -= incomingPiclPacket.Length;
                _uploadFile.Write(incomingPiclPacket, 0, incomingPiclPacket.Length);
                // The upload is finished when the remaining count reaches zero. For example, 1000
                // expected bytes arriving as 400, 400 and 200 close the file after the third
                // packet.
                if (_uploadSize == 0) // All done
                {
                    _uploadFile.Flush();
                    _uploadFile.Close();
                    _uploadFile = null;
                    _piclDataProcessor.HeaderType = PiclDataProcessor.PICLType.None;

                    // For an .lz4 file, the printer's copy in the archived analytics folder is
                    // deleted by queuing a delete request, which can be refused as Busy like any
                    // other request.
                    if (_uploadFilePath.EndsWith(".lz4"))
                    {
                        var fileToDelete = "/Store/Analytics/Archived/" + Path.GetFileName(_uploadFilePath);

                        //Actually delete the file that we just downloaded to the device from the Printer
                        DeleteAnalyticsFile(fileToDelete);
                    }

                }
            }
            else if (_fullPiclsubscribeRequests == null) // First packet
            {
                // The second argument tells the service whether the boot reply came with a header
                // other than Full.
                _fullPiclsubscribeRequests = _piclBmpService.ParseBootPropertiesAndBuildSubscribeRequests(incomingPiclPacket, _piclDataProcessor.HeaderType != PiclDataProcessor.PICLType.Full);
            }
            else
            {
                // Get requests the service derives from the packet are queued as a private
                // request; if the queue refuses with Busy or NotReady, they are not sent.
                var getRequests = _piclBmpService.DispatchPacket(incomingPiclPacket, out var analyticsFileLength);
                switch (_piclDataProcessor.HeaderType)
                {
                    case PiclDataProcessor.PICLType.None:
                    case PiclDataProcessor.PICLType.Full:
                        if (getRequests != null)
                        {
                            PrivatePiclRequest(getRequests);
                        }
                        break;
                    // An upload-mode packet that carries a file length starts the upload and opens
                    // _uploadFilePath; the return skips the internal signal for this packet.
                    case PiclDataProcessor.PICLType.Upload:
                        if (analyticsFileLength != null)
                        {
                            _uploadSize = analyticsFileLength.Value;

                            _uploadFile = new BinaryWriter(File.Open(_uploadFilePath, FileMode.Create));
                        }
                        return;
                }
            }
            _piclChangedInternalManualResetEvent?.TrySetResult(true);
        }

      }
}
