/*
 * Serves as the base for the module slots shown by the UI. It holds identity, type, brush, status
 * and failover fields behind change-notifying properties, and a bare instance stands for an empty
 * slot. Derived modules replace the fields in their constructors and override UpdateForcedStatus;
 * GetModules builds a fixed bank of empty slots.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using ActiproSoftware.Windows;
using System.Windows.Threading;

namespace WIO
{
    public class IOModule : ObservableObjectBase
    {
        #region private variables
        //compound types
        protected String _description;
        protected String _part_number_a;
        protected String _part_number_b;
        protected ModuleType _module_type;
        /// <summary>
        /// Nullable so that an empty slot can have no id; the base constructor sets it to null and
        /// derived modules assign a real byte.
        /// </summary>
        protected byte? _id;
        protected SolidColorBrush _module_color;
        protected ModuleStatus _module_status;
        protected Boolean _failed_over;

        #endregion

        #region Constructors
        /// <summary>
        /// These defaults describe an empty slot: type EMPTY, no id and a translucent placeholder
        /// brush. Description, part numbers and status keep their type defaults.
        /// </summary>
        public IOModule()
        {
            _module_type = ModuleType.EMPTY;
            _module_color = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#77808080"));
            _id = null;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Does nothing here, so empty slots never change status; derived modules recompute
        /// Module_Status from their own state.
        /// </summary>
        public virtual void UpdateForcedStatus()
        {
        }
        #endregion

        #region Properties
        //compound types
        public String Description
        {
            get { return _description; }

            set
            {
                if (_description != value)
                {
                    _description = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        public String PartNumber_A
        {
            get { return _part_number_a; }

            set
            {
                if (_part_number_a != value)
                {
                    _part_number_a = value;
                    NotifyPropertyChanged("PartNumber_A");
                }
            }
        }

        public String PartNumber_B
        {
            get { return _part_number_b; }

            set
            {
                if (_part_number_b != value)
                {
                    _part_number_b = value;
                    NotifyPropertyChanged("PartNumber_B");
                }
            }
        }

        public ModuleType Module_Type
        {
            get { return _module_type; }

            set
            {
                if (_module_type != value)
                {
                    _module_type = value;
                    NotifyPropertyChanged("Module_Type");
                }
            }
        }

        public byte? Id
        {
            get { return _id; }

            set
            {
                // Compares by value, so assigning the same id, or null over null, raises nothing.
                if (_id != value)
                {
                    _id = value;
                    NotifyPropertyChanged("Id");
                }
            }
        }

        public SolidColorBrush Module_Color
        {
            get { return _module_color; }

            set
            {
                if (_module_color != value)
                {
                    _module_color = value;
                    NotifyPropertyChanged("Module_Color");
                }
            }
        }

        public ModuleStatus Module_Status
        {
            get { return _module_status; }

            set
            {
                if (_module_status != value)
                {
                    _module_status = value;
                    NotifyPropertyChanged("Module_Status");
                }
            }
        }

        /// <summary>
        /// Raises a notification with an empty name instead of its own name, because derived
        /// getters depend on this flag and must all be re-read. The failsafe logic of digital
        /// outputs is one example.
        /// </summary>
        public Boolean Failed_Over
        {
            get { return _failed_over; }

            set
            {
                if (_failed_over != value)
                {
                    _failed_over = value;
                    NotifyPropertyChanged("");
                }
            }
        }
        #endregion

        #region Static methods
        /// <summary>
        /// Returns sixteen separate empty-slot instances in a fixed array with indexes 0 to 15; no
        /// two entries share state.
        /// </summary>
        public static IEnumerable<IOModule> GetModules()
        {
            IOModule[] modules = new IOModule[16];
            modules[0] = new IOModule();
            modules[1] = new IOModule();
            modules[2] = new IOModule();
            modules[3] = new IOModule();
            modules[4] = new IOModule();
            modules[5] = new IOModule();
            modules[6] = new IOModule();
            modules[7] = new IOModule();
            modules[8] = new IOModule();
            modules[9] = new IOModule();
            modules[10] = new IOModule();
            modules[11] = new IOModule();
            modules[12] = new IOModule();
            modules[13] = new IOModule();
            modules[14] = new IOModule();
            modules[15] = new IOModule();            

            return modules;
        }
        #endregion
    }
}
