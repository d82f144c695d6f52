/*
 * Turns raw per-module I/O readings into display values. The base holds the module address and
 * type. The digital image exposes four input bits as LED states. The analog images scale two
 * 24-bit readings, and each subclass sets the type and full-scale value in its constructor before
 * any reading is taken.
 */
using System;
using ActiproSoftware.Windows.Controls.Gauge;

namespace WIO.Comm {

  public abstract class ModuleImage {
    protected Byte _address;
    protected ModuleType _type;

    public Byte Address {
      get {
        return _address;
      }
    }

    public ModuleType Type {
      get {
        return _type;
      }
    }

  }


  public class DigitalImage : ModuleImage {
    /// <summary>
    /// Bits 0–3 hold DIN1–DIN4, and a set bit reads as LedState.On; for example, 0x05 lights DIN1
    /// and DIN3.
    /// </summary>
    private Byte _dinValues;

    public DigitalImage( Byte address, Byte dinValues ) {
      _type = ModuleType.DIGITAL;
      _address = address;
      _dinValues = dinValues;
    }

    public LedState DIN1 {
      get {
        return ( ( _dinValues & 0x01 ) > 0 ) ? LedState.On : LedState.Off;
      }
    }

    public LedState DIN2 {
      get {
        return ( ( _dinValues & 0x02 ) > 0 ) ? LedState.On : LedState.Off;
      }
    }

    public LedState DIN3 {
      get {
        return ( ( _dinValues & 0x04 ) > 0 ) ? LedState.On : LedState.Off;
      }
    }

    public LedState DIN4 {
      get {
        return ( ( _dinValues & 0x08 ) > 0 ) ? LedState.On : LedState.Off;
      }
    }

  }


  public class AnalogImage : ModuleImage {
    private const double _maxADC = 8388608; // 2^23

    private UInt32 _ain1;
    private UInt32 _ain2;
    /// <summary>
    /// Full-scale value assigned by each subclass constructor; if it stayed at 0, every reading
    /// would be 0.
    /// </summary>
    protected double _scale;

    protected AnalogImage( Byte address, UInt32 ain1, UInt32 ain2 ) {
      _address = address;
      _ain1 = ain1;
      _ain2 = ain2;
    }

    public Double AIN1 {
      get {
        // Reading = scale × (raw + 1) / 2^23, so raw 4194303 gives 5.0 on the 10 scale and 25.0 on
        // the 50 scale.
        return ( _scale * ( _ain1 + 1 ) / _maxADC );
      }
    }

    public Double AIN2 {
      get {
        return ( _scale * ( _ain2 + 1 ) / _maxADC );
      }
    }

  }


  public class Analog0to10Image : AnalogImage {

    public Analog0to10Image( Byte address, UInt32 ain1, UInt32 ain2 ) : base( address, ain1, ain2 ) {
      _type = ModuleType.ANALOG_10V;
      _scale = 10;
    }

  }


  public class Analog4to20Image : AnalogImage {

    public Analog4to20Image( Byte address, UInt32 ain1, UInt32 ain2 ) : base( address, ain1, ain2 ) {
      _type = ModuleType.ANALOG_20MA;
      _scale = 50;
    }

  }

}
