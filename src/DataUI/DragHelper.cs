using System;
using System.Drawing;
using System.Windows.Forms;

namespace SYTAREX.DataUI
{
    /// <summary>
    /// The drag image of comctl32's ImageList_* drag functions, which Mono lacks, drawn with
    /// WinForms: the image is painted over the window that DragEnter locks (and its child
    /// controls) at the cursor less the hotspot, and erased by repainting what lies under it.
    /// </summary>
    internal static class DragHelper
    {
        private static Image _image;
        private static Point _hotspot;
        private static Control _lock;
        private static Rectangle _bounds;
        private static bool _shown;

        public static bool ImageList_BeginDrag(ImageList himlTrack, int iTrack, int dxHotspot, int dyHotspot)
        {
            if (iTrack >= himlTrack.Images.Count)
                return false;
            _image = himlTrack.Images[iTrack];
            _hotspot = new Point(dxHotspot, dyHotspot);
            _bounds = Rectangle.Empty;
            return true;
        }

        public static void ImageList_EndDrag()
        {
            ImageList_DragLeave(IntPtr.Zero);
            _image = null;
        }

        public static bool ImageList_DragEnter(IntPtr hwndLock, int x, int y)
        {
            _lock = Control.FromHandle(hwndLock);
            _shown = true;
            return ImageList_DragMove(x, y);
        }

        public static bool ImageList_DragLeave(IntPtr hwndLock)
        {
            Paint(false);
            _lock = null;
            return true;
        }

        public static bool ImageList_DragMove(int x, int y)
        {
            Paint(false);
            if (_image != null)
                _bounds = new Rectangle(x - _hotspot.X, y - _hotspot.Y, _image.Width, _image.Height);
            Paint(_shown);
            return true;
        }

        public static bool ImageList_DragShowNolock(bool fShow)
        {
            Paint(false);
            _shown = fShow;
            Paint(fShow);
            return true;
        }

        // Draws the image over the locked control and each child it covers, or repaints them there
        private static void Paint(bool show)
        {
            if (_lock == null || _image == null || _bounds.IsEmpty)
                return;
            Paint(_lock, _bounds, show);
            foreach (Control c in _lock.Controls)
                if (c.Visible && c.Bounds.IntersectsWith(_bounds))
                    Paint(c, new Rectangle(_bounds.X - c.Left, _bounds.Y - c.Top, _bounds.Width, _bounds.Height), show);
        }

        private static void Paint(Control c, Rectangle r, bool show)
        {
            if (!show)
            {
                c.Invalidate(r);
                c.Update();
                return;
            }
            using (Graphics g = c.CreateGraphics())
                g.DrawImage(_image, r.Location);
        }
    }
}
