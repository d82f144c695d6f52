/*
 * Each class builds one request for the link: the command ID first, then its arguments, along with
 * the reply length and reply ID it expects. Most replies are checked against commandID + 1, except
 * pairing (+2) and radio power (fixed 10). Requests with data read their validated reply at fixed
 * byte offsets. The config and I/O requests split the reply into 8-byte per-module records and
 * build ModuleConfig or ModuleImage objects from them according to module type. Multi-byte fields
 * go through BitConverter, so their byte order follows the host.
 */
using System;

namespace WIO.Comm {

  public class IdentityRequest : Message {
    public const byte commandID = 0;

    public IdentityRequest() {
      _message.Add( commandID );
      // 41 bytes = reply ID, a 12-byte part number, a 10-byte firmware version, a 10-byte link
      // status and an 8-byte link address.
      _responseSize = 41;
      _responseId = (byte)( commandID + 1 );
    }

    public String PartNumber {
      get {
        return System.Text.Encoding.UTF8.GetString( _response, 1, 12 ).TrimEnd( '\0' );
      }
    }

    public String FirmwareVersion {
      get {
        return System.Text.Encoding.UTF8.GetString( _response, 13, 10 ).TrimEnd( '\0' );
      }
    }

    public String RFLinkStatus {
      get {
        return System.Text.Encoding.UTF8.GetString( _response, 23, 10 ).TrimEnd( '\0' );
      }
    }

    public String RFLinkAddress {
      get {
        // Unlike the other text fields, all eight bytes are kept, with no NUL trimming.
        return System.Text.Encoding.UTF8.GetString( _response, 33, 8 );
      }
    }
  }

  public class PairRequest : Message {
    public const byte commandID = 8;

    /// <summary>
    /// The request is 26 bytes: ID, device number, then the MAC address and the two AES key halves
    /// at 8 bytes each.
    /// </summary>
    public PairRequest( byte deviceNumber, UInt64 rfLinkMacAddr, UInt64 AESHi, UInt64 AESLo) {
      _message.Add( commandID );
      _message.Add( deviceNumber );
      _message.AddRange( BitConverter.GetBytes( rfLinkMacAddr ) );
      _message.AddRange( BitConverter.GetBytes( AESHi ) );
      _message.AddRange( BitConverter.GetBytes( AESLo ) );
      _responseSize = 1;
      _responseId = (byte)( commandID + 2 );
    }
  }

  public class UnpairRequest : Message {
    public const byte commandID = 9;

    public UnpairRequest() {
      _message.Add( commandID );
      _responseSize = 1;
      _responseId = (byte)( commandID + 1 );
    }
  }

  public class DiagnosticsRequest : Message {
    public const byte commandID = 2;

    public DiagnosticsRequest() {
      _message.Add( commandID );
      // Layout after the ID: local and remote RSSI, channel, TX power, a 2-byte failover time at
      // 5, ESD state at 7, then three 4-byte counters at 8, 12 and 16.
      _responseSize = 20;
      _responseId = (byte)( commandID + 1 );
    }

    public Int16 LocalRSSI {
      get {
        // The reply carries signal strength as a positive magnitude; 70 is returned as -70.
        return (Int16)( -_response[1] );
      }
    }

    public Int16 RemoteRSSI {
      get {
        return (Int16)( -_response[2] );
      }
    }

    public Byte RFChannel {
      get {
        return _response[3];
      }
    }

    public Byte TxPower {
      get {
        return _response[4];
      }
    }

    public UInt16 FailoverTime {
      get {
        return BitConverter.ToUInt16( _response, 5 );
      }
    }

    public Byte ESDState {
      get {
        return _response[7];
      }
    }

    public UInt32 CycleErrors {
      get {
        return BitConverter.ToUInt32( _response, 8 );
      }
    }

    public UInt32 Failovers {
      get {
        return BitConverter.ToUInt32( _response, 12 );
      }
    }

    public UInt32 Replays {
      get {
        return BitConverter.ToUInt32( _response, 16 );
      }
    }

  }

  public class ModuleConfigRequest : Message {
    public const byte commandID = 4;

    public ModuleConfigRequest() {
      _message.Add( commandID );
      _responseSize = 2;
      _responseId = (byte)( commandID + 1 );
    }

    /// <summary>
    /// Reply length varies: 2 header bytes plus 8 per module, so a count of 3 needs exactly 26
    /// bytes.
    /// </summary>
    protected override bool ValidateResponse( ref byte[] response, ref UInt32 size ) {
      if ( size >= _responseSize ) {
        if ( ( response[0] == _responseId ) && ( response[1] * 8 + _responseSize ) == size ) {
          return true;
        }
      }
      return false;
    }

    public Byte ConfiguredModules {
      get {
        return _response[1];
      }
    }

    public ModuleConfig[] ModuleConfigs {
      get {
        ModuleConfig[] module_configs = new ModuleConfig[ConfiguredModules];
        Int32 arrayIndex = 2;

        // Each record is 8 bytes. Address and type are read with the post-increments, then += 6
        // skips the payload, so record i starts at 2 + 8i.
        for ( Int32 i = 0, j = 0; i < ConfiguredModules; i++, arrayIndex += 6 ) {
          byte addr = _response[arrayIndex++];
          ModuleType type = (ModuleType)_response[arrayIndex++];

          // Records of any other type are skipped and j does not advance, so the trailing slots of
          // the array stay null.
          switch ( type ) {
            case ModuleType.DIGITAL:
              // Digital records pass only the first payload byte.
              module_configs[j++] = new DigitalConfig( addr, _response[arrayIndex] );
              break;
            case ModuleType.ANALOG_20MA:
              module_configs[j++] = new A4to20Config( addr, Get24BitFromArray( _response, arrayIndex ), Get24BitFromArray( _response, arrayIndex + 3 ) );
              break;
            case ModuleType.ANALOG_10V:
              // Analog payloads hold two 24-bit failover values, at payload offsets 0 and 3.
              module_configs[j++] = new A0to10Config( addr, Get24BitFromArray( _response, arrayIndex ), Get24BitFromArray( _response, arrayIndex + 3 ) );
              break;
          }

        }

        return module_configs;
      }
    }

  }

  public class ModuleStatusRequest : Message {
    public const byte commandID = 24;

    public ModuleStatusRequest() {
      _message.Add( commandID );
      _responseSize = 6; // 1 byte response ID + 2 ushort modules + 1 byte failover state
      _responseId = (byte)( commandID + 1 );
    }

    public ushort ActiveRemoteModules {
      get {
        return BitConverter.ToUInt16( _response, 1 );
      }
    }

    public ushort ActiveLocalModules {
      get {
        return BitConverter.ToUInt16( _response, 3 );
      }
    }

    public Boolean FailoverState {
      get {
        return ( _response[5] != 0 );
      }
    }

  }

  public class ModuleIORequest : Message {
    public const byte commandID = 6;

    private readonly ModuleType _type;

    public ModuleIORequest( byte moduleID, ModuleType type ) {
      _type = type;
      _message.Add( commandID );
      _message.Add( moduleID );
      _responseSize = 17; // 1 byte response ID + 2 ModuleImages of size 8
      _responseId = (byte)( commandID + 1 );
    }

    public ModuleType Type {
      get {
        return _type;
      }
    }

    public Byte ModuleID {
      get {
        // The module ID is read back from the request, not from the reply.
        return _message[1];
      }
    }

    public ModuleImage OutputsImage {
      get {
        return GetImageFromArray( _response, 1 );
      }
    }

    public ModuleImage InputsImage {
      get {
        return GetImageFromArray( _response, 9 );
      }
    }

    /// <summary>
    /// Reads one 8-byte image: address at index, type at index + 1, then either one digital byte or
    /// two 24-bit analog values; unknown types yield null.
    /// </summary>
    private ModuleImage GetImageFromArray( Byte[] array, Int32 index ) {
      switch ( (ModuleType)array[index + 1] ) {
        case ModuleType.DIGITAL:
          return new DigitalImage( array[index], array[index + 2] );
        case ModuleType.ANALOG_10V:
          return new Analog0to10Image( array[index], Get24BitFromArray( array, index + 2 ), Get24BitFromArray( array, index + 5 ) );
        case ModuleType.ANALOG_20MA:
          return new Analog4to20Image( array[index], Get24BitFromArray( array, index + 2 ), Get24BitFromArray( array, index + 5 ) );
      }

      return null;
    }
  }

  public class SetRadioTxPower : Message {
    public const byte commandID = 14;

    public SetRadioTxPower( byte txPower ) {
      _message.Add( commandID );
      _message.Add( txPower );
      _responseSize = 1;
      // Expects reply ID 10 rather than commandID + 1.
      _responseId = 10;
    }

  }

  public class SetFailoverTime : Message {
    public const byte commandID = 18;

    public SetFailoverTime( ushort failoverTime ) {
      _message.Add( commandID );
      // The time goes as 2 bytes in host order after the ID.
      _message.AddRange( BitConverter.GetBytes( failoverTime ) );
      _responseSize = 1;
      _responseId = (byte)( commandID + 1 );
    }

  }

  public class SendModuleCommand : Message {
    public const byte commandID = 20;

    public SendModuleCommand( ModuleCommand command ) {
      _message.Add( commandID );
      // The ModuleCommand's bytes follow the ID unchanged.
      _message.AddRange( command.ToBytes() );
      _responseSize = 1;
      _responseId = (byte)( commandID + 1 );
    }

  }

  public class ForceDOUTCommand : Message {
    public const byte commandID = 22;

    public ForceDOUTCommand( byte moduleAddr, bool forceOn, byte outputNum, byte forceVal) {
      _message.Add( commandID );
      _message.Add( moduleAddr );
      _message.Add( outputNum );
      byte enable = ( forceOn ) ? (byte)1 : (byte)0;
      _message.Add( enable );
      _message.Add( forceVal );
      // Pads the value field to three bytes, so the request is 7 bytes long, the same length as
      // the analog force, which shares ID 22.
      _message.Add( 0 ); // padding byte
      _message.Add( 0 ); // padding byte
      _responseSize = 1;
      _responseId = (byte)( commandID + 1 );
    }
  }

  public class ForceAOUTCommand : Message {
    public const byte commandID = 22;
    private const double _maxADC = 8388608; // 2^23

    private Double _scale;

    public ForceAOUTCommand( byte moduleAddr, bool forceOn, byte outputNum, double forceVal, bool analog4to20 ) {
      // Full scale is 50 for 4–20 mA modules and 10 otherwise, matching the image classes.
      _scale = ( analog4to20 ) ? 50.0 : 10.0;
      _message.Add( commandID );
      _message.Add( moduleAddr );
      _message.Add( outputNum );
      byte enable = ( forceOn ) ? (byte)1 : (byte)0;
      _message.Add( enable );
      _message.AddRange( ConvertAnalogToDigital( forceVal, _scale ) );
      _responseSize = 1;
      _responseId = (byte)( commandID + 1 );
    }

    internal static Byte[] ConvertAnalogToDigital( Double dVal, Double scale ) {
      Byte[] bytes = new Byte[3];
      // Inverse of the image scaling: raw = value × 2^23 / scale, minus 1. So 5.0 on the 10 scale
      // becomes 4194303, which reads back as 5.0.
      UInt32 val = (UInt32)( dVal * _maxADC / scale );

      if ( val > 0 )
        val--;

      // Keeps the low three bytes of the host-order integer as the 24-bit value field.
      Array.Copy( BitConverter.GetBytes( val ), bytes, 3 );

      return bytes;
    }
  }
  /// <summary>
  /// Releases every forced output with a single ID-only request; the reply ID is 33.
  /// </summary>
  public class UnforceAllOutputs : Message {
    public const byte commandID = 32;

    public UnforceAllOutputs() {
      _message.Add( commandID );
      _responseSize = 1;
      _responseId = (byte)( commandID + 1 );
    }

  }


}
