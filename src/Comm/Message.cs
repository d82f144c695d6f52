/*
 * Base for request messages. Subclasses fill the outgoing byte list and set the expected reply
 * size and ID. SetResponse then validates a reply and copies it so their accessors can read it.
 */
using System;
using System.Collections.Generic;

namespace WIO.Comm {

  public abstract class Message {
    protected List<Byte> _message = new List<Byte>();

    protected Byte[] _response;
    protected UInt32 _responseSize;
    protected Byte _responseId;

    /// <summary>
    /// Copies only the first size bytes; derived accessors index _response, so they need an earlier
    /// call that returned true.
    /// </summary>
    public Boolean SetResponse( byte[] response, UInt32 size ) {
      if ( ValidateResponse( ref response, ref size ) ) {
        _response = new Byte[size];
        Array.Copy( response, _response, size );
        return true;
      }
      return false;
    }

    protected virtual Boolean ValidateResponse( ref Byte[] response, ref UInt32 size ) {
      return ( ( size == _responseSize ) && ( response[0] == _responseId ) );
    }

    public List<Byte> ToBytes() {
      return _message;
    }

    public Byte GetCommandID() {
      return _message[0];
    }

    /// <summary>
    /// Copies three bytes into a zeroed four-byte buffer, so bytes 0x10,0x00,0x00 give 16 on a
    /// little-endian host.
    /// </summary>
    protected static UInt32 Get24BitFromArray( Byte[] array, Int32 index ) {
      Byte[] data = new Byte[4];
      Array.Copy( array, index, data, 0, 3 );
      return BitConverter.ToUInt32( data, 0 );
    }

  }

}
