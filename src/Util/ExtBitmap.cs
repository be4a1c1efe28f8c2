/*
 * Extension methods that build a new GDI+ bitmap from a source bitmap. CopyToSquareCanvas scales
 * the source to fit a square canvas, keeping its aspect ratio, and centres it. Contrast pushes
 * each colour channel away from or toward mid-grey and leaves alpha as it is.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace FenleBex.Util
{
    public static class ExtBitmap
    {
        /// <summary>
        /// PNG 이미지를 SQUARE로 CANVAS를 만들어서, PNG를 원본비율로 CANVAS위에 올려둔다
        /// </summary>
        /// <param name="sourceBitmap"></param>
        /// <param name="canvasWidthLenght"></param>
        /// <returns></returns>
        public static Bitmap CopyToSquareCanvas(this Bitmap sourceBitmap, int canvasWidthLenght)
        {
            float adjustSize = 1f;

            // 정사각형 캔버스 사이즈를 메모리로 확보한다. 예) 350
            // 작은 캔버스 안에 원본 비율대로 이미지 Width, Height를 계산해서 적당한 사이즈를 찾아낸다

            // sourceBitmap과 canvas의 비율을 확보해놓는다
            if (sourceBitmap.Width > sourceBitmap.Height)
            {
                // adjustSize is the factor by which the longer side exceeds the canvas, so
                // dividing by it makes that side exactly canvasWidthLenght; a square source takes
                // the height branch.
                adjustSize = (float)sourceBitmap.Width / canvasWidthLenght;
            }
            else
            {
                adjustSize = (float)sourceBitmap.Height / canvasWidthLenght;
            }

            // source 이미지의 사이즈를 Canvas 크기에 알맞게 변형한다 ( ex ) 800 X 600 ==> 350 X 262 )
            Size drawSize;
            if (sourceBitmap.Width > sourceBitmap.Height)
            {
                // Example: 800×600 into 350 gives an adjustSize of about 2.286, a 350×262 draw
                // size after truncation, and a top offset of 44 from (350 − 262) / 2.
                drawSize = new Size(canvasWidthLenght, (int)(sourceBitmap.Height / adjustSize));
            }
            else
            {
                drawSize = new Size((int)(sourceBitmap.Width / adjustSize), canvasWidthLenght);
            }
            // The canvas is always square; pixels not covered by the scaled image keep the values
            // the new bitmap was created with.
            Bitmap destBitmap = new Bitmap(canvasWidthLenght, canvasWidthLenght);

            // Image 원본을 리샘플링 수행 adjustSize 만큼
            using (var graphics = System.Drawing.Graphics.FromImage(destBitmap))
            {
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                // Draws the whole source into the centred destination rectangle; integer division
                // leaves the image half a pixel nearer the top or left when the leftover space is
                // odd.
                graphics.DrawImage(sourceBitmap,
                                   new Rectangle((canvasWidthLenght - drawSize.Width) / 2, (canvasWidthLenght - drawSize.Height) / 2, drawSize.Width, drawSize.Height),
                                   new Rectangle(0, 0, sourceBitmap.Width, sourceBitmap.Height),
                                   GraphicsUnit.Pixel);
                graphics.Flush();
            }
            return destBitmap;
        }

        public static Bitmap Contrast(this Bitmap sourceBitmap, int threshold)
        {
            // Locking as Format32bppArgb gives four bytes per pixel in blue, green, red, alpha
            // order; the buffer is a copy, so the source is unlocked before the loop and never
            // changed.
            BitmapData sourceData = sourceBitmap.LockBits(new Rectangle(0, 0,
                        sourceBitmap.Width, sourceBitmap.Height),
                                    ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

            byte[] pixelBuffer = new byte[sourceData.Stride * sourceData.Height];

            System.Runtime.InteropServices.Marshal.Copy(sourceData.Scan0, pixelBuffer, 0,
                                       pixelBuffer.Length);

            sourceBitmap.UnlockBits(sourceData);

            // contrastLevel is ((100 + threshold) / 100) squared: threshold 0 gives 1, 20 gives
            // 1.44, and −100 gives 0, which collapses every channel to mid-grey.
            double contrastLevel = Math.Pow((100.0 + threshold) / 100.0, 2);

            double blueResult = 0;
            double greenResult = 0;
            double redResult = 0;

            for (int k = 0; k + 3 < pixelBuffer.Length; k += 4)
            {
                // Each channel is mapped to 0–1, shifted so mid-grey is 0, scaled and shifted
                // back; a value of 200 at level 1.44 becomes about 231.9, stored as 231 after
                // clamping and truncation. The alpha byte at k + 3 is not touched.
                blueResult = ((((pixelBuffer[k] / 255.0) - 0.5) *
                                            contrastLevel) + 0.5) * 255.0;

                greenResult = ((((pixelBuffer[k + 1] / 255.0) - 0.5) *
                                            contrastLevel) + 0.5) * 255.0;

                redResult = ((((pixelBuffer[k + 2] / 255.0) - 0.5) *
                                            contrastLevel) + 0.5) * 255.0;

                if (blueResult > 255)
                { blueResult = 255; }
                else if (blueResult < 0)
                { blueResult = 0; }

                if (greenResult > 255)
                { greenResult = 255; }
                else if (greenResult < 0)
                { greenResult = 0; }

                if (redResult > 255)
                { redResult = 255; }
                else if (redResult < 0)
                { redResult = 0; }

                pixelBuffer[k] = (byte)blueResult;
                pixelBuffer[k + 1] = (byte)greenResult;
                pixelBuffer[k + 2] = (byte)redResult;
            }

            // The result is written back into a new bitmap of the same size in the same 32-bit
            // layout, so the buffer's stride matches.
            Bitmap resultBitmap = new Bitmap(sourceBitmap.Width, sourceBitmap.Height);

            BitmapData resultData = resultBitmap.LockBits(new Rectangle(0, 0,
                        resultBitmap.Width, resultBitmap.Height),
                                       ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

            System.Runtime.InteropServices.Marshal.Copy(pixelBuffer, 0, resultData.Scan0,
                                      pixelBuffer.Length);
            resultBitmap.UnlockBits(resultData);

            return resultBitmap;
        }
    }
}
