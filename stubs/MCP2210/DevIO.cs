/*
 * Stand-in for the MCP2210 USB-to-SPI adapter's managed library (a device, not rebuilt here).
 * The device on the SPI bus is whatever is attached to DevIO.SpiSlave: it answers each byte sent
 * with one byte. No reply is built in; the adapter reads as connected while a slave is attached,
 * and a transfer without one fails.
 */
using System;

namespace MCP2210
{
    public static class DllConstants
    {
        public const byte BOTH = 2;
    }

    public class DevIO : IDisposable
    {
        /// <summary>
        /// The attach point for the device on the SPI bus: called once for each byte sent, and
        /// returns the byte the device shifts back.
        /// </summary>
        public static Func<byte, byte> SpiSlave;

        public readonly DeviceSettings Settings = new DeviceSettings();

        public readonly DeviceFunctions Functions = new DeviceFunctions();

        public DevIO(uint vid, uint pid)
        {
        }

        public void Dispose()
        {
        }
    }

    public class DeviceSettings
    {
        public bool GetConnectionStatus()
        {
            return DevIO.SpiSlave != null;
        }

        public int SetGpioConfig(byte cfgSelector, byte[] pinDesignations, uint outputDirections, uint defaultOutputs)
        {
            return 0;
        }

        public int SetAllSpiSettings(byte cfgSelector, uint bitRate, uint idleCsValue, uint activeCsValue, uint csToDataDelay,
                                     uint dataToCsDelay, uint dataToDataDelay, uint bytesPerTransfer, byte spiMode)
        {
            return 0;
        }
    }

    public class DeviceFunctions
    {
        private const int ERROR_NO_DEVICE = -101;

        /// <summary>
        /// Exchanges every byte of tx with the attached slave into rx; 0 on success.
        /// </summary>
        public int TxferSpiData(byte[] tx, byte[] rx)
        {
            Func<byte, byte> slave = DevIO.SpiSlave;
            if (slave == null)
                return ERROR_NO_DEVICE;

            for (int i = 0; i < tx.Length; i++)
                rx[i] = slave(tx[i]);
            return 0;
        }
    }
}
