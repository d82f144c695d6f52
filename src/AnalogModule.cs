/*
 * Models one analog I/O module with two inputs and two outputs, holding live, forced and failsafe
 * values for each output channel. Update and UpdateFailsafe pull device data into the module, but
 * they skip any output field the user has edited and not yet cleared. Those edits are tracked in
 * two per-channel name lists. OnPropertyChanged and OverridePropertyChanged fill the lists, and
 * RemoveChange empties them. While the base class reports Failed_Over, the output getters switch
 * to failsafe values and forcing reads as off, which UpdateForcedStatus then turns into module
 * status.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using WIO.Comm;
using WIO.Helpers;

namespace WIO
{
    public class AnalogModule : IOModule
    {
        /// <summary>
        /// Holds the live input, output and forced values; failsafe state is kept in the separate
        /// fields below.
        /// </summary>
        AnalogDataStruct _struct;
        double _aout1_failsafe;
        double _aout2_failsafe;
        bool _aout1_failsafe_enabled;
        bool _aout2_failsafe_enabled;                
        /// <summary>
        /// Returned by aout1_value instead of the failsafe value while an edit to aout1_failsafe is
        /// pending during failover; its setter raises no notification, so it is never recorded as a
        /// change.
        /// </summary>
        double _aout1_failsafe_previous;
        double _aout2_failsafe_previous;
        bool _aout1_failsafe_checked;
        bool _aout2_failsafe_checked;                

        /// <summary>
        /// Lower-case names of channel-1 output properties changed and not yet cleared by
        /// RemoveChange; any entry makes IsAOUT1Changed true and stops Update and UpdateFailsafe
        /// from overwriting that field with device data.
        /// </summary>
        private List<string> _changedAOUT1Properties = new List<string>();
        private List<string> _changedAOUT2Properties = new List<string>();

        /// <summary>
        /// Names never recorded as pending changes: the empty name used by blanket refresh
        /// notifications, ischanged, and the forced, failsafe-enabled and checked flags, so
        /// toggling these does not hold back device updates. OnPropertyChanged compares lower-cased
        /// names against this list.
        /// </summary>
        private List<string> _ignoredProperties = new List<string>() { "", "ischanged", "aout1_forced", "aout2_forced", "aout1_failsafe_enabled", "aout2_failsafe_enabled", "aout1_failsafe_checked", "aout2_failsafe_checked" };

        /// <summary>
        /// Any type other than ANALOG_10V is set up as the 4-20mA variant. Both outputs start
        /// unforced at zero, and no failsafe edit is pending.
        /// </summary>
        public AnalogModule(byte id, ModuleType type, bool failoverAOUT1_enabled, double failoverAOUT1, bool failoverAOUT2_enabled, double failoverAOUT2)
        {
            _struct.ain1_value = 0;
            _struct.ain2_value = 0;
            _struct.aout1_value = 0;
            _struct.aout1_forced = false;
            _struct.aout2_value = 0;
            _struct.aout2_forced = false;

            if (type == ModuleType.ANALOG_10V)
            {
                _description = "0-10V ANALOG MODULE";
                _part_number_a = "A010";
                _part_number_b = "122";
                _module_color = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#47AA42"));

                // Forced values start at the low end of each variant's labelled range: 0 here, 4
                // for the 4-20mA branch below.
                _struct.aout1_forced_value = 0;
                _struct.aout2_forced_value = 0;
            }
            else
            {
                _description = "4-20mA ANALOG MODULE";
                _part_number_a = "A420";
                _part_number_b = "122";
                _module_color = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0055A5"));

                _struct.aout1_forced_value = 4;
                _struct.aout2_forced_value = 4;
            }

            _module_type = type;
            _id = id;
            _module_status = ModuleStatus.IO_OK;
            _aout1_failsafe = failoverAOUT1;
            _aout2_failsafe = failoverAOUT2;   
            _aout1_failsafe_enabled=failoverAOUT1_enabled;
            _aout2_failsafe_enabled=failoverAOUT2_enabled;
            _aout1_failsafe_checked=false;
            _aout2_failsafe_checked=false;
        }

        /// <summary>
        /// Inputs are always taken from the controller's image. Each output is taken only when its
        /// aout*_value has no pending edit, so an unsent edit survives the refresh. The outputs
        /// image carries the two output values in its AIN1 and AIN2 members.
        /// </summary>
        public void Update(ModuleDataArgs args)
        {
            var inputsImage = (AnalogImage)args.InputsImage;
            var outputsImage = (AnalogImage)args.OutputsImage;

            _struct.ain1_value = inputsImage.AIN1;
            _struct.ain2_value = inputsImage.AIN2;

            // Fields are written directly rather than through the setters, so no per-property
            // notification is raised that could be recorded as a pending change.
            if (!IsPropertyChanged("aout1_value")) { _struct.aout1_value = outputsImage.AIN1; }
            if (!IsPropertyChanged("aout2_value")) { _struct.aout2_value = outputsImage.AIN2; }                        

            // An empty property name signals that every property may have changed; the empty name
            // is in the ignored list, so it marks nothing as pending.
            NotifyPropertyChanged("");


        }

        /// <summary>
        /// Accepts the failsafe values reported by the device for each channel unless that
        /// channel's failsafe value has a pending edit; a notification is raised only when a value
        /// actually differs.
        /// </summary>
        public void UpdateFailsafe(double failoverAOUT1, double failoverAOUT2)
        {
            
            if ((!IsPropertyChanged("aout1_failsafe")) && (_aout1_failsafe != failoverAOUT1))
            {
                _aout1_failsafe = failoverAOUT1;
                NotifyPropertyChanged("");
            }

            if ((!IsPropertyChanged("aout2_failsafe")) && (_aout2_failsafe != failoverAOUT2))
            {
                _aout2_failsafe = failoverAOUT2;
                NotifyPropertyChanged("");
            }            
            
        }

        /// <summary>
        /// Lowers the argument and searches both channel lists, so a name pending on either channel
        /// returns true.
        /// </summary>
        public bool IsPropertyChanged(string propertyName)
        {
            return _changedAOUT1Properties.Contains(propertyName.ToLowerInvariant())
                || _changedAOUT2Properties.Contains(propertyName.ToLowerInvariant());
        }

        /// <summary>
        /// Records a change without a notification having occurred. The name is stored as given,
        /// while the duplicate check and later lookups use lower case, so IsPropertyChanged and
        /// RemoveChange find it only if it was passed in lower case.
        /// </summary>
        public void OverridePropertyChanged(string propertyName)
        {
            if (!_ignoredProperties.Contains(propertyName))
            {
                if (propertyName.StartsWith("aout1") && (!_changedAOUT1Properties.Contains(propertyName.ToLowerInvariant())))
                {
                    _changedAOUT1Properties.Add(propertyName);
                    NotifyPropertyChanged("IsAOUT1Changed");
                }
                else if (propertyName.StartsWith("aout2") && (!_changedAOUT2Properties.Contains(propertyName.ToLowerInvariant())))
                {
                    _changedAOUT2Properties.Add(propertyName);
                    NotifyPropertyChanged("IsAOUT2Changed");
                }
            }
        }

        /// <summary>
        /// Runs the base handling first, then records the lower-cased name in the list chosen by
        /// its aout1 or aout2 prefix. IsAOUT1Changed or IsAOUT2Changed is raised only when a new
        /// name is inserted; those names lack the aout prefix and are never recorded themselves.
        /// Example: a notification for aout2_failsafe adds aout2_failsafe to the channel-2 list and
        /// raises IsAOUT2Changed.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            var name = e.PropertyName.ToLowerInvariant();

            base.OnPropertyChanged(e);
            
            if (!_ignoredProperties.Contains(name))
            {
                if (name.StartsWith("aout1") && (!_changedAOUT1Properties.Contains(name.ToLowerInvariant())))
                {
                    _changedAOUT1Properties.Add(name);
                    NotifyPropertyChanged("IsAOUT1Changed");
                }
                else if (name.StartsWith("aout2") && (!_changedAOUT2Properties.Contains(name.ToLowerInvariant())))
                {
                    _changedAOUT2Properties.Add(name);
                    NotifyPropertyChanged("IsAOUT2Changed");
                }
            }
        }

        /// <summary>
        /// Looks in the channel-1 list first. The flag notification is raised only when a list
        /// becomes empty, which is when IsAOUTxChanged flips to false; a name that is not present
        /// is ignored.
        /// </summary>
        public void RemoveChange(string property)
        {
            var name = property.ToLowerInvariant();
            if (_changedAOUT1Properties.Contains(name))
            {
                _changedAOUT1Properties.Remove(name);
                if (_changedAOUT1Properties.Count == 0)
                {
                    NotifyPropertyChanged("IsAOUT1Changed");
                }
            }
            else if (_changedAOUT2Properties.Contains(name))
            {
                _changedAOUT2Properties.Remove(name);
                if (_changedAOUT2Properties.Count == 0)
                {
                    NotifyPropertyChanged("IsAOUT2Changed");
                }
            }
        }

        /// <summary>
        /// Leaves a disconnected module untouched. Otherwise any forced output yields IO_FORCE,
        /// else IO_OK. Because the forced getters read false during failover, a failed-over module
        /// reports IO_OK here.
        /// </summary>
        public override void UpdateForcedStatus()
        {
            if (Module_Status == ModuleStatus.IO_DISCONNECTED) { return; }        

            if (aout1_forced || aout2_forced) { Module_Status = ModuleStatus.IO_FORCE; return; }

            Module_Status = ModuleStatus.IO_OK;
        }



        #region Module Data

        public double ain1_value
        {
            get { return _struct.ain1_value; }
            set
            {
                if (_struct.ain1_value != value)
                {
                    _struct.ain1_value = value;
                    //we will not overwite AIN STATUS on AIN1 value
                    NotifyPropertyChanged("ain1_value");
                }
            }
        }

        public double ain2_value
        {
            get { return _struct.ain2_value; }
            set
            {
                if (_struct.ain2_value != value)
                {
                    _struct.ain2_value = value;
                    //we will not ovewrite AIN STATUS on AIN2 value
                    NotifyPropertyChanged("ain2_value");
                }
            }
        }

        public double aout1_value
        {
            get 
            { 
                // During failover with failsafe enabled, the failsafe value replaces the stored
                // output. If aout1_failsafe has an unsent edit, aout1_failsafe_previous is
                // returned instead. Example: the user types 7.0 into the failsafe and has not sent
                // it; this getter keeps returning whatever aout1_failsafe_previous holds, not 7.0.
                if ((Failed_Over)&&(aout1_failsafe_enabled)) { 
                    if (IsPropertyChanged("aout1_failsafe"))
                    {
                        return _aout1_failsafe_previous;
                    } else {
                        return _aout1_failsafe;
                    }
                } else {
                    return _struct.aout1_value; 
                }
                
            }
            set
            {
                if (_struct.aout1_value != value)
                {
                    // During failover with failsafe enabled, a value written here is stored but is
                    // not returned by the getter until failover ends.
                    _struct.aout1_value = value;                    
                    NotifyPropertyChanged("aout1_value");
                }
            }
        }

        public double aout1_failsafe
        {
            get { return _aout1_failsafe; }
            set
            {
                if (_aout1_failsafe != value)
                {
                    _aout1_failsafe = value;                                
                    NotifyPropertyChanged("aout1_failsafe");
                }
            }
        }

        public bool aout1_failsafe_enabled
        {
            get { return _aout1_failsafe_enabled; }
            set
            {
                if (_aout1_failsafe_enabled != value)
                {
                    _aout1_failsafe_enabled = value;
                    NotifyPropertyChanged("aout1_failsafe_enabled");
                }
            }
        }

        public double aout1_failsafe_previous
        {
            get { return _aout1_failsafe_previous; }
            set {
                if (_aout1_failsafe_previous != value)
                {
                    _aout1_failsafe_previous = value;
                }
            }
        }

        public bool aout1_failsafe_checked
        {
            get { return _aout1_failsafe_checked; }
            set
            {
                if (_aout1_failsafe_checked != value)
                {
                    _aout1_failsafe_checked = value;
                    NotifyPropertyChanged("aout1_failsafe_checked");
                }
            }

        }

        public bool aout1_forced
        {            
            // Forcing reads as off during failover, whatever the stored flag holds, so
            // UpdateForcedStatus does not report IO_FORCE then.
            get { if (Failed_Over) { return false; } else { return _struct.aout1_forced; } }            
            set
            {
                if (_struct.aout1_forced != value)
                {
                    _struct.aout1_forced = value;
                    NotifyPropertyChanged("aout1_forced");
                }
            }
        }

        public double aout1_forced_value
        {            
            // During failover the failsafe value is reported as the forced value; the stored
            // forced value is kept and is reported again once failover ends.
            get { if (Failed_Over) { return aout1_failsafe; } else { return _struct.aout1_forced_value; } }            
            set
            {
                if (_struct.aout1_forced_value != value)
                {
                    _struct.aout1_forced_value = value;
                    NotifyPropertyChanged("aout1_forced_value");
                }
            }
        }        

        public double aout2_value
        {
            get 
            { 

                // Same failover selection as aout1_value, using the channel-2 fields and
                // pending-edit check.
                if ((Failed_Over)&&(aout2_failsafe_enabled)) { 
                    if (IsPropertyChanged("aout2_failsafe"))
                    {
                        return _aout2_failsafe_previous;
                    } else {
                        return _aout2_failsafe;
                    }
                } else {
                    return _struct.aout2_value; 
                }

                
            }
            set
            {
                if (_struct.aout2_value != value)
                {
                    _struct.aout2_value = value;                    
                    NotifyPropertyChanged("aout2_value");
                }
            }
        }        

        public double aout2_failsafe
        {
            get { return _aout2_failsafe; }
            set
            {
                if (_aout2_failsafe != value)
                {
                    _aout2_failsafe = value;
                    NotifyPropertyChanged("aout2_failsafe");
                }
            }
        }

        public bool aout2_failsafe_enabled
        {
            get { return _aout2_failsafe_enabled; }
            set
            {
                if (_aout2_failsafe_enabled != value)
                {
                    _aout2_failsafe_enabled = value;
                    NotifyPropertyChanged("aout2_failsafe_enabled");
                }
            }
        }

        public double aout2_failsafe_previous
        {
            get { return _aout2_failsafe_previous; }
            set
            {
                if (_aout2_failsafe_previous != value)
                {
                    _aout2_failsafe_previous = value;
                }
            }
        }

        public bool aout2_failsafe_checked
        {
            get { return _aout2_failsafe_checked; }
            set
            {
                if (_aout2_failsafe_checked != value)
                {
                    _aout2_failsafe_checked = value;
                    NotifyPropertyChanged("aout2_failsafe_checked");
                }
            }
        }

        public bool aout2_forced
        {
            // Reads as off during failover, as aout1_forced does.
            get { if (Failed_Over) { return false; } else { return _struct.aout2_forced; } }
            set
            {
                if (_struct.aout2_forced != value)
                {
                    _struct.aout2_forced = value;
                    NotifyPropertyChanged("aout2_forced");
                }
            }
        }

        public double aout2_forced_value
        {
            // Reports the channel-2 failsafe value during failover, as aout1_forced_value does.
            get { if (Failed_Over) { return aout2_failsafe; } else { return _struct.aout2_forced_value; } }
            set
            {
                if (_struct.aout2_forced_value != value)
                {
                    _struct.aout2_forced_value = value;
                    NotifyPropertyChanged("aout2_forced_value");
                }
            }
        }

        #endregion

        /// <summary>
        /// True while any channel-1 change is pending; OnPropertyChanged and RemoveChange raise its
        /// notification when this value flips.
        /// </summary>
        public bool IsAOUT1Changed
        {
            get { return _changedAOUT1Properties.Count > 0; }
        }
        public bool IsAOUT2Changed
        {
            get { return _changedAOUT2Properties.Count > 0; }
        }
    }
}
