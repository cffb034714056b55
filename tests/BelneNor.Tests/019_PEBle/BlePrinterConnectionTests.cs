/*
 * Runs the app's BLE printer path end to end against a printer registered through BlePrinterScope.
 * Discovery hands a BleGenericPrinterInformation to BleMonitoringEngine.StartMonitoring, which
 * connects, claims ownership and starts receiving state. PiclBmpBlePrinter, or the engine's own
 * operations, then go through that one monitored connection. The tests inspect the printer's
 * recorded writes, requests, jobs and links to check chunk headers, write responses, resends,
 * request order and teardown. The engine is static, so each test depends on the scope's Dispose to
 * stop monitoring before the next test in the collection.
 */
using System.Text;
using BlePrinterStandIn;
using PE.Ble;
using PE.Ble.Droid;
using PE.Printing;
using PE.PrinterServices;
using PrinterStandIn;
using Xunit;

namespace BelneNor.Tests.Ble;

/// <summary>
/// BLE printers as the app reaches them: discovered by BleDiscoveryService, monitored by BleMonitoringEngine over
/// the Android connection (GATT requests one after another, chunked writes, PICL answers as notifications) and
/// printed to through PiclBmpBlePrinter, with the stand-in BLE printer on the other side.
/// </summary>
[Collection("Android host")]
public class BlePrinterConnectionTests
{
    /// <summary>
    /// Polls every 20 ms and checks once more after the deadline, so a condition met during the
    /// last sleep still counts.
    /// </summary>
    static bool WaitFor(Func<bool> condition, int millis = 10000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(millis);
        while (DateTime.UtcNow < end)
        {
            if (condition())
                return true;
            Thread.Sleep(20);
        }
        return condition();
    }

    /// <summary>A job as Print reads it: the job count, then each job's length, the offset of its id and its bytes.</summary>
    static MemoryStream PrintStream(params byte[][] jobs)
    {
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        // BinaryWriter writes each Int32 as four little-endian bytes, starting with the job count.
        writer.Write(jobs.Length);
        foreach (var job in jobs)
        {
            writer.Write(job.Length);
            // The 4 places each job's id at byte 4, which is where the first test finds the 32
            // stamped hex characters.
            writer.Write(4);
            writer.Write(job);
        }
        // The stream is rewound so Print reads it from the start.
        stream.Position = 0;
        return stream;
    }

    /// <summary>Print data in the letters g to z, so the only run of hex digits is the id Print stamps in.</summary>
    static byte[] Job(int length)
    {
        var job = new byte[length];
        for (var i = 0; i < length; i++)
            job[i] = (byte)('g' + i % 20);
        return job;
    }

    /// <summary>
    /// Tries up to 51 times, 100 ms apart. It returns the last result even if that is still Busy,
    /// so the caller's assertion shows the refusal.
    /// </summary>
    static async Task<T> WhenNotBusy<T>(Func<Task<T>> run) where T : ApolloOperation
    {
        // Each status update a PICL printer sends queues a short private request; an operation asked for meanwhile
        // is refused as busy, as on a phone.
        for (var i = 0; ; i++)
        {
            // run is called on each try, so every attempt asks for a new operation.
            var operation = await run();
            if (operation.RequestResult != ApolloOperationRequestResult.Busy || i == 50)
                return operation;
            await Task.Delay(100);
        }
    }

    [Fact]
    public async Task A_compact_printer_is_discovered_claimed_monitored_and_prints_a_job_it_reports_done()
    {
        using var scope = new BlePrinterScope("M211-0101", "00:11:22:33:55:01");
        // Discover stops discovery before it returns, so monitoring starts with no scan running.
        var info = scope.Discover();

        // WaitAsync throws a TimeoutException after 20 s rather than returning a failed result.
        var connected = await BleMonitoringEngine.StartMonitoring(info, scope.Service).WaitAsync(TimeSpan.FromSeconds(20));

        Assert.True(connected.Connected, connected.BleConnectError.ToString());
        Assert.Equal(Ownership.OwnedByMe, connected.Ownership);
        // Claiming the printer stores the session guid as its owner.
        Assert.Equal(info.SessionOwnershipGuid, scope.Printer.Owner);
        // State arrives after the connection is up, so the test polls until a part is identified
        // before reading its name.
        Assert.True(WaitFor(() => BleMonitoringEngine.GetBlePiclState()?.IdentifiedPart != null));
        Assert.Equal("M21-500-403", BleMonitoringEngine.GetBlePiclState().IdentifiedPart.PartNames[0].PartName);

        var job = Job(600);
        // PrintStream wraps the single job in the count, length and id-offset layout that Print
        // reads.
        var printed = await new PiclBmpBlePrinter(info).Print(PrintStream(job));

        Assert.True(printed.WasAccepted);
        Assert.Equal(PrintJobOperation.PrintJobStatus.PrintedOk, printed.JobStatus);
        var received = Assert.Single(scope.Printer.Printer.Jobs);
        Assert.Equal("ble", received.Channel);
        Assert.Equal(job.Length, received.Data.Length);
        // Print overwrites bytes 4 to 35 with a 32-character lowercase hex id; bytes 0 to 3 and 36
        // onward must match the job.
        Assert.Equal(job.Take(4), received.Data.Take(4));
        Assert.Equal(job.Skip(36), received.Data.Skip(36));
        Assert.Matches("^[0-9a-f]{32}$", Encoding.ASCII.GetString(received.Data, 4, 32));
    }

    [Fact]
    public async Task A_picl_printer_boots_over_compressed_packets_and_takes_a_full_picl_job()
    {
        using var scope = new BlePrinterScope("M611-0102", "00:11:22:33:55:02");
        var info = scope.Discover();
        // M611 is a PICL model, as in the discovery theory.
        Assert.True(info.IsPiclEnabled);

        // This gets 30 s because the boot request and the subscription built from its answer come
        // first.
        var connected = await BleMonitoringEngine.StartMonitoring(info, scope.Service).WaitAsync(TimeSpan.FromSeconds(30));

        Assert.True(connected.Connected, connected.BleConnectError.ToString());
        Assert.Equal(StandInPrinterSettings.FirmwareVersion, scope.Service.FirmwareVersionNumber);
        // The boot request, then the subscription built from its answer.
        Assert.Contains(scope.Printer.Printer.Requests, r => r.Contains("PropertySubscribeRequests") || r.Contains("SubscribeAllCurrentAndNewProperties"));

        // PrintFullPicl passes these 5000 bytes through untouched; the received data equals the
        // whole job, with no id stamped in.
        var job = Encoding.ASCII.GetBytes(new string('J', 5000));
        var printed = await WhenNotBusy(() => new PiclBmpBlePrinter(info).PrintFullPicl(new MemoryStream(job), new PrintOptions()));

        Assert.True(printed.WasAccepted);
        Assert.Equal(PrintJobOperation.PrintJobStatus.PrintedOk, printed.JobStatus);
        Assert.Equal(job, Assert.Single(scope.Printer.Printer.Jobs).Data);
    }

    [Theory]
    [InlineData("M211-0103", 239, new[] { 15, 31 })]
    [InlineData("M611-0104", 239, new[] { 17, 35 })]
    public async Task A_job_goes_out_in_chunks_of_mtu_less_eight_with_flush_points_by_the_printers_rule(string name, int chunkData, int[] flushChunks)
    {
        using var scope = new BlePrinterScope(name, "00:11:22:33:55:03");
        var info = scope.Discover();
        Assert.True((await BleMonitoringEngine.StartMonitoring(info, scope.Service).WaitAsync(TimeSpan.FromSeconds(30))).Connected);
        // For 239 data bytes per chunk, this is 9570 bytes: 40 full chunks and a last one of 10
        // bytes, giving the 41 writes counted below.
        var job = Job(chunkData * 40 + 10);

        var printed = info.IsPiclEnabled
            ? await WhenNotBusy(() => new PiclBmpBlePrinter(info).PrintFullPicl(new MemoryStream(job), new PrintOptions()))
            : await new PiclBmpBlePrinter(info).Print(PrintStream(job));

        Assert.Equal(PrintJobOperation.PrintJobStatus.PrintedOk, printed.JobStatus);
        var chunks = scope.Printer.Writes.Where(w => w.Characteristic.Equals(StandInBlePrinter.PrintJobUuid)).ToList();
        Assert.Equal(41, chunks.Count);
        // Bytes 1 and 2 of each chunk hold its index, low byte first; the indexes run from 0 to 40
        // without gaps.
        Assert.Equal(Enumerable.Range(0, 41), chunks.Select(c => c.Value[1] | c.Value[2] << 8));
        // A full chunk is 239 data bytes plus the 3-byte header, 242 bytes in all.
        Assert.All(chunks.Take(40), c => Assert.Equal(chunkData + 3, c.Value.Length));
        // Byte 0 is 2 at flush points, which fall on every 16th chunk (15, 31) in the M211 row and
        // every 18th (17, 35) in the M611 row. The last chunk carries 3.
        Assert.Equal(flushChunks, chunks.Select((c, i) => (c, i)).Where(x => x.c.Value[0] == 2).Select(x => x.i));
        Assert.Equal(3, chunks[40].Value[0]);
        // Only the first chunk, the flush points and the last one ask for a write response.
        Assert.Equal(new[] { 0 }.Concat(flushChunks).Append(40), chunks.Select((c, i) => (c, i)).Where(x => x.c.WithResponse).Select(x => x.i));
    }

    [Fact]
    public async Task A_refused_chunk_is_sent_again_from_the_last_flush_point()
    {
        using var scope = new BlePrinterScope("M211-0105", "00:11:22:33:55:05");
        var info = scope.Discover();
        Assert.True((await BleMonitoringEngine.StartMonitoring(info, scope.Service).WaitAsync(TimeSpan.FromSeconds(20))).Connected);
        var refused = 0;
        // Only the first write whose low index byte is 20 gets Failure; Interlocked.Exchange flips
        // refused to 1, so the resent chunk 20 goes through.
        scope.Printer.WriteFilter = (characteristic, value) =>
            characteristic.Equals(StandInBlePrinter.PrintJobUuid) && value[1] == 20 && Interlocked.Exchange(ref refused, 1) == 0
                ? global::Android.Bluetooth.GattStatus.Failure
                : null;
        // 5975 bytes fill exactly 25 chunks of 239 bytes, indexes 0 to 24.
        var job = Job(239 * 25);

        var printed = await new PiclBmpBlePrinter(info).Print(PrintStream(job));

        Assert.Equal(PrintJobOperation.PrintJobStatus.PrintedOk, printed.JobStatus);
        var indexes = scope.Printer.Writes.Where(w => w.Characteristic.Equals(StandInBlePrinter.PrintJobUuid)).Select(w => w.Value[1] | w.Value[2] << 8);
        // Writes run 0 to 20, then restart at 16. The last flush point before the refused chunk is
        // 15, so sending resumes after it and runs to 24: 30 writes in all.
        Assert.Equal(Enumerable.Range(0, 21).Concat(Enumerable.Range(16, 9)), indexes);
        var received = Assert.Single(scope.Printer.Printer.Jobs).Data;
        // Bytes 4 to 35 carry the stamped id, so only the bytes after it are compared.
        Assert.Equal(job.Skip(36), received.Skip(36));
    }

    [Fact]
    public async Task One_operation_runs_at_a_time_and_the_next_is_taken_as_soon_as_it_completes()
    {
        using var scope = new BlePrinterScope("M211-0106", "00:11:22:33:55:06");
        var info = scope.Discover();
        var printer = new PiclBmpBlePrinter(info);
        // Before monitoring starts, an operation is refused with NotConnected rather than kept for
        // later.
        Assert.Equal(ApolloOperationRequestResult.NotConnected, BleMonitoringEngine.SetPrinterShutdownTimeout(info, 10).RequestResult);
        Assert.True((await BleMonitoringEngine.StartMonitoring(info, scope.Service).WaitAsync(TimeSpan.FromSeconds(20))).Connected);
        // This info has a different address; an operation for a printer other than the monitored
        // one comes back WrongPrinter.
        var other = new BleGenericPrinterInformation("00:11:22:33:55:99") { InitialPrinterName = "M211-0199", DriverName = "M211" };
        Assert.Equal(ApolloOperationRequestResult.WrongPrinter, BleMonitoringEngine.CutLabel(other).RequestResult);

        var gate = new ManualResetEventSlim();
        // Blocks for up to 10 s on gate, so the first Print is still running when the second is
        // asked. It then returns an empty name and job with null options.
        Func<Tuple<string, byte[], PrintOptions>> noJobs = () =>
        {
            gate.Wait(10000);
            return Tuple.Create("", new byte[0], (PrintOptions)null);
        };
        var print = BleMonitoringEngine.Print(info, noJobs);
        // Refused with Busy because the first Print is still running.
        var printWhilePrinting = BleMonitoringEngine.Print(info, noJobs);
        gate.Set();
        // Completed becomes true once the released job source lets the first Print finish.
        Assert.True(await print.Completed.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        // Cut and feed are each asked for only after the previous operation is done.
        var cut = await printer.CutLabel().WaitAsync(TimeSpan.FromSeconds(10));
        var feed = await printer.FeedLabel().WaitAsync(TimeSpan.FromSeconds(10));

        Assert.True(print.WasAccepted);
        Assert.Equal(ApolloOperationRequestResult.Busy, printWhilePrinting.RequestResult);
        Assert.Equal(ApolloOperationRequestResult.Accepted, cut.RequestResult);
        Assert.Equal(ApolloOperationRequestResult.Accepted, feed.RequestResult);
        Assert.True(cut.Completed.Task.Result && feed.Completed.Task.Result);
        var requests = scope.Printer.Writes.Where(w => w.Characteristic.Equals(StandInBlePrinter.PiclRequestUuid)).Select(w => Encoding.UTF8.GetString(w.Value)).ToList();
        // Requests are written as UTF-8 text; the one naming 0004 must come before the one naming
        // 0007, matching the order the two operations were asked in.
        Assert.True(requests.FindIndex(r => r.Contains("\"0004\"")) < requests.FindIndex(r => r.Contains("\"0007\"")));
    }

    [Fact]
    public async Task A_printer_owned_by_another_phone_refuses_the_claim_and_is_not_tried_again()
    {
        using var scope = new BlePrinterScope("M211-0107", "00:11:22:33:55:07");
        // A random owner guid makes the printer belong to another phone.
        scope.Printer.Owner = Guid.NewGuid();
        var info = scope.Discover();
        var states = new List<MonitoringEngineState>();
        // Records the engine state at each change. The handler is static, so it is cleared in
        // finally.
        BleMonitoringEngine.MonitoringEngineStateChangedHandler = _ => { lock (states) states.Add(BleMonitoringEngine.GetMonitoringEngineState()); };
        try
        {
            var connected = await BleMonitoringEngine.StartMonitoring(info, scope.Service).WaitAsync(TimeSpan.FromSeconds(20));

            Assert.False(connected.Connected);
            Assert.Equal(BleConnectError.DontHaveOwnership, connected.BleConnectError);
            Assert.Equal(Ownership.OwnedBySomeoneElse, connected.Ownership);
            Assert.True(WaitFor(() => BleMonitoringEngine.GetMonitoringEngineState() == MonitoringEngineState.MonitoringStoppedOwnedBySomeoneElse));
            // Waits a further 1.5 s after the stop so that any reconnect the engine scheduled
            // would show up in states.
            Thread.Sleep(1500);
            lock (states)
                Assert.DoesNotContain(MonitoringEngineState.PreparedToConnectAgain, states);
        }
        finally
        {
            BleMonitoringEngine.MonitoringEngineStateChangedHandler = null;
        }
    }

    [Fact]
    public async Task A_printer_that_drops_the_link_as_taken_over_stops_monitoring_and_its_session_is_refused_after()
    {
        using var scope = new BlePrinterScope("M211-0108", "00:11:22:33:55:08");
        var info = scope.Discover();
        Assert.True((await BleMonitoringEngine.StartMonitoring(info, scope.Service).WaitAsync(TimeSpan.FromSeconds(20))).Connected);

        // Drops the only link from the printer side with status 19.
        scope.Printer.Links.Single().Disconnect((global::Android.Bluetooth.GattStatus)19);

        Assert.True(WaitFor(() => BleMonitoringEngine.GetMonitoringEngineState() == MonitoringEngineState.MonitoringStoppedLostOwnership));
        // A new StartMonitoring for the same info is refused with
        // RemoteOwnershipWasPreviouslyTakenAway.
        var again = await BleMonitoringEngine.StartMonitoring(info, scope.Service);
        Assert.Equal(BleConnectError.RemoteOwnershipWasPreviouslyTakenAway, again.BleConnectError);
    }

    /// <summary>
    /// A printer that accepts connections at MTU 185 connects, and the session ends with the test's
    /// own Disconnect. MTU 23 fails at the MTU step and ends as a connection error. A printer
    /// taking no connections runs into the connect timeout.
    /// </summary>
    [Theory]
    [InlineData(true, 185, true, BleConnectError.Connected, DisconnectReason.UserDisconnect)]
    [InlineData(true, 23, false, BleConnectError.MTUIsTooSmall, DisconnectReason.ConnectionError)]
    [InlineData(false, 247, false, BleConnectError.ConnectionTimeout, DisconnectReason.SystemDisconnect)]
    public async Task A_connection_runs_its_gatt_requests_in_order_and_fails_at_the_step_that_fails(bool takesConnections, int mtu, bool connects, BleConnectError error, DisconnectReason reason)
    {
        using var scope = new BlePrinterScope("M511-0109", "00:11:22:33:55:09");
        scope.Printer.TakesConnections = takesConnections;
        scope.Printer.Mtu = mtu;
        // The info is built by hand, and the connection comes straight from BleConnectionFactory,
        // so neither discovery nor the monitoring engine takes part.
        var info = new BleGenericPrinterInformation(scope.Address) { Name = scope.Printer.Name, InitialPrinterName = scope.Printer.Name, DriverName = "M511" };
        var connection = new BleConnectionFactory(global::Android.App.Application.Context).CreateConnection(info, scope.Service);

        // The 40 s limit leaves room for the connection's own timeout in the last row.
        var connected = await connection.Connect().WaitAsync(TimeSpan.FromSeconds(40));
        // Disconnect is called even after a failed connect, to read how the session ended.
        var disconnected = await connection.Disconnect().WaitAsync(TimeSpan.FromSeconds(10));

        Assert.Equal(connects, connected.Connected);
        Assert.Equal(error, connected.BleConnectError);
        if (error == BleConnectError.ConnectionTimeout)
            // The dropped link (SystemDisconnect) and the failed connect (ConnectionError) race to end the session.
            Assert.Contains(disconnected.DisconnectReason, new[] { reason, DisconnectReason.ConnectionError });
        else
            Assert.Equal(reason, disconnected.DisconnectReason);
        // No row leaves a link open on the printer.
        Assert.Empty(scope.Printer.Links);
    }
}
