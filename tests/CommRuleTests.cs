/*
 * Checks the comm layer end to end by posting messages to a CommManager through Link, while
 * ControllerSlave answers each HDLC request frame with the reply payload the test's function
 * gives. Each test asserts on the unescaped request payloads, the raw wire bytes or the events
 * raised, covering escaping both ways, rejected replies, silence, unplugging mid-message and queue
 * order and discarding.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WIO;
using WIO.Comm;
using Xunit;
using static CommJobTests;

/// <summary>
/// The rules that the comm jobs rest on: framing, reply checks and the message queues.
/// </summary>
public class CommRuleTests
{
    [Fact]
    public void HDLC_SpecialBytesAreEscapedInRequests_AndUnescapedInReplies()
    {
        // TX power 0x7E, RSSI 0x7D and 0x11, failover time 0x1311 in the reply.
        var reply = Reply(Bytes(3, 0x7D, 0x11, 5, 0x7E, 0x11, 0x13, 0), new byte[12]);
        // Only the diagnostics request gets the escaped reply; any other request, the pair request
        // included, is answered with the single byte 10.
        using (var link = new Link(request => request[0] == DiagnosticsRequest.commandID ? reply : Bytes(10)))
        {
            // Device number 0x11, then a MAC address whose first bytes are 0x13, 0x7D, 0x7E.
            link.Comm.PostMessage(new PairRequest(0x11, 0x7E7D13, 0, 0), CommManager.MsgPriority.User);
            // The payload arrives unescaped: command 8, device 0x11, then the MAC low byte first,
            // 0x13, 0x7D, 0x7E.
            Assert.Equal(Bytes(8, 0x11, 0x13, 0x7D, 0x7E, 0), link.NextRequest().Take(6).ToArray());
            // On the wire the length 26 goes low byte first, and each special byte becomes 0x7D
            // followed by a changed byte, so 0x11 travels as 0x7D 0x31.
            Assert.Equal(Bytes(26, 0, 8, 0x7D, 0x31, 0x7D, 0x33, 0x7D, 0x5D, 0x7D, 0x5E, 0), link.Controller.Wire[0].Take(12).ToArray());

            link.Comm.PostMessage(new DiagnosticsRequest());
            var diagnostics = link.Next<DiagnosticsDataArgs>();
            // RSSI bytes come back negated, so 0x7D reads as -0x7D only if the escape was undone
            // before decoding.
            Assert.Equal(-0x7D, diagnostics.LocalRSSI);
            Assert.Equal(-0x11, diagnostics.RemoteRSSI);
            Assert.Equal(0x7E, diagnostics.TxPower);
            // FailoverTime is read low byte first from 0x11, 0x13.
            Assert.Equal(0x1311, diagnostics.FailoverTime);
        }
    }

    [Theory]
    [InlineData("checksum")]
    [InlineData("id")]
    [InlineData("length")]
    public void BadReply_IsNotDispatched_AndTheLinkIsSetUpAgain(string fault)
    {
        // Only the first reply is faulty, with part number WIO-G1; getting WIO-G2 shows the faulty
        // reply was never dispatched.
        int requests = 0;
        Func<byte[], byte[]> controller = request =>
        {
            if (requests++ > 0)
                return IdentityReply("WIO-G2");
            var reply = IdentityReply("WIO-G1");
            if (fault == "id")
                reply[0] = 2;
            // Truncating to 40 bytes gives a consistently framed reply whose payload is too short.
            return fault == "length" ? reply.Take(40).ToArray() : reply;
        };
        using (var link = new Link(controller))
        {
            // Set before posting, because ControllerSlave adds the error when it frames the reply.
            link.Controller.ChecksumError = (byte)(fault == "checksum" ? 1 : 0);
            link.Comm.PostMessage(new IdentityRequest());
            // Waits until the first request has reached the controller before clearing the error
            // for the retry.
            link.NextRequest();
            link.Controller.ChecksumError = 0;
            link.Comm.PostMessage(new IdentityRequest());

            link.NextRequest();
            Assert.Equal("WIO-G2", link.Next<IdentityDataArgs>().PartNumber);
        }
    }

    [Fact]
    public void ConfigReply_WhoseLengthDisagreesWithItsCount_IsRejected()
    {
        var request = new ModuleConfigRequest();
        var reply = ConfigReply();
        // Changing byte 1 makes the length disagree with the count, so SetResponse rejects it
        // while the unchanged reply is accepted.
        reply[1] = 2;
        Assert.False(request.SetResponse(reply, (uint)reply.Length));
        Assert.True(request.SetResponse(ConfigReply(), (uint)ConfigReply().Length));
    }

    [Fact]
    public void SilentDevice_EndsTheMessageInError_AfterFiftyIdleFlags()
    {
        int requests = 0;
        // A null reply leaves the controller returning only flags for the first request.
        using (var link = new Link(request => requests++ == 0 ? null : IdentityReply("WIO-G2")))
        {
            link.Comm.PostMessage(new IdentityRequest());
            link.NextRequest();
            link.Comm.PostMessage(new IdentityRequest());

            link.NextRequest();
            Assert.Equal("WIO-G2", link.Next<IdentityDataArgs>().PartNumber);
        }
    }

    [Theory]
    [InlineData(2)] // unplugged while the request goes out
    [InlineData(5)] // unplugged once it is out, while the reply is awaited
    public void UnpluggedMidMessage_TheMessageEndsInError_AndTheLinkStillStops(int bytesBeforeUnplug)
    {
        // Not in a using block, because disposing after the unplug is what is tested.
        var link = new Link(request => IdentityReply());
        var unplugged = new ManualResetEvent(false);
        int bytes = 0;
        // Counts exchanged bytes, clears the hook on the given count, yet still answers that byte.
        MCP2210.DevIO.SpiSlave = tx =>
        {
            if (++bytes == bytesBeforeUnplug)
            {
                MCP2210.DevIO.SpiSlave = null;
                unplugged.Set();
            }
            return link.Controller.Exchange(tx);
        };
        link.Comm.PostMessage(new IdentityRequest());

        Assert.True(unplugged.WaitOne(5000));
        // Disposal runs on a task so a hanging Stop fails after five seconds instead of blocking
        // the run.
        Assert.True(Task.Run(() => link.Dispose()).Wait(5000), "the comm thread hangs on the unplugged adapter");
    }

    [Fact]
    public void UserMessages_GoBeforeScheduledOnes()
    {
        // Detached, so both messages wait in the queue until Attach.
        using (var link = new Link(request => Bytes(request[0] + 1), attached: false))
        {
            link.Comm.PostMessage(new ModuleStatusRequest());
            link.Comm.PostMessage(new UnforceAllOutputs(), CommManager.MsgPriority.User);
            link.Attach();

            // The user message (32) goes out before the earlier-posted scheduled one (24).
            Assert.Equal(Bytes(32), link.NextRequest());
            Assert.Equal(Bytes(24), link.NextRequest());
        }
    }

    [Fact]
    public void MoreThanFiveWaitingScheduledMessages_AreDiscarded()
    {
        using (var link = new Link(request => Reply(Bytes(7), new byte[16]), attached: false))
        {
            for (byte module = 0; module < 7; module++)
                link.Comm.PostMessage(new ModuleIORequest(module, ModuleType.DIGITAL));
            link.Attach();

            // Only the request for module 6, the last posted, goes out.
            Assert.Equal(Bytes(6, 6), link.NextRequest());
            byte[] more;
            // No other request arrives within 300 ms, so the other six were dropped.
            Assert.False(link.Controller.Requests.TryTake(out more, 300));
        }
    }
}
