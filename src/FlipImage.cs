using System.Windows;
using System.Windows.Controls;

namespace WIO
{
    /// <summary>
    /// A card with two faces: its first child is the front and its second the back. Flip shows
    /// the back, Reverse the front again.
    /// </summary>
    public class FlipImage : Grid
    {
        public bool Reversed { get; private set; }

        public void Flip()
        {
            ShowFace(true);
        }

        public void Reverse()
        {
            ShowFace(false);
        }

        private void ShowFace(bool back)
        {
            Reversed = back;
            Children[0].Visibility = back ? Visibility.Hidden : Visibility.Visible;
            Children[1].Visibility = back ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
