/*
 * Stand-in for the Actipro WPF masked text box (a renderer, not rebuilt here): it holds its text
 * and draws nothing. Setting Text raises TextChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Editors
{
    public class MaskedTextBox : Control
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(MaskedTextBox), new PropertyMetadata(string.Empty, OnTextChanged));

        public static readonly RoutedEvent TextChangedEvent =
            EventManager.RegisterRoutedEvent("TextChanged", RoutingStrategy.Bubble, typeof(EventHandler<StringPropertyChangedRoutedEventArgs>), typeof(MaskedTextBox));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsReadOnly { get; set; }

        public event EventHandler<StringPropertyChangedRoutedEventArgs> TextChanged
        {
            add { AddHandler(TextChangedEvent, value); }
            remove { RemoveHandler(TextChangedEvent, value); }
        }

        /// <summary>
        /// Selects nothing in this stub, while the Actipro box selects all of its text.
        /// </summary>
        public void SelectAll()
        {
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MaskedTextBox)d).RaiseEvent(new StringPropertyChangedRoutedEventArgs(TextChangedEvent));
        }
    }
}
