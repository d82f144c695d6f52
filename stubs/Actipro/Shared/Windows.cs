/*
 * Stand-in for the Actipro WPF controls' shared library (a renderer, not rebuilt here): only the
 * types and members the tool calls. The non-visual parts do their real work; the expander is a
 * plain WPF Expander.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/gauge", "ActiproSoftware.Windows.Controls.Gauge")]
[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/editors", "ActiproSoftware.Windows.Controls.Editors")]

namespace ActiproSoftware.Windows
{
    /// <summary>
    /// Raises PropertyChanged for each name given to NotifyPropertyChanged, through the virtual
    /// OnPropertyChanged so that subclasses can watch their own changes.
    /// </summary>
    public abstract class ObservableObjectBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, e);
        }
    }

    public class DeferrableObservableCollection<T> : ObservableCollection<T>
    {
    }

    public class DoublePropertyChangedRoutedEventArgs : RoutedEventArgs
    {
        public DoublePropertyChangedRoutedEventArgs(RoutedEvent routedEvent) : base(routedEvent)
        {
        }
    }

    public class StringPropertyChangedRoutedEventArgs : RoutedEventArgs
    {
        public StringPropertyChangedRoutedEventArgs(RoutedEvent routedEvent) : base(routedEvent)
        {
        }
    }
}

namespace ActiproSoftware.Windows.Data
{
    /// <summary>
    /// Formats the bound value with the converter parameter as its format string, e.g. "{0:F}".
    /// </summary>
    public class StringFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Format(culture, (string)parameter, value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

namespace ActiproSoftware.Windows.Controls
{
    public class AnimatedExpander : System.Windows.Controls.Expander
    {
    }
}
