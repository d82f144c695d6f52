using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;


namespace WIO
{
    /// <summary>
    /// Interaction logic for AnalogModule10V_control.xaml
    /// </summary>
    public partial class AnalogModule10V_control : UserControl
    {
        public event EventHandler CloseButtonClicked;

        private AnalogModule _current_module;
        private MainWindow _mainWindow;

        public AnalogModule10V_control()
        {
            
            InitializeComponent();
            _mainWindow = Application.Current.MainWindow as MainWindow;
        }

        public void Bind(IOModule module)
        {
            _current_module = module as AnalogModule;

            DataContext = _current_module;

            Init();
        }

        // function to bind the needle to the forced output
        public void BindNeedleToForcedValue(int outputNum)
        {
            
            if (outputNum == 1)
            {
                Binding b = new Binding("aout1_forced_value");
                b.Mode = BindingMode.TwoWay;

                aout1_needle.SetBinding(ActiproSoftware.Windows.Controls.Gauge.Primitives.PointerBase.ValueProperty, b);
                aout1_force_grip.SetBinding(ActiproSoftware.Windows.Controls.Gauge.Primitives.PointerBase.ValueProperty, b);
            }
            else
            {
                Binding b = new Binding("aout2_forced_value");
                b.Mode = BindingMode.TwoWay;

                aout2_needle.SetBinding(ActiproSoftware.Windows.Controls.Gauge.Primitives.PointerBase.ValueProperty, b);
                aout2_force_grip.SetBinding(ActiproSoftware.Windows.Controls.Gauge.Primitives.PointerBase.ValueProperty, b);
            }
        }

        // function to bind needle to actual output value
        public void BindNeedleToOutput(int outputNum)
        {
            if (outputNum == 1)
            {
                Binding b = new Binding("aout1_value");
                b.Mode = BindingMode.OneWay;

                aout1_needle.SetBinding(ActiproSoftware.Windows.Controls.Gauge.Primitives.PointerBase.ValueProperty, b);
                aout1_force_grip.SetBinding(ActiproSoftware.Windows.Controls.Gauge.Primitives.PointerBase.ValueProperty, b);
            }
            else
            {
                Binding b = new Binding("aout2_value");
                b.Mode = BindingMode.OneWay;

                aout2_needle.SetBinding(ActiproSoftware.Windows.Controls.Gauge.Primitives.PointerBase.ValueProperty, b);                
                aout2_force_grip.SetBinding(ActiproSoftware.Windows.Controls.Gauge.Primitives.PointerBase.ValueProperty, b);
            }

        }

        // function to bind the editor to the forced output, used when "force" is selected
        public void BindEditorToForcedValue(int outputNum)
        {
            if (outputNum == 1)
            {
                Binding b2 = new Binding("aout1_forced_value");
                b2.Converter = new ActiproSoftware.Windows.Data.StringFormatConverter();
                b2.ConverterParameter = "{0:F}";
                b2.Mode = BindingMode.OneWay;

                aout1_force_editor.SetBinding(ActiproSoftware.Windows.Controls.Editors.MaskedTextBox.TextProperty, b2);
            }
            else
            {
                Binding b2 = new Binding("aout2_forced_value");
                b2.Converter = new ActiproSoftware.Windows.Data.StringFormatConverter();
                b2.ConverterParameter = "{0:F}";
                b2.Mode = BindingMode.OneWay;

                aout2_force_editor.SetBinding(ActiproSoftware.Windows.Controls.Editors.MaskedTextBox.TextProperty, b2);
            }

        }

        // function to bind the editor to the failsafe, used when "failsafe" is selected
        public void BindEditorToFailsafeValue(int outputNum)
        {
            if (outputNum == 1)
            {
                Binding b = new Binding("aout1_failsafe");
                b.Converter = new ActiproSoftware.Windows.Data.StringFormatConverter();
                b.ConverterParameter = "{0:F}";
                b.Mode = BindingMode.OneWay;
                aout1_failsafe_editor.SetBinding(ActiproSoftware.Windows.Controls.Editors.MaskedTextBox.TextProperty, b);
            }
            else
            {
                Binding b = new Binding("aout2_failsafe");
                b.Converter = new ActiproSoftware.Windows.Data.StringFormatConverter();
                b.ConverterParameter = "{0:F}";
                b.Mode = BindingMode.OneWay;
                aout2_failsafe_editor.SetBinding(ActiproSoftware.Windows.Controls.Editors.MaskedTextBox.TextProperty, b);
            }
        }

        // focus on failsafe editor
        private void FocusFailsafeEditor(int outputNum)
        {
            if (outputNum == 1)
            {
                aout1_force_editor.Visibility = Visibility.Hidden;
                aout1_digital_gauge.Visibility = Visibility.Hidden;
                aout1_failsafe_editor.Visibility = Visibility.Visible;
                aout1_failsafe_editor.Focus();
                aout1_failsafe_editor.SelectAll();
            }
            else
            {
                aout2_force_editor.Visibility = Visibility.Hidden;
                aout2_digital_gauge.Visibility = Visibility.Hidden;
                aout2_failsafe_editor.Visibility = Visibility.Visible;
                aout2_failsafe_editor.Focus();
                aout2_failsafe_editor.SelectAll();
            }
        }

        // focus on force editor
        private void FocusForceEditor(int outputNum)
        {
            if (outputNum == 1)
            {
                aout1_digital_gauge.Visibility = Visibility.Hidden;
                aout1_failsafe_editor.Visibility = Visibility.Hidden;
                aout1_force_editor.Visibility = Visibility.Visible;
                aout1_force_editor.Focus();
                aout1_force_editor.SelectAll();
            }
            else
            {
                aout2_digital_gauge.Visibility = Visibility.Hidden;
                aout2_failsafe_editor.Visibility = Visibility.Hidden;
                aout2_force_editor.Visibility = Visibility.Visible;
                aout2_force_editor.Focus();
                aout2_force_editor.SelectAll();
            }
        }

        // don't show failsafe editor
        private void HideFailsafeEditor(int outputNum)
        {
            if (outputNum == 1)
            {
                aout1_failsafe_editor.Visibility = Visibility.Hidden;
                aout1_failsafe_off_textbox.Visibility = Visibility.Hidden;
                aout1_digital_gauge.Visibility = Visibility.Visible;
            }
            else
            {
                aout2_failsafe_editor.Visibility = Visibility.Hidden;
                aout2_failsafe_off_textbox.Visibility = Visibility.Hidden;
                aout2_digital_gauge.Visibility = Visibility.Visible;
            }
        }

        // hide force editor
        private void HideForceEditor(int outputNum)
        {
            if (outputNum == 1)
            {
                aout1_force_editor.Visibility = Visibility.Hidden;
                aout1_digital_gauge.Visibility = Visibility.Visible;
            }
            else
            {
                aout2_force_editor.Visibility = Visibility.Hidden;
                aout2_digital_gauge.Visibility = Visibility.Visible;
            }
        }

        private void ResetFailsafeDisplay(int outputNum)
        {
            if(outputNum == 1)
            {
                if (!_current_module.aout1_failsafe_enabled)
                {
                    if (aout1_failsafe.IsChecked == true)
                        aout1_failsafe_off_textbox.Visibility = Visibility.Visible;

                    aout1_failsafe_grip.Value = -0.5;
                    aout1_failsafe_off_label.Visibility = Visibility.Visible;
                    _current_module.RemoveChange("aout1_failsafe");
                }
                else
                {
                    if (aout1_failsafe.IsChecked == false)
                        aout1_failsafe_off_textbox.Visibility = Visibility.Hidden;
                    aout1_failsafe_off_label.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                if (!_current_module.aout2_failsafe_enabled)
                {
                    if (aout2_failsafe.IsChecked == true)
                        aout2_failsafe_off_textbox.Visibility = Visibility.Visible;
                 
                    aout2_failsafe_grip.Value = -0.5;
                    aout2_failsafe_off_label.Visibility = Visibility.Visible;
                    _current_module.RemoveChange("aout2_failsafe");

                }
                else
                {
                   if (aout2_failsafe.IsChecked == false)
                       aout2_failsafe_off_textbox.Visibility = Visibility.Hidden;

                   aout2_failsafe_off_label.Visibility = Visibility.Hidden;
                }
            }
        }

        public void Init()
        {
            if (_current_module.aout1_forced)   // it was check, forcing was active
            {
                BindNeedleToForcedValue(1); // bind the forced value to the needle
                FocusForceEditor(1);        // focus the forced editor and show it
            }
            else if (_current_module.aout1_failsafe_checked)    // or, it was failsafe that was checked
            {
                FocusFailsafeEditor(1);   // focus the failsafe editor and show it
            }
            else                                // no forcing, no failsafe, just show the value and hide forcing & failsafe
            {
                HideFailsafeEditor(1);
                HideForceEditor(1);
                BindNeedleToOutput(1);          // bind the needle to the output
            }

            if (_current_module.aout2_forced)   // it was check, forcing was active
            {
                BindNeedleToForcedValue(2); // bind the forced value to the needle
                FocusForceEditor(2);        // focus the forced editor and show it
            }
            else if (_current_module.aout2_failsafe_checked)    // or, it was failsafe that was checked
            {
                FocusFailsafeEditor(2);   // focus the failsafe editor and show it
            }
            else                                // no forcing, no failsafe, just show the value and hide forcing & failsafe
            {
                HideFailsafeEditor(2);
                HideForceEditor(2);
                BindNeedleToOutput(2);          // bind the needle to the output
            }

            // memorize values
            if(!_current_module.aout1_failsafe_checked)
                _current_module.aout1_failsafe_previous = _current_module.aout1_failsafe;
            
            if(!_current_module.aout2_failsafe_checked)
                _current_module.aout2_failsafe_previous = _current_module.aout2_failsafe;

            // reset fail safe display if need be
            ResetFailsafeDisplay(1);
            ResetFailsafeDisplay(2);
        }


        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
                Visibility = Visibility.Hidden;

            // fire the button close event
            if (CloseButtonClicked != null)
                CloseButtonClicked(this, EventArgs.Empty);
        }

        private void aout1_applyButton_Click(object sender, RoutedEventArgs e)
        {
            if (_current_module.IsPropertyChanged("aout1_failsafe"))
            {
                // a negative failsafe value switches the failsafe off
                double failsafe;
                if (double.TryParse(aout1_failsafe_editor.Text, out failsafe))
                {
                    if (failsafe > 10.0) _current_module.aout1_failsafe = 10.0;
                    else if (failsafe < 0.0) _current_module.aout1_failsafe = 0.0;
                    else _current_module.aout1_failsafe = failsafe;
                    
                     _current_module.aout1_failsafe_enabled = failsafe < 0.0 ? false : true;

                }
                else
                {
                    // if no valid inputted, revert to last value
                    _current_module.aout1_failsafe = _current_module.aout1_failsafe_previous;
                }


                // set binding for editor & force editor
                BindEditorToFailsafeValue(1);

                // force update editor value, because even if the actual value doesn't change, but if the hex value is, the UI won't update
                FocusFailsafeEditor(1);

                _current_module.aout1_failsafe_previous = _current_module.aout1_failsafe;

                // send to module      
                _mainWindow.PostCommMessage(new Comm.SendModuleCommand(new Comm.SetA0to10FailoverCmd((byte)_current_module.Id, _current_module.aout1_failsafe_enabled, _current_module.aout1_failsafe, _current_module.aout2_failsafe_enabled, (_current_module.IsPropertyChanged("aout2_failsafe") ? _current_module.aout2_failsafe_previous : _current_module.aout2_failsafe))), CommManager.MsgPriority.User);
     
                // reset fail safe display
                ResetFailsafeDisplay(1);
                _current_module.RemoveChange("aout1_failsafe");
            }
            else if (_current_module.IsPropertyChanged("aout1_forced_value"))
            {
                double forcevalue;
                if (double.TryParse(aout1_force_editor.Text, out forcevalue))
                {
                    if (forcevalue > 10.0) _current_module.aout1_forced_value = 10.0;
                    else if (forcevalue < 0.0) _current_module.aout1_forced_value = 0.0;
                    else _current_module.aout1_forced_value = forcevalue;
                }

                // set binding for editor & force editor
                BindEditorToForcedValue(1);

                // force update editor value, because even if the actual value doesn't change, but if the hex value is, the UI won't update
                FocusForceEditor(1);

                // send to module
                _mainWindow.PostCommMessage(new Comm.ForceAOUTCommand((byte)_current_module.Id, _current_module.aout1_forced, 1, _current_module.aout1_forced_value, false), CommManager.MsgPriority.User);
                _current_module.RemoveChange("aout1_forced_value");


            }
        }

        // when forcing output voltage is checked
        private void aout1_force_Checked(object sender, RoutedEventArgs e)
        {
            // update property
            _current_module.UpdateForcedStatus();

            // uncheck fail safe
            if (aout1_failsafe.IsChecked == true)
                aout1_failsafe.IsChecked = false;

            // set default value to today's value as a defult
            _current_module.aout1_forced_value = _current_module.aout1_value;

            // bind needle
            BindNeedleToForcedValue(1);

            // focus editor to edit
            FocusForceEditor(1);

            // issue force output voltage
            _mainWindow.PostCommMessage(new Comm.ForceAOUTCommand((byte)_current_module.Id, _current_module.aout1_forced, 1, _current_module.aout1_forced_value, false), CommManager.MsgPriority.User);
            _current_module.RemoveChange("aout1_forced_value");

        }

        // when force is unchecked, go back to actual readings
        private void aout1_force_Unchecked(object sender, RoutedEventArgs e)
        {
            // update property
            _current_module.UpdateForcedStatus();

            // set back binding to module voltage value
            if (_current_module.IsPropertyChanged("aout1_forced_value"))
                BindEditorToForcedValue(1);

            // bind needle to readings
            BindNeedleToOutput(1);

            // no longer editing, hide editor
            HideForceEditor(1);

            // issue force output voltage
            _mainWindow.PostCommMessage(new Comm.ForceAOUTCommand((byte)_current_module.Id, _current_module.aout1_forced, 1, _current_module.aout1_forced_value, false), CommManager.MsgPriority.User);
            _current_module.RemoveChange("aout1_forced_value");

        }

        // to fix -0.50 display when it's not selected
        private void aout1_force_grip_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (aout1_force_grip.IsEnabled)
            {
                // when you click on the needle / grip, it will focus on forced editor display
                // set editor value as the needle value and start editiing, don't call focusforceeditor because editor not visible
                BindEditorToForcedValue(1);
            }
        }

        // when mouse is released over needle / grip, issue command
        private void aout1_force_grip_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (aout1_force_grip.IsEnabled)
            {
                // issue force output voltage
                _mainWindow.PostCommMessage(new Comm.ForceAOUTCommand((byte)_current_module.Id, _current_module.aout1_forced, 1, _current_module.aout1_forced_value, false), CommManager.MsgPriority.User);
                FocusForceEditor(1);
            }
        }

        // works to fix up -0.50 issue
        private void aout1_force_grip_ValueChanged(object sender, ActiproSoftware.Windows.DoublePropertyChangedRoutedEventArgs e)
        {
            if (null == _current_module) return;

            // handles the -0.50 igure
            if (aout1_force.IsChecked == true && aout1_force_editor.Text == "-0.50")
                aout1_force_grip.Value = 0.0;


            // remove forced value change so that when you click on force button the value will not be changed
            _current_module.RemoveChange("aout1_forced_value");
        }

        // when editor value is changed, if doesn't match, means something is changed, and call apply button to send
        private void aout1_force_editor_TextChanged(object sender, ActiproSoftware.Windows.StringPropertyChangedRoutedEventArgs e)
        {
            string v = string.Format("{0:F2}", _current_module.aout1_forced_value);
            if (aout1_force_editor.Text != v)
                _current_module.OverridePropertyChanged("aout1_forced_value");

        }

        private void aout1_force_editor_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                aout1_applyButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            else if (e.Key == Key.Escape)
                aout1_force.IsChecked = false;
        }
        
        // when fail safe is checked
        private void aout1_failsafe_Checked(object sender, RoutedEventArgs e)
        {
            // uncheck force
            if (aout1_force.IsChecked == true)
                aout1_force.IsChecked = false;

            // reset failsafe displau
            ResetFailsafeDisplay(1);

            // focus editor for input
            FocusFailsafeEditor(1);   

        }

        // when failsafe is unchecked, go back to actual readings
        private void aout1_failsafe_Unchecked(object sender, RoutedEventArgs e)
        {
            HideFailsafeEditor(1);

            // restore changes
            if (_current_module.IsPropertyChanged("aout1_failsafe"))
            {
                _current_module.aout1_failsafe = _current_module.aout1_failsafe_previous;
                _current_module.RemoveChange("aout1_failsafe");

                // set back binding to module voltage value
                BindEditorToFailsafeValue(1);
            }

            // restore off label
            if (aout1_failsafe_off_textbox.Visibility == Visibility.Visible)
                aout1_failsafe_off_textbox.Visibility = Visibility.Hidden;


        }

        // to fix problem of -0.50 display when it's not selected and you click on needle
        private void aout1_failsafe_grip_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (aout1_failsafe_grip.IsEnabled)
            {
                FocusFailsafeEditor(1);
                BindEditorToFailsafeValue(1);

            }
        }

        private void aout1_failsafe_grip_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
           FocusFailsafeEditor(1);
        }

        // to fix up -0.50 problem
        private void aout1_failsafe_grip_ValueChanged(object sender, ActiproSoftware.Windows.DoublePropertyChangedRoutedEventArgs e)
        {
            if (null == _current_module) return;

            // handles the -0.50 issue
            if (aout1_failsafe.IsChecked == true && aout1_failsafe_editor.Text == "-0.50")
                aout1_failsafe_off_textbox.Visibility = Visibility.Visible;
            else
                if (aout1_failsafe_off_textbox.Visibility == Visibility.Visible)
                    aout1_failsafe_off_textbox.Visibility = Visibility.Hidden;
        }

        private void aout1_failsafe_editor_TextChanged(object sender, ActiproSoftware.Windows.StringPropertyChangedRoutedEventArgs e)
        {
            // when editor value is changed, if doesn't match, means something is changed, and call apply button to send
            string v = string.Format("{0:F2}", _current_module.aout1_failsafe);
            if (aout1_failsafe_editor.Text != v)
                _current_module.OverridePropertyChanged("aout1_failsafe");
        }

        private void aout1_failsafe_editor_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                aout1_applyButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            else if (e.Key == Key.Escape)
                aout1_failsafe.IsChecked = false;
        }

        private void aout1_failsafe_off_textbox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            aout1_failsafe_off_textbox.Visibility = Visibility.Hidden;
            aout1_failsafe_editor.Text = "";
            _current_module.RemoveChange("aout1_failsafe");

        }


        private void aout2_applyButton_Click(object sender, RoutedEventArgs e)
        {
            if (_current_module.IsPropertyChanged("aout2_failsafe"))
            {
                // a negative failsafe value switches the failsafe off
                 double failsafe;
                 if(double.TryParse(aout2_failsafe_editor.Text, out failsafe))
                 {
                     if (failsafe > 10.0) _current_module.aout2_failsafe = 10.0;
                     else if (failsafe < 0.0) _current_module.aout2_failsafe = 0.0;
                     else _current_module.aout2_failsafe = failsafe;

                     _current_module.aout2_failsafe_enabled = failsafe < 0.0 ? false : true;

                }
                 else
                 {
                     // if no valid input, revert to last value
                     _current_module.aout2_failsafe = _current_module.aout2_failsafe_previous;
                 }

                 // set binding for editor & force editor
                 BindEditorToFailsafeValue(2);

                 // force update editor value, because even if the actual value doesn't change, but if the hex value is, the UI won't update
                 FocusFailsafeEditor(2);

                 _current_module.aout2_failsafe_previous = _current_module.aout2_failsafe;

                 // send to module      
                 _mainWindow.PostCommMessage(new Comm.SendModuleCommand(new Comm.SetA0to10FailoverCmd((byte)_current_module.Id, _current_module.aout1_failsafe_enabled, (_current_module.IsPropertyChanged("aout1_failsafe") ? _current_module.aout1_failsafe_previous : _current_module.aout1_failsafe), _current_module.aout2_failsafe_enabled, _current_module.aout2_failsafe)), CommManager.MsgPriority.User);
     
                 // reset fail safe display
                 ResetFailsafeDisplay(2);
                 _current_module.RemoveChange("aout2_failsafe");
            }
            else if (_current_module.IsPropertyChanged("aout2_forced_value"))
            {
                double forcevalue;
                if (double.TryParse(aout2_force_editor.Text, out forcevalue))
                {
                    if (forcevalue > 10.0) _current_module.aout2_forced_value = 10.0;
                    else if (forcevalue < 0.0) _current_module.aout2_forced_value = 0.0;
                    else _current_module.aout2_forced_value = forcevalue;
                }

                // set binding for editor & force editor
                BindEditorToForcedValue(2);

                // force update editor value, because even if the actual value doesn't change, but if the hex value is, the UI won't update
                FocusForceEditor(2);

                // send to module
                _mainWindow.PostCommMessage(new Comm.ForceAOUTCommand((byte)_current_module.Id, _current_module.aout2_forced, 2, _current_module.aout2_forced_value, false), CommManager.MsgPriority.User);
                _current_module.RemoveChange("aout2_forced_value");


            }
        }

        // when forcing output voltage is checked
        private void aout2_force_Checked(object sender, RoutedEventArgs e)
        {
            // update property
            _current_module.UpdateForcedStatus();

            // uncheck fail safe
            if (aout2_failsafe.IsChecked == true)
                aout2_failsafe.IsChecked = false;

            // set default value to today's value as a defult
            _current_module.aout2_forced_value = _current_module.aout2_value;

            // bind needle
            BindNeedleToForcedValue(2);

            // focus editor to edit
            FocusForceEditor(2);

            // issue force output voltage
            _mainWindow.PostCommMessage(new Comm.ForceAOUTCommand((byte)_current_module.Id, _current_module.aout2_forced, 2, _current_module.aout2_forced_value, false), CommManager.MsgPriority.User);
            _current_module.RemoveChange("aout2_forced_value");

        }

        // when force is unchecked, go back to actual readings
        private void aout2_force_Unchecked(object sender, RoutedEventArgs e)
        {
            // update property
            _current_module.UpdateForcedStatus();

            // set back binding to module voltage value
            if (_current_module.IsPropertyChanged("aout2_forced_value"))
                BindEditorToForcedValue(2);

            // bind needle to readings
            BindNeedleToOutput(2);

            // no longer editing, hide editor
            HideForceEditor(2);

            // issue force output voltage
            _mainWindow.PostCommMessage(new Comm.ForceAOUTCommand((byte)_current_module.Id, _current_module.aout2_forced, 2, _current_module.aout2_forced_value, false), CommManager.MsgPriority.User);
            _current_module.RemoveChange("aout2_forced_value");

        }

        // to fix -0.50 display when it's not selected
        private void aout2_force_grip_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (aout2_force_grip.IsEnabled)
            {
                // when you click on the needle / grip, it will focus on forced editor display
                // set editor value as the needle value and start editiing, don't call focusforceeditor because editor not visible
                BindEditorToForcedValue(2);
            }
        }

        // when mouse is released over needle / grip, issue command
        private void aout2_force_grip_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (aout2_force_grip.IsEnabled)
            {
                // issue force output voltage
                _mainWindow.PostCommMessage(new Comm.ForceAOUTCommand((byte)_current_module.Id, _current_module.aout2_forced, 2, _current_module.aout2_forced_value, false), CommManager.MsgPriority.User);
                FocusForceEditor(2);
            }
        }

        // works to fix up -0.50 issue
        private void aout2_force_grip_ValueChanged(object sender, ActiproSoftware.Windows.DoublePropertyChangedRoutedEventArgs e)
        {
            if (null == _current_module) return;

            // handles the -0.50 igure
            if (aout2_force.IsChecked == true && aout2_force_editor.Text == "-0.50")
                aout2_force_grip.Value = 0.0;


            // remove forced value change so that when you click on force button the value will not be changed
            _current_module.RemoveChange("aout2_forced_value");
        }

        // when editor value is changed, if doesn't match, means something is changed, and call apply button to send
        private void aout2_force_editor_TextChanged(object sender, ActiproSoftware.Windows.StringPropertyChangedRoutedEventArgs e)
        {
            string v = string.Format("{0:F2}", _current_module.aout2_forced_value);
            if (aout2_force_editor.Text != v)
                _current_module.OverridePropertyChanged("aout2_forced_value");

        }


      

        private void aout2_force_editor_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                aout2_applyButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            else if (e.Key == Key.Escape)
                aout2_force.IsChecked = false;
        }
        
        // when fail safe is checked
        private void aout2_failsafe_Checked(object sender, RoutedEventArgs e)
        {
            // uncheck force
            if (aout2_force.IsChecked == true)
                aout2_force.IsChecked = false;

            // reset failsafe displau
            ResetFailsafeDisplay(2);

            // focus editor for input
            FocusFailsafeEditor(2);   

        }

        // when failsafe is unchecked, go back to actual readings
        private void aout2_failsafe_Unchecked(object sender, RoutedEventArgs e)
        {
            HideFailsafeEditor(2);

            // restore changes
            if (_current_module.IsPropertyChanged("aout2_failsafe"))
            {
                _current_module.aout2_failsafe = _current_module.aout2_failsafe_previous;
                _current_module.RemoveChange("aout2_failsafe");

                // set back binding to module voltage value
                BindEditorToFailsafeValue(2);
            }

            // restore off label
            if (aout2_failsafe_off_textbox.Visibility == Visibility.Visible)
                aout2_failsafe_off_textbox.Visibility = Visibility.Hidden;


        }

        // to fix problem of -0.50 display when it's not selected and you click on needle
        private void aout2_failsafe_grip_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (aout2_failsafe_grip.IsEnabled)
            {
                FocusFailsafeEditor(2);
                BindEditorToFailsafeValue(2);

            }
        }

        private void aout2_failsafe_grip_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
             FocusFailsafeEditor(2);
        }

        // to fix up -0.50 problem
        private void aout2_failsafe_grip_ValueChanged(object sender, ActiproSoftware.Windows.DoublePropertyChangedRoutedEventArgs e)
        {
            if (null == _current_module) return;

            // handles the -0.50 issue
            if (aout2_failsafe.IsChecked == true && aout2_failsafe_editor.Text == "-0.50")
                aout2_failsafe_off_textbox.Visibility = Visibility.Visible;
            else
                if (aout2_failsafe_off_textbox.Visibility == Visibility.Visible)
                    aout2_failsafe_off_textbox.Visibility = Visibility.Hidden;
        }

        private void aout2_failsafe_editor_TextChanged(object sender, ActiproSoftware.Windows.StringPropertyChangedRoutedEventArgs e)
        {
            // when editor value is changed, if doesn't match, means something is changed, and call apply button to send
            string v = string.Format("{0:F2}", _current_module.aout2_failsafe);
            if (aout2_failsafe_editor.Text != v)
                _current_module.OverridePropertyChanged("aout2_failsafe");
        }

        private void aout2_failsafe_editor_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                aout2_applyButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            else if (e.Key == Key.Escape)
                aout2_failsafe.IsChecked = false;
        }

        private void aout2_failsafe_off_textbox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            aout2_failsafe_off_textbox.Visibility = Visibility.Hidden;
            aout2_failsafe_editor.Text = "";
            _current_module.RemoveChange("aout2_failsafe");
        }
    }
}
