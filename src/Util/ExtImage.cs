/*
 * Two ways of turning a GDI+ image into a WPF BitmapSource: one copies it into a temporary Bitmap
 * and hands that to a helper, the other goes through a GDI bitmap handle.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace FenleBex.Util
{
    public static class ExtImage
    {
        public static BitmapSource ImageToBitmapSource(this System.Drawing.Image source)
        {
            Bitmap bitmap = new Bitmap(source);

            BitmapSource destination = Util.BitmapToBitmapSource.ToBitmapSource(bitmap);
            bitmap.Dispose();
            return destination;
        }

        public static BitmapSource BitmapToBitmapSource_(this Bitmap source)
        {
            BitmapSource bitSrc = null;

            var hBitmap = source.GetHbitmap();

            try
            {
                bitSrc = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                    hBitmap,
                    IntPtr.Zero,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
            }
            catch (System.ComponentModel.Win32Exception)
            {
                bitSrc = null;
            }
            finally
            {
                // GetHbitmap allocates a GDI object that the caller owns; it is deleted whether or
                // not the conversion succeeded, and a Win32Exception yields null.
                NativeMethods.DeleteObject(hBitmap);
            }

            return bitSrc;
        }
    }
}
