/*
 * Displays one DigitalModule's four inputs and four outputs and lets the operator force outputs.
 * Bind makes the module the DataContext, so the XAML input LEDs and the TwoWay force buttons read
 * and write its doutN_forced properties, and Init points each output LED at either the live value
 * or the forced value. A force button's Click rebinds that LED and posts a ForceDOUTCommand
 * through the main window. Clicking a forced LED flips its forced value and posts again. Every
 * handler reads _current_module, so Bind must run before the control can be used.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;

namespace WIO
{
    public partial class DigitalModule_control : UserControl
    {
        /// <summary>
        /// Raised by closeButton_Click after the control has hidden itself; the control does
        /// nothing else on close, so any unbinding or removal is left to subscribers.
        /// </summary>
        public event EventHandler CloseButtonClicked;

        /// <summary>
        /// Set only by Bind and null until then; the as-cast also gives null for an IOModule that
        /// is not a DigitalModule, so Bind expects a DigitalModule.
        /// </summary>
        private DigitalModule _current_module;
        /// <summary>
        /// Taken once in the constructor; the as-cast gives null when the application's main window
        /// is not a MainWindow, and every command handler posts through this reference.
        /// </summary>
        private MainWindow _mainWindow = null;
        /// <summary>
        /// One converter serves all four outputs, turning an LedState into the byte that
        /// ForceDOUTCommand carries.
        /// </summary>
        private LedStateToByteConverter _ledstate_converter = new LedStateToByteConverter();
        

        public DigitalModule_control()
        {
            this.InitializeComponent();

            _mainWindow = Application.Current.MainWindow as MainWindow;
                
        }

        /// <summary>
        /// Binds this embedded Digital Module to the module object. Sets DataBinding to module so all events
        /// propagate directly.
        /// </summary>
        /// <param name="module">module this modulecontrol monitor</param>
        public void Bind(IOModule module)
        {
            _current_module = module as DigitalModule;
            // The XAML bindings for din1_value to din4_value and dout1_forced to dout4_forced name
            // no explicit source, so they resolve against this DataContext.
            DataContext = _current_module;

            // The data bindings are dynamic and set by the forced indicator
            Init();
        }

        /// <summary>
        /// Dynamically change the data bindings for the LEDs
        /// </summary>
        public void Init()
        {
            // Each output gets its own new Binding; only the variable is reused. Calling Init
            // again after forced flags change switches the LEDs between sources, because
            // SetBinding replaces the earlier binding on LedState.
            Binding bind; 

            // dout1
            if (_current_module.dout1_forced)
                bind = new Binding("dout1_forced_value");
            else
                bind = new Binding("dout1_value");
            // FallbackValue makes the LED show Off whenever the path cannot be resolved against
            // the DataContext.
            bind.FallbackValue = ActiproSoftware.Windows.Controls.Gauge.LedState.Off;
            dout1_led.SetBinding(ActiproSoftware.Windows.Controls.Gauge.Led.LedStateProperty, bind);

            // dout2
            if (_current_module.dout2_forced)
                bind = new Binding("dout2_forced_value");
            else
                bind = new Binding("dout2_value");
            bind.FallbackValue = ActiproSoftware.Windows.Controls.Gauge.LedState.Off;
            dout2_led.SetBinding(ActiproSoftware.Windows.Controls.Gauge.Led.LedStateProperty, bind);

            // dout3
            if (_current_module.dout3_forced)
                bind = new Binding("dout3_forced_value");
            else
                bind = new Binding("dout3_value");
            bind.FallbackValue = ActiproSoftware.Windows.Controls.Gauge.LedState.Off;
            dout3_led.SetBinding(ActiproSoftware.Windows.Controls.Gauge.Led.LedStateProperty, bind);

            // dout4
            if (_current_module.dout4_forced)
                bind = new Binding("dout4_forced_value");
            else
                bind = new Binding("dout4_value");
            bind.FallbackValue = ActiproSoftware.Windows.Controls.Gauge.LedState.Off;
            dout4_led.SetBinding(ActiproSoftware.Windows.Controls.Gauge.Led.LedStateProperty, bind);
        }
        /// <summary>
        /// Prevent mouse from reaching down to the module-list
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops MouseDown from bubbling up to ancestors, and the
            // white grid background makes clicks anywhere inside the control hit the grid.
            e.Handled = true;
        }

        /// <summary>
        /// This is a close-button for the embedded window; it hides the control.
        /// </summary>
        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            // Hidden keeps the control's layout space, unlike Collapsed; Bind does not restore
            // Visibility, so whoever shows the control again must set it.
            Visibility = Visibility.Hidden;

            // Let anyone bind to this delegate and thus get notified when closed.
            if (CloseButtonClicked != null)
            {
                // Raised only when there is at least one subscriber; the sender is this control.
                CloseButtonClicked(this, EventArgs.Empty);
            }
        }
        
        /// <summary>
        /// A toggle button only worked when forced. Still allow mouse-selecttion even
        /// when not selected, thus, this is needed at least temporarily.
        /// </summary>
        private void dout1_led_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only send commands
            if (_current_module.dout1_forced)
            {
                // The toggle maps On to Off and every other LedState to On, so a forced Off
                // becomes On and a forced On becomes Off; clicks while not forced do nothing.
                _current_module.dout1_forced_value = _current_module.dout1_forced_value == ActiproSoftware.Windows.Controls.Gauge.LedState.On
                                            ? ActiproSoftware.Windows.Controls.Gauge.LedState.Off
                                            : ActiproSoftware.Windows.Controls.Gauge.LedState.On;
                // Converted after the toggle, so the command carries the new state, not the old
                // one.
                byte dout1_forced_value = _ledstate_converter.Convert(_current_module.dout1_forced_value);

                // The forced flag is always true here because of the guard above; 1 is the output
                // index, and Id.Value requires the module to have an Id. User is the priority this
                // control uses for every operator command.
                _mainWindow.PostCommMessage(new WIO.Comm.ForceDOUTCommand(_current_module.Id.Value, _current_module.dout1_forced, 1, dout1_forced_value), CommManager.MsgPriority.User);                
            }
        }

        /// <summary>
        /// A toggle button only worked when forced. Still allow mouse-selecttion even
        /// when not selected, thus, this is needed at least temporarily.
        /// </summary>
        private void dout2_led_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only send commands
            if (_current_module.dout2_forced)
            {
                _current_module.dout2_forced_value = _current_module.dout2_forced_value == ActiproSoftware.Windows.Controls.Gauge.LedState.On
                                            ? ActiproSoftware.Windows.Controls.Gauge.LedState.Off
                                            : ActiproSoftware.Windows.Controls.Gauge.LedState.On;
                byte dout2_forced_value = _ledstate_converter.Convert(_current_module.dout2_forced_value);

                // Output index 2; otherwise identical to the dout1 LED handler.
                _mainWindow.PostCommMessage(new WIO.Comm.ForceDOUTCommand(_current_module.Id.Value, _current_module.dout2_forced, 2, dout2_forced_value), CommManager.MsgPriority.User);
            }
        }

        /// <summary>
        /// A toggle button only worked when forced. Still allow mouse-selecttion even
        /// when not selected, thus, this is needed at least temporarily.
        /// </summary>
        private void dout3_led_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only send commands
            if (_current_module.dout3_forced)
            {
                _current_module.dout3_forced_value = _current_module.dout3_forced_value == ActiproSoftware.Windows.Controls.Gauge.LedState.On
                                            ? ActiproSoftware.Windows.Controls.Gauge.LedState.Off
                                            : ActiproSoftware.Windows.Controls.Gauge.LedState.On;
                byte dout3_forced_value = _ledstate_converter.Convert(_current_module.dout3_forced_value);

                // Output index 3; otherwise identical to the dout1 LED handler.
                _mainWindow.PostCommMessage(new WIO.Comm.ForceDOUTCommand(_current_module.Id.Value, _current_module.dout3_forced, 3, dout3_forced_value), CommManager.MsgPriority.User);
            }
        }

        /// <summary>
        /// A toggle button only worked when forced. Still allow mouse-selecttion even
        /// when not selected, thus, this is needed at least temporarily.
        /// </summary>
        private void dout4_led_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only send commands
            if (_current_module.dout4_forced)
            {
                _current_module.dout4_forced_value = _current_module.dout4_forced_value == ActiproSoftware.Windows.Controls.Gauge.LedState.On
                                            ? ActiproSoftware.Windows.Controls.Gauge.LedState.Off
                                            : ActiproSoftware.Windows.Controls.Gauge.LedState.On;
                byte dout4_forced_value = _ledstate_converter.Convert(_current_module.dout4_forced_value);

                // Output index 4; otherwise identical to the dout1 LED handler.
                _mainWindow.PostCommMessage(new WIO.Comm.ForceDOUTCommand(_current_module.Id.Value, _current_module.dout4_forced, 4, dout4_forced_value), CommManager.MsgPriority.User);
            }
        }

        /// <summary>
        /// When the force-button is checked, we display the manually set forced values. 
        /// </summary>
        private void dout1_forceButton_Click(object sender, RoutedEventArgs e)
        {
            Binding bind;
            // The byte sent is the forced value when forcing starts and the live value when
            // forcing ends; in both cases it equals what the rebound LED shows.
            byte dout1_value_send;

            // By the time Click fires, the ToggleButton has already flipped IsChecked, its TwoWay
            // binding has written the new state into dout1_forced, and forceButton_checkChanged
            // has run, so this branch sees the state the operator just chose.
            if (_current_module.dout1_forced)
            {
                // Set the Led indicator bindings to so we track actual forced values that the gateway remembers,
                // and indicates when we toggle them back and forth.
                _current_module.dout1_forced_value = _current_module.dout1_value;
                // Example: forcing while the live output is On copies On into dout1_forced_value,
                // so the LED switches source without changing colour and the command forces the
                // output to its present state; later LED clicks toggle from there.
                bind = new Binding("dout1_forced_value");
                // We must also send these Led states to gateway immediately if someone toggles them back to forced.
                dout1_value_send = _ledstate_converter.Convert(_current_module.dout1_forced_value);

            } else {

                // Set the Led indicator bindings to so we track ACTUAL values from module
                bind = new Binding("dout1_value");
                // We must also send these Led states to gateway immediately if someone toggles them back to normal.
                dout1_value_send = _ledstate_converter.Convert(_current_module.dout1_value);
            }
            bind.FallbackValue = ActiproSoftware.Windows.Controls.Gauge.LedState.Off;
            // Rebinding here matches what Init picks for the same flag, so a later Init call
            // leaves the LED on the same source.
            dout1_led.SetBinding(ActiproSoftware.Windows.Controls.Gauge.Led.LedStateProperty, bind);


            // Sent on both branches, so unforcing also posts a command, with dout1_forced false
            // and the live value.
            _mainWindow.PostCommMessage(new WIO.Comm.ForceDOUTCommand(_current_module.Id.Value, _current_module.dout1_forced, 1, dout1_value_send), CommManager.MsgPriority.User);
        }

        /// <summary>
        /// When the force-button is checked, we display the manually set forced values. 
        /// </summary>
        private void dout2_forceButton_Click(object sender, RoutedEventArgs e)
        {
            Binding bind;
            byte dout2_value_send;

            // Same steps as the dout1 handler for output 2: copy the live value into the forced
            // value when forcing starts, rebind, then post.
            if (_current_module.dout2_forced)
            {
                // Set the Led indicator bindings to so we track actual forced values that the gateway remembers,
                // and indicates when we toggle them back and forth.
                _current_module.dout2_forced_value = _current_module.dout2_value;
                bind = new Binding("dout2_forced_value");
                // We must also send these Led states to gateway immediately if someone toggles them back to forced.
                dout2_value_send = _ledstate_converter.Convert(_current_module.dout2_forced_value);

            } else {

                // Set the Led indicator bindings to so we track ACTUAL values from module
                bind = new Binding("dout2_value");
                // We must also send these Led states to gateway immediately if someone toggles them back to normal.
                dout2_value_send = _ledstate_converter.Convert(_current_module.dout2_value);
            }
            bind.FallbackValue = ActiproSoftware.Windows.Controls.Gauge.LedState.Off;
            dout2_led.SetBinding(ActiproSoftware.Windows.Controls.Gauge.Led.LedStateProperty, bind);


            _mainWindow.PostCommMessage(new WIO.Comm.ForceDOUTCommand(_current_module.Id.Value, _current_module.dout2_forced, 2, dout2_value_send), CommManager.MsgPriority.User);
        }
        
        /// <summary>
        /// When the force-button is checked, we display the manually set forced values. 
        /// </summary>
        private void dout3_forceButton_Click(object sender, RoutedEventArgs e)
        {
            Binding bind;
            byte dout3_value_send;

            // Same steps as the dout1 handler for output 3: copy the live value into the forced
            // value when forcing starts, rebind, then post.
            if (_current_module.dout3_forced)
            {
                // Set the Led indicator bindings to so we track actual forced values that the gateway remembers,
                // and indicates when we toggle them back and forth.
                _current_module.dout3_forced_value = _current_module.dout3_value;
                bind = new Binding("dout3_forced_value");
                // We must also send these Led states to gateway immediately if someone toggles them back to forced.
                dout3_value_send = _ledstate_converter.Convert(_current_module.dout3_forced_value);

            } else {

                // Set the Led indicator bindings to so we track ACTUAL values from module
                bind = new Binding("dout3_value");
                // We must also send these Led states to gateway immediately if someone toggles them back to normal.
                dout3_value_send = _ledstate_converter.Convert(_current_module.dout3_value);
            }
            bind.FallbackValue = ActiproSoftware.Windows.Controls.Gauge.LedState.Off;
            dout3_led.SetBinding(ActiproSoftware.Windows.Controls.Gauge.Led.LedStateProperty, bind);


            _mainWindow.PostCommMessage(new WIO.Comm.ForceDOUTCommand(_current_module.Id.Value, _current_module.dout3_forced, 3, dout3_value_send), CommManager.MsgPriority.User);
        }

        /// <summary>
        /// When the force-button is checked, we display the manually set forced values. 
        /// </summary>
        private void dout4_forceButton_Click(object sender, RoutedEventArgs e)
        {
            Binding bind;
            byte dout4_value_send;

            // Same steps as the dout1 handler for output 4: copy the live value into the forced
            // value when forcing starts, rebind, then post.
            if (_current_module.dout4_forced)
            {
                // Set the Led indicator bindings to so we track actual forced values that the gateway remembers,
                // and indicates when we toggle them back and forth.
                _current_module.dout4_forced_value = _current_module.dout4_value;
                bind = new Binding("dout4_forced_value");
                // We must also send these Led states to gateway immediately if someone toggles them back to forced.
                dout4_value_send = _ledstate_converter.Convert(_current_module.dout4_forced_value);

            } else {

                // Set the Led indicator bindings to so we track ACTUAL values from module
                bind = new Binding("dout4_value");
                // We must also send these Led states to gateway immediately if someone toggles them back to normal.
                dout4_value_send = _ledstate_converter.Convert(_current_module.dout4_value);
            }
            bind.FallbackValue = ActiproSoftware.Windows.Controls.Gauge.LedState.Off;
            dout4_led.SetBinding(ActiproSoftware.Windows.Controls.Gauge.Led.LedStateProperty, bind);


            _mainWindow.PostCommMessage(new WIO.Comm.ForceDOUTCommand(_current_module.Id.Value, _current_module.dout4_forced, 4, dout4_value_send), CommManager.MsgPriority.User);
        }


        /// <summary>
        /// Fired when a DOUT force-button is checked or unchecked.
        /// </summary>
        private void forceButton_checkChanged(object sender, RoutedEventArgs e)
        {
            // All four force buttons route both Checked and Unchecked here, so the module
            // re-evaluates its forced status on every toggle, before the button's Click handler
            // rebinds the LED and posts the command.
            _current_module.UpdateForcedStatus();
        }
    }
}
