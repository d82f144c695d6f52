/*
 * Drives each job of the comm layer end to end. A test builds a Link around a function that turns
 * each request the controller receives into reply bytes, then posts a request or command to
 * link.Comm. It then checks either the next event args raised, through Next<T>, or the raw bytes
 * the controller got, through NextRequest. The static helpers build replies from concatenated byte
 * arrays and NUL-padded text fields. The last two tests check WorkerThread and PriorityQueue on
 * their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ActiproSoftware.Windows.Controls.Gauge;
using WIO;
using WIO.Comm;
using Xunit;

/// <summary>
/// One test a job of the comm layer, through CommManager, USB and the MCP2210 stand-in, with
/// the controller played by ControllerSlave.
/// </summary>
public class CommJobTests
{
    internal static byte[] Bytes(params int[] values)
    {
        return values.Select(v => (byte)v).ToArray();
    }

    /// <summary>
    /// Pads with '\0' to size characters before encoding, so ASCII text fills exactly size bytes:
    /// Text("2.05", 10) is four characters then six zero bytes. Longer text is not cut, and a
    /// non-ASCII character takes more than one byte, so either would shift every later field.
    /// </summary>
    internal static byte[] Text(string text, int size)
    {
        return Encoding.UTF8.GetBytes(text.PadRight(size, '\0'));
    }

    internal static byte[] Reply(params byte[][] parts)
    {
        return parts.SelectMany(p => p).ToArray();
    }

    /// <summary>
    /// An identity reply as used here: a leading 1, a 12-byte part number, a 10-byte firmware
    /// version, a 10-byte RF link status, then 8 bytes no test checks.
    /// </summary>
    internal static byte[] IdentityReply(string partNumber = "WIO-G1")
    {
        return Reply(Bytes(1), Text(partNumber, 12), Text("2.05", 10), Text("LINKED", 10), Text("ABCDEFGH", 8));
    }

    [Fact]
    public void Link_AttachedAdapterIsReported_AndNothingGoesOutWithoutOne()
    {
        using (var link = new Link(request => IdentityReply(), attached: false))
        {
            link.Comm.PostMessage(new IdentityRequest());
            link.Comm.CheckConnection();
            EventArgs e;
            // With no adapter attached, nothing happens: no event arrives within 300 ms and the
            // controller sees no request, although one was posted and a connection check was asked
            // for.
            Assert.False(link.Events.TryTake(out e, 300));
            Assert.Empty(link.Controller.Requests);

            link.Attach();
            // Once the adapter is attached, a connection event with Connected true arrives. The
            // controller's first request is then the single byte 0, the identity request's ID.
            Assert.True(link.Next<ConnectedDataArgs>().Connected);
            Assert.Equal(Bytes(0), link.NextRequest());
        }
    }

    [Fact]
    public void Identity_IsReadFromTheReply()
    {
        using (var link = new Link(request => IdentityReply()))
        {
            link.Comm.PostMessage(new IdentityRequest());

            var identity = link.Next<IdentityDataArgs>();
            Assert.Equal(ImageControllerDataArgs.ArgsType.Identity, identity.Args_Type);
            Assert.Equal("WIO-G1", identity.PartNumber);
            Assert.Equal("2.05", identity.FirmwareVersion);
            Assert.Equal("LINKED", identity.RFLinkStatus);
        }
    }

    [Fact]
    public void Diagnostics_AreReadFromTheReply()
    {
        // A diagnostics reply led by 3. The bytes 70 and 85 come back as RSSI -70 and -85 and
        // TxPower as 3. The failover time 250 is two bytes from BitConverter, low byte first on
        // little-endian machines. The ESD byte is 1, and twelve zero bytes follow.
        var reply = Reply(Bytes(3, 70, 85, 5, 3), BitConverter.GetBytes((ushort)250), Bytes(1), new byte[12]);
        using (var link = new Link(request => reply))
        {
            link.Comm.PostMessage(new DiagnosticsRequest());

            var diagnostics = link.Next<DiagnosticsDataArgs>();
            Assert.Equal(ImageControllerDataArgs.ArgsType.Diagnostics, diagnostics.Args_Type);
            Assert.Equal(-70, diagnostics.LocalRSSI);
            Assert.Equal(-85, diagnostics.RemoteRSSI);
            Assert.Equal(3, diagnostics.TxPower);
            Assert.Equal(250, diagnostics.FailoverTime);
            Assert.True(diagnostics.IsESD);
        }
    }

    [Fact]
    public void RadioSettings_ReachTheDevice_AndTheirRepliesAreAccepted()
    {
        // The controller picks its answer by the request's first byte, its ID: 10 for the transmit
        // power request and 19 for any other.
        using (var link = new Link(request => request[0] == SetRadioTxPower.commandID ? Bytes(10) : Bytes(19)))
        {
            link.Comm.PostMessage(new SetRadioTxPower(3), CommManager.MsgPriority.User);
            Assert.Equal(Bytes(14, 3), link.NextRequest());
            link.Comm.PostMessage(new SetFailoverTime(500), CommManager.MsgPriority.User);
            // 500 is 0x01F4, so after ID 18 it goes as F4 01, low byte first.
            Assert.Equal(Bytes(18, 0xF4, 0x01), link.NextRequest());
        }
        Assert.True(new SetRadioTxPower(3).SetResponse(Bytes(10), 1));
        Assert.True(new SetFailoverTime(500).SetResponse(Bytes(19), 1));
    }

    /// <summary>
    /// A configuration reply: 5, the module count 3, then one 8-byte record per module of address,
    /// type and six data bytes. The digital record's first data byte is its DIP switch byte. The
    /// analog records hold AOUT1 and AOUT2 as 24-bit fields, low byte first: 0x3FFFFF on the
    /// 10-scale is 5.0, 0x1FFFFF on the 50-scale is 12.5, and 0x800000 marks a disabled output.
    /// </summary>
    internal static byte[] ConfigReply()
    {
        return Reply(Bytes(5, 3),
                     Bytes(0, (int)ModuleType.DIGITAL, 0xA5, 0, 0, 0, 0, 0),
                     Bytes(1, (int)ModuleType.ANALOG_10V, 0xFF, 0xFF, 0x3F, 0x00, 0x00, 0x80),
                     Bytes(2, (int)ModuleType.ANALOG_20MA, 0x00, 0x00, 0x80, 0xFF, 0xFF, 0x1F));
    }

    [Fact]
    public void ModuleDiscovery_ReadsEachConfiguredModule()
    {
        using (var link = new Link(request => ConfigReply()))
        {
            link.Comm.PostMessage(new ModuleConfigRequest());

            var config = link.Next<ModuleConfigDataArgs>();
            Assert.Equal(3, config.ConfiguredModules);

            var digital = Assert.IsType<DigitalConfig>(config.Configs[0]);
            Assert.Equal(0, digital.Address);
            Assert.Equal(0xA5, digital.DipSwitchCfg);

            var analog10V = Assert.IsType<A0to10Config>(config.Configs[1]);
            Assert.Equal(ModuleType.ANALOG_10V, analog10V.Type);
            Assert.Equal(5.0, analog10V.FailoverAOUT1, 6);
            Assert.True(analog10V.FailoverAOUT1_en);
            Assert.False(analog10V.FailoverAOUT2_en);

            var analog20mA = Assert.IsType<A4to20Config>(config.Configs[2]);
            Assert.Equal(2, analog20mA.Address);
            Assert.Equal(ModuleType.ANALOG_20MA, analog20mA.Type);
            Assert.False(analog20mA.FailoverAOUT1_en);
            Assert.True(analog20mA.FailoverAOUT2_en);
            Assert.Equal(12.5, analog20mA.FailoverAOUT2, 6);
        }
    }

    [Fact]
    public void ModuleStatus_GivesTheMasksAndFailoverState()
    {
        // A status reply led by 25: remote modules 07 01 and local modules 05 00, each low byte
        // first, then failover state 1.
        using (var link = new Link(request => Bytes(25, 0x07, 0x01, 0x05, 0x00, 1)))
        {
            link.Comm.PostMessage(new ModuleStatusRequest());

            var status = link.Next<ModuleStatusDataArgs>();
            Assert.Equal(0x0107, status.RemoteModules);
            Assert.Equal(0x0005, status.LocalModules);
            Assert.True(status.FailedOver);
        }
    }

    [Fact]
    public void ModuleIO_ReadsDigitalLedsAndAnalogValuesOnBothScales()
    {
        // Keyed by request[1], the module address. After the leading 7, the first 8-byte record
        // feeds OutputsImage and the second feeds InputsImage; the analog replies show this by
        // leaving the first record zero. Bit 0 of the digital state byte is channel 1, so 0x09
        // gives On, Off, Off, On and 0x06 the opposite.
        var replies = new Dictionary<int, byte[]>
        {
            { 3, Reply(Bytes(7), Bytes(3, (int)ModuleType.DIGITAL, 0x06, 0, 0, 0, 0, 0), Bytes(3, (int)ModuleType.DIGITAL, 0x09, 0, 0, 0, 0, 0)) },
            { 4, Reply(Bytes(7), new byte[8], Bytes(4, (int)ModuleType.ANALOG_10V, 0xFF, 0xFF, 0x3F, 0xFF, 0xFF, 0x7F)) },
            { 5, Reply(Bytes(7), new byte[8], Bytes(5, (int)ModuleType.ANALOG_20MA, 0xFF, 0xFF, 0x3F, 0xFF, 0xFF, 0x1F)) },
        };
        using (var link = new Link(request => replies[request[1]]))
        {
            link.Comm.PostMessage(new ModuleIORequest(3, ModuleType.DIGITAL));
            var digital = link.Next<ModuleDataArgs>();
            Assert.Equal(3, digital.ModuleID);
            Assert.Equal(ModuleType.DIGITAL, digital.Module_Type);
            var inputs = (DigitalImage)digital.InputsImage;
            var outputs = (DigitalImage)digital.OutputsImage;
            Assert.Equal(new[] { LedState.On, LedState.Off, LedState.Off, LedState.On }, new[] { inputs.DIN1, inputs.DIN2, inputs.DIN3, inputs.DIN4 });
            Assert.Equal(new[] { LedState.Off, LedState.On, LedState.On, LedState.Off }, new[] { outputs.DIN1, outputs.DIN2, outputs.DIN3, outputs.DIN4 });

            link.Comm.PostMessage(new ModuleIORequest(4, ModuleType.ANALOG_10V));
            var analog10V = (AnalogImage)link.Next<ModuleDataArgs>().InputsImage;
            // On the 10-scale 0x3FFFFF reads 5.0 and 0x7FFFFF reads 10.0. On the 50-scale below,
            // 0x3FFFFF reads 25.0 and 0x1FFFFF reads 12.5.
            Assert.Equal(5.0, analog10V.AIN1, 6);
            Assert.Equal(10.0, analog10V.AIN2, 6);

            link.Comm.PostMessage(new ModuleIORequest(5, ModuleType.ANALOG_20MA));
            var analog20mA = link.Next<ModuleDataArgs>();
            Assert.Equal(ModuleType.ANALOG_20MA, analog20mA.Module_Type);
            Assert.Equal(25.0, ((AnalogImage)analog20mA.InputsImage).AIN1, 6);
            Assert.Equal(12.5, ((AnalogImage)analog20mA.InputsImage).AIN2, 6);
        }
    }

    [Fact]
    public void Forcing_SendsTheOutputAndValue()
    {
        using (var link = new Link(request => Bytes(23)))
        {
            link.Comm.PostMessage(new ForceDOUTCommand(3, true, 2, 1), CommManager.MsgPriority.User);
            // A force request: ID 22, module, output, force flag, then the value as a 24-bit
            // field, so the digital value 1 goes as 01 00 00.
            Assert.Equal(Bytes(22, 3, 2, 1, 1, 0, 0), link.NextRequest());
            link.Comm.PostMessage(new ForceAOUTCommand(4, true, 1, 5.0, false), CommManager.MsgPriority.User);
            Assert.Equal(Bytes(22, 4, 1, 1, 0xFF, 0xFF, 0x3F), link.NextRequest());
            // The last argument picks the 50-scale, so 12.5 goes as FF FF 1F. A false force flag
            // sends 0 but still carries the value.
            link.Comm.PostMessage(new ForceAOUTCommand(5, false, 2, 12.5, true), CommManager.MsgPriority.User);
            Assert.Equal(Bytes(22, 5, 2, 0, 0xFF, 0xFF, 0x1F), link.NextRequest());
        }
    }

    [Fact]
    public void Failsafe_IsReadBackAsItWasSent()
    {
        // The controller keeps the last failover record it was sent and reports it as its
        // configuration.
        byte[] record = null;
        Func<byte[], byte[]> controller = request =>
        {
            // ID 20 is SendModuleCommand, and the rest of that request is the module record. Any
            // other request gets a one-module configuration reply holding that record.
            if (request[0] == SendModuleCommand.commandID)
            {
                record = request.Skip(1).ToArray();
                return Bytes(21);
            }
            return Reply(Bytes(5, 1), record);
        };
        using (var link = new Link(controller))
        {
            link.Comm.PostMessage(new SendModuleCommand(new SetA0to10FailoverCmd(1, true, 7.5, false, 2.0)), CommManager.MsgPriority.User);
            // Address 1 and the type come first. Then 7.5 on the 10-scale goes as FF FF 5F, and
            // the disabled marker 00 00 80 stands for AOUT2, whose 2.0 is not sent.
            Assert.Equal(Bytes(20, 1, (int)ModuleType.ANALOG_10V, 0xFF, 0xFF, 0x5F, 0x00, 0x00, 0x80), link.NextRequest());
            link.Comm.PostMessage(new ModuleConfigRequest());
            var analog10V = (A0to10Config)link.Next<ModuleConfigDataArgs>().Configs[0];
            Assert.Equal(1, analog10V.Address);
            Assert.True(analog10V.FailoverAOUT1_en);
            Assert.Equal(7.5, analog10V.FailoverAOUT1, 6);
            Assert.False(analog10V.FailoverAOUT2_en);

            link.Comm.PostMessage(new SendModuleCommand(new SetA4to20FailoverCmd(2, false, 4.0, true, 18.75)), CommManager.MsgPriority.User);
            // Waiting until the command has reached the controller makes sure the stored record is
            // the new one before the configuration request is posted.
            link.NextRequest();
            link.Comm.PostMessage(new ModuleConfigRequest());
            var analog20mA = (A4to20Config)link.Next<ModuleConfigDataArgs>().Configs[0];
            Assert.Equal(2, analog20mA.Address);
            Assert.False(analog20mA.FailoverAOUT1_en);
            Assert.True(analog20mA.FailoverAOUT2_en);
            Assert.Equal(18.75, analog20mA.FailoverAOUT2, 6);
        }
    }

    [Fact]
    public void UnforceAllAndPairing_ReachTheDevice_AndTheirRepliesAreAccepted()
    {
        using (var link = new Link(request => Bytes(request[0] == UnforceAllOutputs.commandID ? 33 : 10)))
        {
            link.Comm.PostMessage(new UnforceAllOutputs(), CommManager.MsgPriority.User);
            Assert.Equal(Bytes(32), link.NextRequest());
            link.Comm.PostMessage(new PairRequest(1, 0x0102030405060708, 0x1112131415161718, 0x2122232425262728), CommManager.MsgPriority.User);
            // Pairing sends ID 8, the byte 1, then the three 64-bit values as BitConverter lays
            // them out.
            Assert.Equal(Reply(Bytes(8, 1), BitConverter.GetBytes(0x0102030405060708UL), BitConverter.GetBytes(0x1112131415161718UL), BitConverter.GetBytes(0x2122232425262728UL)), link.NextRequest());
            link.Comm.PostMessage(new UnpairRequest(), CommManager.MsgPriority.User);
            Assert.Equal(Bytes(9), link.NextRequest());
        }
        Assert.True(new UnforceAllOutputs().SetResponse(Bytes(33), 1));
        Assert.True(new PairRequest(1, 0, 0, 0).SetResponse(Bytes(10), 1));
        Assert.True(new UnpairRequest().SetResponse(Bytes(10), 1));
    }

    [Fact]
    public void WorkerThread_RunsItsWorkUntilStopped()
    {
        var started = new ManualResetEvent(false);
        bool finished = false;
        WorkerThread worker = null;
        worker = new WorkerThread(() =>
        {
            started.Set();
            // The lambda reads worker only when the thread runs it, after the assignment is done.
            // It blocks on the worker's stop event, so the work keeps running until Stop.
            worker._stopEvent.WaitOne();
            finished = true;
        });

        worker.Start();
        Assert.True(started.WaitOne(5000));
        Assert.False(finished);
        worker.Stop();
        // Stop returns only after the work has returned, so finished is already true here.
        Assert.True(finished);

        // Started again after Stop, it runs its work again.
        started.Reset();
        finished = false;
        worker.Start();
        Assert.True(started.WaitOne(5000));
        worker.Stop();
        Assert.True(finished);

        // A work function that returns at once does not keep Start waiting.
        for (int i = 0; i < 200; i++)
            Assert.True(Task.Run(() => new WorkerThread(() => { }).Start()).Wait(5000), "Start does not return");
    }

    [Fact]
    public void PriorityQueue_TakesTheHighestPriorityFirst_InOrderWithinOne()
    {
        var queue = new PriorityQueue<int, string>();
        queue.Enqueue(0, "a");
        queue.Enqueue(1, "b");
        queue.Enqueue(0, "c");
        queue.Enqueue(1, "d");
        queue.Enqueue(2, "e");
        // Enqueue takes the priority first. DiscardPriority drops everything queued at priority 2,
        // here only e.
        queue.DiscardPriority(2);

        Assert.Equal(2, queue.GetPriorityCount(0));
        // Higher priority numbers come out first, and items of one priority leave in the order
        // they entered: b, d, then a, c.
        Assert.Equal(new[] { "b", "d", "a", "c" }, new[] { queue.Dequeue(), queue.Dequeue(), queue.Dequeue(), queue.Dequeue() });
        Assert.True(queue.IsEmpty());
    }
}
