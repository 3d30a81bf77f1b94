using System.Drawing;
using System.Windows.Forms;

namespace VisionCommonUI
{
    public static class MessageBoxUtil
    {
        public static void ShowMessageBoxWarning(string text)
        {
            MessageBox.Show(text, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    public static class ThumbnailUtil
    {
        private const int DefaultWidth = 160;
        private const int DefaultHeight = 120;

        /// <summary>
        /// A blank placeholder for an image that cannot be shown.
        /// </summary>
        public static Bitmap GetDefaultImage()
        {
            return new Bitmap(DefaultWidth, DefaultHeight);
        }
    }
}
