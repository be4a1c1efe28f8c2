/*
 * Converts a GDI+ System.Drawing.Bitmap into a WPF BitmapSource by creating a GDI HBITMAP,
 * wrapping it in a SafeHandle and passing it to Imaging.CreateBitmapSourceFromHBitmap.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace FenleBex.Util
{
    public static class BitmapToBitmapSource
    {
        public static BitmapSource ToBitmapSource(this System.Drawing.Bitmap source)
        {
            using (var handle = new SafeHBitmapHandle(source))
            {
                // GetHbitmap creates a new GDI object on each call, so the using block deletes it
                // once the BitmapSource is built; without it each conversion would leak one
                // handle.
                return Imaging.CreateBitmapSourceFromHBitmap(handle.DangerousGetHandle(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
        }

        [DllImport("gdi32")]
        private static extern int DeleteObject(IntPtr o);

        private sealed class SafeHBitmapHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            [SecurityCritical]
            public SafeHBitmapHandle(System.Drawing.Bitmap bitmap)
                : base(true)
            {
                SetHandle(bitmap.GetHbitmap());
            }

            [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
            protected override bool ReleaseHandle()
            {
                // DeleteObject returns nonzero on success, so a positive result is reported as a
                // successful release.
                return DeleteObject(handle) > 0;
            }
        }
    }
}
