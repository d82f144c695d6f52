using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using WIO;
using WIO.Comm;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the radio controller as the SPI slave of the MCP2210 stand-in: reads each HDLC request
/// frame and answers with the reply payload that the test gives for it (none: stays silent),
/// framed and escaped as USB.cs reads it.
/// </summary>
public class ControllerSlave
{
    private readonly Func<byte[], byte[]> _reply;
    private readonly Queue<byte> _out = new Queue<byte>();
    private List<byte> _frame;
    private List<byte> _wire;
    private bool _escaped;

    /// <summary>Added to the checksum of every reply: 0 for a good one.</summary>
    public byte ChecksumError;

    /// <summary>Each request's payload, unescaped.</summary>
    public readonly BlockingCollection<byte[]> Requests = new BlockingCollection<byte[]>();

    /// <summary>Each request's bytes after the flag, as they came over the wire.</summary>
    public readonly List<byte[]> Wire = new List<byte[]>();

    public ControllerSlave(Func<byte[], byte[]> reply)
    {
        _reply = reply;
    }

    public byte Exchange(byte tx)
    {
        if (_out.Count > 0)
            return _out.Dequeue();

        if (tx == HDLC.FLAG_SEQUENCE)
        {
            _frame = new List<byte>();
            _wire = new List<byte>();
            _escaped = false;
            return HDLC.FLAG_SEQUENCE;
        }
        if (_frame == null)
            return HDLC.FLAG_SEQUENCE;

        _wire.Add(tx);
        if (tx == HDLC.CONTROL_ESCAPE && !_escaped)
        {
            _escaped = true;
            return HDLC.FLAG_SEQUENCE;
        }
        _frame.Add(_escaped ? (byte)(tx ^ HDLC.XOR_CONST) : tx);
        _escaped = false;

        if (_frame.Count > 2 && _frame.Count == 3 + (_frame[0] | _frame[1] << 8))
        {
            byte[] payload = _frame.Skip(2).Take(_frame.Count - 3).ToArray();
            bool intact = (byte)(payload.Sum(b => b) + _frame.Last()) == 0xFF;
            _frame = null;
            if (!intact)
                return HDLC.FLAG_SEQUENCE;
            Wire.Add(_wire.ToArray());
            byte[] reply = _reply(payload);
            if (reply != null)
                foreach (byte b in Frame(reply, ChecksumError))
                    _out.Enqueue(b);
            Requests.Add(payload);
        }
        return HDLC.FLAG_SEQUENCE;
    }

    /// <summary>
    /// A reply frame: flag, then length, payload and checksum, escaped; checksumError is added to
    /// the checksum.
    /// </summary>
    public static IEnumerable<byte> Frame(byte[] payload, byte checksumError)
    {
        var body = new List<byte> { (byte)payload.Length, (byte)(payload.Length >> 8) };
        body.AddRange(payload);
        body.Add((byte)(0xFF - payload.Sum(b => b) + checksumError));

        yield return HDLC.FLAG_SEQUENCE;
        foreach (byte b in body)
        {
            if (b == HDLC.FLAG_SEQUENCE || b == HDLC.CONTROL_ESCAPE || b == HDLC.XON || b == HDLC.XOFF)
            {
                yield return HDLC.CONTROL_ESCAPE;
                yield return (byte)(b ^ HDLC.XOR_CONST);
            }
            else
                yield return b;
        }
    }
}

/// <summary>
/// A CommManager joined as MainWindow joins it, with the controller attached to its adapter and
/// every event it raises collected in order.
/// </summary>
public sealed class Link : IDisposable
{
    public readonly CommManager Comm = new CommManager();
    public readonly ControllerSlave Controller;
    public readonly BlockingCollection<EventArgs> Events = new BlockingCollection<EventArgs>();

    public Link(Func<byte[], byte[]> reply, bool attached = true)
    {
        Controller = new ControllerSlave(reply);
        MCP2210.DevIO.SpiSlave = attached ? Controller.Exchange : (Func<byte, byte>)null;
        Comm.NewImageControllerData += (s, e) => Events.Add(e);
        Comm.NewModuleData += (s, e) => Events.Add(e);
        Comm.NewModuleConfigData += (s, e) => Events.Add(e);
        Comm.NewModuleStatusData += (s, e) => Events.Add(e);
        Comm.Start();
    }

    public void Attach()
    {
        MCP2210.DevIO.SpiSlave = Controller.Exchange;
        Comm.CheckConnection();
    }

    /// <summary>The next event of type T, passing over the others.</summary>
    public T Next<T>() where T : EventArgs
    {
        EventArgs e;
        while (Events.TryTake(out e, 5000))
            if (e is T)
                return (T)e;
        throw new TimeoutException("no " + typeof(T).Name);
    }

    /// <summary>The payload of the next request that reaches the controller.</summary>
    public byte[] NextRequest()
    {
        byte[] request;
        Assert.True(Controller.Requests.TryTake(out request, 5000), "no request reached the controller");
        return request;
    }

    public void Dispose()
    {
        Comm.Stop();
        MCP2210.DevIO.SpiSlave = null;
    }
}
