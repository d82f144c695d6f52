/*
 * Converts the two analog-output failover values reported for a 0–10 V module into volts. A raw
 * 24-bit value with bit 23 set marks that output's failover as disabled; the constructor records
 * the flag and zeroes the value before any scaling.
 */
using System;

namespace WIO.Comm {

  public class A0to10Config : ModuleConfig {

    protected double _scale = 10;
    private const double _maxADC = 8388608; // 2^23

    private readonly UInt32 _failoverAOUT1;
    private readonly UInt32 _failoverAOUT2;
    private readonly Boolean _failoverAOUT1_en;
    private readonly Boolean _failoverAOUT2_en;

    public A0to10Config( Byte address, UInt32 failoverAOUT1, UInt32 failoverAOUT2 ) {
      _type = ModuleType.ANALOG_10V;
      _address = address;
      _failoverAOUT1 = failoverAOUT1;
      _failoverAOUT2 = failoverAOUT2;

      // Example: raw 0x800123 has bit 23 set, so AOUT1 failover is disabled and reads back as
      // 10/2^23 volts.
      if ( ( _failoverAOUT1 & 0x800000 ) > 0 ) {
        _failoverAOUT1_en = false;
        _failoverAOUT1 = 0;
      } else {
        _failoverAOUT1_en = true;
      }

      if ( ( _failoverAOUT2 & 0x800000 ) > 0 ) {
        _failoverAOUT2_en = false;
        _failoverAOUT2 = 0;
      } else {
        _failoverAOUT2_en = true;
      }

    }

    public Double FailoverAOUT1 {
      get {
        // Volts = 10 × (raw + 1) / 2^23, so raw 8388607 gives exactly 10.0.
        return ( _scale * ( _failoverAOUT1 + 1 ) / _maxADC );
      }
    }

    public Double FailoverAOUT2 {
      get {
        return ( _scale * ( _failoverAOUT2 + 1 ) / _maxADC );
      }
    }

    public Boolean FailoverAOUT1_en {
      get {
        return _failoverAOUT1_en;
      }
    }

    public Boolean FailoverAOUT2_en {
      get {
        return _failoverAOUT2_en;
      }
    }

  }

}
