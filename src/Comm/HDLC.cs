/*
 * The HDLC framing bytes of the SPI link: a frame starts with FLAG_SEQUENCE, and any of the four
 * special bytes inside it goes as CONTROL_ESCAPE followed by the byte XOR XOR_CONST.
 */
using System;

namespace WIO.Comm {

  public static class HDLC {
    public const Byte FLAG_SEQUENCE = 0x7E;
    public const Byte CONTROL_ESCAPE = 0x7D;
    public const Byte XON = 0x11;
    public const Byte XOFF = 0x13;
    public const Byte XOR_CONST = 0x20;
  }

}
