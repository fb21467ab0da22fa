/*
 * Converts a GDI+ icon into a WPF BitmapSource from its native handle, taking the whole image
 * unscaled.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace ServeToMe.Utility
{
    public static class IconExtensions
    {
        public static BitmapSource ToBitmapSource(this System.Drawing.Icon icon)
        {
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
    }
}
