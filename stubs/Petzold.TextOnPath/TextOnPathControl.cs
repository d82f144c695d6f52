/*
 * Stand-in for the text-on-path control (a renderer, not rebuilt here): the tool only names its
 * instances, so the control is empty and draws nothing.
 */
using System.Windows.Controls;

namespace Petzold.TextOnPath
{
    public class TextOnPathControl : Control
    {
    }
}
