/*
 * Drives a WPF panel for a two-channel 4–20 mA analog output module, where each channel can be
 * forced to a fixed value or given a failsafe value. Bind attaches an AnalogModule as the
 * DataContext and Init picks each channel's display mode from the module's forced and failsafe
 * flags. Gauge grips, masked editors and check boxes all write into that shared module, and the
 * module's change tracking (OverridePropertyChanged, IsPropertyChanged, RemoveChange) marks which
 * edit is still pending. The apply button, Return key and grip mouse-up turn pending values into
 * commands posted through the main window. Channel 1 and channel 2 handlers mirror each other, and
 * any channel number other than 1 selects channel 2.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace WIO
{
    /// <summary>
    /// Interaction logic for AnalogModule20mA_control.xaml
    /// </summary>
    public partial class AnalogModule20mA_control : UserControl
    {
        /// <summary>
        /// Raised after the control has hidden itself from the close button; the event args are
        /// always empty.
        /// </summary>
        public event EventHandler CloseButtonClicked;

        /// <summary>
        /// The module shared by every handler; Bind sets it, and all handlers except the grip
        /// ValueChanged ones use it without a null check, so Bind must run before user interaction.
        /// </summary>
        AnalogModule _current_module;

        /// <summary>
        /// Used only to post comm commands; the cast gives null if the application's main window is
        /// not a MainWindow.
        /// </summary>
        private MainWindow _mainWindow;

        public AnalogModule20mA_control()
        {
            InitializeComponent();
            _mainWindow = Application.Current.MainWindow as MainWindow;
        }


        /// <summary>
        /// The module is cast to AnalogModule and also becomes the DataContext, so XAML bindings
        /// and the Binding paths built below resolve against it; Init then sets up both channels'
        /// display.
        /// </summary>
        public void Bind(IOModule module)
        {
            _current_module = module as AnalogModule;
            this.DataContext = _current_module;
            this.Init();
        }

        /// <summary>
        /// Binds the needle and the force grip to the forced value with one TwoWay binding, so
        /// dragging the grip writes the forced value and the needle follows it.
        /// </summary>
        public void BindNeedleToForcedValue(int outputNum)
        {
            Binding b;
            if (outputNum == 1)
            {
                b = new Binding("aout1_forced_value");
                b.Mode = BindingMode.TwoWay;
                aout1_needle.SetBinding(ActiproSoftware.Windows.Controls.Gauge.Primitives.PointerBase.ValueProperty, b);
                aout1_force_grip.SetBinding(ActiproSoftware.Windows.Controls.Gauge.Primitives.PointerBase.ValueProperty, b);
            }
            else
            {
                b = new Binding("aout2_forced_value");
                b.Mode = BindingMode.TwoWay;
                aout2_needle.SetBinding(ActiproSoftware.Windows.Controls.Gauge.Primitives.PointerBase.ValueProperty, b);
                aout2_force_grip.SetBinding(ActiproSoftware.Windows.Controls.Gauge.Primitives.PointerBase.ValueProperty, b);

            }
        }

        /// <summary>
        /// Puts the needle and grip back on the live output value, OneWay, so the gauge shows the
        /// output and a grip drag no longer writes into the module.
        /// </summary>
        public void BindNeedleToOutput(int outputNum)
        {
            Binding b;
            if (outputNum == 1)
            {
                b = new Binding("aout1_value");
                b.Mode = BindingMode.OneWay;
                aout1_needle.SetBinding(ActiproSoftware.Windows.Controls.Gauge.Primitives.PointerBase.ValueProperty, b);
                aout1_force_grip.SetBinding(ActiproSoftware.Windows.Controls.Gauge.Primitives.PointerBase.ValueProperty, b);
            }
            else
            {
                b = new Binding("aout2_value");
                b.Mode = BindingMode.OneWay;
                aout2_needle.SetBinding(ActiproSoftware.Windows.Controls.Gauge.Primitives.PointerBase.ValueProperty, b);
                aout2_force_grip.SetBinding(ActiproSoftware.Windows.Controls.Gauge.Primitives.PointerBase.ValueProperty, b);

            }
        }

        /// <summary>
        /// Replacing the editor's binding throws away any text the user typed and shows the
        /// module's forced value through the format converter; OneWay means typed text reaches the
        /// module only through the apply handler's parse.
        /// </summary>
        public void BindEditorToForcedValue(int outputNum)
        {
            Binding b;

            if (outputNum == 1)
            {
                b = new Binding("aout1_forced_value");
                b.Converter = new ActiproSoftware.Windows.Data.StringFormatConverter();
                b.ConverterParameter = "{0:F}";
                b.Mode = BindingMode.OneWay;
                this.aout1_force_editor.SetBinding(ActiproSoftware.Windows.Controls.Editors.MaskedTextBox.TextProperty, b);
            }
            else
            {
                b = new Binding("aout2_forced_value");
                b.Converter = new ActiproSoftware.Windows.Data.StringFormatConverter();
                b.ConverterParameter = "{0:F}";
                b.Mode = BindingMode.OneWay;
                this.aout2_force_editor.SetBinding(ActiproSoftware.Windows.Controls.Editors.MaskedTextBox.TextProperty, b);
            }
        }

        /// <summary>
        /// Same as BindEditorToForcedValue but for the failsafe editor; used to discard or refresh
        /// the failsafe text after apply, revert or a grip press.
        /// </summary>
        public void BindEditorToFailsafeValue(int outputNum)
        {
            Binding b;

            if (outputNum == 1)
            {
                b = new Binding("aout1_failsafe");
                b.Converter = new ActiproSoftware.Windows.Data.StringFormatConverter();
                b.ConverterParameter = "{0:F}";
                b.Mode = BindingMode.OneWay;
                this.aout1_failsafe_editor.SetBinding(ActiproSoftware.Windows.Controls.Editors.MaskedTextBox.TextProperty, b);
            }
            else
            {
                b = new Binding("aout2_failsafe");
                b.Converter = new ActiproSoftware.Windows.Data.StringFormatConverter();
                b.ConverterParameter = "{0:F}";
                b.Mode = BindingMode.OneWay;
                this.aout2_failsafe_editor.SetBinding(ActiproSoftware.Windows.Controls.Editors.MaskedTextBox.TextProperty, b);
            }
        }


        /// <summary>
        /// Leaves only the failsafe editor visible among the force editor, digital gauge and
        /// failsafe editor, then selects its text so typing replaces the whole value.
        /// </summary>
        private void FocusFailsafeEditor(int outputNum)
        {
            if (outputNum == 1)
            {
                this.aout1_force_editor.Visibility = Visibility.Hidden;
                this.aout1_digital_gauge.Visibility = Visibility.Hidden;
                this.aout1_failsafe_editor.Visibility = Visibility.Visible;
                this.aout1_failsafe_editor.Focus();
                this.aout1_failsafe_editor.SelectAll();
            }
            else
            {
                this.aout2_force_editor.Visibility = Visibility.Hidden;
                this.aout2_digital_gauge.Visibility = Visibility.Hidden;
                this.aout2_failsafe_editor.Visibility = Visibility.Visible;
                this.aout2_failsafe_editor.Focus();
                this.aout2_failsafe_editor.SelectAll();
            }
        }

        /// <summary>
        /// Mirror of FocusFailsafeEditor for the force editor: the digital gauge and failsafe
        /// editor are hidden and the force editor's text is selected.
        /// </summary>
        private void FocusForceEditor(int outputNum)
        {
            if (outputNum == 1)
            {
                this.aout1_digital_gauge.Visibility = Visibility.Hidden;
                this.aout1_failsafe_editor.Visibility = Visibility.Hidden;
                this.aout1_force_editor.Visibility = Visibility.Visible;
                this.aout1_force_editor.Focus();
                this.aout1_force_editor.SelectAll();
            }
            else
            {
                this.aout2_digital_gauge.Visibility = Visibility.Hidden;
                this.aout2_failsafe_editor.Visibility = Visibility.Hidden;
                this.aout2_force_editor.Visibility = Visibility.Visible;
                this.aout2_force_editor.Focus();
                this.aout2_force_editor.SelectAll();
            }
        }

        /// <summary>
        /// Returns the channel to its plain gauge view and also hides the failsafe "off" text box.
        /// </summary>
        private void HideFailsafeEditor(int outputNum)
        {
            if (outputNum == 1)
            {
                this.aout1_failsafe_editor.Visibility = Visibility.Hidden;
                this.aout1_failsafe_off_textbox.Visibility = Visibility.Hidden;
                this.aout1_digital_gauge.Visibility = Visibility.Visible;
            }
            else
            {
                this.aout2_failsafe_editor.Visibility = Visibility.Hidden;
                this.aout2_failsafe_off_textbox.Visibility = Visibility.Hidden;
                this.aout2_digital_gauge.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Only the force editor is hidden here; the failsafe editor's visibility is left as it is.
        /// </summary>
        private void HideForceEditor(int outputNum)
        {
            if (outputNum == 1)
            {
                aout1_force_editor.Visibility = Visibility.Hidden;
                this.aout1_digital_gauge.Visibility = Visibility.Visible;
            }
            else
            {
                aout2_force_editor.Visibility = Visibility.Hidden;
                this.aout2_digital_gauge.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Syncs the failsafe "off" indicators with the module's enabled flag. When failsafe is
        /// disabled the grip is put at 3, below the 4–20 range the apply handler clamps to, the
        /// label shows, and any pending failsafe change is cleared; the text box only shows while
        /// the failsafe box is checked.
        /// </summary>
        private void ResetFailsafeDisplay(int outputNum)
        {
            if (outputNum == 1)
            {
                if (!_current_module.aout1_failsafe_enabled)
                {
                    if (this.aout1_failsafe.IsChecked == true) {
                        this.aout1_failsafe_off_textbox.Visibility = Visibility.Visible;
                    }
                    this.aout1_failsafe_grip.Value = 3;
                    this.aout1_failsafe_off_label.Visibility = Visibility.Visible;
                    _current_module.RemoveChange("aout1_failsafe");
                }
                else
                {
                    // When failsafe is enabled the text box is hidden only if the failsafe box is
                    // unchecked, so a checked box keeps whatever the grip handler last showed.
                    if (this.aout1_failsafe.IsChecked == false) {
                        this.aout1_failsafe_off_textbox.Visibility = Visibility.Hidden;
                    }
                    this.aout1_failsafe_off_label.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                if (!_current_module.aout2_failsafe_enabled)
                {
                    if (this.aout2_failsafe.IsChecked == true) {
                        this.aout2_failsafe_off_textbox.Visibility = Visibility.Visible;
                    }
                    this.aout2_failsafe_grip.Value = 3;
                    this.aout2_failsafe_off_label.Visibility = Visibility.Visible;
                    _current_module.RemoveChange("aout2_failsafe");
                }
                else
                {
                    if (this.aout2_failsafe.IsChecked == false) {
                        this.aout2_failsafe_off_textbox.Visibility = Visibility.Hidden;
                    }
                    this.aout2_failsafe_off_label.Visibility = Visibility.Hidden;
                }

            }
        }

        /// <summary>
        /// Each channel gets one of three modes: forced (needle on the forced value, force editor
        /// shown), failsafe checked (failsafe editor shown, needle binding untouched) or neither
        /// (both editors hidden, needle on live output).
        /// </summary>
        public void Init()
        {
            if (_current_module.aout1_forced)
            {
                this.BindNeedleToForcedValue(1);
                this.FocusForceEditor(1);
            }
            else
            {
                if (_current_module.aout1_failsafe_checked)
                {
                    this.FocusFailsafeEditor(1);
                }
                else
                {
                    this.HideFailsafeEditor(1);
                    this.HideForceEditor(1);
                    this.BindNeedleToOutput(1);
                }
            }

            if (_current_module.aout2_forced)
            {
                this.BindNeedleToForcedValue(2);
                this.FocusForceEditor(2);
            }
            else
            {
                if (_current_module.aout2_failsafe_checked)
                {
                    this.FocusFailsafeEditor(2);
                }
                else
                {
                    this.HideFailsafeEditor(2);
                    this.HideForceEditor(2);
                    this.BindNeedleToOutput(2);
                }
            }

            // The previous failsafe value is the revert target for a failed parse or an unchecked
            // box; it is not refreshed while the failsafe box is checked, which keeps the baseline
            // of an edit in progress.
            if (!_current_module.aout1_failsafe_checked) _current_module.aout1_failsafe_previous = _current_module.aout1_failsafe;
            if (!_current_module.aout2_failsafe_checked) _current_module.aout2_failsafe_previous = _current_module.aout2_failsafe;
            this.ResetFailsafeDisplay(1);
            this.ResetFailsafeDisplay(2);

        }

        /// <summary>
        /// Marking the event handled keeps mouse presses inside the panel from bubbling to the
        /// elements behind it.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            // Hidden before the event is raised, so subscribers see the control already hidden.
            this.Visibility = Visibility.Hidden;

            if (this.CloseButtonClicked != null)
            {
                this.CloseButtonClicked(this, EventArgs.Empty);
            }
        }

        #region ForceOutput1Channel
        /// <summary>
        /// A pending failsafe edit takes precedence; the forced value is applied only when no
        /// failsafe change is pending, so one press applies at most one of them.
        /// </summary>
        private void aout1_applyButton_Click(object sender, RoutedEventArgs e)
        {
            if (_current_module.IsPropertyChanged("aout1_failsafe"))
            {
                double failsafe;
                if (double.TryParse(this.aout1_failsafe_editor.Text, out failsafe))
                {
                    // Typed values are clamped into 4–20, but the enabled flag uses the unclamped
                    // number: "2.5" stores 4 with failsafe disabled, "25" stores 20 enabled, "12"
                    // stores 12 enabled.
                    if (failsafe > 20)
                    {
                        _current_module.aout1_failsafe = 20;
                    }
                    else if (failsafe < 4)
                    {
                        _current_module.aout1_failsafe = 4;
                    }
                    else
                    {
                        _current_module.aout1_failsafe = failsafe;
                    }
                    _current_module.aout1_failsafe_enabled = (failsafe<4?false:true);
                }
                else
                {
                    // On a parse failure the value reverts to the last applied one and the enabled
                    // flag is left unchanged.
                    _current_module.aout1_failsafe = _current_module.aout1_failsafe_previous;
                }

                // Rebinding replaces the typed text with the stored, clamped value, and previous
                // is updated so later reverts return here.
                this.BindEditorToFailsafeValue(1);
                this.FocusFailsafeEditor(1);
                _current_module.aout1_failsafe_previous = _current_module.aout1_failsafe;

                // The failover command carries both channels; if channel 2 has an unapplied
                // failsafe edit, its previous applied value is sent instead of the edited one.
                _mainWindow.PostCommMessage(
               new Comm.SendModuleCommand(new Comm.SetA4to20FailoverCmd(_current_module.Id.Value,
                                                                    _current_module.aout1_failsafe_enabled,
                                                                    _current_module.aout1_failsafe,
                                                                    _current_module.aout2_failsafe_enabled,
                                                                    (_current_module.IsPropertyChanged("aout2_failsafe") ? _current_module.aout2_failsafe_previous : _current_module.aout2_failsafe))), CommManager.MsgPriority.User);

                // Updates the "off" indicators for the new enabled flag before the pending change
                // is cleared.
                this.ResetFailsafeDisplay(1);

                _current_module.RemoveChange("aout1_failsafe");
            }
            else
            {
                if (_current_module.IsPropertyChanged("aout1_forced_value"))
                {
                    double forcevalue;
                    // Unparseable text leaves the forced value as it was, yet the editor is still
                    // rebound and the command still sent with that value.
                    if (double.TryParse(this.aout1_force_editor.Text, out forcevalue))
                    {
                        // Clamped into 4–20: "25" becomes 20, "1" becomes 4, "7.5" stays 7.5.
                        if (forcevalue > 20)
                        {
                            _current_module.aout1_forced_value = 20;
                        }
                        else if (forcevalue < 4)
                        {
                            _current_module.aout1_forced_value = 4;
                        }
                        else
                        {
                            _current_module.aout1_forced_value = forcevalue;
                        }
                    }

                    this.BindEditorToForcedValue(1);
                    this.FocusForceEditor(1);

                    // The command carries the module id, forced flag, channel number 1 and the
                    // forced value; the pending flag is then cleared.
                    _mainWindow.PostCommMessage(new Comm.ForceAOUTCommand(_current_module.Id.Value, _current_module.aout1_forced, 1, _current_module.aout1_forced_value, true), CommManager.MsgPriority.User);
                    _current_module.RemoveChange("aout1_forced_value");
                }
            }
        }

        /// <summary>
        /// Checking force unchecks failsafe, which runs its Unchecked handler and reverts any
        /// unapplied failsafe edit.
        /// </summary>
        private void aout1_force_Checked(object sender, RoutedEventArgs e)
        {
            _current_module.UpdateForcedStatus();
            if(aout1_failsafe.IsChecked == true){
                aout1_failsafe.IsChecked = false;
            }
            // Seeding the forced value from the live output before rebinding lets the needle start
            // where the output already is, and that value is sent at once.
            _current_module.aout1_forced_value = _current_module.aout1_value;
            this.BindNeedleToForcedValue(1);
            this.FocusForceEditor(1);

            _mainWindow.PostCommMessage(new Comm.ForceAOUTCommand(_current_module.Id.Value, _current_module.aout1_forced, 1, _current_module.aout1_forced_value, true), CommManager.MsgPriority.User);
            _current_module.RemoveChange("aout1_forced_value");
        }

        private void aout1_force_Unchecked(object sender, RoutedEventArgs e)
        {
            _current_module.UpdateForcedStatus();
            // An unapplied typed value is discarded by rebinding the editor before the force
            // editor is hidden.
            if (_current_module.IsPropertyChanged("aout1_forced_value"))
            {
                this.BindEditorToForcedValue(1);
            }
            this.BindNeedleToOutput(1);
            this.HideForceEditor(1);

            // A command is still posted on uncheck, carrying the module's forced flag as
            // UpdateForcedStatus left it and the current forced value.
            _mainWindow.PostCommMessage(new Comm.ForceAOUTCommand(_current_module.Id.Value, _current_module.aout1_forced, 1, _current_module.aout1_forced_value, true), CommManager.MsgPriority.User);
            _current_module.RemoveChange("aout1_forced_value");
        }

        /// <summary>
        /// Binding the editor at press time lets its text follow the forced value while the grip is
        /// dragged.
        /// </summary>
        private void aout1_force_grip_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.aout1_force_grip.IsEnabled)
            {
                this.BindEditorToForcedValue(1);
            }
        }

        /// <summary>
        /// A drag is sent to the module only on release, not on every value change.
        /// </summary>
        private void aout1_force_grip_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.aout1_force_grip.IsEnabled)
            {
                _mainWindow.PostCommMessage(new Comm.ForceAOUTCommand(_current_module.Id.Value, _current_module.aout1_forced, 1, _current_module.aout1_forced_value, true), CommManager.MsgPriority.User);
                this.FocusForceEditor(1);
            }
        }

        /// <summary>
        /// The grip moves the forced value through the TwoWay binding, so each step clears the
        /// pending flag; apply then ignores drag changes and the mouse-up handler sends them
        /// instead.
        /// </summary>
        private void aout1_force_grip_ValueChanged(object sender, ActiproSoftware.Windows.DoublePropertyChangedRoutedEventArgs e)
        {
            if (_current_module == null) {return;}
            // The editor text lags the grip and is compared as exact strings, so only "3.50" and
            // "3.00" trigger the snap to 4.
            if (aout1_force.IsChecked == true)
            {
                //Snap the forced output back to 4mA when it is dragged below the range
                if (aout1_force_editor.Text == "3.50" || aout1_force_editor.Text == "3.00")
                {
                    this.aout1_force_grip.Value = 4;
                }
            }
            _current_module.RemoveChange("aout1_forced_value");
        }

        /// <summary>
        /// Text that differs from the forced value formatted to two decimals is flagged as a
        /// pending edit, e.g. typing "12.5" over "10.00"; text equal to the stored value, as after
        /// a rebind, sets no flag.
        /// </summary>
        private void aout1_force_editor_TextChanged(object sender, ActiproSoftware.Windows.StringPropertyChangedRoutedEventArgs e)
        {
            string s = String.Format("{0:F2}", _current_module.aout1_forced_value);
            if (this.aout1_force_editor.Text != s)
            {
                _current_module.OverridePropertyChanged("aout1_forced_value");
            }
        }

        /// <summary>
        /// Return runs the apply handler for this channel; Escape unchecks force, whose Unchecked
        /// handler discards the edit and returns the needle to output.
        /// </summary>
        private void aout1_force_editor_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.aout1_applyButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else if (e.Key == Key.Escape)
            {
                this.aout1_force.IsChecked = false;
            }
        }

        #endregion

        #region FailsafeOutput1Channel

        /// <summary>
        /// Force and failsafe are exclusive per channel: unchecking force here runs its Unchecked
        /// handler, which posts a force command.
        /// </summary>
        private void aout1_failsafe_Checked(object sender, RoutedEventArgs e)
        {
            if(aout1_force.IsChecked == true){
                aout1_force.IsChecked = false;
            }
            // The indicators are refreshed before the editor is shown, so a disabled failsafe
            // shows its "off" text box straight away.
            this.ResetFailsafeDisplay(1);
            this.FocusFailsafeEditor(1);
        }

        /// <summary>
        /// Unchecking without applying restores the last applied failsafe value, clears the pending
        /// flag and refreshes the editor text.
        /// </summary>
        private void aout1_failsafe_Unchecked(object sender, RoutedEventArgs e)
        {
            HideFailsafeEditor(1);
            if (_current_module.IsPropertyChanged("aout1_failsafe"))
            {
                _current_module.aout1_failsafe = _current_module.aout1_failsafe_previous;
                _current_module.RemoveChange("aout1_failsafe");
                BindEditorToFailsafeValue(1);
            }
            
            if (this.aout1_failsafe_off_textbox.Visibility == System.Windows.Visibility.Visible)
            {
                this.aout1_failsafe_off_textbox.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Shows the failsafe editor first and then rebinds it so its text follows the grip drag.
        /// </summary>
        private void aout1_failsafe_grip_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.aout1_failsafe_grip.IsEnabled)
            {
                this.FocusFailsafeEditor(1);
                this.BindEditorToFailsafeValue(1);
            }
        }

        /// <summary>
        /// Unlike the force grip, release sends nothing; a failsafe value is sent only by the apply
        /// handler.
        /// </summary>
        private void aout1_failsafe_grip_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            this.FocusFailsafeEditor(1);
        }

        /// <summary>
        /// While failsafe is checked the "off" text box tracks whether the editor reads "3.50" or
        /// "3.00"; when unchecked the text box is always hidden.
        /// </summary>
        private void aout1_failsafe_grip_ValueChanged(object sender, ActiproSoftware.Windows.DoublePropertyChangedRoutedEventArgs e)
        {
            if (_current_module == null) { return; }
            if (aout1_failsafe.IsChecked == true)
            {
                //Show the failsafe as off when it is dragged below 4mA
                if (aout1_failsafe_editor.Text == "3.50" || aout1_failsafe_editor.Text == "3.00")
                {
                    this.aout1_failsafe_off_textbox.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    if (this.aout1_failsafe_off_textbox.Visibility == System.Windows.Visibility.Visible)
                    {
                        this.aout1_failsafe_off_textbox.Visibility = System.Windows.Visibility.Hidden;
                    }
                }
            }
            else
            {
                if (this.aout1_failsafe_off_textbox.Visibility == System.Windows.Visibility.Visible)
                {
                    this.aout1_failsafe_off_textbox.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Flags a pending failsafe edit when the text differs from the stored value at two
        /// decimals; this flag is what sends the apply handler down its failsafe branch.
        /// </summary>
        private void aout1_failsafe_editor_TextChanged(object sender, ActiproSoftware.Windows.StringPropertyChangedRoutedEventArgs e)
        {
            string s = String.Format("{0:F2}", _current_module.aout1_failsafe);
            if (this.aout1_failsafe_editor.Text != s)
            {
                _current_module.OverridePropertyChanged("aout1_failsafe");
            }
        }

        /// <summary>
        /// Return applies the channel; Escape unchecks failsafe, which reverts any unapplied value.
        /// </summary>
        private void aout1_failsafe_editor_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.aout1_applyButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else if (e.Key == Key.Escape)
            {
                this.aout1_failsafe.IsChecked = false;
            }
        }
        /// <summary>
        /// Clearing the text raises TextChanged, which flags a change because "" never equals the
        /// formatted value; RemoveChange must come after it to drop that flag.
        /// </summary>
        private void aout1_failsafe_off_textbox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.aout1_failsafe_off_textbox.Visibility = System.Windows.Visibility.Hidden;

            aout1_failsafe_editor.Text = "";
            _current_module.RemoveChange("aout1_failsafe");
        }

        #endregion


        #region ForceOutput2Channel
        /// <summary>
        /// Channel 2 copy of the channel 1 apply handler: failsafe edits win over forced edits,
        /// values are clamped to 4–20, and the enabled flag uses the unclamped number.
        /// </summary>
        private void aout2_applyButton_Click(object sender, RoutedEventArgs e)
        {
            if (_current_module.IsPropertyChanged("aout2_failsafe"))
            {
                double failsafe;
                if (double.TryParse(this.aout2_failsafe_editor.Text, out failsafe))
                {
                    if (failsafe > 20)
                    {
                        _current_module.aout2_failsafe = 20;
                    }
                    else if (failsafe < 4)
                    {
                        _current_module.aout2_failsafe = 4;
                    }
                    else
                    {
                        _current_module.aout2_failsafe = failsafe;
                    }
                    _current_module.aout2_failsafe_enabled = (failsafe < 4 ? false : true);
                }
                else
                {
                    // A parse failure restores the last applied failsafe and keeps the enabled
                    // flag.
                    _current_module.aout2_failsafe = _current_module.aout2_failsafe_previous;
                }

                this.BindEditorToFailsafeValue(2);
                this.FocusFailsafeEditor(2);
                _current_module.aout2_failsafe_previous = _current_module.aout2_failsafe;

                // Both channels go in one failover command; an unapplied channel 1 edit is
                // replaced by its previous applied value.
                _mainWindow.PostCommMessage(
               new Comm.SendModuleCommand(new Comm.SetA4to20FailoverCmd(_current_module.Id.Value,
                                                                    _current_module.aout1_failsafe_enabled,
                                                                    (_current_module.IsPropertyChanged("aout1_failsafe") ? _current_module.aout1_failsafe_previous : _current_module.aout1_failsafe),
                                                                    _current_module.aout2_failsafe_enabled,
                                                                    _current_module.aout2_failsafe)), CommManager.MsgPriority.User);

                this.ResetFailsafeDisplay(2);
                _current_module.RemoveChange("aout2_failsafe");
            }
            else
            {
                if (_current_module.IsPropertyChanged("aout2_forced_value"))
                {
                    double forcevalue;
                    // Unparseable text keeps the old forced value, which is still sent below.
                    if (double.TryParse(this.aout2_force_editor.Text, out forcevalue))
                    {
                        if (forcevalue > 20)
                        {
                            _current_module.aout2_forced_value = 20;
                        }
                        else if (forcevalue < 4)
                        {
                            _current_module.aout2_forced_value = 4;
                        }
                        else
                        {
                            _current_module.aout2_forced_value = forcevalue;
                        }
                    }

                    this.BindEditorToForcedValue(2);
                    this.FocusForceEditor(2);

                    // Sends the channel 2 forced state and value, then clears the pending flag so
                    // a second apply does nothing until the text changes again.
                    _mainWindow.PostCommMessage(new Comm.ForceAOUTCommand(_current_module.Id.Value, _current_module.aout2_forced, 2, _current_module.aout2_forced_value, true), CommManager.MsgPriority.User);
                    _current_module.RemoveChange("aout2_forced_value");
                }
            }
        }

        /// <summary>
        /// Unchecks failsafe first, reverting its unapplied edit, then starts forcing from the live
        /// output value and sends it.
        /// </summary>
        private void aout2_force_Checked(object sender, RoutedEventArgs e)
        {
            _current_module.UpdateForcedStatus();
            if (aout2_failsafe.IsChecked == true)
            {
                aout2_failsafe.IsChecked = false;
            }
            _current_module.aout2_forced_value = _current_module.aout2_value;
            this.BindNeedleToForcedValue(2);
            this.FocusForceEditor(2);

            _mainWindow.PostCommMessage(new Comm.ForceAOUTCommand(_current_module.Id.Value, _current_module.aout2_forced, 2, _current_module.aout2_forced_value, true), CommManager.MsgPriority.User);
            _current_module.RemoveChange("aout2_forced_value");
        }

        /// <summary>
        /// Discards unapplied editor text, returns the needle to the live output and posts the
        /// forced state.
        /// </summary>
        private void aout2_force_Unchecked(object sender, RoutedEventArgs e)
        {
            _current_module.UpdateForcedStatus();
            if (_current_module.IsPropertyChanged("aout2_forced_value"))
            {
                this.BindEditorToForcedValue(2);
            }
            this.BindNeedleToOutput(2);
            this.HideForceEditor(2);

            _mainWindow.PostCommMessage(new Comm.ForceAOUTCommand(_current_module.Id.Value, _current_module.aout2_forced, 2, _current_module.aout2_forced_value, true), CommManager.MsgPriority.User);
            _current_module.RemoveChange("aout2_forced_value");
        }

        /// <summary>
        /// Rebinding at press time makes the editor track the drag.
        /// </summary>
        private void aout2_force_grip_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.aout2_force_grip.IsEnabled)
            {
                this.BindEditorToForcedValue(2);
            }
        }

        /// <summary>
        /// Posts the dragged value once, on release, and refocuses the editor for fine adjustment.
        /// </summary>
        private void aout2_force_grip_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.aout2_force_grip.IsEnabled)
            {
                _mainWindow.PostCommMessage(new Comm.ForceAOUTCommand(_current_module.Id.Value, _current_module.aout2_forced, 2, _current_module.aout2_forced_value, true), CommManager.MsgPriority.User);
                this.FocusForceEditor(2);
            }
        }

        /// <summary>
        /// Each drag step clears the pending flag, and only the exact texts "3.50" or "3.00" snap
        /// the grip back to 4.
        /// </summary>
        private void aout2_force_grip_ValueChanged(object sender, ActiproSoftware.Windows.DoublePropertyChangedRoutedEventArgs e)
        {
            if (_current_module == null) { return; }
            if (aout2_force.IsChecked == true)
            {
                //Snap the forced output back to 4mA when it is dragged below the range
                if (aout2_force_editor.Text == "3.50" || aout2_force_editor.Text == "3.00")
                {
                    this.aout2_force_grip.Value = 4;
                }
            }
            _current_module.RemoveChange("aout2_forced_value");
        }

        /// <summary>
        /// Typed text differing from the two-decimal stored value is marked pending so the apply
        /// handler sends it.
        /// </summary>
        private void aout2_force_editor_TextChanged(object sender, ActiproSoftware.Windows.StringPropertyChangedRoutedEventArgs e)
        {
            string s = String.Format("{0:F2}", _current_module.aout2_forced_value);
            if (this.aout2_force_editor.Text != s)
            {
                _current_module.OverridePropertyChanged("aout2_forced_value");
            }
        }

        /// <summary>
        /// Return triggers apply, Escape stops forcing through the Unchecked handler.
        /// </summary>
        private void aout2_force_editor_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.aout2_applyButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else if (e.Key == Key.Escape)
            {
                this.aout2_force.IsChecked = false;
            }
        }

        #endregion

        #region FailsafeOutput2Channel

        /// <summary>
        /// Unchecks force, whose handler posts a force command, then refreshes the "off" indicators
        /// and shows the failsafe editor.
        /// </summary>
        private void aout2_failsafe_Checked(object sender, RoutedEventArgs e)
        {
            if (aout2_force.IsChecked == true)
            {
                aout2_force.IsChecked = false;
            }
            this.ResetFailsafeDisplay(2);
            this.FocusFailsafeEditor(2);
        }

        /// <summary>
        /// Hides the editor and reverts any unapplied failsafe to the previous value before the
        /// "off" text box is hidden.
        /// </summary>
        private void aout2_failsafe_Unchecked(object sender, RoutedEventArgs e)
        {
            HideFailsafeEditor(2);
            if (_current_module.IsPropertyChanged("aout2_failsafe"))
            {
                _current_module.aout2_failsafe = _current_module.aout2_failsafe_previous;
                _current_module.RemoveChange("aout2_failsafe");
                BindEditorToFailsafeValue(2);
            }

            if (this.aout2_failsafe_off_textbox.Visibility == System.Windows.Visibility.Visible)
            {
                this.aout2_failsafe_off_textbox.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Shows the failsafe editor and rebinds it so its text follows the grip.
        /// </summary>
        private void aout2_failsafe_grip_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.aout2_failsafe_grip.IsEnabled)
            {
                this.FocusFailsafeEditor(2);
                this.BindEditorToFailsafeValue(2);
            }
        }

        /// <summary>
        /// Release only refocuses the editor; no command is sent until apply.
        /// </summary>
        private void aout2_failsafe_grip_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            this.FocusFailsafeEditor(2);
        }

        /// <summary>
        /// Shows the "off" text box only while failsafe is checked and the editor reads "3.50" or
        /// "3.00".
        /// </summary>
        private void aout2_failsafe_grip_ValueChanged(object sender, ActiproSoftware.Windows.DoublePropertyChangedRoutedEventArgs e)
        {
            if (_current_module == null) { return; }
            if (aout2_failsafe.IsChecked == true)
            {
                //Show the failsafe as off when it is dragged below 4mA
                if (aout2_failsafe_editor.Text == "3.50" || aout2_failsafe_editor.Text == "3.00")
                {
                    this.aout2_failsafe_off_textbox.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    if (this.aout2_failsafe_off_textbox.Visibility == System.Windows.Visibility.Visible)
                    {
                        this.aout2_failsafe_off_textbox.Visibility = System.Windows.Visibility.Hidden;
                    }
                }
            }
            else
            {
                if (this.aout2_failsafe_off_textbox.Visibility == System.Windows.Visibility.Visible)
                {
                    this.aout2_failsafe_off_textbox.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// A mismatch with the two-decimal stored failsafe marks a pending edit for the apply
        /// handler.
        /// </summary>
        private void aout2_failsafe_editor_TextChanged(object sender, ActiproSoftware.Windows.StringPropertyChangedRoutedEventArgs e)
        {
            string s = String.Format("{0:F2}", _current_module.aout2_failsafe);
            if (this.aout2_failsafe_editor.Text != s)
            {
                _current_module.OverridePropertyChanged("aout2_failsafe");
            }
        }

        /// <summary>
        /// Return applies channel 2, Escape unchecks its failsafe and reverts the edit.
        /// </summary>
        private void aout2_failsafe_editor_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.aout2_applyButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else if (e.Key == Key.Escape)
            {
                this.aout2_failsafe.IsChecked = false;
            }
        }

        /// <summary>
        /// The text box is hidden and the editor emptied; the later RemoveChange drops the flag
        /// that the emptied text raised.
        /// </summary>
        private void aout2_failsafe_off_textbox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.aout2_failsafe_off_textbox.Visibility = System.Windows.Visibility.Hidden;

            aout2_failsafe_editor.Text = "";
            _current_module.RemoveChange("aout2_failsafe");
        }

        #endregion


    }
}
