/*
 * The failover values reported for a 4–20 mA module: read as for a 0–10 V module, on the full
 * scale of 50 that the 4–20 mA images use.
 */
using System;

namespace WIO.Comm {

  public class A4to20Config : A0to10Config {

    public A4to20Config( Byte address, UInt32 failoverAOUT1, UInt32 failoverAOUT2 ) : base( address, failoverAOUT1, failoverAOUT2 ) {
      _type = ModuleType.ANALOG_20MA;
      _scale = 50;
    }

  }

}
