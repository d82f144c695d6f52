/*
 * The event arguments that CommManager raises, each filled from the request the controller has
 * just answered.
 */
using System;
using WIO.Comm;

namespace WIO
{
    /// <summary>
    /// Base of the controller-wide events. A handler given this type can switch on Args_Type to
    /// choose which subclass to cast to, because each subclass constructor passes its own member.
    /// </summary>
    public class ImageControllerDataArgs : EventArgs
    {
        public enum ArgsType
        {
            Connected,
            Identity,
            Diagnostics
        }

        public ImageControllerDataArgs(ArgsType argsType)
        {
            Args_Type = argsType;
        }

        public ArgsType Args_Type { get; private set; }
    }

    public class ConnectedDataArgs : ImageControllerDataArgs
    {
        /// <summary>
        /// Carries no request and reports only the link state. The tests get it with true once an
        /// adapter is attached.
        /// </summary>
        public ConnectedDataArgs(bool connected) : base(ArgsType.Connected)
        {
            Connected = connected;
        }

        public bool Connected { get; private set; }
    }

    public class IdentityDataArgs : ImageControllerDataArgs
    {
        /// <summary>
        /// Each constructor reads the request's properties once. The strings and numbers kept here
        /// therefore stay as they were when the event was raised, even if the request object is
        /// filled again.
        /// </summary>
        public IdentityDataArgs(IdentityRequest request) : base(ArgsType.Identity)
        {
            FirmwareVersion = request.FirmwareVersion;
            PartNumber = request.PartNumber;
            RFLinkStatus = request.RFLinkStatus;
        }

        public String FirmwareVersion { get; private set; }

        public String PartNumber { get; private set; }

        public String RFLinkStatus { get; private set; }
    }

    public class DiagnosticsDataArgs : ImageControllerDataArgs
    {
        public DiagnosticsDataArgs(DiagnosticsRequest request) : base(ArgsType.Diagnostics)
        {
            LocalRSSI = request.LocalRSSI;
            RemoteRSSI = request.RemoteRSSI;
            TxPower = request.TxPower;
            FailoverTime = request.FailoverTime;
            // Any nonzero ESDState byte counts as ESD, so 1 and 0xFF both give true and only 0
            // gives false.
            IsESD = request.ESDState != 0;
        }

        public int LocalRSSI { get; private set; }

        public int RemoteRSSI { get; private set; }

        public byte TxPower { get; private set; }

        public ushort FailoverTime { get; private set; }

        public bool IsESD { get; private set; }
    }

    /// <summary>
    /// This class and the two below it derive from EventArgs directly and have no Args_Type, unlike
    /// the three above. A handler tells them apart by their type alone.
    /// </summary>
    public class ModuleDataArgs : EventArgs
    {
        public ModuleDataArgs(ModuleIORequest request)
        {
            InputsImage = request.InputsImage;
            OutputsImage = request.OutputsImage;
            Module_Type = request.Type;
            ModuleID = request.ModuleID;
        }

        public ModuleImage InputsImage { get; private set; }

        public ModuleImage OutputsImage { get; private set; }

        public ModuleType Module_Type { get; private set; }

        public byte ModuleID { get; private set; }
    }

    public class ModuleConfigDataArgs : EventArgs
    {
        public ModuleConfigDataArgs(ModuleConfigRequest request)
        {
            ConfiguredModules = request.ConfiguredModules;
            Configs = request.ModuleConfigs;
        }

        public byte ConfiguredModules { get; private set; }

        public ModuleConfig[] Configs { get; private set; }
    }

    public class ModuleStatusDataArgs : EventArgs
    {
        public ModuleStatusDataArgs(ModuleStatusRequest request)
        {
            RemoteModules = request.ActiveRemoteModules;
            LocalModules = request.ActiveLocalModules;
            FailedOver = request.FailoverState;
        }

        /// <summary>
        /// As ModuleStatusRequest reads these, the tests get 0x0107 here from the reply bytes 07
        /// 01, low byte first.
        /// </summary>
        public ushort RemoteModules { get; private set; }

        public ushort LocalModules { get; private set; }

        public bool FailedOver { get; private set; }
    }
}
