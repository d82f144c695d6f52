/*
 * Holds the controller-level state shown in the UI: firmware and part identity, signal strengths,
 * transmit power, failsafe time, and connection and alarm flags. It also tracks which properties
 * have been edited. Update takes typed device messages, writes the fields directly, then raises a
 * whole-object notification. OnPropertyChanged records each non-ignored property name in
 * lowercase. Device readings for power and failsafe are skipped while those names are recorded, so
 * a pending edit is not overwritten; AcceptChanges or RejectChanges clears the record.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Reflection;
using System.Diagnostics;
using ActiproSoftware.Windows;

namespace WIO
{
    public class ImageController : ObservableObjectBase, IRevertibleChangeTracking
    {
        #region Private variables
        //compound variables
        private string _firmware_version;
        private string _part_number;
        private string _rf_link_status;

        //simple variables
        private int _local_rssi;
        private int _remote_rssi;
        private byte _power;
        private UInt16 _failsafe;
        private bool _connected;
        private bool _failed_over;
        private bool _is_ESD;
        private bool _is_left_alarm_visible;
        private ImageSource _flipimage_source; //graphic card image
        protected bool _is_changed;
        /// <summary>
        /// Lowercase names of properties changed since the last clear; each name appears at most
        /// once.
        /// </summary>
        private List<String> _changedProperties = new List<string>();
        /// <summary>
        /// Names that are never recorded. These are the empty name used for whole-object refreshes,
        /// IsChanged itself (so setting it cannot record itself), and display-only state such as
        /// the connection flag, the image and alarm visibility.
        /// </summary>
        private List<String> _ignoredProperties = new List<string>() { "", "ischanged", "module_status", "connected", "flipimage_source", "is_left_alarm_visible" };
        #endregion

        #region Constructor
        /// <summary>
        /// Starts from the same readings that the disconnect path restores: -120 for both signal
        /// strengths, power 4 and failsafe 10, with the image built from Globals.wio_uri.
        /// </summary>
        public ImageController()
        {
            _firmware_version = String.Empty;
            _part_number = String.Empty;
            _rf_link_status = String.Empty;
            _local_rssi = -120;
            _remote_rssi = -120;
            _power = 4;
            _failsafe = 10;
            _connected = false; //connection status initially false
            _failed_over = false;
            _is_ESD = false;
            _is_left_alarm_visible = false;
            _flipimage_source = (ImageSource)new ImageSourceConverter().ConvertFrom(Globals.wio_uri);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Dispatches on Args_Type and casts args to the matching subclass, so a mismatched type
        /// and subclass throws InvalidCastException. Fields are assigned directly, not through
        /// setters, so device data never enters the changed list. The final empty-name notification
        /// refreshes all bindings and is itself ignored by the tracker.
        /// </summary>
        public void Update(ImageControllerDataArgs args)
        {
            switch (args.Args_Type)
            {
                case ImageControllerDataArgs.ArgsType.Diagnostics:
                    {
                        DiagnosticsDataArgs faceplate = (DiagnosticsDataArgs)args;

                        _local_rssi = faceplate.LocalRSSI;
                        _remote_rssi = faceplate.RemoteRSSI;
                        // Skips the device value while the user has an edited power that has not
                        // yet been accepted or rejected; without this check each diagnostics
                        // message would undo the edit.
                        if (!IsPropertyChanged("power"))
                        {
                            _power = faceplate.TxPower;
                        }
                        if (!IsPropertyChanged("failsafe"))
                        {
                            _failsafe = faceplate.FailoverTime;
                        }

                        _is_ESD = faceplate.IsESD;
                        // Set through the property so that its own notification fires. The alarm
                        // shows for either ESD or failover, using the failover flag as last
                        // stored.
                        Is_Left_Alarm_Visible = _is_ESD || _failed_over;

                        break;
                    }

                case ImageControllerDataArgs.ArgsType.Connected:
                    {
                        // Transitions are judged against the stored _connected flag, which this
                        // case reads but does not assign. A message that matches the stored state
                        // falls through both branches and does nothing.
                        ConnectedDataArgs connected = (ConnectedDataArgs)args;

                        //WIO was connected and now is not connected - DISCONNECT
                        if (_connected && !connected.Connected)
                        {
                            // Resets readings to the constructor defaults, again keeping any
                            // pending power or failsafe edit.
                            _local_rssi = -120;
                            _remote_rssi = -120;
                            if (!IsPropertyChanged("power"))
                            {
                                _power = 4;
                            }
                            if (!IsPropertyChanged("failsafe"))
                            {
                                _failsafe = 10;
                            }

                            //disconnect
                            MainWindow window = Application.Current.MainWindow as MainWindow;
                            // Connection changes are passed on to the Disconnect and Connect
                            // methods of the application's main window.
                            window.Disconnect();
                        }

                        //WIO was not connected and now is connected - CONNECT
                        else if (!_connected && connected.Connected)
                        {
                            //connect
                            MainWindow window = Application.Current.MainWindow as MainWindow;
                            window.Connect();
                        }

                        break;
                    }
                // Identity replaces all three strings together, with no check against the changed
                // list.
                case ImageControllerDataArgs.ArgsType.Identity:
                    {
                        IdentityDataArgs identity = (IdentityDataArgs)args;
                        _firmware_version = identity.FirmwareVersion;
                        _part_number = identity.PartNumber;
                        _rf_link_status = identity.RFLinkStatus;

                        break;
                    }
                default:
                    {
                        break;
                    }
            }

            NotifyPropertyChanged("");
        }
        #endregion

        #region Properties
        public String firmware_version
        {
            get { return _firmware_version; }

            set
            {
                if (_firmware_version != value)
                {
                    _firmware_version = value;
                    NotifyPropertyChanged("firmware_version");
                }
            }
        }

        /// <summary>
        /// Computed on each read from the file version of the assembly that contains this code; it
        /// has no setter and raises no notifications.
        /// </summary>
        public String software_version
        {
            get
            {
                Assembly binaryAssembly = Assembly.GetExecutingAssembly();
                FileVersionInfo binaryAssemblyInfo = FileVersionInfo.GetVersionInfo(binaryAssembly.Location);

                return binaryAssemblyInfo.FileVersion;
            }
        }

        public String part_number
        {
            get { return _part_number; }

            set
            {
                if (_part_number != value)
                {
                    _part_number = value;
                    NotifyPropertyChanged("part_number");
                }
            }
        }

        public Int32 local_rssi
        {
            get { return _local_rssi; }

            set
            {
                if (_local_rssi != value)
                {
                    _local_rssi = value;
                    NotifyPropertyChanged("local_rssi");
                }
            }
        }

        public Int32 remote_rssi
        {
            get { return _remote_rssi; }

            set
            {
                if (_remote_rssi != value)
                {
                    _remote_rssi = value;
                    NotifyPropertyChanged("remote_rssi");
                }
            }
        }

        public Boolean is_ESD
        {
            get { return _is_ESD; }

            set
            {
                if (_is_ESD != value)
                {
                    _is_ESD = value;
                    NotifyPropertyChanged("is_ESD");
                }
            }
        }

        public Byte power
        {
            get { return _power; }

            set
            {
                if (_power != value)
                {
                    _power = value;
                    NotifyPropertyChanged("power");
                }
            }
        }

        public UInt16 failsafe
        {
            get { return _failsafe; }

            set
            {
                if (_failsafe != value)
                {
                    _failsafe = value;
                    NotifyPropertyChanged("failsafe");
                }
            }
        }

        public Boolean Is_Left_Alarm_Visible
        {
            get { return _is_left_alarm_visible; }

            set
            {
                if (_is_left_alarm_visible != value)
                {
                    _is_left_alarm_visible = value;
                    NotifyPropertyChanged("Is_Left_Alarm_Visible");
                }
            }
        }

        public Boolean connected
        {
            get { return _connected; }

            set
            {
                if (_connected != value)
                {
                    _connected = value;
                    NotifyPropertyChanged("connected");
                }
            }
        }

        /// <summary>
        /// Stores the flag without raising a notification, so it never enters the changed list and
        /// bound views see it only on the next refresh. The alarm flag picks it up on the next
        /// diagnostics message.
        /// </summary>
        public Boolean Failed_Over
        {
            get { return _failed_over; }

            set
            {
                if (_failed_over != value)
                {
                    _failed_over = value;
                }
            }
        }

        public ImageSource FlipImage_source
        {
            get { return _flipimage_source; }

            set
            {
                if (_flipimage_source != value)
                {
                    _flipimage_source = value;
                    NotifyPropertyChanged("FlipImage_source");
                }
            }
        }
        #endregion

        #region IChangeTracking
        /// <summary>
        /// The list of changed properties
        /// </summary>
        public List<String> ChangedProperties
        {
            get { return _changedProperties; }
        }

        /// <summary>
        /// Returns whether a single specified property has changed.
        /// </summary>
        /// <param name="propertyName">The name of the property to check.</param>
        /// <returns>true if the specified property has changed; otherwise, false.</returns>
        public bool IsPropertyChanged(string propertyName)
        {
            // Matching is case-insensitive because both the stored names and the query are
            // lowercased; a null name throws.
            return ChangedProperties.Contains(propertyName.ToLowerInvariant());
        }

        /// <summary>
        /// Returns whether all specified properties have changed.
        /// </summary>
        /// <param name="propertyNames">The names of the properties to check.</param>
        /// <returns>true if all specified properties have changed; otherwise, false.</returns>
        public bool IsPropertyChanged(string[] propertyNames)
        {
            // Returns true for an empty array, since no name fails the check.
            foreach (string name in propertyNames)
            {
                if (!ChangedProperties.Contains(name.ToLowerInvariant()))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Raises the <see cref="E:PropertyChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Lowercases the name first, so that, for example, notifications for "Power" and
            // "power" count as one entry.
            string propertyName = e.PropertyName.ToLowerInvariant();

            // Listeners are notified before the name is recorded, so a handler that calls
            // IsPropertyChanged for this property still gets the earlier answer the first time.
            base.OnPropertyChanged(e);

            // If property is not ignored, add it to the list of changed properties
            if (!(_ignoredProperties.Contains(propertyName) || _changedProperties.Contains(propertyName)))
            {
                _changedProperties.Add(propertyName);
                // Setting IsChanged raises its own notification, which arrives back here as
                // "ischanged" and is ignored, so this cannot add another entry.
                IsChanged = true;
            }
        }
        #endregion

        #region IRevertibleChangeTracking
        /// <summary>
        /// Accepts the changes.
        /// </summary>
        public void AcceptChanges()
        {
            // Accepting only clears the tracking record by way of RejectChanges; no field values
            // are touched, and a call when nothing has changed does nothing.
            if (IsChanged)
                RejectChanges();
        }

        /// <summary>
        /// Gets a value indicating whether this instance is changed.
        /// </summary>
        /// <value><c>true</c> if this instance is changed; otherwise, <c>false</c>.</value>
        public bool IsChanged
        {
            get
            {
                return (_is_changed);
            }
            set
            {
                if (_is_changed != value)
                {
                    _is_changed = value;
                    NotifyPropertyChanged("IsChanged");
                }
            }
        }

        /// <summary>
        /// Rejects the changes.
        /// </summary>
        public void RejectChanges()
        {
            // Clears the flag and the recorded names but restores no values. Properties keep
            // whatever was last set, and the next device Update may overwrite power and failsafe
            // again.
            IsChanged = false;
            _changedProperties.Clear();
        }
        #endregion
    }
}
