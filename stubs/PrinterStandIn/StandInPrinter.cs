// Stand-in only (no real printer): a label printer on 127.0.0.1. Its status port answers what the monitoring
// engine asks: PICL packets (16-byte marker, 4-byte length, JSON property requests; file requests), the same
// packets inside the 10-byte segment headers of a Bluetooth link, and the BMP queries (firmware query, lock,
// subscribe, properties query). Its print port keeps every job it receives (and a Bluetooth link's print stream).
// A phone that subscribed to properties hears each new value; each job received is listed in the print spooler's
// jobs group ("Job N": status Printing, then Print Complete, its name, time and pages), and Total Jobs Queued counts
// those still printing. Its state can be changed while it runs: Set in code, or the lines "property name=value" of
// the file BELNENOR_PRINTER_STATE (read at start and whenever it changes), where "Cover Open=True|False" and
// "Supply Loaded=True|False" are also understood.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace PrinterStandIn
{
    public sealed class StandInPrinter : IDisposable
    {
        static readonly byte[] JsonGuid = { 0xB3, 0xEC, 0x09, 0x9A, 0x22, 0x92, 0x48, 0xFA, 0x83, 0xD0, 0x06, 0x84, 0x0B, 0xC9, 0x91, 0x02 };
        static readonly byte[] FileTransferGuid = { 0xCD, 0xB4, 0x69, 0x80, 0x7F, 0xD5, 0x4C, 0xEB, 0x86, 0x32, 0x59, 0x13, 0x62, 0x61, 0x8B, 0x90 };

        readonly List<PrinterProperty> _properties = new List<PrinterProperty>();
        readonly List<PrintJob> _jobs = new List<PrintJob>();
        readonly List<string> _requests = new List<string>();
        readonly List<TcpClient> _clients = new List<TcpClient>();
        readonly List<Subscriber> _subscribers = new List<Subscriber>();
        Timer _stateWatch;
        DateTime _stateWritten;
        TcpListener _statusListener;
        TcpListener _printListener;
        volatile bool _stopped;
        int _jobsQueued;

        public StandInPrinter()
        {
            DriverName = StandInPrinterSettings.DriverName;
            var fw = PiclIds.FirmwareDriverComponent;
            Set(fw, PiclIds.DriverName, DriverName, "Firmware Driver Name");
            Set(fw, PiclIds.FirmwareVersion, StandInPrinterSettings.FirmwareVersion, "Firmware Version");
            Set(fw, PiclIds.SerialNumber, StandInPrinterSettings.SerialNumber, "Printer Serial Number");
            Set(fw, PiclIds.DotsPerInch, "300", "Dots Per Inch");
            Set(fw, PiclIds.PostPrintAccessoryType, "0", "Post Print Accessory Type");
            Set(fw, PiclIds.SubstratePartNumber, StandInPrinterSettings.SubstratePart, "Substrate Part Number");
            Set(fw, PiclIds.SubstrateYNumber, StandInPrinterSettings.SubstrateYNumber, "Substrate Y Number");
            Set(fw, PiclIds.SubstrateIsInvalid, "False", "Substrate Is Invalid");
            Set(fw, PiclIds.RibbonColor, "-16777216", "Ribbon Color");
            Set(fw, PiclIds.RibbonPartNumber, "R-100-BK", "Ribbon Part Number");
            Set(fw, PiclIds.RibbonRemaining, "1968503", "Ribbon Remaining (mils)");
            Set(fw, PiclIds.RibbonRemainingPercent, "80", "Ribbon Remaining Percent");
            Set(fw, PiclIds.RibbonIsInvalid, "False", "Ribbon Is Invalid");
            Set(fw, PiclIds.RibbonRomId, "0", "Ribbon ROM Identifier");
            Set(fw, PiclIds.SubstrateWidth, "0", "Substrate Width");
            Set(fw, PiclIds.SubstrateHeight, "0", "Substrate Height");
            Set(fw, PiclIds.SubstrateRomId, "0", "Substrate ROM Identifier");
            Set(fw, PiclIds.SubstrateLabelColor, "-1", "Substrate Label Color");
            Set(fw, PiclIds.SubstrateRemaining, "240", "Substrate Remaining");
            Set(fw, PiclIds.SubstrateRemainingPercent, "75", "Substrate Remaining Percent");
            Set(fw, PiclIds.SubstrateIsTearoff, "False", "Substrate Is Tearoff");
            Set(fw, PiclIds.AcConnected, "False", "AC Connected");
            Set(fw, PiclIds.BatteryChargePercentage, "80", "Battery Charge Percentage");
            foreach (var component in PiclIds.DisplayedErrorComponents)
            {
                Set(component, PiclIds.DisplayedErrorTitle, "", "Displayed Error Title");
                Set(component, PiclIds.DisplayedErrorShortTitle, "", "Displayed Error Short Title");
                Set(component, PiclIds.DisplayedErrorBody, "", "Displayed Error Body");
                Set(component, PiclIds.DisplayedErrorRemedy, "", "Displayed Error Remedy");
                Set(component, PiclIds.DisplayedErrorSeverity, "", "Displayed Error Severity");
            }
            Set(PiclIds.PrintSpoolerComponent, PiclIds.TotalJobsQueued, "0", "Total Jobs Queued");
        }

        public string DriverName { get; }

        /// <summary>The status port it listens on (after Start).</summary>
        public int Port { get; private set; }

        /// <summary>The print port it listens on (after Start).</summary>
        public int PrintPort { get; private set; }

        /// <summary>Raised for each print job received.</summary>
        public event EventHandler<PrintJob> JobReceived;

        public IReadOnlyList<PrintJob> Jobs
        {
            get
            {
                lock (_jobs)
                    return _jobs.ToList();
            }
        }

        /// <summary>The JSON of every PICL request received, oldest first.</summary>
        public IReadOnlyList<string> Requests
        {
            get
            {
                lock (_requests)
                    return _requests.ToList();
            }
        }

        /// <summary>Sets (or adds) a property the printer reports; phones subscribed to it hear the new value.</summary>
        public void Set(string component, string guid, string value, string name = null)
        {
            lock (_properties)
            {
                var p = Find(component, guid);
                if (p != null && p.Value == value)
                    return;
                if (p != null)
                    p.Value = value;
                else
                    _properties.Add(new PrinterProperty(component, guid, value, name));
            }
            Subscriber[] subscribers;
            lock (_subscribers)
                subscribers = _subscribers.Where(s => s.Hears(component, guid)).ToArray();
            if (subscribers.Length == 0)
                return;
            var frame = Frame(JsonGuid, new JsonObject { ["PropertyGetResponses"] = new JsonArray(Answer(component, guid)) });
            foreach (var subscriber in subscribers)
            {
                try
                {
                    subscriber.Send(frame);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    // that phone has gone
                }
            }
        }

        /// <summary>Sets every property of that name (any component), as a line of the state file does.</summary>
        public void SetByName(string name, string value)
        {
            if (name.Equals("Cover Open", StringComparison.OrdinalIgnoreCase))
            {
                var open = bool.Parse(value);
                ShowError(open ? "Cover Open" : "", open ? "The printer's cover is open." : "", open ? "Close the cover." : "");
                return;
            }
            if (name.Equals("Supply Loaded", StringComparison.OrdinalIgnoreCase))
            {
                var loaded = bool.Parse(value);
                Set(PiclIds.FirmwareDriverComponent, PiclIds.SubstratePartNumber, loaded ? StandInPrinterSettings.SubstratePart : "");
                Set(PiclIds.FirmwareDriverComponent, PiclIds.SubstrateYNumber, loaded ? StandInPrinterSettings.SubstrateYNumber : "");
                Set(PiclIds.FirmwareDriverComponent, PiclIds.SubstrateIsInvalid, loaded ? "False" : "True");
                ShowError(loaded ? "" : "No Supply Loaded", loaded ? "" : "There are no labels in the printer.", loaded ? "" : "Load a supply.");
                return;
            }
            List<PrinterProperty> named;
            lock (_properties)
                named = _properties.Where(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)).ToList();
            if (named.Count == 0)
                throw new ArgumentException($"The stand-in printer has no property named \"{name}\".");
            foreach (var p in named)
                Set(p.Component, p.Guid, value);
        }

        /// <summary>The error the printer displays (an empty title clears it).</summary>
        void ShowError(string title, string body, string remedy)
        {
            foreach (var component in PiclIds.DisplayedErrorComponents)
            {
                Set(component, PiclIds.DisplayedErrorBody, body);
                Set(component, PiclIds.DisplayedErrorRemedy, remedy);
                Set(component, PiclIds.DisplayedErrorShortTitle, title);
                Set(component, PiclIds.DisplayedErrorSeverity, title.Length > 0 ? "Error" : "");
                Set(component, PiclIds.DisplayedErrorTitle, title);
            }
        }

        /// <summary>Applies the state file's lines ("property name=value"; # starts a comment).</summary>
        public void ApplyStateFile(string path)
        {
            foreach (var line in File.ReadAllLines(path))
            {
                var text = line.Split('#')[0].Trim();
                var at = text.IndexOf('=');
                if (at > 0)
                    SetByName(text[..at].Trim(), text[(at + 1)..].Trim());
            }
        }

        void WatchStateFile(string path)
        {
            _stateWritten = File.GetLastWriteTimeUtc(path);
            ApplyStateFile(path);
            _stateWatch = new Timer(_ =>
            {
                try
                {
                    var written = File.GetLastWriteTimeUtc(path);
                    if (written == _stateWritten)
                        return;
                    _stateWritten = written;
                    ApplyStateFile(path);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("stand-in printer state file: " + e.Message);
                }
            }, null, 250, 250);
        }

        /// <summary>Listens on 127.0.0.1 at the ports of the settings (or the ones given).</summary>
        public StandInPrinter Start(int? port = null, int? printPort = null)
        {
            _statusListener = new TcpListener(IPAddress.Loopback, port ?? StandInPrinterSettings.Port);
            _printListener = new TcpListener(IPAddress.Loopback, printPort ?? StandInPrinterSettings.PrintPort);
            _statusListener.Start();
            _printListener.Start();
            Port = ((IPEndPoint)_statusListener.LocalEndpoint).Port;
            PrintPort = ((IPEndPoint)_printListener.LocalEndpoint).Port;
            _ = AcceptLoop(_statusListener, ServeStatus);
            _ = AcceptLoop(_printListener, ServePrint);
            if (StandInPrinterSettings.StateFile is string stateFile && File.Exists(stateFile))
                WatchStateFile(stateFile);
            return this;
        }

        /// <summary>Waits until at least <paramref name="count"/> jobs have come in; false on timeout.</summary>
        public bool WaitForJobs(int count, TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow + timeout;
            lock (_jobs)
            {
                while (_jobs.Count < count)
                {
                    var wait = deadline - DateTime.UtcNow;
                    if (wait <= TimeSpan.Zero)
                        return false;
                    Monitor.Wait(_jobs, wait);
                }
                return true;
            }
        }

        public void Dispose()
        {
            _stopped = true;
            _stateWatch?.Dispose();
            _statusListener?.Stop();
            _printListener?.Stop();
            lock (_clients)
            {
                foreach (var c in _clients)
                    c.Dispose();
                _clients.Clear();
            }
        }

        async Task AcceptLoop(TcpListener listener, Action<NetworkStream> serve)
        {
            while (!_stopped)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception) when (_stopped)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                lock (_clients)
                    _clients.Add(client);
                _ = Task.Factory.StartNew(() =>
                {
                    try
                    {
                        using (client)
                            serve(client.GetStream());
                    }
                    catch (Exception) when (_stopped)
                    {
                    }
                    catch (IOException)
                    {
                        // the app closed the link
                    }
                    catch (SocketException)
                    {
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                    finally
                    {
                        lock (_clients)
                            _clients.Remove(client);
                    }
                }, TaskCreationOptions.LongRunning);
            }
        }

        // ----- print port -----

        void ServePrint(NetworkStream stream)
        {
            var data = new MemoryStream();
            var buffer = new byte[81920];
            var acknowledged = false;
            int n;
            while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                data.Write(buffer, 0, n);
                // A job stored on the printer (store command "cV", name, NUL, JSON length, data length, JSON,
                // data) is answered with one byte, 1, once all of it is in.
                if (!acknowledged && StoredJobLength(data.GetBuffer(), (int)data.Length) is int total && data.Length >= total)
                {
                    stream.Write(new byte[] { 1 }, 0, 1);
                    acknowledged = true;
                }
            }
            if (data.Length > 0)
                AddJob(new PrintJob("tcp", data.ToArray()));
        }

        static int? StoredJobLength(byte[] data, int length)
        {
            if (length < 2 || data[0] != 0x63 || data[1] != 0x56)
                return null;
            var nul = Array.IndexOf(data, (byte)0, 2, length - 2);
            if (nul < 0 || nul + 9 > length)
                return null;
            var jsonLength = BitConverter.ToInt32(data, nul + 1);
            var dataLength = BitConverter.ToInt32(data, nul + 5);
            return nul + 9 + jsonLength + dataLength;
        }

        /// <summary>Keeps print data that came in over another link (a Bluetooth LE printer's print job characteristic).</summary>
        public void AddJob(string channel, byte[] data) => AddJob(new PrintJob(channel, data));

        void AddJob(PrintJob job)
        {
            int count;
            lock (_jobs)
            {
                _jobs.Add(job);
                count = _jobs.Count;
                Monitor.PulseAll(_jobs);
            }
            // The job in the spooler's jobs group: printing now, complete once its pages are out (a quarter second each).
            var (name, pages) = job.Header(count);
            var group = $"Job {count}";
            var spooler = PiclIds.PrintSpoolerComponent;
            Set(spooler, $"{group}:{PiclIds.ExternalJobStatus}", "Printing", "External Job Status");
            Set(spooler, $"{group}:{PiclIds.JobId}", count.ToString(), "Job ID");
            Set(spooler, $"{group}:{PiclIds.JobName}", name, "Job Name");
            Set(spooler, $"{group}:{PiclIds.JobTime}", job.ReceivedAt.ToString("yyyyMMddHHmmss"), "Job Time");
            Set(spooler, $"{group}:{PiclIds.JobNumberOfPages}", pages.ToString(), "Job Number of Pages");
            Set(spooler, $"{PiclIds.AllJobsGroup}:{group}", group, group);
            // Total Jobs Queued counts the jobs it holds to print: each job from its receipt until its pages are out.
            var queued = Interlocked.Increment(ref _jobsQueued);
            _ = Task.Delay(TimeSpan.FromMilliseconds(250 * Math.Max(1, pages))).ContinueWith(_ =>
            {
                Set(spooler, $"{group}:{PiclIds.ExternalJobStatus}", "Print Complete");
                Set(spooler, PiclIds.TotalJobsQueued, Interlocked.Decrement(ref _jobsQueued).ToString());
            });
            Set(spooler, PiclIds.TotalJobsQueued, queued.ToString());
            if (StandInPrinterSettings.JobDirectory is string dir)
            {
                Directory.CreateDirectory(dir);
                File.WriteAllBytes(Path.Combine(dir, $"job-{DateTime.Now:yyyyMMdd-HHmmss}-{count:D4}.prn"), job.Data);
            }
            JobReceived?.Invoke(this, job);
        }

        // ----- status port -----

        void ServeStatus(NetworkStream stream)
        {
            var writeLock = new object();
            MemoryStream btPrintJob = null;
            ushort btSession = 0;
            var overBluetooth = false;
            void Send(byte[] bytes)
            {
                lock (writeLock)
                    stream.Write(bytes, 0, bytes.Length);
            }

            // What this phone subscribed to; it hears changes as its link carries PICL answers.
            var subscriber = new Subscriber(reply => Send(overBluetooth ? Concat(SegmentHeader(2, 2, btSession, reply), reply) : reply));
            lock (_subscribers)
                _subscribers.Add(subscriber);
            try
            {
                while (true)
                {
                    var first = stream.ReadByte();
                    if (first < 0)
                        return;
                    switch (first)
                    {
                        case 0xB3:
                        case 0xCD:
                        {
                            var packet = ReadPacket(stream, (byte)first);
                            foreach (var reply in AnswerPicl(packet, subscriber))
                                Send(reply);
                            break;
                        }
                        case 0x00:
                        case 0x01:
                        case 0x02:
                        {
                            // A Bluetooth link: segment header (type, stream, session, length, checksum).
                            var header = new byte[10];
                            header[0] = (byte)first;
                            ReadExactly(stream, header, 1, 9);
                            var streamId = header[1];
                            var session = BitConverter.ToUInt16(header, 2);
                            var length = BitConverter.ToInt32(header, 4);
                            overBluetooth = true;
                            if (first == 0x00 && streamId == 1)
                                btPrintJob = new MemoryStream();
                            else if (first == 0x01 && streamId == 1 && btPrintJob != null)
                            {
                                AddJob(new PrintJob("rfcomm", btPrintJob.ToArray()));
                                btPrintJob = null;
                            }
                            else if (first == 0x02)
                            {
                                var payload = new byte[length];
                                ReadExactly(stream, payload, 0, length);
                                if (streamId == 1)
                                    (btPrintJob ??= new MemoryStream()).Write(payload);
                                else if (payload.Length >= 20)
                                {
                                    btSession = session;
                                    foreach (var reply in AnswerPicl(payload, subscriber))
                                        Send(Concat(SegmentHeader(2, 2, session, reply), reply));
                                }
                            }
                            break;
                        }
                        case 0x71:
                            // BMP firmware query "qV": firmware version and driver name, NUL-padded to 20 bytes.
                            stream.ReadByte();
                            Send(Padded(Encoding.ASCII.GetBytes(Value(PiclIds.FirmwareVersion) + "," + DriverName), 20));
                            break;
                        case 0x1B:
                        {
                            var command = stream.ReadByte();
                            if (command == 0x42)
                            {
                                // ESC B 02 00 00 00 xx 10: 0x17 locks the printer (answered with 20 bytes), 0x18 subscribes.
                                var rest = new byte[6];
                                ReadExactly(stream, rest, 0, 6);
                                if (rest[4] == 0x17)
                                    Send(new byte[20]);
                            }
                            else if (command == 0x49)
                            {
                                // ESC I: the properties query.
                                var part = Value(PiclIds.SubstratePartNumber);
                                int.TryParse(Value(PiclIds.SubstrateYNumber).TrimStart('Y', 'y'), out var yNumber);
                                Send(BmpStatusBlock.Build(part, yNumber));
                            }
                            break;
                        }
                    }
                }
            }
            finally
            {
                lock (_subscribers)
                    _subscribers.Remove(subscriber);
            }
        }

        static byte[] ReadPacket(Stream stream, byte first)
        {
            var header = new byte[20];
            header[0] = first;
            ReadExactly(stream, header, 1, 19);
            var length = BitConverter.ToInt32(header, 16);
            var packet = new byte[20 + length];
            Array.Copy(header, packet, 20);
            ReadExactly(stream, packet, 20, length);
            return packet;
        }

        static void ReadExactly(Stream stream, byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                var n = stream.Read(buffer, offset, count);
                if (n <= 0)
                    throw new IOException("link closed");
                offset += n;
                count -= n;
            }
        }

        /// <summary>The answers to one PICL packet (16-byte marker, 4-byte length, JSON), each a whole packet; the
        /// subscriptions it makes are kept in <paramref name="subscriber"/>.</summary>
        public IEnumerable<byte[]> AnswerPicl(byte[] packet, Subscriber subscriber = null)
        {
            var json = Encoding.UTF8.GetString(packet, 20, packet.Length - 20);
            lock (_requests)
                _requests.Add(json);
            var request = JsonNode.Parse(json)?.AsObject();
            if (request == null)
                yield break;

            if (packet.AsSpan(0, 16).SequenceEqual(FileTransferGuid))
            {
                yield return Frame(FileTransferGuid, AnswerFileRequest(request));
                yield break;
            }

            var answers = new List<JsonObject>();
            if (request["PropertySetRequests"] is JsonArray sets)
            {
                foreach (var s in sets)
                {
                    Set((string)s["Component"], (string)s["GUID"], (string)s["Value"]);
                    answers.Add(Answer((string)s["Component"], (string)s["GUID"]));
                }
            }
            foreach (var key in new[] { "PropertyGetRequests", "PropertySubscribeRequests" })
                if (request[key] is JsonArray gets)
                    foreach (var g in gets)
                    {
                        if (key == "PropertySubscribeRequests")
                            subscriber?.Add((string)g["Component"], (string)g["GUID"]);
                        answers.AddRange(AnswerGet((string)g["Component"], (string)g["GUID"]));
                    }
            if (request["SubscribeAllCurrentAndNewProperties"]?.GetValue<bool>() == true && subscriber != null)
                subscriber.All = true;
            if (request["SubscribeAllCurrentAndNewProperties"]?.GetValue<bool>() == true || request["GetAllProperties"]?.GetValue<bool>() == true)
            {
                lock (_properties)
                    foreach (var p in _properties)
                        answers.Add(Answer(p.Component, p.Guid));
            }
            if (answers.Count > 0)
                yield return Frame(JsonGuid, new JsonObject { ["PropertyGetResponses"] = new JsonArray(answers.ToArray()) });
        }

        /// <summary>A property, or each property of a group ("group id:" asks for the whole group).</summary>
        IEnumerable<JsonObject> AnswerGet(string component, string guid)
        {
            if (guid == null || !guid.EndsWith(':'))
                return new[] { Answer(component, guid) };
            List<PrinterProperty> group;
            lock (_properties)
                group = _properties.Where(p => string.Equals(p.Component, component, StringComparison.OrdinalIgnoreCase)
                                            && p.Guid.StartsWith(guid, StringComparison.OrdinalIgnoreCase)).ToList();
            return group.Count > 0 ? group.Select(p => Answer(p.Component, p.Guid)) : new[] { Answer(component, guid) };
        }

        JsonObject Answer(string component, string guid)
        {
            PrinterProperty p;
            string value;
            lock (_properties)
            {
                p = Find(component, guid);
                value = p?.Value;
            }
            return new JsonObject
            {
                ["Component"] = component,
                ["ComponentString"] = null,
                ["GUID"] = guid,
                ["GroupString"] = null,
                ["NameString"] = p?.Name,
                ["Status"] = p != null ? "Successful" : "Property Not Found",
                // A property the printer does not have reads as the printer's "Invalid Value".
                ["Value"] = p != null ? value : "Invalid Value",
            };
        }

        /// <summary>One phone's subscriptions: every property (SubscribeAllCurrentAndNewProperties) or those it named.</summary>
        public sealed class Subscriber
        {
            readonly HashSet<string> _keys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            public Subscriber(Action<byte[]> send) => Send = send;

            /// <summary>Sends a whole PICL packet to the phone.</summary>
            public Action<byte[]> Send { get; }

            public bool All { get; set; }

            public void Add(string component, string guid)
            {
                lock (_keys)
                    _keys.Add(component + "|" + guid);
            }

            public bool Hears(string component, string guid)
            {
                if (All)
                    return true;
                lock (_keys)
                    return _keys.Contains(component + "|" + guid);
            }
        }

        static JsonObject AnswerFileRequest(JsonObject request)
        {
            // The stand-in keeps no files: directories are empty and files are not found.
            if (request["DirectoryBrowseRequest"] is JsonObject browse)
                return new JsonObject
                {
                    ["DirectoryBrowseResponse"] = new JsonObject
                    {
                        ["DirectoryFiles"] = new JsonArray(),
                        ["Location"] = (string)browse["Location"],
                        ["ServiceResult"] = "Successful",
                    },
                };
            if (request["FileDeleteRequest"] is JsonObject delete)
                return new JsonObject
                {
                    ["FileDeleteResponse"] = new JsonObject { ["FileName"] = (string)delete["FileName"], ["ServiceResult"] = "File Not Found" },
                };
            var upload = request["FileUploadRequest"] as JsonObject;
            return new JsonObject
            {
                ["FileUploadResponse"] = new JsonObject
                {
                    ["FileName"] = (string)upload?["FileName"],
                    ["FileSize"] = 0,
                    ["HashType"] = null,
                    ["LockFile"] = upload?["LockFile"]?.GetValue<bool>() ?? false,
                    ["ServiceResult"] = "File Not Found",
                },
            };
        }

        PrinterProperty Find(string component, string guid) =>
            _properties.FirstOrDefault(p => string.Equals(p.Component, component, StringComparison.OrdinalIgnoreCase)
                                         && string.Equals(p.Guid, guid, StringComparison.OrdinalIgnoreCase));

        string Value(string guid)
        {
            lock (_properties)
                return Find(PiclIds.FirmwareDriverComponent, guid)?.Value ?? "";
        }

        static byte[] Frame(byte[] guid, JsonObject body)
        {
            var json = Encoding.UTF8.GetBytes(body.ToJsonString());
            return Concat(guid, BitConverter.GetBytes(json.Length), json);
        }

        static byte[] SegmentHeader(byte type, byte streamId, ushort session, byte[] data)
        {
            ushort checksum = 0;
            foreach (var b in data)
                checksum += b;
            return Concat(new[] { type, streamId }, BitConverter.GetBytes(session), BitConverter.GetBytes((uint)data.Length), BitConverter.GetBytes(checksum));
        }

        static byte[] Padded(byte[] bytes, int length)
        {
            var padded = new byte[Math.Max(length, bytes.Length)];
            Array.Copy(bytes, padded, bytes.Length);
            return padded;
        }

        static byte[] Concat(params byte[][] parts)
        {
            var all = new byte[parts.Sum(p => p.Length)];
            var pos = 0;
            foreach (var p in parts)
            {
                Array.Copy(p, 0, all, pos, p.Length);
                pos += p.Length;
            }
            return all;
        }
    }
}
