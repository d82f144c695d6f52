/*
 * The command IDs of the requests whose replies CommManager dispatches.
 */
namespace WIO.Comm {

  public enum Command {
    CMD_IDENTITY = IdentityRequest.commandID,
    CMD_DIAGNOSTICS = DiagnosticsRequest.commandID,
    CMD_MODULE_CONFIG = ModuleConfigRequest.commandID,
    CMD_IO = ModuleIORequest.commandID,
    CMD_MODULE_STATUS = ModuleStatusRequest.commandID
  }

}
