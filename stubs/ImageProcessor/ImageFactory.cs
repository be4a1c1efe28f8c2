// Stand-in for the ImageProcessor package: ImageFactory loads an image into a Bitmap and
// does real brightness, contrast, saturation, sharpen, rotate and flip work with
// System.Drawing; Save writes it to a stream as JPEG at the chosen quality.
// It only writes JPEG and has none of the package's other processors or formats.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ImageProcessor.Imaging.Formats;

namespace ImageProcessor
{
    public class ImageFactory : IDisposable
    {
        private readonly bool preserveExifData;
        private Bitmap bitmap;
        private ISupportedImageFormat format = new JpegFormat();

        public ImageFactory(bool preserveExifData = false)
        {
            this.preserveExifData = preserveExifData;
        }

        // Writes the image as JPEG at the current quality and rewinds the stream to its start.
        public ImageFactory Save(Stream stream)
        {
            var codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            var parameters = new EncoderParameters(1);
            parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)format.Quality);
            bitmap.Save(stream, codec, parameters);
            stream.Position = 0;
            return this;
        }

        public ImageFactory Load(Stream stream)
        {
            using (var source = Image.FromStream(stream))
            {
                // Transparent areas are painted onto white here, so a loaded image loses its
                // alpha, whereas the package keeps the image's own transparency.
                var loaded = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb);
                loaded.SetResolution(source.HorizontalResolution, source.VerticalResolution);
                using (var graphics = Graphics.FromImage(loaded))
                {
                    graphics.Clear(Color.White);
                    graphics.DrawImage(source, 0, 0, source.Width, source.Height);
                }
                Replace(loaded, source);
            }
            return this;
        }

        public ImageFactory Format(ISupportedImageFormat imageFormat)
        {
            format = imageFormat ?? throw new ArgumentNullException(nameof(imageFormat));
            return this;
        }

        public ImageFactory Quality(int quality)
        {
            format.Quality = Clamp(quality, 1, 100);
            return this;
        }

        public ImageFactory Brightness(int percentage)
        {
            int shift = Clamp(percentage, -100, 100) * 255 / 100;
            return ApplyTable(v => v + shift);
        }

        public ImageFactory Contrast(int percentage)
        {
            double factor = Math.Pow((100 + Clamp(percentage, -100, 100)) / 100.0, 2);
            return ApplyTable(v => (int)Math.Round((v - 127.5) * factor + 127.5));
        }

        public ImageFactory Saturation(int percentage)
        {
            double factor = (100 + Clamp(percentage, -100, 100)) / 100.0;
            return Process(pixels =>
            {
                for (int i = 0; i < pixels.Length; i += 4)
                {
                    double gray = 0.114 * pixels[i] + 0.587 * pixels[i + 1] + 0.299 * pixels[i + 2];
                    for (int c = 0; c < 3; c++)
                    {
                        pixels[i + c] = ToByte(gray + (pixels[i + c] - gray) * factor);
                    }
                }
            });
        }

        // Unsharp mask: adds back the difference from a small Gaussian blur, stronger as size grows.
        public ImageFactory GaussianSharpen(int size)
        {
            // Size only scales the strength (1 gives 0.25, 10 gives 2.5) and the blur is always a
            // fixed 3x3 kernel, whereas the package uses size as the Gaussian kernel size.
            double strength = Clamp(size, 1, 10) * 0.25;
            return Process(pixels =>
            {
                byte[] blurred = Blur(pixels, bitmap.Width, bitmap.Height);
                for (int i = 0; i < pixels.Length; i++)
                {
                    if (i % 4 != 3)
                    {
                        pixels[i] = ToByte(pixels[i] + strength * (pixels[i] - blurred[i]));
                    }
                }
            });
        }

        public ImageFactory Rotate(float degrees)
        {
            RequireImage();
            float angle = ((degrees % 360) + 360) % 360;
            if (angle == 90)
            {
                bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
            }
            else if (angle == 180)
            {
                bitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);
            }
            else if (angle == 270)
            {
                bitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
            }
            else if (angle != 0)
            {
                double radians = angle * Math.PI / 180;
                double cos = Math.Abs(Math.Cos(radians));
                double sin = Math.Abs(Math.Sin(radians));
                int width = (int)Math.Ceiling(bitmap.Width * cos + bitmap.Height * sin);
                int height = (int)Math.Ceiling(bitmap.Width * sin + bitmap.Height * cos);
                var rotated = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                rotated.SetResolution(bitmap.HorizontalResolution, bitmap.VerticalResolution);
                using (var graphics = Graphics.FromImage(rotated))
                {
                    graphics.Clear(Color.White);
                    graphics.TranslateTransform(width / 2f, height / 2f);
                    graphics.RotateTransform(angle);
                    graphics.TranslateTransform(-bitmap.Width / 2f, -bitmap.Height / 2f);
                    graphics.DrawImage(bitmap, 0, 0, bitmap.Width, bitmap.Height);
                }
                Replace(rotated, bitmap);
            }
            return this;
        }

        // Mirrors the image horizontally (by hand: Mono's RotateNoneFlipX leaves 32bpp images as they were).
        public ImageFactory Flip()
        {
            // This takes no arguments and only mirrors left to right, so the package's vertical
            // and both-ways flips are not available.
            return Process(pixels =>
            {
                int width = bitmap.Width;
                for (int row = 0; row < pixels.Length; row += width * 4)
                {
                    for (int left = 0, right = width - 1; left < right; left++, right--)
                    {
                        for (int c = 0; c < 4; c++)
                        {
                            byte swap = pixels[row + left * 4 + c];
                            pixels[row + left * 4 + c] = pixels[row + right * 4 + c];
                            pixels[row + right * 4 + c] = swap;
                        }
                    }
                }
            });
        }

        public void Dispose()
        {
            bitmap?.Dispose();
            bitmap = null;
        }

        private void Replace(Bitmap next, Image source)
        {
            if (preserveExifData)
            {
                foreach (PropertyItem item in source.PropertyItems)
                {
                    try
                    {
                        next.SetPropertyItem(item);
                    }
                    catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException || ex is ExternalException)
                    {
                        // Items this bitmap cannot hold (e.g. some PNG metadata) are left out.
                    }
                }
            }
            if (!ReferenceEquals(bitmap, next))
            {
                bitmap?.Dispose();
            }
            bitmap = next;
        }

        private void RequireImage()
        {
            if (bitmap == null)
            {
                throw new InvalidOperationException("No image has been loaded.");
            }
        }

        private ImageFactory ApplyTable(Func<int, int> map)
        {
            var table = new byte[256];
            for (int v = 0; v < 256; v++)
            {
                table[v] = ToByte(map(v));
            }
            return Process(pixels =>
            {
                for (int i = 0; i < pixels.Length; i++)
                {
                    if (i % 4 != 3)
                    {
                        pixels[i] = table[pixels[i]];
                    }
                }
            });
        }

        // Hands the work the pixels as BGRA bytes, 4 per pixel with no row padding.
        private ImageFactory Process(Action<byte[]> work)
        {
            RequireImage();
            var rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            BitmapData data = bitmap.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            try
            {
                var pixels = new byte[data.Stride * data.Height];
                Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
                work(pixels);
                Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
            return this;
        }

        // 3x3 Gaussian blur (1-2-1 across, then down), edges repeated.
        private static byte[] Blur(byte[] pixels, int width, int height)
        {
            int stride = width * 4;
            var across = new byte[pixels.Length];
            var result = new byte[pixels.Length];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int i = y * stride + x * 4;
                    int left = x > 0 ? i - 4 : i;
                    int right = x < width - 1 ? i + 4 : i;
                    for (int c = 0; c < 4; c++)
                    {
                        across[i + c] = (byte)((pixels[left + c] + 2 * pixels[i + c] + pixels[right + c] + 2) / 4);
                    }
                }
            }
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int i = y * stride + x * 4;
                    int up = y > 0 ? i - stride : i;
                    int down = y < height - 1 ? i + stride : i;
                    for (int c = 0; c < 4; c++)
                    {
                        result[i + c] = (byte)((across[up + c] + 2 * across[i + c] + across[down + c] + 2) / 4);
                    }
                }
            }
            return result;
        }

        private static int Clamp(int value, int min, int max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        private static byte ToByte(double value)
        {
            return (byte)Math.Max(0, Math.Min(255, Math.Round(value)));
        }
    }
}
