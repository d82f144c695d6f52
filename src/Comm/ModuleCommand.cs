/*
 * Commands that SendModuleCommand carries to one module, after its own ID. The analog failover
 * commands are one 8-byte module record, as ModuleConfigRequest reads it back: address, module
 * type, then the AOUT1 and AOUT2 failover values as 24-bit fields, scaled as ForceAOUTCommand
 * scales a value, or 0x800000 (bit 23) for an output whose failover is disabled.
 */
using System;
using System.Collections.Generic;

namespace WIO.Comm {

  public abstract class ModuleCommand {
    protected List<Byte> _command = new List<Byte>();

    public List<Byte> ToBytes() {
      return _command;
    }
  }


  public class SetA0to10FailoverCmd : ModuleCommand {
    private static readonly Byte[] _failoverDisabled = { 0x00, 0x00, 0x80 };

    public SetA0to10FailoverCmd( byte address, bool aout1Enabled, double aout1, bool aout2Enabled, double aout2 )
      : this( address, ModuleType.ANALOG_10V, 10.0, aout1Enabled, aout1, aout2Enabled, aout2 ) {
    }

    protected SetA0to10FailoverCmd( byte address, ModuleType type, double scale, bool aout1Enabled, double aout1, bool aout2Enabled, double aout2 ) {
      _command.Add( address );
      _command.Add( (byte)type );
      _command.AddRange( aout1Enabled ? ForceAOUTCommand.ConvertAnalogToDigital( aout1, scale ) : _failoverDisabled );
      _command.AddRange( aout2Enabled ? ForceAOUTCommand.ConvertAnalogToDigital( aout2, scale ) : _failoverDisabled );
    }
  }


  public class SetA4to20FailoverCmd : SetA0to10FailoverCmd {

    public SetA4to20FailoverCmd( byte address, bool aout1Enabled, double aout1, bool aout2Enabled, double aout2 )
      : base( address, ModuleType.ANALOG_20MA, 50.0, aout1Enabled, aout1, aout2Enabled, aout2 ) {
    }
  }

}
