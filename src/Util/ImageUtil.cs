/*
 * Keeps one JPEG temp image in a fixed file under the temp image directory: SaveTempImage writes
 * it, GetBytesFromTempImage reads it back and DeleteTempImage removes it. ImageToByteArray
 * JPEG-encodes a GDI+ image in memory instead.
 */
using Microsoft.Win32;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Resources;
using System.Windows;
using System.Windows.Media.Imaging;

namespace FenleBex.Util
{
    public static class ImageUtil
    {
        public static byte[] PhotoBytes { get; set; }

        public static void SaveTempImage(BitmapSource bitmapSource)
        {

            string _saveFilePath = System.IO.Path.Combine(Utilities.GetTempImageDirectory(), Constants.TEMP_FILE_NAME);

            // To Jpeg-compressed
            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
            BitmapFrame frame = BitmapFrame.Create(bitmapSource);
            encoder.Frames.Add(frame);
            encoder.QualityLevel = Constants.DEFAULT_IMAGE_OUTPUT_QUALITY;


            // File.Create overwrites any earlier temp image, so only the latest save is kept.
            using (var filestream = File.Create(_saveFilePath))
            {
                encoder.Save(filestream);
            }

        }

        // Delete Saved Image Temp
        public static void DeleteTempImage()
        {
            string _saveFilePath = System.IO.Path.Combine(Utilities.GetTempImageDirectory(), Constants.TEMP_FILE_NAME);

            if (File.Exists(_saveFilePath))
            {
                File.Delete(_saveFilePath);
            }
        }

        public static byte[] GetBytesFromTempImage()
        {
            string _saveFilePath = System.IO.Path.Combine(Utilities.GetTempImageDirectory(), Constants.TEMP_FILE_NAME);

            // Returns null rather than throwing when no temp image exists.
            return File.Exists(_saveFilePath) ? File.ReadAllBytes(_saveFilePath) : null;
        }

        public static Byte[] ImageToByteArray(System.Drawing.Image imageIn)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The output is JPEG whatever the image's original format.
                imageIn.Save(ms, ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }
    }
}
