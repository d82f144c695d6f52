/*
 * Shows and edits one ImageController through data binding. Bind must run before Enable, the mouse
 * handlers or the apply button, since those use _current_image without a null check. Disable and
 * Enable switch the power and failsafe gauges off or on and pick the base or glow image. The apply
 * handler posts a radio message only for each edited property, then accepts the changes. Hovering
 * swaps in the mouseover image, and leaving restores glow or base depending on the controller's
 * connected flag.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


namespace WIO
{
    /// <summary>
    /// Interaction logic for ImageController_control.xaml
    /// </summary>
    public partial class ImageController_control : UserControl
    {
        private ImageController _current_image;

        public ImageController_control()
        {
            InitializeComponent();
            // default state (i.e. what to show before there is some data)
            Disable();
        }

        public void Bind(ImageController image_controller)
        {
            _current_image = image_controller;
            this.DataContext = _current_image;
        }

        public void Disable()
        {
            power_gauge.IsEnabled = false;  
            failsafe_gauge.IsEnabled = false;
            if (null != _current_image)
            {
                _current_image.FlipImage_source = new ImageSourceConverter().ConvertFrom(Globals.wio_uri) as ImageSource;
            }
        }

        public void Enable()
        {
            power_gauge.IsEnabled = true;  
            failsafe_gauge.IsEnabled = true;
            _current_image.FlipImage_source = new ImageSourceConverter().ConvertFrom(Globals.wio_glow_uri) as ImageSource;

        }

        private void applyButton_Click(object sender, RoutedEventArgs e)
        {
             var main_w = Application.Current.MainWindow as MainWindow;


             // Each message is sent only when its property changed, both at User priority.
             if (_current_image.IsPropertyChanged("power"))
             {
                 main_w.PostCommMessage(new Comm.SetRadioTxPower(_current_image.power), CommManager.MsgPriority.User);
             }
            if (_current_image.IsPropertyChanged("failsafe"))
            {
                main_w.PostCommMessage(new Comm.SetFailoverTime(_current_image.failsafe), CommManager.MsgPriority.User);
            }

             // Runs after both checks so they still see the pending edits before the change state
             // is accepted.
             _current_image.AcceptChanges();
        }

        #region Event Handlers

        private void FlipControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var flip_ctl = sender as FlipImage;
            // Each click alternates: Flip when not yet reversed, Reverse otherwise.
            if (false == flip_ctl.Reversed)
            {
                flip_ctl.Flip();
            }
            else
            {
                flip_ctl.Reverse();
            }
        }

        private void FlipImage_MouseEnter(object sender, MouseEventArgs e)
        {
            _current_image.FlipImage_source = new ImageSourceConverter().ConvertFrom(Globals.wio_mouseover_uri) as ImageSource;
        }

        private void FlipImage_MouseLeave(object sender, MouseEventArgs e)
        {
            // Uses the same images Enable and Disable set, glow when connected and base otherwise.
            if (_current_image.connected)
            {
                _current_image.FlipImage_source = new ImageSourceConverter().ConvertFrom(Globals.wio_glow_uri) as ImageSource;
            }
            else
            {
                _current_image.FlipImage_source = new ImageSourceConverter().ConvertFrom(Globals.wio_uri) as ImageSource;
            }
        }

        #endregion
    }
}
