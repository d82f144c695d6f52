/*
 * Holds pack URIs for three image resources compiled into the WIO assembly, plus converters
 * between gauge LED states, bytes, booleans, brushes and colors. The three IValueConverter classes
 * treat only a boxed boolean true as true, so null, a non-bool value or false all give the false
 * output. ConvertBack on each of those throws NotSupportedException, so they suit one-way bindings
 * only. The brush and color converters derive from DependencyObject so that their true and false
 * outputs can be set or bound as dependency properties.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace WIO
{
    public static class Globals
    {
        /// <summary>
        /// Base image, which ImageController_control shows while disabled or disconnected; the glow
        /// and mouseover images below are swapped in by its Enable and mouse handlers.
        /// </summary>
        public static Uri wio_uri = new Uri("pack://application:,,,/WIO;component/Resources/wio.png");
        public static Uri wio_glow_uri = new Uri("pack://application:,,,/WIO;component/Resources/wio-glow.png");        
        public static Uri wio_mouseover_uri = new Uri("pack://application:,,,/WIO;component/Resources/wio-mouseover.png");        
    }

    /// <summary>
    /// Maps the gauge LedState to a single byte flag and back; it is a plain class, not a binding
    /// converter.
    /// </summary>
    public class LedStateToByteConverter
    {
        public byte Convert(ActiproSoftware.Windows.Controls.Gauge.LedState value)
        {
            // None and Off both give 0x00 and the default arm also gives 0x00, so only On yields
            // 0x01.
            switch (value)
            {
                case ActiproSoftware.Windows.Controls.Gauge.LedState.None:
                case ActiproSoftware.Windows.Controls.Gauge.LedState.Off:
                    return 0x00;
                case ActiproSoftware.Windows.Controls.Gauge.LedState.On:
                    return 0x01;
                default:
                    return 0x00;
            }
        }

        public ActiproSoftware.Windows.Controls.Gauge.LedState ConvertBack(byte value)
        {
            // Only 0x01 maps to On; any other byte, for example 0x02, maps to Off, so None
            // converted to a byte and back comes out as Off.
            switch (value)
            {
                case 0x01:
                    return ActiproSoftware.Windows.Controls.Gauge.LedState.On;
                case 0x00:
                    return ActiproSoftware.Windows.Controls.Gauge.LedState.Off;
                default:
                    return ActiproSoftware.Windows.Controls.Gauge.LedState.Off;
            }
        }
    }

    public class BooleanToLedStateConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // For example, a null value or the string "true" yields Off, because only an actual
            // boolean true selects On.
            return (value is bool && (bool)value) ? ActiproSoftware.Windows.Controls.Gauge.LedState.On : ActiproSoftware.Windows.Controls.Gauge.LedState.Off;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class BooleanToBrushConverter : DependencyObject, System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Defaults to null, so a false input returns no brush until FalseBrush is set.
        /// </summary>
        public static readonly DependencyProperty FalseBrushProperty =
            DependencyProperty.Register("FalseBrush", typeof(Brush), typeof(BooleanToBrushConverter), new PropertyMetadata(null));

        public Brush FalseBrush
        {
            get { return (Brush)GetValue(FalseBrushProperty); }
            set { SetValue(FalseBrushProperty, value); }
        }



        public static readonly DependencyProperty TrueBrushProperty =
            DependencyProperty.Register("TrueBrush", typeof(Brush), typeof(BooleanToBrushConverter), new PropertyMetadata(null));

        public Brush TrueBrush
        {
            get { return (Brush)GetValue(TrueBrushProperty); }
            set { SetValue(TrueBrushProperty, value); }
        }


        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns the current property value, so changing TrueBrush or FalseBrush affects only
            // conversions made afterwards.
            return (value is bool && (bool)value) ? TrueBrush : FalseBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class BooleanToColorConverter : DependencyObject, System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Defaults to default(Color), which both unset colors return until assigned.
        /// </summary>
        public static readonly DependencyProperty FalseColorProperty =
            DependencyProperty.Register("FalseColor", typeof(Color), typeof(BooleanToColorConverter), new PropertyMetadata(default(Color)));

        public Color FalseColor
        {
            get { return (Color)GetValue(FalseColorProperty); }
            set { SetValue(FalseColorProperty, value); }
        }



        public static readonly DependencyProperty TrueColorProperty =
            DependencyProperty.Register("TrueColor", typeof(Color), typeof(BooleanToColorConverter), new PropertyMetadata(default(Color)));

        public Color TrueColor
        {
            get { return (Color)GetValue(TrueColorProperty); }
            set { SetValue(TrueColorProperty, value); }
        }


        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (value is bool && (bool)value) ? TrueColor : FalseColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
