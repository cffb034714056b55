/*
 * Keeps one printer monitoring session at a time and gives callers a lock-guarded view of its
 * state, bidi properties, BMP data and print queue. StartService decides under `_serviceStateLock`
 * whether to reuse the live session or build a new one. Each new session gets callbacks tied to
 * its session id, so updates from a replaced session are dropped. The callbacks fill the shared
 * caches and raise the change events after the lock is released. Print, analytics and packet calls
 * hand their work to the current session, and most of them return null or false when there is
 * none.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;
using static PE.MonitoringEngine.Protocol.PICL.Constants;
using PE.MonitoringEngine.Protocol.BMP;
using CymeNia.Logging;
using Diag = System.Diagnostics;

namespace PE.MonitoringEngine {

    public class PiclBmpService {
        private ServiceSession _currentServiceSession = null;

        /// <summary>
        /// Bidi cache keyed by property GUID, so a newer response replaces an older one.
        /// StartService swaps in a fresh dictionary for each new session, which is why the field is
        /// a reference that gets reassigned.
        /// </summary>
        private volatile Dictionary<string, PropertyGetResponse> _bidiDictionary = new Dictionary<string, PropertyGetResponse>();
        /// <summary>
        /// Part information captured only in dummy mode by the bidi callback, and handed back by
        /// RequestPartInformation. It stays null until a callback with a Substrate group arrives.
        /// </summary>
        private volatile PropertyGetResponse[] _customPartsResponse;
        /// <summary>
        /// Print jobs keyed either by a job id from the all-jobs group or by a group id that starts
        /// with "job ". It is rebuilt empty for each new session.
        /// </summary>
        private volatile Dictionary<string, PrintQueueEntry> _printQueue = new Dictionary<string, PrintQueueEntry>();
        /// <summary>
        /// Guards `_currentServiceSession` and all of the caches. Callbacks and getters take it
        /// briefly, and nothing is awaited while it is held.
        /// </summary>
        private object _serviceStateLock = new object();

        /// <summary>
        /// An initial count of 1 lets only one StartService run at a time, including its awaits,
        /// which a `lock` cannot span.
        /// </summary>
        private SemaphoreSlim _serviceConnectionSemaphore = new SemaphoreSlim(1);

        /// <summary>
        /// Latest BMP bidi snapshot from the non-PICL callback. StopService clears it.
        /// </summary>
        private BmpData _bmpData;

        /// <summary>
        /// Fallback value that the getter returns only when there is no session. The setter writes
        /// it without taking the lock.
        /// </summary>
        private string _printerSerialNumber;
        private string _firmwareVersionNumber;
        private List<string> _analyticsArchivedFiles;

        public event EventHandler ServiceStatusChanged;
        public event EventHandler BiDiPropertiesChanged;
        public event EventHandler PrintQueueChanged;

        [Flags]
        private enum SessionStartupMode {
            CloseExistingSession = 0,
            StartNewSession = 1,
            WaitForExistingSession = 2
        }

        /// <summary>
        /// Throws unless the calling thread holds `_serviceStateLock` (`Monitor.IsEntered` checks
        /// only the current thread). Helpers that read session state call it to enforce that their
        /// caller has locked.
        /// </summary>
        private void CheckServiceStateLock() {
            if (!Monitor.IsEntered(_serviceStateLock)) {
                throw new InvalidOperationException("CheckServiceStateLock - The Required Lock Was Not Taken");
            }
        }

        /// <summary>
        /// With no session the state reads as ReadyToConnect, so callers can treat "never started"
        /// and "cleared" the same way.
        /// </summary>
        public SessionState ServiceState {
            get {
                lock (_serviceStateLock) {
                    if (HasCurrentServiceSession) {
                        return _currentServiceSession.SessionState;
                    }
                    return SessionState.ReadyToConnect;
                }
            }
        }

        #region service info
        public ConnectionContext ConnectionContext {
            get {
                lock (_serviceStateLock) {
                    if (HasCurrentServiceSession) {
                        return _currentServiceSession.ConnectionContext;
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// The live session's value takes priority; the stored field is returned only after the
        /// session is cleared or before one exists.
        /// </summary>
        public string PrinterSerialNumber {
            get {
                lock (_serviceStateLock) {
                    if (HasCurrentServiceSession)
                        return _currentServiceSession.PrinterSerialNumber;
                    else
                        return _printerSerialNumber;
                }
            }
            set {
                _printerSerialNumber = value;
            }
        }

        /// <summary>
        /// The capability properties below give null when there is no session. The return sits
        /// outside the lock because nothing shared is read there.
        /// </summary>
        public int? DotsPerInch {
            get {
                lock (_serviceStateLock) {
                    if (HasCurrentServiceSession)
                        return _currentServiceSession.DotsPerInch;
                }
                return null;
            }
        }
        public int? PostPrintAccessoryType {
            get {
                lock (_serviceStateLock) {
                    if (HasCurrentServiceSession)
                        return _currentServiceSession.PostPrintAccessoryType;
                }

                return null;
            }
        }

        /// <summary>
        /// Same fallback pattern as PrinterSerialNumber: the setter affects reads only while no
        /// session exists.
        /// </summary>
        public string FirmwareVersionNumber {
            get {
                lock (_serviceStateLock) {
                    if (HasCurrentServiceSession)
                        return _currentServiceSession.FirmwareVersionNumber;
                    else
                        return _firmwareVersionNumber;
                }
            }
            set
            {
                _firmwareVersionNumber = value;
            }
        }

        public string WiFiVersionNumber {
            get {
                lock (_serviceStateLock) {
                    if (HasCurrentServiceSession)
                        return _currentServiceSession.WiFiVersionNumber;
                }
                return null;
            }
        }

        public string BluetoothVersionNumber {
            get {
                lock (_serviceStateLock) {
                    if (HasCurrentServiceSession)
                        return _currentServiceSession.BluetoothVersionNumber;
                }
                return null;
            }
        }

        public string YBFileVersionNumber {
            get {
                lock (_serviceStateLock) {
                    if (HasCurrentServiceSession)
                        return _currentServiceSession.YBFileVersionNumber;
                }
                return null;
            }
        }

        public bool DummyService { get; set; }
        #endregion

        #region start/stop services
        private bool HasCurrentServiceSession {
            get { return _currentServiceSession != null; }
        }

        /// <summary>
        /// Must be called under the lock. It returns WaitForExistingSession only when the current
        /// session uses the same connection context and its connection is still active. Every other
        /// case (no session, a different context, or the same context but inactive) builds a new
        /// session.
        /// </summary>
        private SessionStartupMode DetermineStartupMode(ConnectionContext connectionContext) {
            CheckServiceStateLock();
            if (!HasCurrentServiceSession)
                return SessionStartupMode.StartNewSession;
            if (_currentServiceSession.IsSameConnectionContext(connectionContext)) {
                if (_currentServiceSession.IsConnectionActive)
                    return SessionStartupMode.WaitForExistingSession;
                else
                    return SessionStartupMode.StartNewSession;
            } else
                return SessionStartupMode.StartNewSession;
        }

        /// <summary>
        /// Disconnects the replaced session first and logs any error without rethrowing, so a
        /// failed disconnect never blocks the new start. A start result of false becomes an
        /// exception, which StartService logs and rethrows to its caller.
        /// </summary>
        private async static Task<bool> StartNewServiceSession(ServiceSession previousServiceSession,ServiceSession currentServiceSession, bool showAccessoryPicker) {
            var classTypeForLog = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType;

            try {
                if (previousServiceSession != null) {
                    try {
                        await previousServiceSession.DisconnectAsync("StartNewServiceSession").ConfigureAwait(false);
                    } catch (Exception unexpectedDisconnectException) {
                        ProxyLogger.Instance.Error(classTypeForLog, unexpectedDisconnectException, "StartNewServiceSession - disconnect error");
                    }
                }
                try {
                    bool started = await currentServiceSession.Start(showAccessoryPicker).ConfigureAwait(false);
                    if (!started)
                        throw new Exception("could not start service session"); //this will mean that StopService will dispose current service session/context
                    return true;
                } catch (Exception unexpectedStartNewServiceSessionException) {
                    throw;
                }
            } finally {
            }
        }

        /// <summary>
        /// Connect to printer 
        /// If printer already connected with the same connection context, then we don't allow a check on the accessory picker
        /// </summary>
        /// <param name="connectionContext"></param>
        /// <param name="showAccessoryPicker"> showAccessoryPicker == true triggers listing unpaired BT devices as well as paired BT devices </param>
        /// <returns> result for type </returns>
        public async Task<bool> StartService(ConnectionContext connectionContext, bool showAccessoryPicker, bool isPiclEnabled, string driverName,bool lightweightConnection = false, bool dummyService = false) {
            // Work is split into two parts. The session decision and the cache resets happen under
            // the lock. The waiting or connecting happens afterwards, outside it, because it is
            // awaited.
            ProxyLogger.Instance.Debug(GetType(), "Entering StartService()");
            ServiceSession previousServiceSession = null;
            ServiceSession currentServiceSession = null;
            bool waitForPreviousSession = false;

            try {
                // This wait is inside the try, so the finally releases the semaphore on every
                // exit. If WaitAsync itself threw, the release would run without a matching wait.
                await _serviceConnectionSemaphore.WaitAsync().ConfigureAwait(false);
                lock (_serviceStateLock) {
                    var startupMode = DetermineStartupMode(connectionContext);
                    // Reusing an active session with the same context keeps the existing caches
                    // and callbacks, and simply waits for that connection.
                    if (startupMode.HasFlag(SessionStartupMode.WaitForExistingSession)) {
                        previousServiceSession = _currentServiceSession;
                        waitForPreviousSession = true;
                    } else {
                        // New caches are created before the new session exists, so no data from
                        // the previous session carries over into the new one.
                        _bidiDictionary = new Dictionary<string, PropertyGetResponse>();
                        _printQueue = new Dictionary<string, PrintQueueEntry>();
                        _customPartsResponse = null;
                        if (startupMode.HasFlag(SessionStartupMode.CloseExistingSession))
                            previousServiceSession = _currentServiceSession;
                        var callbackHandlers = new ServiceSessionHandlers();
                        // The session is published as current while still under the lock, before
                        // it starts. Callbacks raised during Start therefore already pass the
                        // session-id check.
                        currentServiceSession = _currentServiceSession = new ServiceSession(connectionContext, callbackHandlers, lightweightConnection, driverName, isPiclEnabled);
                        // The handlers capture this id rather than the session object. Once a
                        // later StartService replaces the session, these callbacks fail
                        // MatchesCurrentPiclSessionGuid and are ignored.
                        var currentServiceSessionId = currentServiceSession.SessionId;
                        callbackHandlers.UpdateSessionState = (state) => {
                            ExecuteUpdateSessionStateCallback(currentServiceSessionId, state);
                        };
                        // Only one family of property callbacks is wired up: PICL sessions report
                        // bidi and print queue updates, other sessions report BMP data.
                        if (isPiclEnabled == true)
                        {
                            callbackHandlers.UpdateBidiProperties = (properties) =>
                            {
                                ExecuteUpdateBidiPropertiesCallback(currentServiceSessionId, properties);
                            };
                            callbackHandlers.UpdatePrintQueueProperties =
                                (properties) =>
                                {
                                    ExecuteUpdatePrintQueuePropertiesCallback(currentServiceSessionId, properties);
                                };
                        }
                        else
                        {
                            callbackHandlers.UpdateBMPBidiProperties = (properties) => {
                                ExecuteUpdateBMPBidiPropertiesCallback(currentServiceSessionId, properties);
                            };
                        }
                    }
                }

                // In dummy mode the session is recorded as current but is never started or waited
                // on. The call reports success right away.
                DummyService = dummyService;
                if (dummyService)
                    return true;

                try {
                    if (waitForPreviousSession) {
                        // Returns whatever the existing session's connection wait yields, without
                        // restarting anything.
                        return await previousServiceSession.WaitForConnection().ConfigureAwait(false);
                    } else {
                        return await StartNewServiceSession(previousServiceSession, currentServiceSession, showAccessoryPicker);
                    }
                } catch (Exception startPiclServiceException) {
                    ProxyLogger.Instance.Error(typeof(PiclBmpService), startPiclServiceException, "start picl service exception");
                    throw;
                }
            } finally {
                _serviceConnectionSemaphore.Release();
                ProxyLogger.Instance.Debug(GetType(), "Exiting StartService()");
            }
        }

        /// <summary>
        /// The session is captured and `_bmpData` cleared under the lock, and the disconnect runs
        /// outside it. With no session the method returns at once, though the finally still runs.
        /// Disconnect errors are logged, never thrown, and a cancellation inside an
        /// AggregateException is logged only as information.
        /// </summary>
        public async Task StopService(bool clearCurrentServiceSession = false, bool useAsyncDisconnect = false) {
            ProxyLogger.Instance.Debug(GetType(), "Entering StopService()");

            ServiceSession currentServiceSession = null;
            try {
                lock (_serviceStateLock) {
                    if (HasCurrentServiceSession) {
                        currentServiceSession = _currentServiceSession;
                        _bmpData = null;
                    } else
                        return;
                }
                if (useAsyncDisconnect) {
                    await currentServiceSession.DisconnectAsync("StopService");
                } else
                    currentServiceSession.SynchronousDisconnectWithoutUsingAwait("StopService");
            } catch (AggregateException unexpectedAggregateException) {
                var exFlat = unexpectedAggregateException.Flatten();
                if (exFlat.InnerExceptions.OfType<TaskCanceledException>().Any())
                    ProxyLogger.Instance.Info(GetType(), "Stop service caught task cancelled exception.");
                else
                    ProxyLogger.Instance.Error(GetType(), exFlat, "Disconnect error");
            } catch (Exception unexpectedException) {
                ProxyLogger.Instance.Error(GetType(), unexpectedException, "Disconnect error");
            } finally {
                // The session is cleared only if it is still the one that was disconnected. A
                // session that another StartService published in the meantime is left in place.
                if (clearCurrentServiceSession) {
                    lock (_serviceStateLock) {
                        if (_currentServiceSession == currentServiceSession) {
                            _currentServiceSession = null;
                        }
                    }
                }
                ProxyLogger.Instance.Debug(GetType(), "Exiting StopService()");
            }
        }

        /// <summary>
        /// In the synchronous branch StopService reaches no await, so its returned task has already
        /// completed by the time it returns here.
        /// </summary>
        public async Task StopServiceAndClearCachedConnection(bool useAsyncDisconnect=false) {
            if (useAsyncDisconnect)
                await StopService(clearCurrentServiceSession: true,useAsyncDisconnect:true);
            else
                StopService(clearCurrentServiceSession: true);
        }

        /// <summary>
        /// True only when a session exists, the given context matches it, and it is FullyConnected.
        /// A matching session that is still connecting counts as not connected.
        /// </summary>
        public bool IsAlreadyConnected(ConnectionContext connectionContextToCheck) {
            lock (_serviceStateLock) {
                if (!HasCurrentServiceSession)
                    return false;
                if (connectionContextToCheck == null)
                    return false;

                if (_currentServiceSession.IsSameConnectionContext(connectionContextToCheck))
                    return _currentServiceSession.SessionState == SessionState.FullyConnected;
                else
                    return false;
            }
        }
        #endregion

        /// <summary>
        /// Builds the header in this order: store command bytes, ASCII document name, a zero byte,
        /// a 4-byte JSON length, a 4-byte print data length, the JSON text, then the print data.
        /// The lengths come from BitConverter, so they use the machine's byte order. It returns
        /// null when there is no session (so no store command) or when documentName is null.
        /// Example: a store command of length s, the name "job", JSON of length d and print data of
        /// length p give an array of s+3+1+4+4+d+p bytes.
        /// </summary>
        public byte[] AddStoreOnPrinterHeader(byte[] printData, string documentName, string substratePart, int totalLabelCount) {
            byte[] storeCommand = GetStoreCommand();
            if (documentName != null && storeCommand != null) {
                string docName = documentName;

                var partSplit = substratePart.Split("-");

                string data;
                // for 100P Pro LR substrate part is RXL0000-xxxx-xxx-xxxxxxx we need to remove the position 3 for the Picl store header.
                if (partSplit.Length > 3)
                {
                    // For example, "A-B-C-D" becomes "A-B-C". Parts with three or fewer segments
                    // are used unchanged.
                    substratePart = partSplit[0] + "-" + partSplit[1] + "-" + partSplit[2];
                }
                // Produces JSON such as {"SubstratePart":"A-B-C","NumberOfPages":2}. The part text
                // is inserted as-is, without escaping.
                data = String.Format("{{\"SubstratePart\":\"{0}\",\"NumberOfPages\":{1}}}", substratePart, totalLabelCount);

                // The byte sizes are taken from string lengths. This matches the ASCII encoding
                // used below, which writes one byte per character.
                var dataLength = storeCommand.Length + docName.Length + 1 + 4 + 4 + data.Length + printData.Length;

                byte[] printJob = new Byte[dataLength];
                var arraySoFar = 0;

                Buffer.BlockCopy(storeCommand, 0, printJob, arraySoFar, storeCommand.Length);
                arraySoFar += storeCommand.Length;

                Buffer.BlockCopy(System.Text.Encoding.ASCII.GetBytes(docName), 0, printJob, arraySoFar, docName.Length);
                arraySoFar += docName.Length;

                printJob[arraySoFar++] = (Byte)'\0'; // Terminate the string with a zero.

                byte[] dataLengthBytes = BitConverter.GetBytes(Convert.ToInt32(data.Length));
                Buffer.BlockCopy(dataLengthBytes, 0, printJob, arraySoFar, 4);
                arraySoFar += 4;

                dataLengthBytes = BitConverter.GetBytes(Convert.ToInt32(printData.Length));
                Buffer.BlockCopy(dataLengthBytes, 0, printJob, arraySoFar, 4);
                arraySoFar += 4;

                Buffer.BlockCopy(System.Text.Encoding.ASCII.GetBytes(data), 0, printJob, arraySoFar, data.Length);
                arraySoFar += data.Length;

                Buffer.BlockCopy(printData, 0, printJob, arraySoFar, printData.Length);

                return printJob;
            }
            return null;
        }
        /// <summary>
        /// Refuses to send, returning false, unless a session exists and is FullyConnected. The
        /// session is captured under the lock and used after it is released.
        /// </summary>
        public bool SendPrintData(byte[] printData, string documentName, string substratePart, int totalLabelCount, bool waitForResponse = false) {
            ProxyLogger.Instance.Info(typeof(PiclBmpService), "Entering Service SendPrintData", "SendPrintData");
            ServiceSession currentServiceSession = null;
            try {
                lock (_serviceStateLock) {
                    if (!HasCurrentServiceSession) {
                        return false;
                    }
                    if (_currentServiceSession.SessionState != SessionState.FullyConnected) {
                        ProxyLogger.Instance.Info(typeof(PiclBmpService), "Unable to send print data, Service not fully connected", "SendPrintData");
                        return false;
                    }
                    currentServiceSession = _currentServiceSession;
                }

                if (documentName != null) {
                    byte[] printJob = AddStoreOnPrinterHeader(printData, documentName, substratePart, totalLabelCount);

                    // The header path passes true as the third argument. If no header could be
                    // built, it falls through and sends the raw print data without that flag.
                    if (printJob != null)
                        return currentServiceSession.SendPrintData(printJob, waitForResponse, documentName != null);
                }
                return currentServiceSession.SendPrintData(printData, waitForResponse);
            } finally {
                ProxyLogger.Instance.Info(typeof(PiclBmpService), "Exiting Service SendPrintData", "SendPrintData");
            }
        }


        /// <summary>
        /// Returns a copy of the values made under the lock, so callers can iterate it while
        /// callbacks keep updating the dictionary. With no session it returns an empty array, not
        /// null.
        /// </summary>
        public PropertyGetResponse[] GetLatestBidiProperties() {
            lock (_serviceStateLock) {
                if (!HasCurrentServiceSession) {
                    return new PropertyGetResponse[0];
                }
                if (_bidiDictionary == null) {
                    return null;
                }
                PropertyGetResponse[] bidi = new PropertyGetResponse[_bidiDictionary.Count];
                _bidiDictionary.Values.CopyTo(bidi, 0);
                return bidi;
            }
        }

        public BmpData GetLatestBMPBidiProperties() {
            lock (_serviceStateLock) {
                if (!HasCurrentServiceSession) {
                    return null;
                }
                return _bmpData;
            }
        }

        /// <summary>
        /// In dummy mode this returns the parts captured by the bidi callback, which may be null.
        /// Otherwise it returns an empty array when there is no session, or the session's own
        /// answer.
        /// </summary>
        public async Task<PropertyGetResponse[]> RequestPartInformation() {
            if (DummyService) {
                return _customPartsResponse;
            }
            ServiceSession currentServiceSession;
            try {
                lock (_serviceStateLock) {
                    if (!HasCurrentServiceSession) {
                        return new PropertyGetResponse[0];
                    }
                    currentServiceSession = _currentServiceSession;
                }
                return await currentServiceSession.RequestPartInformation();
            }
            finally {

            }
        }

        /// <summary>
        /// Quietly does nothing when no session exists, so callers cannot tell a skipped upload
        /// from a finished one.
        /// </summary>
        public async Task UploadAnalyticsFileAsync(string filePath, string analyticsFileName)
        {
            ServiceSession currentServiceSession;
            lock (_serviceStateLock)
            {
                if (!HasCurrentServiceSession)
                {
                    return;
                }
                currentServiceSession = _currentServiceSession;
            }
            await currentServiceSession.UploadAnalyticsFile(filePath, analyticsFileName);
        }
        /// <summary>
        /// Unlike the bidi getter, this does not check for a session. It sorts a new list using
        /// PrintQueueEntry's default comparer, leaving the dictionary untouched.
        /// </summary>
        public List<PrintQueueEntry> GetLatestPrintQueue() {
            lock (_serviceStateLock) {
                if (_printQueue == null) {
                    return null;
                }
                List<PrintQueueEntry> queue = _printQueue.Values.ToList();
                queue.Sort();
                return queue;
            }
        }

        /// <summary>
        /// This and the command builders below read the session without the lock and return null
        /// when there is none.
        /// </summary>
        public byte[] GetBootPacket() {
            return _currentServiceSession?.GetBootPacket();
        }

        public byte[] GetStoreCommand()
        {
            return _currentServiceSession?.GetStoreCommand();
        }

        /// <summary>
        /// With a session, building the command (and any change to filePath) is left to the
        /// session. Without one, this method builds the 4-byte property command itself.
        /// </summary>
        public byte[] GetUploadAnalyticsFileCommand(ref string filePath, string analyticsFileName)
        {
            if (_currentServiceSession != null)
                return _currentServiceSession.GetUploadAnalyticsFileCommand(ref filePath, analyticsFileName);

            else 
            {
                if (analyticsFileName == null && AnalyticsArchivedFiles?.Count > 0)
                {
                    // With no name given, it takes the first archived name and removes it from the
                    // list, so repeated calls work through the archive one name at a time.
                    analyticsFileName = AnalyticsArchivedFiles?.First();
                    AnalyticsArchivedFiles?.Remove(analyticsFileName);
                }
                // Without a session the command is a 4-character property ID, which the BLE link
                // wraps in a get request; a longer name gives no command.
                if(analyticsFileName == null || analyticsFileName.Length > 4)
                    return null;

                //if file path is not passed then pick this default path
                if(!filePath.Contains("lz4"))
                    filePath = Path.Combine(filePath, "Snapshot.lz4");

                // Each character is cast to one byte, and any unused bytes stay zero. For example,
                // "AB" gives 0x41, 0x42, 0, 0.
                var commandAndFile = new byte[4];
                var i = 0;

                foreach (char c in analyticsFileName)
                {
                    commandAndFile[i++] = (byte)c;
                }
                return commandAndFile;
            }
        }
        public byte[] GetDeleteAnalyticsFileCommand(string analyticsFileName)
        {
            return _currentServiceSession?.GetDeleteAnalyticsFileCommand(analyticsFileName);
        }
        public byte[] GetAnalyticsDirectoryBrowsePacket()
        {
            return _currentServiceSession?.GetAnalyticsDirectoryBrowsePacket();
        }

        public byte[] GetDirectoryBrowseCommand(string location)
        {
            return _currentServiceSession?.GetDirectoryBrowseCommand(location);
        }

        /// <summary>
        /// Reads and writes go to the session's list while one exists. The setter also keeps the
        /// local copy, so the value survives after the session is cleared.
        /// </summary>
        public List<string> AnalyticsArchivedFiles { 
            get {
                if (_currentServiceSession != null)
                    return _currentServiceSession.AnalyticsArchivedFiles;
                else
                    return _analyticsArchivedFiles;
            }
            set {
                _analyticsArchivedFiles = value;
                if(_currentServiceSession != null)
                    _currentServiceSession.AnalyticsArchivedFiles = value;
            }   
        }

        /// <summary>
        /// This will be asynchronous but will block the pipeline.
        /// </summary>
        /// <param name ="incomingPacket"></param>
        /// <returns> The list of packets </returns>
        public byte[] ParseBootPropertiesAndBuildSubscribeRequests(byte[] incomingPacket, bool stripHeader) {
            return _currentServiceSession?.ParseBootPropertiesAndBuildSubscribeRequests(incomingPacket, stripHeader);
        }

        /// <summary>
        /// `size` is set first because the null-conditional call may skip the method, and an out
        /// parameter must be assigned on every path.
        /// </summary>
        public List<byte[]> DispatchPacket(byte[] bytes, out int? size) {
            size = null;
            return _currentServiceSession?.DispatchPacket(bytes,  out size);
        }

        #region handle callback
        /// <summary>
        /// Must be called under the lock. It accepts a callback only when its session id belongs to
        /// the session that is current right now.
        /// </summary>
        private bool MatchesCurrentPiclSessionGuid(Guid sessionId) {
            CheckServiceStateLock();
            if (!HasCurrentServiceSession) {
                return false;
            }
            if (_currentServiceSession.SessionId != sessionId) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The event is raised after the lock is released, so handlers that take time, or that call
        /// back in from another thread, do not hold up the other getters and callbacks.
        /// </summary>
        private void ExecuteUpdateSessionStateCallback(Guid sessionId, SessionState newServiceState) {
            lock (_serviceStateLock) {
                if (!MatchesCurrentPiclSessionGuid(sessionId)) {
                    return;
                }
            }
            try {
                ServiceStatusChanged?.Invoke(this, EventArgs.Empty);
            } catch (Exception stateChangeCallbackException) {
                ProxyLogger.Instance.Error(GetType(), stateChangeCallbackException, "ExecuteUpdateSessionStateCallback - ServiceStatusChanged error");
            }
        }

        /// <summary> Handles properties received from P/PRO servers </summary>
        public void ExecuteUpdatePrintQueuePropertiesCallback(Guid sessionId, List<PropertyGetResponse> printQueueProperties) {
            lock (_serviceStateLock) {
                if (!MatchesCurrentPiclSessionGuid(sessionId)) {
                    return;
                }
                // pick through the properties, only grab Notice Events
                foreach (var property in printQueueProperties) {
                    var groupId = property.GetPropertyGroupId();

                    // start tracking a new job
                    if (groupId == PICLGroupIds.AllJobsGroup) {
                        // A removal from the all-jobs group is keyed by the property's value,
                        // which is the job id. A missing key only logs a warning.
                        if (property.Status == "Property No Longer Available") {
                            // remove job from queue
                            var removed = _printQueue.Remove(property.Value);
                            if (!removed)
                                ProxyLogger.Instance.Warn(typeof(PiclBmpService), property.Value + " not removed from queue - could not be found");
                        } else {
                            // Here the property name is a job name rather than an id. It triggers
                            // one subscription for that job's five detail properties and adds no
                            // queue entry in this pass.
                            if (property.GetPropertyNameId().StartsWith("Job ", StringComparison.InvariantCultureIgnoreCase))    // if not then its a job Id and not a job Name 
                            {
                                /* we need to retrieve the standard job properties; printer does not support a group get for these properties.
                                This is an optimal way of getting these properties, while limiting the number of get property requests */
                                if (DummyService) {
                                    // This returns from the whole callback, so in dummy mode the
                                    // rest of the batch, the second pass and PrintQueueChanged are
                                    // all skipped.
                                    return;
                                }
                                var pList = new List<MonitoringEngine.Protocol.PICL.PICLProperty>();
                                var pProperty = new MonitoringEngine.Protocol.PICL.PICLProperty("External Job Status", PICLComponentIds.PrintSpooler, property.GetPropertyNameId(), PICLPropertyIds.ExternalJobStatus, isBidiProperty: true);
                                pList.Add(pProperty);
                                pProperty = new MonitoringEngine.Protocol.PICL.PICLProperty("Job ID", PICLComponentIds.PrintSpooler, property.GetPropertyNameId(), PICLPropertyIds.JobId, isBidiProperty: true);
                                pList.Add(pProperty);
                                pProperty = new MonitoringEngine.Protocol.PICL.PICLProperty("Job Name", PICLComponentIds.PrintSpooler, property.GetPropertyNameId(), PICLPropertyIds.JobName, isBidiProperty: true);
                                pList.Add(pProperty);
                                pProperty = new MonitoringEngine.Protocol.PICL.PICLProperty("Job Time", PICLComponentIds.PrintSpooler, property.GetPropertyNameId(), PICLPropertyIds.JobTime, isBidiProperty: true);
                                pList.Add(pProperty);
                                pProperty = new MonitoringEngine.Protocol.PICL.PICLProperty("Job Number of Pages", PICLComponentIds.PrintSpooler, property.GetPropertyNameId(), PICLPropertyIds.JobNumberOfPages, isBidiProperty: true);
                                pList.Add(pProperty);
                                // send a request to get all the properties listed above for this particular job
                                _currentServiceSession.SendSubscriptionRequest(pList);
                            } else {
                                //don't add job ID: invalid Value job ID
                                if (property.Value != "Invalid Value") {
                                    try {
                                        // The key check means a job id reported again leaves the
                                        // existing entry and its details in place.
                                        if(!_printQueue.ContainsKey(property.Value))
                                            _printQueue.Add(property.Value, new PrintQueueEntry());
                                    } catch (Exception ex) {
                                        ProxyLogger.Instance.Error(typeof(PiclBmpService), ex, "Error when adding new PrintQueueEntry to print queue");
                                    }
                                }
                            }
                        }
                    } else if (property.GetPropertyGroupId().StartsWith("job ", StringComparison.InvariantCultureIgnoreCase)) {
                        // Properties grouped as a specific job add or remove their own entry,
                        // keyed by the group id. That is the same key the second pass looks up.
                        var propGroupId = property.GetPropertyGroupId();
                        if (property.Status == "Property No Longer Available") {
                            if (_printQueue.ContainsKey(propGroupId))
                                _printQueue.Remove(propGroupId);
                        } else {
                            try {
                                if (!_printQueue.ContainsKey(propGroupId))
                                    _printQueue.Add(propGroupId, new PrintQueueEntry());
                            } catch (Exception ex) {
                                ProxyLogger.Instance.Error(typeof(PiclBmpService), ex, "Error when adding new PrintQueueEntry to print queue");
                            }
                        }
                    }
                }

                // pick through the properties again, this time grabbing standard job details
                foreach (var property in printQueueProperties) {
                    var groupId = property.GetPropertyGroupId();
                    PrintQueueEntry existingJob;
                    // Only groups that already have a queue entry are updated. Details for an
                    // unknown or removed job are dropped.
                    if (_printQueue.TryGetValue(groupId, out existingJob)) {
                        // collect the different properties into the object
                        var propId = property.GetPropertyNameId();
                        if (propId == PICLPropertyIds.ExternalJobStatus) {
                            switch (property.Value) {
                                case "Print Pending":
                                    existingJob.JobStatus = PrintQueueEntry.PrintJobStatus.PrintPending;
                                    break;

                                case "Print Complete":
                                    existingJob.JobStatus = PrintQueueEntry.PrintJobStatus.PrintComplete;
                                    break;

                                case "Printing":
                                    existingJob.JobStatus = PrintQueueEntry.PrintJobStatus.Printing;
                                    break;

                                case "Print Error":
                                    existingJob.JobStatus = PrintQueueEntry.PrintJobStatus.PrintError;
                                    break;

                                // Any status text other than the four listed becomes Unknown,
                                // rather than keeping the previous status.
                                default:
                                    existingJob.JobStatus = PrintQueueEntry.PrintJobStatus.Unknown;
                                    break;
                            }
                        } else if (propId == PICLPropertyIds.JobName) {
                            existingJob.JobName = property.Value;
                        } else if (propId == PICLPropertyIds.JobTime) {
                            DateTime jobTime;
                            // Expects 14 digits in the order year, month, day, hour, minute,
                            // second, read as local time. A value that fails to parse leaves the
                            // previous JobTime unchanged.
                            if (DateTime.TryParseExact(property.Value, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out jobTime)) {
                                existingJob.JobTime = jobTime;
                            }
                        } else if (propId == PICLPropertyIds.JobNumberOfPages) {
                            int numPages;
                            // Page counts that are not integers leave the previous count in place.
                            if (Int32.TryParse(property.Value, out numPages)) {
                                existingJob.JobNumberOfPages = numPages;
                            }
                        }
                        _printQueue[groupId] = existingJob;
                    }
                }
            }
            // Raised once per batch, outside the lock, including batches that changed nothing.
            try {
                PrintQueueChanged?.Invoke(this, EventArgs.Empty);
            } catch (Exception stateChangeCallbackException) {
                ProxyLogger.Instance.Error(GetType(), stateChangeCallbackException, "ExecuteUpdatePrintQueuePropertiesCallback - PrintQueueChanged error");
            }
        }

        /// <summary> Handles properties received from P/PRO servers </summary>
        public void ExecuteUpdateBidiPropertiesCallback(Guid sessionId, List<PropertyGetResponse> bidiProperties) {
            lock (_serviceStateLock) {
                if (!MatchesCurrentPiclSessionGuid(sessionId)) {
                    return;
                }
                // In dummy mode, a batch with any Substrate group is treated as a part-information
                // reply. It is stored whole for RequestPartInformation and returns early, so
                // neither the bidi cache nor BiDiPropertiesChanged is updated.
                if (DummyService && bidiProperties.Count > 0 && bidiProperties.Any(p => p.GetPropertyGroupId().Contains("Substrate"))) {
                    // if we are doing part calibration on a somewhat supported printer and on the 
                    // standard counters page then that means we are trying to request part information
                    _customPartsResponse = bidiProperties.ToArray();
                    return;
                }
                foreach (var property in bidiProperties) {
                    // Later properties with the same GUID overwrite earlier ones, so the cache
                    // keeps one latest value per GUID.
                    _bidiDictionary[property.GUID] = property;
                    if (!DummyService) {
                        // Every TotalJobsQueued update asks for the all-jobs group again. The
                        // print queue callback can then add or remove jobs to match.
                        if (property.EqualTo(PICLProperties.TotalJobsQueued)) {
                            // first see if we need to clear out all print queue jobs by making sure the count exists
                            _currentServiceSession.RequestAllJobsGroup();
                        }
                    }
                }
            }
            try {
                BiDiPropertiesChanged?.Invoke(this, EventArgs.Empty);
            } catch (Exception stateChangeCallbackException) {
                ProxyLogger.Instance.Error(GetType(), stateChangeCallbackException, "ExecuteUpdateBidiPropertiesCallback - BiDiPropertiesChanged error");
            }
        }

        /// <summary> Handles properties received from P/PRO servers </summary>
        public void ExecuteUpdateBMPBidiPropertiesCallback(Guid sessionId, BmpData bidiProperties) {
            lock (_serviceStateLock) {
                if (!MatchesCurrentPiclSessionGuid(sessionId)) {
                    return;
                }
                _bmpData = bidiProperties;
            }
            try {
                BiDiPropertiesChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception stateChangeCallbackException) {
                ProxyLogger.Instance.Error(GetType(), stateChangeCallbackException, "ExecuteUpdateBMPBidiPropertiesCallback - BiDiPropertiesChanged error");
            }
        }
        #endregion
    }
}
