/*
 * Value types shared across the tool: the module type byte of the controller's replies, a module's
 * IO status, and two plain structs that hold one digital and one analog module's readings, forced
 * flags and forced values.
 */
using ActiproSoftware.Windows.Controls.Gauge;

namespace WIO
{
    /// <summary>
    /// The module type byte of the controller's replies.
    /// </summary>
    public enum ModuleType
    {
        /// <summary>
        /// The members count up from 0, so DIGITAL is 1, ANALOG_10V is 2 and ANALOG_20MA is 3.
        /// These numbers are the type bytes sent and received, so reordering the members changes
        /// what goes over the link.
        /// </summary>
        EMPTY = 0,
        DIGITAL,
        ANALOG_10V,
        ANALOG_20MA
    }

    public enum ModuleStatus
    {
        IO_OK,
        IO_FORCE,
        IO_DISCONNECTED
    }

    public struct DigitalDataStruct
    {
        public LedState din1_value;
        public LedState din2_value;
        public LedState din3_value;
        public LedState din4_value;

        public LedState dout1_value;
        public LedState dout2_value;
        public LedState dout3_value;
        public LedState dout4_value;

        public bool dout1_forced;
        public bool dout2_forced;
        public bool dout3_forced;
        public bool dout4_forced;

        public LedState dout1_forced_value;
        public LedState dout2_forced_value;
        public LedState dout3_forced_value;
        public LedState dout4_forced_value;
    }

    public struct AnalogDataStruct
    {
        public double ain1_value;
        public double ain2_value;

        public double aout1_value;
        public double aout2_value;

        public bool aout1_forced;
        public bool aout2_forced;

        public double aout1_forced_value;
        public double aout2_forced_value;
    }
}
