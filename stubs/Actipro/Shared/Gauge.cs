/*
 * Stand-in for the Actipro WPF gauges (a renderer, not rebuilt here). The gauges, scales and tick
 * sets are plain WPF Grids whose Items, Scales, TickSets, Ticks, Ranges and Pointers are their
 * children, so that bindings and names inside them resolve; the LEDs, pointers, ranges, ticks and
 * digital readouts hold their values and draw nothing. Setting a pointer's Value raises
 * ValueChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Gauge.Primitives;

namespace ActiproSoftware.Windows.Controls.Gauge
{
    public enum LedState
    {
        None,
        Off,
        On
    }

    public class Led : Control
    {
        public static readonly DependencyProperty LedStateProperty =
            DependencyProperty.Register("LedState", typeof(LedState), typeof(Led), new PropertyMetadata(LedState.None));

        public LedState LedState
        {
            get { return (LedState)GetValue(LedStateProperty); }
            set { SetValue(LedStateProperty, value); }
        }
    }

    public class DigitalGauge : Control
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(string), typeof(DigitalGauge), new PropertyMetadata(null));

        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }

    public class CircularGauge : Grid
    {
        /// <summary>
        /// In this stub Items and Scales are both the Grid's Children, so an element added through
        /// one also appears in the other. In Actipro they are separate collections.
        /// </summary>
        public UIElementCollection Items { get { return Children; } }

        public UIElementCollection Scales { get { return Children; } }
    }

    public class CircularScale : Grid
    {
        public UIElementCollection TickSets { get { return Children; } }
    }

    public class CircularTickSet : Grid
    {
        public double Minimum { get; set; }

        public double Maximum { get; set; }

        public double MajorInterval { get; set; }

        public double MinorInterval { get; set; }

        /// <summary>
        /// Ticks, Ranges and Pointers likewise share one collection here, unlike Actipro's separate
        /// ones, so an element put in any of them is listed in all three.
        /// </summary>
        public UIElementCollection Ticks { get { return Children; } }

        public UIElementCollection Ranges { get { return Children; } }

        public UIElementCollection Pointers { get { return Children; } }
    }

    public class CircularTickMarkMajor : FrameworkElement
    {
    }

    public class CircularTickLabelMajor : FrameworkElement
    {
    }

    public class CircularRange : FrameworkElement
    {
        public static readonly DependencyProperty EndValueProperty =
            DependencyProperty.Register("EndValue", typeof(double), typeof(CircularRange), new PropertyMetadata(0.0));

        public double StartValue { get; set; }

        public double EndValue
        {
            get { return (double)GetValue(EndValueProperty); }
            set { SetValue(EndValueProperty, value); }
        }
    }

    public class CircularPointerNeedle : PointerBase
    {
    }

    public class CircularPointerMarker : PointerBase
    {
        public bool IsInteractive { get; set; }
    }

    public class LinearGauge : Grid
    {
        public UIElementCollection Scales { get { return Children; } }
    }

    public class LinearScale : Grid
    {
        public UIElementCollection TickSets { get { return Children; } }
    }

    public class LinearTickSet : Grid
    {
        public UIElementCollection Pointers { get { return Children; } }
    }

    public class LinearPointerMarker : PointerBase
    {
    }
}

namespace ActiproSoftware.Windows.Controls.Gauge.Primitives
{
    public abstract class PointerBase : FrameworkElement
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(PointerBase), new PropertyMetadata(0.0, OnValueChanged));

        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(EventHandler<DoublePropertyChangedRoutedEventArgs>), typeof(PointerBase));

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event EventHandler<DoublePropertyChangedRoutedEventArgs> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PointerBase)d).RaiseEvent(new DoublePropertyChangedRoutedEventArgs(ValueChangedEvent));
        }
    }
}
