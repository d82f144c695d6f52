/*
 * Runs the main window, which lists I/O modules and exchanges messages with an image controller
 * through a CommManager. Two timers hand their work to the UI thread. One posts a status request
 * plus either an IO request for the open module or a diagnostics request. The other is a watchdog
 * that marks the controller disconnected when no Connected data arrives for two seconds.
 * CommManager events update the module objects, the failure LED and the connected flag, while list
 * clicks choose which module panel is shown and so what gets polled. Ctrl with the wheel, the
 * middle button or plus/minus zooms the window through a scale transform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using WIO.Comm;
using System.IO.Ports;
using ActiproSoftware.Windows;
using System.Timers;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Resources;
using System.Windows.Interop;

namespace WIO
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// A module's position in this collection serves as its address: config messages index it
        /// by Address, IO data by ModuleID, and status words by bit position.
        /// </summary>
        private DeferrableObservableCollection<IOModule> _modules;
        private CommManager _commManager = null;
        /// <summary>
        /// Polling timer; its interval switches between 500 ms while a module panel is open and
        /// 1000 ms otherwise.
        /// </summary>
        private System.Timers.Timer _commTimer;
        /// <summary>
        /// Watchdog that is restarted on each Connected message; if it elapses, the controller is
        /// treated as disconnected.
        /// </summary>
        private System.Timers.Timer _connectionTimer;
        /// <summary>
        /// Item last clicked. It stays recorded after its panel is closed, so another click on it
        /// toggles the panel rather than reselecting the item.
        /// </summary>
        private ListBoxItem _clicked_ListBoxItem = null;
        private IOModule _current_module;
        /// <summary>
        /// True while a module panel is open; it decides whether ticks poll that module's IO or
        /// diagnostics and whether the controller view is disabled.
        /// </summary>
        private bool _is_module_showing;
        /// <summary>
        /// Module count from the last config message, compared with the number of modules seen on
        /// the local bus.
        /// </summary>
        private byte _configuredModules;
        private delegate void TimerDelegate();

        // zoom
        private double _scale_factor;
        /// <summary>
        /// Zoom bounds are checked before each step, so the scale can pass them by up to one step.
        /// </summary>
        private double _min_scale;
        private double _max_scale;

        // controls
        private ImageController _image_controller;

        public MainWindow()
        {
            // Register event handler
            EventManager.RegisterClassHandler(typeof(ListBoxItem),
                        ListBoxItem.MouseLeftButtonDownEvent,
                        new RoutedEventHandler(this.OnMouseButtonDown));
            // The right button goes to the same handler, so right and left clicks select modules
            // alike; class handlers apply to every ListBoxItem in the application, not only this
            // window's.
            EventManager.RegisterClassHandler(typeof(ListBoxItem),
                        ListBoxItem.MouseRightButtonDownEvent,
                        new RoutedEventHandler(this.OnMouseButtonDown));
            // Keys pressed in any ListBox are swallowed, so the keyboard cannot change the
            // selection outside the click logic.
            EventManager.RegisterClassHandler(typeof(ListBox),
                        ListBoxItem.PreviewKeyDownEvent,
                        new RoutedEventHandler(this.OnKeyboardSelection));

            // Runs before InitializeComponent, so moduleListBox is still null and only the
            // collection is built here.
            InitializeModules();
            _image_controller = new ImageController();
            InitializeComponent();
            // Needs InitializeComponent first, because that call creates imageController_control.
            imageController_control.Bind(_image_controller);

            _commManager = new CommManager();
            _commManager.Start();
            _commManager.NewImageControllerData += _commManager_NewImageControllerData;
            _commManager.NewModuleData += _commManager_NewModuleData;
            _commManager.NewModuleConfigData += _commManager_NewModuleConfigData;
            _commManager.NewModuleStatusData += _commManager_NewModuleStatusData;

            // comm timer   
            _commTimer = new System.Timers.Timer(1000);
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so both handlers only
            // queue their work on the dispatcher.
            _commTimer.Elapsed += _commTimer_Tick;
            _commTimer.Start();
            _connectionTimer = new System.Timers.Timer(2000);
            _connectionTimer.Elapsed += _connectionTimer_Tick;
            _connectionTimer.Start();
            // The zoom step is one tenth of the panel's maximum height relative to the primary
            // screen height; a 1080 px MaxHeight gives a step of 0.1 on a 1080 px screen and 0.05
            // on a 2160 px screen.
            _scale_factor = 0.1 * (mainWindow_panel.MaxHeight / System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height);
            _min_scale = 0.4;
            _max_scale = 2;
            _is_module_showing = false;
        }

        /// <summary>
        /// Discards any previous collection and configured count and rebuilds the default module
        /// list; Disconnect also calls it to reset state.
        /// </summary>
        private void InitializeModules()
        {
            _configuredModules = 0;
            _modules = new DeferrableObservableCollection<IOModule>();
            IEnumerable<IOModule> modules = IOModule.GetModules();
            foreach (var module in modules)
                _modules.Add(module);

            // Null during construction; later calls rebind the list to the newly built collection.
            if (moduleListBox != null)
                moduleListBox.ItemsSource = Modules;
        }

        private void _commTimer_Tick(object sender, ElapsedEventArgs e)
        {
            // Queues onCommTimerTick on the UI thread without waiting, since the timer callback
            // runs off that thread.
            Application.Current.Dispatcher.BeginInvoke(
                new TimerDelegate(onCommTimerTick));
        }

        private void _connectionTimer_Tick(object sender, ElapsedEventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(
                new TimerDelegate(onConnectionTimerTick));
        }

        /// <summary>
        /// While connected, each tick queues one status request and then either an IO request for
        /// the open module or a diagnostics request; while not connected it asks the comm manager
        /// to check the link. Setting Interval on a running System.Timers.Timer restarts its
        /// countdown, so the new period counts from this tick.
        /// </summary>
        private void onCommTimerTick()
        {
            if (_image_controller.connected)
            {
                PostCommMessage(new ModuleStatusRequest(), CommManager.MsgPriority.Scheduled);
                if (_is_module_showing)
                {
                    PostCommMessage(new ModuleIORequest(_current_module.Id.Value, _current_module.Module_Type), CommManager.MsgPriority.Scheduled);
                    _commTimer.Interval = 500;
                }
                else
                {
                    PostCommMessage(new DiagnosticsRequest(), CommManager.MsgPriority.Scheduled);
                    _commTimer.Interval = 1000;
                }
            }
            else
            {
                _commTimer.Interval = 1000;
                _commManager.CheckConnection();
            }
        }

        /// <summary>
        /// Acts only when no Connected data has restarted the watchdog for 2 s. The controller view
        /// is told first, then the flag is cleared, so later comm ticks fall back to
        /// CheckConnection.
        /// </summary>
        private void onConnectionTimerTick()
        {
            if (_image_controller.connected)
            {
                _image_controller.Update(new ConnectedDataArgs(false));
                _image_controller.connected = false;
            }                
        }

        /// <summary>
        /// Scheduled is the default priority, and Scheduled messages are the ones dropped when a
        /// panel is opened, switched or closed.
        /// </summary>
        public void PostCommMessage(Message message, CommManager.MsgPriority priority = CommManager.MsgPriority.Scheduled)
        {
            _commManager.PostMessage(message, priority);
        }

        private void _commManager_NewImageControllerData(object sender, ImageControllerDataArgs e)
        {
            // Connected-type data restarts the watchdog, and every kind of data is then forwarded
            // to the image controller.
            if (e.Args_Type == ImageControllerDataArgs.ArgsType.Connected)
                KickConnectionTimer((ConnectedDataArgs)e);
            _image_controller.Update(e);
        }

        private void KickConnectionTimer(ConnectedDataArgs e)
        {
            // Stop then Start restarts the 2 s countdown from now.
            _connectionTimer.Stop();
            _connectionTimer.Start();
        }

        private void _commManager_NewModuleData(object sender, ModuleDataArgs e)
        {
            // ModuleID is used as a position in Modules. The cast assumes the object there matches
            // the reported type and throws InvalidCastException otherwise. Types other than analog
            // and digital are ignored.
            switch (e.Module_Type)
            {
                case ModuleType.ANALOG_10V:
                case ModuleType.ANALOG_20MA:
                    {
                        AnalogModule analog_module = (AnalogModule)Modules.ElementAt(e.ModuleID);
                        analog_module.Update(e);
                    }
                    break;
                case ModuleType.DIGITAL:
                    {
                        DigitalModule digital_module = (DigitalModule)Modules.ElementAt(e.ModuleID);
                        digital_module.Update(e);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Counts set bits by clearing the lowest one on each pass: 0b1011 becomes 1010, then 1000,
        /// then 0000, giving 3. A count that differs from the configured module count reports a bus
        /// failure, so flags 0b1011 with 4 configured modules return true.
        /// </summary>
        private bool LocalIOBusFailure(ushort activeLocalFlags)
        {
            byte numConnected = 0;
            while (activeLocalFlags != 0)
            {
                numConnected++;

                activeLocalFlags &= (ushort)(activeLocalFlags - 1);
            }

            return (numConnected != _configuredModules);
        }

        private void _commManager_NewModuleStatusData(object sender, ModuleStatusDataArgs e)
        {

            int numModules = _modules.Count;
            // XOR marks positions reported by exactly one of the remote and local words; remote
            // 0b0111 and local 0b0101 give 0b0010, so module 1 counts as disconnected and the LED
            // lights.
            ushort disconnectedModules = (ushort)(e.RemoteModules ^ e.LocalModules);
            bool localIOBusFailure = LocalIOBusFailure(e.LocalModules);
            imageController_control.io_fail_led.Visibility = (localIOBusFailure || disconnectedModules > 0) ? Visibility.Visible : Visibility.Hidden;

            for (int moduleIndex = 0; moduleIndex < numModules; moduleIndex++)
            {
                IOModule module = _modules[moduleIndex];
                if (module.Module_Type != ModuleType.EMPTY)
                {
                    ushort moduleMask = (ushort)(1 << moduleIndex);
                    // A module counts as disconnected if only one side reports it or the local bus
                    // does not report it.
                    if (((moduleMask & disconnectedModules) > 0) ||
                        ((moduleMask & e.LocalModules) == 0))
                    {
                        module.Module_Status = ModuleStatus.IO_DISCONNECTED;
                        module.Failed_Over = true;
                    }
                    else
                    {
                        // Only a module coming back from IO_DISCONNECTED is reset to IO_OK and has
                        // its forced status refreshed; other statuses are left as they are.
                        if (module.Module_Status == ModuleStatus.IO_DISCONNECTED)
                        {
                            module.Module_Status = ModuleStatus.IO_OK;
                            module.Failed_Over = false;
                            module.UpdateForcedStatus();
                        }
                    }
                    // Compares against the failover state stored after the previous message. When
                    // that state changes, every non-empty module takes the new value, overriding
                    // the flag set just above, and the panel showing the current module is
                    // reinitialised.
                    if (_image_controller.Failed_Over ^ e.FailedOver)
                    {
                        module.Failed_Over = e.FailedOver;
                        if (_current_module != null)
                        {
                            if (_current_module.Id == module.Id)
                            {
                                switch (module.Module_Type)
                                {
                                    case ModuleType.ANALOG_10V:
                                        analogModule10V_control.Init();
                                        break;
                                    case ModuleType.ANALOG_20MA:
                                        analogModule20mA_control.Init();
                                        break;
                                    case ModuleType.DIGITAL:
                                        digitalModule_control.Init();
                                        break;
                                    default:
                                        break;
                                }
                            }

                        }
                    }
                }
            }

            // Stored only after the loop, so every module in this pass is compared against the
            // previous value.
            _image_controller.Failed_Over = e.FailedOver;
        }

        /// <summary>
        /// A config reply is what marks the controller connected. Each of the first
        /// ConfiguredModules entries is placed by its Address. A matching type only refreshes the
        /// failsafe values, while a different type replaces the slot with a new module object built
        /// from the config. EMPTY configs change nothing in either branch.
        /// </summary>
        private void _commManager_NewModuleConfigData(object sender, ModuleConfigDataArgs e)
        {
            _image_controller.connected = true;
            _configuredModules = e.ConfiguredModules;
            for (int c = 0; c < _configuredModules; c++)
            {
                // e.Configs must hold at least ConfiguredModules entries, or this indexing goes
                // out of range.
                ModuleConfig config = e.Configs[c];
                IOModule module = Modules[config.Address];
                if (config.Type == module.Module_Type)
                {
                    switch (config.Type)
                    {
                        case ModuleType.EMPTY:
                            break;
                        case ModuleType.ANALOG_10V:
                            {
                                A0to10Config analogConfig = (A0to10Config)config;
                                AnalogModule analogModule = (AnalogModule)module;
                                analogModule.UpdateFailsafe(analogConfig.FailoverAOUT1, analogConfig.FailoverAOUT2);
                            }
                            break;
                        case ModuleType.ANALOG_20MA:
                            {
                                A4to20Config analogConfig = (A4to20Config)config;
                                AnalogModule analogModule = (AnalogModule)module;
                                analogModule.UpdateFailsafe(analogConfig.FailoverAOUT1, analogConfig.FailoverAOUT2);
                            }
                            break;
                        case ModuleType.DIGITAL:
                            {
                                DigitalConfig dConfig = (DigitalConfig)config;
                                DigitalModule digitalModule = (DigitalModule)module;
                                digitalModule.UpdateFailsafe(dConfig.DipSwitchCfg);
                            }
                            break;
                        default:
                            break;
                    }

                }
                else
                {
                    switch (config.Type)
                    {
                        case ModuleType.EMPTY:
                            break;
                        case ModuleType.ANALOG_10V:
                            {
                                A0to10Config analogConfig = (A0to10Config)config;
                                AnalogModule analogModule = new AnalogModule(analogConfig.Address,
                                                                             analogConfig.Type,
                                                                             analogConfig.FailoverAOUT1_en,
                                                                             analogConfig.FailoverAOUT1,
                                                                             analogConfig.FailoverAOUT2_en,
                                                                             analogConfig.FailoverAOUT2);
                                Modules[analogConfig.Address] = analogModule;
                            }
                            break;
                        case ModuleType.ANALOG_20MA:
                            {
                                A4to20Config analogConfig = (A4to20Config)config;
                                AnalogModule analogModule = new AnalogModule(analogConfig.Address,
                                                                             analogConfig.Type,
                                                                             analogConfig.FailoverAOUT1_en,
                                                                             analogConfig.FailoverAOUT1,
                                                                             analogConfig.FailoverAOUT2_en,
                                                                             analogConfig.FailoverAOUT2);
                                Modules[analogConfig.Address] = analogModule;
                            }
                            break;
                        case ModuleType.DIGITAL:
                            {
                                DigitalConfig dConfig = (DigitalConfig)config;
                                DigitalModule digitalModule = new DigitalModule(dConfig.Address,
                                                                                dConfig.DipSwitchCfg);
                                Modules[dConfig.Address] = digitalModule;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        public DeferrableObservableCollection<IOModule> Modules
        {
            get 
            {
                return _modules;
            }
        }

        /// <summary>
        /// Returns the window to its unconnected state: it disables the controller view, hides the
        /// LED and the panels, clears the selection, drops queued messages of both priorities and
        /// rebuilds the default module list, which also zeroes the configured count.
        /// </summary>
        public void Disconnect()
        {
            imageController_control.Disable();
            imageController_control.io_fail_led.Visibility = Visibility.Hidden;
            HideAll();
            if (_clicked_ListBoxItem != null)
            {
                _clicked_ListBoxItem.IsSelected = false;
                _clicked_ListBoxItem = null;
            }
            if (_is_module_showing)
                _is_module_showing = false;
            _commManager.ClearMessages(CommManager.MsgPriority.Scheduled);
            _commManager.ClearMessages(CommManager.MsgPriority.User);
            InitializeModules();
        }

        /// <summary>
        /// Queues a config request and then an identity request; the config reply sets the
        /// connected flag through its handler.
        /// </summary>
        public void Connect()
        {
            imageController_control.Enable();
            _commManager.PostMessage(new ModuleConfigRequest(), CommManager.MsgPriority.Scheduled);
            _commManager.PostMessage(new IdentityRequest(), CommManager.MsgPriority.Scheduled);
        }

        /// <summary>
        /// Closes the open panel, re-enabling the controller view only while connected. The clicked
        /// item stays recorded, so clicking it again reopens its panel through the toggle branch.
        /// </summary>
        private void OnCloseButtonClicked(object sender, System.EventArgs e)
        {
            if (_image_controller.connected)
                imageController_control.Enable();
            HideAll();
            if (_clicked_ListBoxItem != null)
                _clicked_ListBoxItem.IsSelected = false;
            _is_module_showing = false;
            // Drops pending Scheduled requests, such as IO requests for the panel just closed.
            _commManager.ClearMessages(CommManager.MsgPriority.Scheduled);
        }

        private void HideAll()
        {
            analogModule10V_control.Visibility = Visibility.Hidden;
            analogModule20mA_control.Visibility = Visibility.Hidden;
            digitalModule_control.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Pulses the item to 90% size around its centre and back again, taking 100 ms each way. On
        /// each call the item's RenderTransform is replaced by a fresh ScaleTransform, which the
        /// property paths then target.
        /// </summary>
        public static void ListBoxItemAnimation(ListBoxItem item)
        {
            Storyboard storyboard = new Storyboard();
            item.RenderTransformOrigin = new Point(0.5, 0.5);
            item.RenderTransform = new ScaleTransform(1.0, 1.0);
            // One animation for the horizontal scale
            DoubleAnimation heightAnim = new DoubleAnimation();
            heightAnim.Duration = TimeSpan.FromMilliseconds(100);
            heightAnim.To = 0.9;
            heightAnim.AutoReverse = true;
            storyboard.Children.Add(heightAnim);
            // and one for the vertical scale.
            DoubleAnimation widthAnim = new DoubleAnimation();
            widthAnim.Duration = TimeSpan.FromMilliseconds(100);
            widthAnim.To = 0.9;
            widthAnim.AutoReverse = true;
            storyboard.Children.Add(widthAnim);

            // Assign the animations to the item's scale transform.
            Storyboard.SetTargetProperty(heightAnim, new PropertyPath("RenderTransform.ScaleX"));
            Storyboard.SetTarget(heightAnim, item);
            Storyboard.SetTargetProperty(widthAnim, new PropertyPath("RenderTransform.ScaleY"));
            Storyboard.SetTarget(widthAnim, item);

            // Begin animating.
            storyboard.Begin();
        }

        private void OnKeyboardSelection(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        // Every ListBoxItem's mouse button down event will be handled by this function.
        private void OnMouseButtonDown(object sender, RoutedEventArgs e)
        {
            // Items whose content is an EMPTY module do nothing apart from being marked handled.
            ListBoxItem sender_item = sender as ListBoxItem;
            IOModule module = sender_item.Content as IOModule;
            bool kick_timer = false;

            if (module.Module_Type != ModuleType.EMPTY)
            {
                // A second click on the same item toggles its selection, its panel and the showing
                // flag together, so the three stay in step.
                if (_clicked_ListBoxItem == sender_item)
                {
                    _clicked_ListBoxItem.IsSelected = !_clicked_ListBoxItem.IsSelected;
                    switch (module.Module_Type)
                    {
                        case ModuleType.ANALOG_10V:
                            analogModule10V_control.Visibility = (analogModule10V_control.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible);
                            break;
                        case ModuleType.ANALOG_20MA:
                            analogModule20mA_control.Visibility = (analogModule20mA_control.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible);
                            break;
                        case ModuleType.DIGITAL:
                            digitalModule_control.Visibility = (digitalModule_control.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible);
                            break;
                        default:
                            break;
                    }

                    _is_module_showing = !_is_module_showing;
                    kick_timer = true;
                }
                else
                {
                    // For a new item, the previous item is deselected and all panels are hidden;
                    // then only the matching panel is shown and bound to this module.
                    if (_clicked_ListBoxItem != null)
                        _clicked_ListBoxItem.IsSelected = false;
                    HideAll();
                    _clicked_ListBoxItem = sender_item;
                    _current_module = module;
                    _clicked_ListBoxItem.IsSelected = true;
                    switch (_current_module.Module_Type)
                    {
                        case ModuleType.ANALOG_10V:
                            analogModule10V_control.Visibility = Visibility.Visible;                            
                            analogModule10V_control.Bind(_current_module);
                            break;
                        case ModuleType.ANALOG_20MA:                            
                            analogModule20mA_control.Visibility = Visibility.Visible;
                            analogModule20mA_control.Bind(_current_module);
                            break;
                        case ModuleType.DIGITAL:                            
                            digitalModule_control.Visibility = Visibility.Visible;
                            digitalModule_control.Bind(_current_module);
                            break;
                        default:
                            break;
                    }

                    kick_timer = _is_module_showing = true;

                }
            }

            // The controller view stays disabled while a panel is open and is re-enabled only if
            // the controller is connected.
            if (_is_module_showing)
                imageController_control.Disable();
            else
                if (_image_controller.connected)
                    imageController_control.Enable();

            // Clearing queued Scheduled requests makes the next tick poll for the new selection
            // instead of sending requests queued for the old state.
            if (kick_timer)
                _commManager.ClearMessages(CommManager.MsgPriority.Scheduled);

            // Marking the event handled stops the ListBox's own selection handling, leaving
            // IsSelected to this method.
            e.Handled = true;
        }

        private void mainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Both queues are emptied so that UnforceAllOutputs is the only message left. The UI
            // thread then waits 200 ms before the window closes, giving the comm manager that time
            // to take it.
            _commManager.ClearMessages(CommManager.MsgPriority.User);
            _commManager.ClearMessages(CommManager.MsgPriority.Scheduled);
            PostCommMessage(new UnforceAllOutputs(), CommManager.MsgPriority.User);
            Thread.Sleep(200);
        }

        private void ZoomIn()
        {
            // Only ScaleX is checked, and ScaleY moves with it. With a 0.1 step the scale goes
            // 1.0, 1.1 and so on up to 2.0, then stops.
            if (mainWindow_ScaleTransform.ScaleX < _max_scale)
            {
                mainWindow_ScaleTransform.ScaleX += _scale_factor;
                mainWindow_ScaleTransform.ScaleY += _scale_factor;
            }
        }

        private void ZoomOut()
        {
            // With a 0.1 step from 1.0 the scale goes down to about 0.4, then stops.
            if (mainWindow_ScaleTransform.ScaleX > _min_scale)
            {
                mainWindow_ScaleTransform.ScaleX -= _scale_factor;
                mainWindow_ScaleTransform.ScaleY -= _scale_factor;
            }
        }

        private void ResetZoom()
        {
            mainWindow_ScaleTransform.ScaleX = 1;
            mainWindow_ScaleTransform.ScaleY = 1;
        }

        private void zoomOutButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ZoomOut();
        }

        private void zoomInButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ZoomIn();
        }

        private void mainWindow_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);

            // Zoom responds only while either Ctrl key is held; a positive wheel delta zooms in
            // and any other delta zooms out.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Delta > 0)
                    ZoomIn();
                else
                    ZoomOut();
            }
        }

        private void mainWindow_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);

            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                // Ctrl with the middle button resets the zoom to 100%.
                switch (e.MiddleButton)
                {
                    case MouseButtonState.Pressed:
                        ResetZoom();
                            break;
                    default:
                        break;
                }
            }
        }

        private void mainWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // Reads the key state rather than e.Key, so plus or minus held with Ctrl zooms again
            // on each key event, including auto-repeats.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (Keyboard.IsKeyDown(Key.OemPlus))
                    ZoomIn();
                else if (Keyboard.IsKeyDown(Key.OemMinus))
                    ZoomOut();
            }
        }
    }
}
