/*
 * Drives an MCP2210 USB-to-SPI adapter as a small state machine that exchanges one framed request
 * and response at a time. Connect configures the adapter, and HandleMessage then steps Process
 * through transmitting and receiving until the state is Ready or Error. Outgoing messages are HDLC
 * frames with byte escaping, a little-endian length and a checksum. The response is read one byte
 * per SPI transfer until a complete frame with a valid checksum arrives. Access violations and SEH
 * exceptions from the adapter library become the Error state, and other exceptions propagate.
 */
using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using WIO.Comm;

namespace WIO
{
    public class USB
    {
        private const uint MCP2210_VID = 0x4D8; //Microchip: 1240
        private const uint MCP2210_PID = 0xDE; //222
        private const int SPI_TXFER_OK = 0;
        /// <summary>
        /// Size of the receive buffer; GetNextChar drops bytes beyond it.
        /// </summary>
        private const uint MAX_MESSAGE_SIZE = 256;
        /// <summary>
        /// GetNextChar enters Error when more than this many flag bytes arrive in a row.
        /// </summary>
        private const uint MAX_CONSEC_DELIMS = 50;
        private const uint MSG_ID_OFFSET = 2;
        /// <summary>
        /// Two length bytes plus one checksum byte, stripped from a received frame before its
        /// payload is handed to the message.
        /// </summary>
        private const uint HDLC_FRAME_BYTES = 3;

        enum USB_STATE
        {
            Reset = 0,
            Setup,
            Transmitting,
            Receiving,
            Ready,
            Error
        }

        private MCP2210.DevIO _usbSpi = null;
        private USB_STATE _state;
        private byte[] _rxBuf = null;
        private uint _readIter;
        private Message _curMessage = null;
        private uint _consecDelimiters;
        private bool _wasConnected = false;
        
        public USB()
        {
            _usbSpi = new MCP2210.DevIO(MCP2210_VID, MCP2210_PID);
            _rxBuf = new byte[MAX_MESSAGE_SIZE];
            _state = USB_STATE.Reset;
            _readIter = 0;
            _consecDelimiters = 0;
            _wasConnected = false;
        }

        /// <summary>
        /// Treats an access violation or SEH exception from the native library as disconnected. On
        /// a change from connected to disconnected, the device object is disposed and recreated and
        /// the state returns to Reset, so the next Connect runs Setup on a fresh handle.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public bool IsConnected()
        {
            bool retVal = false;
            try
            {
                retVal = _usbSpi.Settings.GetConnectionStatus();
            }
            catch (Exception ex)
            {
                if (ex is AccessViolationException || ex is System.Runtime.InteropServices.SEHException)
                    retVal = false;
                else
                    throw; 
            }

            if (_wasConnected && false == retVal)
            {
                _usbSpi.Dispose();
                _usbSpi = new MCP2210.DevIO(MCP2210_VID, MCP2210_PID);
                _state = USB_STATE.Reset;
            }
            _wasConnected = retVal;

            return retVal;
        }

        public bool IsReady()
        {
            return (_state == USB_STATE.Ready);
        }

        public bool IsError()
        {
            return (_state == USB_STATE.Error);
        }

        /// <summary>
        /// Runs Setup once synchronously and returns true only if both configuration calls
        /// succeeded.
        /// </summary>
        public bool Connect()
        {
            _readIter = 0;
            _state = USB_STATE.Setup;

            Process();

            return IsReady();
        }

        /// <summary>
        /// Only changes the state; the device object is kept.
        /// </summary>
        public void Disconnect()
        {
            _state = USB_STATE.Reset;
        }

        /// <summary>
        /// Refuses unless Ready. Otherwise it steps the state machine until it settles:
        /// transmitting moves to Receiving, and each receive step reads one byte. The call
        /// therefore blocks until a full valid response arrives or an error occurs. Returns true
        /// when the message accepted its response.
        /// </summary>
        public bool HandleMessage(Message message)
        {
            if (_state != USB_STATE.Ready)
            {
                return false;
            }

            _readIter = 0;
            _curMessage = message;
            _state = USB_STATE.Transmitting;
            // wait for transmission to complete (IsReady or IsError)
            while (!IsReady() && !IsError())
            {
                Process();
            }

            return IsReady();
        }

        private void Process()
        {
            switch (_state)
            {
                case USB_STATE.Setup:
                    Setup();
                    break;
                case USB_STATE.Transmitting:
                    TransmitCurMessage();
                    break;
                case USB_STATE.Receiving:
                    ReceiveResponse();
                    break;
            }
        }

        /// <summary>
        /// Configures the SPI and GPIO settings of the USB adapter.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void Setup()
        {
            // Reserve GPIO1 as CS (active low)
            byte[] pins = { 0, 1, 0, 0, 2, 0, 0, 0, 0 };

            // Ready is set only after both calls return; an access violation or SEH exception in
            // either leaves the state at Error.
            try
            {
                _usbSpi.Settings.SetGpioConfig(MCP2210.DllConstants.BOTH, pins, 0x24, 0); //Pin designations, output mask, default outputs (inactive)
                _usbSpi.Settings.SetAllSpiSettings(MCP2210.DllConstants.BOTH, 1000000, 65535, 65533, 0, 0, 0, 1, 3);
                _state = USB_STATE.Ready;
            }
            catch (Exception ex)
            {
                if (ex is AccessViolationException || ex is System.Runtime.InteropServices.SEHException)
                    _state = USB_STATE.Error;
                else
                    throw;
            }
        }

        /// <summary>
        /// Transfer failures have already set Error inside SpiTransferByte, so only a clean send
        /// moves on to Receiving.
        /// </summary>
        private void TransmitCurMessage()
        {
            WriteHDLCFrame(_curMessage.ToBytes().ToArray(), _curMessage.ToBytes().Count);

            // write complete call back so we can start looking at the read buffer for a response
            if (!IsError())
            {
                _state = USB_STATE.Receiving;
            }
        }

        /// <summary>
        /// Once GetNextChar reports a complete frame, the two length bytes and the trailing
        /// checksum are stripped. Example: a 5-byte payload fills 8 buffer bytes, and 8 - 3 = 5
        /// bytes are copied starting at index 2. SetResponse then decides between Ready and Error.
        /// </summary>
        private void ReceiveResponse()
        {
            // retrieve a character from the USB adapter
            if (GetNextChar())
            {
                // strip out extra HDLC bytes and unserialize message
                byte[] bytes = new byte[_readIter - HDLC_FRAME_BYTES];
                Array.Copy(_rxBuf, MSG_ID_OFFSET, bytes, 0, bytes.Count());

                // raise proper event so we can transition accordingly
                _state = _curMessage.SetResponse(bytes, (uint)bytes.Count()) ? USB_STATE.Ready : USB_STATE.Error;
            }
        }

        /// <summary>
        /// Frame layout: an unescaped flag byte, then the length low byte, length high byte,
        /// payload and checksum, each escaped. The checksum is 0xFF minus the payload sum modulo
        /// 256, so the receiver's payload-plus-checksum sum is 255. Example: payload 0x10 0x20 sums
        /// to 0x30, giving checksum 0xCF. Each step stops early once a transfer has set Error.
        /// </summary>
        private void WriteHDLCFrame(byte[] buf, int size)
        {
            byte[] tx = new byte[1], rx = new byte[1];
            tx[0] = HDLC.FLAG_SEQUENCE;
            if (SPI_TXFER_OK != (SpiTransferByte(ref tx[0], ref rx[0])))
            {
                return;
            }

            tx[0] = (byte)(size & 0xFF);
            EscHDLCFrame(tx, 1);

            if (IsError())
            {
                return;
            }

            tx[0] = (byte)((size >> 8) & 0xFF);
            EscHDLCFrame(tx, 1);

            if (IsError())
            {
                return;
            }

            EscHDLCFrame(buf, size);

            if (IsError())
            {
                return;
            }

            byte chksm = Checksum(buf, size);
            tx[0] = (byte)(0xFF - chksm);
            EscHDLCFrame(tx, 1);
        }

        /// <summary>
        /// A byte equal to XON, XOFF, CONTROL_ESCAPE or FLAG_SEQUENCE is sent as CONTROL_ESCAPE
        /// followed by that byte XORed with XOR_CONST, so these values never appear raw inside a
        /// frame; all other bytes go out unchanged. A failed transfer stops the loop with the state
        /// already Error.
        /// </summary>
        private void EscHDLCFrame(byte[] buf, int size)
        {
            byte rx = 0;

            for (int i = 0; i != size; ++i)
            {
                switch (buf[i])
                {
                    case HDLC.XON:
                    case HDLC.XOFF:
                    case HDLC.CONTROL_ESCAPE:
                    case HDLC.FLAG_SEQUENCE:
                        byte buff = HDLC.CONTROL_ESCAPE;
                        if (SPI_TXFER_OK != (SpiTransferByte(ref buff, ref rx)))
                        {
                            return;
                        }
                        buff = (byte)(buf[i] ^ HDLC.XOR_CONST);
                        if (SPI_TXFER_OK != (SpiTransferByte(ref buff, ref rx)))
                        {
                            return;
                        }
                        break;
                    default:
                        if (SPI_TXFER_OK != (SpiTransferByte(ref buf[i], ref rx)))
                        {
                            return;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Sends one byte and captures the byte clocked in during the same transfer. A non-zero
        /// status sets Error; a native fault also sets Error and returns -1.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private int SpiTransferByte(ref byte dataTx, ref byte dataRx)
        {
            int retVal = -1;

            try
            {
                byte[] buff = new byte[1];
                retVal = _usbSpi.Functions.TxferSpiData(new byte[] { dataTx }, buff);
                dataRx = buff[0];
                if (retVal != SPI_TXFER_OK)
                    _state = USB_STATE.Error;
            }
            catch (Exception ex)
            {
                if (ex is AccessViolationException || ex is System.Runtime.InteropServices.SEHException)
                {
                    _state = USB_STATE.Error;
                    retVal = -1;
                }
                else
                    throw;
            }

            return retVal;
        }

        /// <summary>
        /// Clocks out a flag byte to receive one byte. A received flag restarts the buffer, and
        /// more than MAX_CONSEC_DELIMS flags in a row sets Error and resets the counter. An escape
        /// byte triggers a second transfer whose result is XORed with XOR_CONST. The byte is then
        /// stored and the frame checked. Returns true only when ParseHDLCFrame accepts a complete
        /// frame; once the buffer is full, further non-flag bytes are discarded.
        /// </summary>
        private bool GetNextChar()
        {
            // Initial dummy transfer to get response
            byte dataTx = HDLC.FLAG_SEQUENCE, dataRx = 0x00;
            if (SpiTransferByte(ref dataTx, ref dataRx) == SPI_TXFER_OK)
            {
                // Throw away the first delimiter
                if (dataRx == HDLC.FLAG_SEQUENCE)
                {
                    _readIter = 0;      // Reset read buffer (we should only ever have 1 delimiter)
                    if (++_consecDelimiters > MAX_CONSEC_DELIMS)
                    {
                        _state = USB_STATE.Error;
                        _consecDelimiters = 0;
                    }
                }
                else if (_readIter != MAX_MESSAGE_SIZE)
                {
                    _consecDelimiters = 0;
                    if (dataRx == HDLC.CONTROL_ESCAPE) // Remove extra CONTROL_ESCAPE bytes
                    {
                        if (SpiTransferByte(ref dataTx, ref dataRx) != SPI_TXFER_OK) // Do a second read since we required the first response
                        {
                            return false;
                        }
                        dataRx ^= HDLC.XOR_CONST;
                    }

                    _rxBuf[_readIter++] = dataRx;

                    return ParseHDLCFrame();
                }
            }

            return false;
        }

        /// <summary>
        /// The first two buffered bytes hold the length, low byte first. While fewer than four
        /// bytes, or fewer than 2 + length + 1, are buffered, it returns false so reading
        /// continues. It then sums every byte from index 2 through the checksum modulo 256; any sum
        /// other than 255 sets Error.
        /// </summary>
        private bool ParseHDLCFrame()
        {
            uint endIdx = _readIter; // Force a copy of this variable we can use
            // We need a minimum size to be processed
            if (endIdx < 4)
            {
                return false;
            }

            ushort frmLen = (ushort)((_rxBuf[1] << 8) + _rxBuf[0]);
            if (endIdx < 2 + frmLen + 1)  // Need at least msg_len, msg[frm_len], chksm + 1 frames
            {
                return false;
            }

            // add all bytes from start_index + 2, up to (and including) chksm
            byte calc_chksm = 0;
            for (int i = 2; i < endIdx; i++)
            {
                calc_chksm += _rxBuf[i];
            }

            if (255 != calc_chksm)
            {
                _state = USB_STATE.Error;
            }

            return (_state != USB_STATE.Error);
        }

        /// <summary>
        /// Byte addition wraps, so this is the sum modulo 256.
        /// </summary>
        private byte Checksum(byte[] buf, int len)
        {
            byte chksm = 0;
            for (int i = 0; i < len; ++i)
            {
                chksm += buf[i];
            }
            return chksm;
        }
    }//EOC
}//EON
