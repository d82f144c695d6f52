/*
 * Stand-in for the Actipro WPF views library (a renderer, not rebuilt here): the animated stack
 * panel is a plain WPF StackPanel and animates nothing.
 */
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Views
{
    public class AnimatedStackPanel : StackPanel
    {
    }
}
