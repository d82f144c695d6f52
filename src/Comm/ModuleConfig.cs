/*
 * One module's record of the controller's configuration: the base holds the module address and
 * type. A digital record carries the module's DIP switch byte.
 */
using System;

namespace WIO.Comm {

  public abstract class ModuleConfig {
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


  public class DigitalConfig : ModuleConfig {
    private readonly Byte _dipSwitchCfg;

    public DigitalConfig( Byte address, Byte dipSwitchCfg ) {
      _type = ModuleType.DIGITAL;
      _address = address;
      _dipSwitchCfg = dipSwitchCfg;
    }

    public Byte DipSwitchCfg {
      get {
        return _dipSwitchCfg;
      }
    }

  }

}
