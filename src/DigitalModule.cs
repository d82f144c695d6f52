/*
 * Models a digital I/O module with four inputs and four outputs for data binding. It keeps the
 * last input and output image in a private record, exposes each channel as a notifying property,
 * and decodes an eight-bit DIP switch byte into dip1 to dip8. Update copies fresh images into the
 * record and UpdateFailsafe swaps the switch byte; both then raise a whole-object notification so
 * bound views re-read every property. While the inherited Failed_Over flag is set, each output's
 * getters can return a switch-chosen failsafe level instead of the stored value.
 * UpdateForcedStatus turns the forced flags into the module status.
 */
using System;
using System.Linq;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.Gauge;

namespace WIO
{
    public class DigitalModule : IOModule
    {
        #region private variables
        /// <summary>
        /// Holds the raw channel values as last received or set. The dout getters may report
        /// something else during failover, but failover never overwrites these stored values, so
        /// they reappear as soon as Failed_Over clears.
        /// </summary>
        DigitalDataStruct _struct;
        /// <summary>
        /// Switch byte where bit 0 is dip1 and bit 7 is dip8. Each output pairs an enable switch
        /// with a level switch: dout1 uses dip8/dip7, dout2 uses dip6/dip5, dout3 uses dip4/dip3
        /// and dout4 uses dip2/dip1.
        /// </summary>
        private Byte _dipSwitchCfg;
        #endregion

        #region Constructor
        /// <summary>
        /// The base constructor runs first and sets the empty-slot type and brush; the assignments
        /// here then replace them. The module therefore shows as the digital type with its own
        /// colour, starts in IO_OK, has every channel Off and nothing forced.
        /// </summary>
        public DigitalModule(Byte id, Byte dipSwitchCfg)
        {

            _description = "DIGITAL MODULE";
            _part_number_a = "D100";
            _part_number_b = "144";
            _module_type = ModuleType.DIGITAL;
            _id = id;
            _module_color = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DF2213"));
            _module_status = ModuleStatus.IO_OK;

            _dipSwitchCfg = dipSwitchCfg;

            _struct.din1_value = LedState.Off;
            _struct.din2_value = LedState.Off;
            _struct.din3_value = LedState.Off;
            _struct.din4_value = LedState.Off;

            _struct.dout1_value = LedState.Off;
            _struct.dout1_forced = false;
            _struct.dout1_forced_value = LedState.Off;

            _struct.dout2_value = LedState.Off;
            _struct.dout2_forced = false;
            _struct.dout2_forced_value = LedState.Off;

            _struct.dout3_value = LedState.Off;
            _struct.dout3_forced = false;
            _struct.dout3_forced_value = LedState.Off;

            _struct.dout4_value = LedState.Off;
            _struct.dout4_forced = false;
            _struct.dout4_forced_value = LedState.Off;

        }
        #endregion

        #region Methods
        /// <summary>
        /// Replaces the switch byte and raises a notification with an empty name, which tells
        /// bindings that every property may have changed. That is needed because one byte feeds all
        /// eight dip properties and every output getter.
        /// </summary>
        public void UpdateFailsafe(Byte dipSwitchCfg)
        {            
            _dipSwitchCfg = dipSwitchCfg;
            NotifyPropertyChanged("");
        }

        /// <summary>
        /// Copies a new pair of I/O images into the stored record. Fields are written directly
        /// rather than through the setters, so no per-property events fire; the single whole-object
        /// notification at the end refreshes everything at once. Forced flags and forced values are
        /// left as they were.
        /// </summary>
        public void Update(ModuleDataArgs args)
        {             
            // Both images must really be Comm.DigitalImage; any other runtime type makes the cast
            // throw InvalidCastException before anything is stored.
            Comm.DigitalImage inputsImage = (Comm.DigitalImage)args.InputsImage; //all other inputs
            Comm.DigitalImage outputsImage = (Comm.DigitalImage)args.OutputsImage; //all other outputs

            _struct.din1_value = inputsImage.DIN1;
            _struct.din2_value = inputsImage.DIN2;
            _struct.din3_value = inputsImage.DIN3;
            _struct.din4_value = inputsImage.DIN4;

            // The outputs image reuses its DIN1 to DIN4 members for the four outputs, so DIN1 of
            // outputsImage becomes dout1, DIN2 becomes dout2, and so on.
            _struct.dout1_value = outputsImage.DIN1;
            _struct.dout2_value = outputsImage.DIN2;
            _struct.dout3_value = outputsImage.DIN3;
            _struct.dout4_value = outputsImage.DIN4;

            NotifyPropertyChanged("");
        }

        /// <summary>
        /// Derives the status from the four forced getters, and leaves a disconnected module
        /// disconnected. The getters report false for any output under active failsafe, so such an
        /// output does not count as forced. For example, with switch byte 0x80, Failed_Over set and
        /// only dout1 forced, the result is IO_OK.
        /// </summary>
        public override void UpdateForcedStatus()
        {
            if (Module_Status != ModuleStatus.IO_DISCONNECTED)
            {
                //update forced status here

                if (dout1_forced || dout2_forced || dout3_forced || dout4_forced)
                {
                    Module_Status = ModuleStatus.IO_FORCE;
                }
                else
                {
                    Module_Status = ModuleStatus.IO_OK;
                }
            }
        }
        #endregion

        #region Properties

        //properties - digital type (from IO image record) ======================================================================================================

        public LedState din1_value
        {
            get
            {
                return _struct.din1_value;
            }

            set
            {
                if (_struct.din1_value != value)
                {
                    _struct.din1_value = value;
                    NotifyPropertyChanged("din1_value");
                }
            }
        }

        public LedState din2_value
        {
            get
            {
                return _struct.din2_value;
            }

            set
            {
                if (_struct.din2_value != value)
                {
                    _struct.din2_value = value;
                    NotifyPropertyChanged("din2_value");
                }
            }
        }

        public LedState din3_value
        {
            get
            {
                return _struct.din3_value;
            }

            set
            {
                if (_struct.din3_value != value)
                {
                    _struct.din3_value = value;
                    NotifyPropertyChanged("din3_value");
                }
            }
        }

        public LedState din4_value
        {
            get
            {
                return _struct.din4_value;
            }

            set
            {
                if (_struct.din4_value != value)
                {
                    _struct.din4_value = value;
                    NotifyPropertyChanged("din4_value");
                }
            }
        }

        public LedState dout1_value
        {
            get
            {
                // Failsafe applies only when the module is failed over and dip8 enables it for
                // this output; dip7 then picks the level. Example: switch byte 0xC0 sets dip8 and
                // dip7, so the getter returns On. With 0x80 it returns Off. With 0x40 dip8 is
                // clear, so the stored value is returned.
                if (Failed_Over && dip8) //failed over and dip8 is on
                {
                    if (dip7) //dip 7 is on, failsafe is high
                    {
                        return LedState.On;
                    }
                    else
                    {
                        return LedState.Off;
                    }                                      
                }
                else
                {
                    return _struct.dout1_value;
                }
                
            }

            // Stores the value even during failover; the getter keeps masking it until Failed_Over
            // clears or dip8 is turned off.
            set
            {
                if (_struct.dout1_value != value)
                {
                    _struct.dout1_value = value;
                    NotifyPropertyChanged("dout1_value");
                }
            }
        }

        public Boolean dout1_forced
        {
            get
            {
                // Under active failsafe the output is reported as not forced, which hides it from
                // UpdateForcedStatus; the stored flag keeps its value.
                if (Failed_Over && dip8) //failed over and dip8 is on
                {                 
                    return false;
                }
                else
                {
                    return _struct.dout1_forced;
                }

            }

            set
            {
                if (_struct.dout1_forced != value)
                {
                    _struct.dout1_forced = value;
                    NotifyPropertyChanged("dout1_forced");
                }
            }
        }

        public LedState dout1_forced_value
        {
            get
            {
                // Follows the same rule as dout1_value, so during failsafe the forced value and
                // the plain value both show the dip7 level.
                if (Failed_Over && dip8) //failed over and dip8 is on
                {       
                    if (dip7) //dip 7 is on, failsafe is high
                    {
                        return LedState.On;
                    }
                    else
                    {
                        return LedState.Off;
                    }  
                }
                else
                {
                    return _struct.dout1_forced_value;
                }
            }

            set
            {
                if (_struct.dout1_forced_value != value)
                {
                    _struct.dout1_forced_value = value;
                    NotifyPropertyChanged("dout1_forced_value");
                }
            }
        }

        public LedState dout2_value
        {
            get
            {
                // Same scheme as dout1, with dip6 as the enable and dip5 as the level. For
                // example, switch byte 0x30 with Failed_Over set reports On, and 0x20 reports Off.
                if (Failed_Over && dip6) //failed over and dip6 is on
                {
                    if (dip5) //dip 5 is on, failsafe is high
                    {
                        return LedState.On;
                    }
                    else
                    {
                        return LedState.Off;
                    }                    
                }
                else
                {
                    return _struct.dout2_value;
                }

            }

            set
            {
                if (_struct.dout2_value != value)
                {
                    _struct.dout2_value = value;
                    NotifyPropertyChanged("dout2_value");
                }
            }
        }

        public Boolean dout2_forced
        {
            get
            {
                // Masked to false while the dip6 failsafe is active, in the same way as
                // dout1_forced.
                if (Failed_Over && dip6) //failed over and dip6 is on
                {
                    return false;
                }
                else
                {
                    return _struct.dout2_forced;
                }

            }

            set
            {
                if (_struct.dout2_forced != value)
                {
                    _struct.dout2_forced = value;
                    NotifyPropertyChanged("dout2_forced");
                }
            }
        }

        public LedState dout2_forced_value
        {
            get
            {
                if (Failed_Over && dip6) //failed over and dip 6 is on
                {
                    if (dip5) //dip 5 is on, failsafe is high
                    {
                        return LedState.On;
                    }
                    else
                    {
                        return LedState.Off;
                    }
                }
                else
                {
                    return _struct.dout2_forced_value;
                }
            }

            set
            {
                if (_struct.dout2_forced_value != value)
                {
                    _struct.dout2_forced_value = value;
                    NotifyPropertyChanged("dout2_forced_value");
                }
            }
        }

        public LedState dout3_value
        {
            get
            {
                // The third output uses dip4 to enable and dip3 for the level: while failed over,
                // byte 0x0C reports On and byte 0x08 reports Off.
                if (Failed_Over && dip4) //failed over and dip4 is on
                {
                    if (dip3) //dip 3 is on, failsafe is high
                    {
                        return LedState.On;
                    }
                    else
                    {
                        return LedState.Off;
                    }       
                }
                else
                {
                    return _struct.dout3_value;
                }

            }

            set
            {
                if (_struct.dout3_value != value)
                {
                    _struct.dout3_value = value;
                    NotifyPropertyChanged("dout3_value");
                }
            }
        }

        public Boolean dout3_forced
        {
            get
            {
                if (Failed_Over && dip4) //failed over and dip4 is on
                {
                    return false;
                }
                else
                {
                    return _struct.dout3_forced;
                }

            }

            set
            {
                if (_struct.dout3_forced != value)
                {
                    _struct.dout3_forced = value;
                    NotifyPropertyChanged("dout3_forced");
                }
            }
        }

        public LedState dout3_forced_value
        {
            get
            {
                if (Failed_Over && dip4)//failed over and dip4 is on
                {
                    if (dip3) //dip 3 is on, failsafe is high
                    {
                        return LedState.On;
                    }
                    else
                    {
                        return LedState.Off;
                    }
                }
                else
                {
                    return _struct.dout3_forced_value;
                }                
            }

            set
            {
                if (_struct.dout3_forced_value != value)
                {
                    _struct.dout3_forced_value = value;
                    NotifyPropertyChanged("dout3_forced_value");
                }
            }
        }

        public LedState dout4_value
        {
            get
            {
                // The fourth output uses the lowest switches, dip2 to enable and dip1 for the
                // level: while failed over, byte 0x03 reports On and byte 0x02 reports Off.
                if (Failed_Over && dip2) //failed over and dip2 is on
                {
                    if (dip1) //dip 1 is on, failsafe is high
                    {
                        return LedState.On;
                    }
                    else
                    {
                        return LedState.Off;
                    }       
                }
                else
                {
                    return _struct.dout4_value;
                }

            }

            set
            {
                if (_struct.dout4_value != value)
                {
                    _struct.dout4_value = value;
                    NotifyPropertyChanged("dout4_value");
                }
            }
        }

        public Boolean dout4_forced
        {
            get
            {
                // Masked to false while the dip2 failsafe is active, like the other forced
                // getters.
                if (Failed_Over && dip2) //failed over and dip2 is on
                {
                    return false;
                }
                else
                {
                    return _struct.dout4_forced;
                }

            }

            set
            {
                if (_struct.dout4_forced != value)
                {
                    _struct.dout4_forced = value;
                    NotifyPropertyChanged("dout4_forced");
                }
            }
        }

        public LedState dout4_forced_value
        {
            get
            {
                if (Failed_Over && dip2) //failed over and dip 2 is on
                {
                    if (dip1) //dip 1 is on, failsafe is high
                    {
                        return LedState.On;
                    }
                    else
                    {
                        return LedState.Off;
                    }
                }
                else
                {
                    return _struct.dout4_forced_value;
                }
            }

            set
            {
                if (_struct.dout4_forced_value != value)
                {
                    _struct.dout4_forced_value = value;
                    NotifyPropertyChanged("dout4_forced_value");
                }
            }
        }


        /// <summary>
        /// Each dip property tests one bit of the switch byte. For example, 0xA5 sets bits 0, 2, 5
        /// and 7, so dip1, dip3, dip6 and dip8 are on and the rest are off. These properties are
        /// read-only and raise no events of their own; UpdateFailsafe signals their change.
        /// </summary>
        public Boolean dip1
        {
            get { return (_dipSwitchCfg & 0x01) == 0x01; }
        }

        public Boolean dip2
        {
            get { return (_dipSwitchCfg & 0x02) == 0x02; }
        }

        public Boolean dip3
        {
            get { return (_dipSwitchCfg & 0x04) == 0x04; }
        }

        public Boolean dip4
        {
            get { return (_dipSwitchCfg & 0x08) == 0x08; }
        }

        public Boolean dip5
        {
            get { return (_dipSwitchCfg & 0x10) == 0x10; }
        }

        public Boolean dip6
        {
            get { return (_dipSwitchCfg & 0x20) == 0x20; }
        }

        public Boolean dip7
        {
            get { return (_dipSwitchCfg & 0x40) == 0x40; }
        }

        /// <summary>
        /// dip8 tests the top bit, 0x80, and gates failsafe for dout1.
        /// </summary>
        public Boolean dip8
        {
            get { return (_dipSwitchCfg & 0x80) == 0x80; }
        }
        #endregion
    }
}
