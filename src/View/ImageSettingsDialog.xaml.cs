/*
 * A WPF dialog that lets the user adjust a photo held in a temporary image and shows the result
 * next to the unmodified original. The source bytes live in the shared ImageUtil.PhotoBytes. The
 * slider, quality, flip and rotate handlers read every current setting and call ApplyFilter, which
 * uses ImageProcessor to re-render from those full-size bytes rather than from the preview, so
 * edits never pile up. Both previews pass through SetImage, which shrinks a bitmap to fit its
 * scroll viewer. Accepting renders once more at full size and writes the result back to the
 * temporary image, while cancelling writes nothing.
 */
using ImageProcessor;
using ImageProcessor.Imaging.Formats;
using FenleBex.Util;
using FenleBex.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System;
using System.Windows.Input;

namespace FenleBex.View
{
    /// <summary>
    /// Interaction logic for ImageSettingsDialog.xaml
    /// </summary>
    public partial class ImageSettingsDialog : Window
    {
        /// <summary>
        /// Copy of the loaded photo shown in the original pane. SetImage replaces it with a resized
        /// version when it is larger than the pane, so after the first display it may no longer be
        /// full size.
        /// </summary>
        private BitmapSource CurrentImage;
        
        /// <summary>
        /// Latest rendered result shown in the improved pane. ApplyFilter and SaveModifyImage both
        /// reassign it, and SetImage may replace it with a resized copy.
        /// </summary>
        private BitmapSource PreviewImage;


        /// <summary>
        /// Rotation passed to every render. It is applied to the original bytes each time, not
        /// added on top of an already rotated preview.
        /// </summary>
        private float CurrentDegrees = 0F;

        public ImageSettingsDialog()
        {
            // Named controls such as the scroll viewers and image elements exist only after
            // InitializeComponent, so LoadImages must run after it.
            InitializeComponent();

            LoadImages();
        }

        /// <summary>
        /// Selects which field and which Image control SetImage updates.
        /// </summary>
        private enum PREVIEW_TYPE { ORIGINAL, CUSTOM };

        #region FUNCIONES PARA CARGAR LA PREVIEW

        private void LoadImages()
        {
            // Re-reads the shared bytes from the temporary image on every call, so a reset
            // discards unsaved edits. When nothing is read, the method returns before touching
            // either field and both panes stay empty.
            ImageUtil.PhotoBytes = ImageUtil.GetBytesFromTempImage();
            
            if(ImageUtil.PhotoBytes == null)
            {
                return;
            }

            BitmapSource image = Utilities.CreateImage(ImageUtil.PhotoBytes);
            // Each pane gets its own clone, because SetImage replaces the field for its pane
            // independently of the other.
            CurrentImage = image.Clone();
            PreviewImage = image.Clone();

            ShowCurrentImage();

            ShowImproveImage();
        }
    
        private void SetImage(double guiWidth, double guiHeight, double bitmapWidth, double bitmapHeight, PREVIEW_TYPE previewType)
        {
            // A bitmap that fits both dimensions is shown as is. If either dimension is too large,
            // the bitmap is first resized to the panel. For example, a 3000x2000 image in an
            // 800x600 panel goes through ResizeBitmap, and the smaller bitmap replaces the field.
            if (bitmapWidth <= guiWidth && bitmapHeight <= guiHeight)
            {
                // Dispatcher.Invoke runs the assignment on the window's UI thread, and runs it
                // synchronously when already on that thread.
                this.Dispatcher.Invoke(() => {
                    if(previewType == PREVIEW_TYPE.ORIGINAL)
                    {
                        OriginalDataCardImage.SetCurrentValue(Image.SourceProperty, CurrentImage);
                    }
                    else if(previewType == PREVIEW_TYPE.CUSTOM)
                    {
                        ImproveDataCardImage.SetCurrentValue(Image.SourceProperty, PreviewImage);
                    }
                });
            }
            else
            {
                if (previewType == PREVIEW_TYPE.ORIGINAL)
                {
                    CurrentImage = Utilities.ResizeBitmap(CurrentImage, guiWidth, guiHeight);
                }
                else if(previewType == PREVIEW_TYPE.CUSTOM)
                {
                    PreviewImage = Utilities.ResizeBitmap(PreviewImage, guiWidth, guiHeight);
                }

                this.Dispatcher.Invoke(() => {
                    if (previewType == PREVIEW_TYPE.ORIGINAL)
                    {
                        OriginalDataCardImage.SetCurrentValue(Image.SourceProperty, CurrentImage);
                    }
                    else if (previewType == PREVIEW_TYPE.CUSTOM)
                    {
                        ImproveDataCardImage.SetCurrentValue(Image.SourceProperty, PreviewImage);
                    }
                });
            } 
        }
    
        private void ShowCurrentImage()
        {
            var guiWidth = 0.00d;
            var guiHeight = 0.00d;

            // Width and height start at zero and are filled through the ref parameters by
            // EstimateGuiPanelSize from the original pane's scroll viewer.
            Utilities.EstimateGuiPanelSize(OriginalScrollViewer, ref guiWidth, ref guiHeight);

            var bitmapWidth = CurrentImage.Width;
            var bitmapHeight = CurrentImage.Height;

            SetImage(guiWidth, guiHeight, bitmapWidth, bitmapHeight, PREVIEW_TYPE.ORIGINAL);
        }

        private void ShowImproveImage()
        {
            var guiWidth = 0.00d;
            var guiHeight = 0.00d;

            Utilities.EstimateGuiPanelSize(ImproveScrollViewer, ref guiWidth, ref guiHeight);
          
            var bitmapWidth = PreviewImage.Width;
            var bitmapHeight = PreviewImage.Height;

            SetImage(guiWidth, guiHeight, bitmapWidth, bitmapHeight, PREVIEW_TYPE.CUSTOM);
        }

        /// <summary>
        /// Renders a preview from ImageUtil.PhotoBytes, not from PreviewImage, so each call starts
        /// from the untouched photo with the complete current settings. Moving one slider twice
        /// therefore does not stack its effect. The method does nothing when no photo is loaded,
        /// and BtnResetImage_Click relies on this while it resets the controls.
        /// </summary>
        private void ApplyFilter(int brightness, int contrast, int saturation, int sharpen = 0, int quality = Constants.DEFAULT_IMAGE_OUTPUT_QUALITY, float degrees = 0F, bool? flipHorizontal = null)
        {
            if (ImageUtil.PhotoBytes == null)
            {
                return;
            }

            // The JPEG format is created at the default quality, and the selected quality is
            // applied afterwards through Quality(quality).
            var format = new JpegFormat { Quality = Constants.DEFAULT_IMAGE_OUTPUT_QUALITY };

            using (var inStream = new System.IO.MemoryStream(ImageUtil.PhotoBytes))
            {
                using (var outStream = new System.IO.MemoryStream())
                {
                    using (var imageFactory = new ImageFactory(preserveExifData: true))
                    {
                        imageFactory.Load(inStream)
                               .Format(format);

                        imageFactory.Quality(quality);
                        imageFactory.Brightness(brightness);
                        imageFactory.Contrast(contrast);
                        imageFactory.Saturation(saturation);

                        // Zero sharpen and zero degrees skip those steps entirely. A flip is
                        // applied only when flipHorizontal is true; null and false both leave the
                        // image unflipped.
                        if(sharpen != 0)
                        {
                            imageFactory.GaussianSharpen(sharpen);
                        }

                        if(degrees != 0F)
                        {
                            imageFactory.Rotate(degrees);
                        }

                        if(flipHorizontal != null)
                        {
                            if(flipHorizontal == true)
                            {
                                imageFactory.Flip();
                            }
                        }

                        // Saving encodes at the chosen quality. The BitmapSource must be created
                        // inside this block, because the System.Drawing image is disposed when it
                        // ends.
                        imageFactory.Save(outStream);
                        // The encoded JPEG is read back as a System.Drawing image and converted to
                        // a BitmapSource, which becomes PreviewImage and is displayed through
                        // ShowImproveImage.
                        using (System.Drawing.Image image = System.Drawing.Image.FromStream(outStream))
                        {
                            PreviewImage = ExtImage.ImageToBitmapSource(image);
                            ShowImproveImage();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the same pipeline as ApplyFilter, but stores the result with
        /// ImageUtil.SaveTempImage instead of refreshing the preview pane. Like ApplyFilter, it
        /// returns without saving when no photo bytes are loaded.
        /// </summary>
        private void SaveModifyImage(int brightness, int contrast, int saturation, int sharpen = 0, int quality = Constants.DEFAULT_IMAGE_OUTPUT_QUALITY, float degrees = 0F, bool? flipHorizontal = null)
        {
            if (ImageUtil.PhotoBytes == null)
            {
                return;
            }

            JpegFormat format = new JpegFormat { Quality = Constants.DEFAULT_IMAGE_OUTPUT_QUALITY };

            using (var inStream = new System.IO.MemoryStream(ImageUtil.PhotoBytes))
            {
                using (System.IO.MemoryStream outStream =  new System.IO.MemoryStream())
                {
                    using(ImageFactory imageFactory = new ImageFactory(preserveExifData: true))
                    {
                        imageFactory.Load(inStream)
                            .Format(format);

                        imageFactory.Quality(quality);
                        imageFactory.Brightness(brightness);
                        imageFactory.Contrast(contrast);
                        imageFactory.Saturation(saturation);

                        if (sharpen != 0)
                        {
                            imageFactory.GaussianSharpen(sharpen);
                        }

                        if (degrees != 0F)
                        {
                            imageFactory.Rotate(degrees);
                        }

                        if (flipHorizontal != null)
                        {
                            if (flipHorizontal == true)
                            {
                                imageFactory.Flip();
                            }
                        }

                        // The accepted picture is rendered from the full-size bytes at the chosen
                        // quality and written to the temporary image. It is never taken from the
                        // displayed preview, which may have been shrunk.
                        imageFactory.Save(outStream);
                        using (System.Drawing.Image image = System.Drawing.Image.FromStream(outStream))
                        {
                            PreviewImage = ExtImage.ImageToBitmapSource(image);
                            ImageUtil.SaveTempImage(PreviewImage);
                        }
                    }
                }
            }
        }

        #endregion

        #region FUNCIONES PARA RECUPERAR VALORES EN CONTROLES

        /// <summary>
        /// Returns the quality chosen in the combo box by parsing the selected item's text. If the
        /// combo box does not exist yet, nothing is selected, or the content is not a string, the
        /// default quality is used. Text that does not parse gives 0, because TryParse sets its out
        /// value to zero when it fails.
        /// </summary>
        private int GetCurrentQuality()
        {
            if (this.QualityImageCbo != null && this.QualityImageCbo.SelectedItem != null)
            {
                string content = ((ComboBoxItem)this.QualityImageCbo.SelectedItem).Content as string;
                if (content != null)
                {
                    int quality;
                    Int32.TryParse(content, out quality);
                    return quality;
                }
            }
            return Constants.DEFAULT_IMAGE_OUTPUT_QUALITY;
        }

        /// <summary>
        /// The result is never null: a missing button and an indeterminate IsChecked both give
        /// false, so callers always get an explicit flip choice.
        /// </summary>
        private bool? GetFlipHorizontal()
        {
            if(BtnFlipHorizontal != null)
            {
                if(BtnFlipHorizontal.IsChecked != null)
                {
                    return BtnFlipHorizontal.IsChecked;
                }
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Collects the same settings the preview handlers use and renders the final image from the
        /// full-size bytes.
        /// </summary>
        private void AcceptChanges()
        {
            var brightness = (int)SliderBrightness.Value;
            var contrast = (int)SliderContrast.Value;
            var saturation = (int)SliderSaturation.Value;
            var sharpen = (int) SliderGaussianSharpen.Value;
            var quality = GetCurrentQuality();
            var flipHorizontal = GetFlipHorizontal();

            SaveModifyImage(brightness, contrast, saturation, sharpen, quality, CurrentDegrees, flipHorizontal);
        }

        private void SliderBrightness_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The changed slider's value comes from the event and is rounded, while the other
            // sliders are read from their controls and truncated by the cast. For example, 2.6 on
            // this slider gives 3, but 2.6 on another slider gives 2. Math.Round's default
            // rounding also turns 2.5 into 2.
            var brightness = (int)Math.Round(e.NewValue, 0);
            var contrast = (int)SliderContrast.Value;
            var saturation = (int)SliderSaturation.Value;
            var sharpen = (int)SliderGaussianSharpen.Value;
            var quality = GetCurrentQuality();
            var flipHorizontal = GetFlipHorizontal();

            ApplyFilter(brightness, contrast, saturation, sharpen, quality, CurrentDegrees, flipHorizontal);
        }

        private void SliderBrightness_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Each wheel event moves the slider by exactly 1 in the wheel's direction, whatever
            // the size of Delta, and only while the value is inside its range. Changing Value
            // raises SliderBrightness_ValueChanged, which re-renders the preview.
            if (e.Delta > 0 && SliderBrightness.Value < SliderBrightness.Maximum)
            {
                SliderBrightness.Value += 1;
            }
            else if (e.Delta < 0 && SliderBrightness.Value > SliderBrightness.Minimum)
            {
                SliderBrightness.Value -= 1;
            }
        }

        private void SliderContrast_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var brightness = (int)SliderBrightness.Value;
            var contrast = (int)Math.Round(e.NewValue, 0);
            var saturation = (int)SliderSaturation.Value;
            var sharpen = (int)SliderGaussianSharpen.Value;
            var quality = GetCurrentQuality();
            var flipHorizontal = GetFlipHorizontal();

            ApplyFilter(brightness, contrast, saturation, sharpen, quality, CurrentDegrees, flipHorizontal);
        }

        private void SliderContrast_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Same one-step wheel handling as brightness; the change re-renders through
            // SliderContrast_ValueChanged.
            if (e.Delta > 0 && SliderContrast.Value < SliderContrast.Maximum)
            {
                SliderContrast.Value += 1;
            }
            else if (e.Delta < 0 && SliderContrast.Value > SliderContrast.Minimum)
            {
                SliderContrast.Value -= 1;
            }
        }

        private void SliderSaturation_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var brightness = (int)SliderBrightness.Value;
            var contrast = (int)SliderContrast.Value;
            var saturation = (int)Math.Round(e.NewValue, 0);
            var sharpen = (int)SliderGaussianSharpen.Value;
            var quality = GetCurrentQuality();
            var flipHorizontal = GetFlipHorizontal();

            ApplyFilter(brightness, contrast, saturation, sharpen, quality, CurrentDegrees, flipHorizontal);
        }

        private void SliderSaturation_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Same one-step wheel handling; the change re-renders through
            // SliderSaturation_ValueChanged.
            if (e.Delta > 0 && SliderSaturation.Value < SliderSaturation.Maximum)
            {
                SliderSaturation.Value += 1;
            }
            else if (e.Delta < 0 && SliderSaturation.Value > SliderSaturation.Minimum)
            {
                SliderSaturation.Value -= 1;
            }
        }

        private void SliderGaussianSharpen_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var brightness = (int)SliderBrightness.Value;
            var contrast = (int)SliderContrast.Value;
            var saturation = (int)SliderSaturation.Value;
            var sharpen = (int)Math.Round(e.NewValue, 0);
            var quality = GetCurrentQuality();
            var flipHorizontal = GetFlipHorizontal();

            ApplyFilter(brightness, contrast, saturation, sharpen, quality, CurrentDegrees, flipHorizontal);
        }
    
        private void SliderGaussianSharpen_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Same one-step wheel handling; the change re-renders through
            // SliderGaussianSharpen_ValueChanged.
            if (e.Delta > 0 && SliderGaussianSharpen.Value < SliderGaussianSharpen.Maximum)
            {
                SliderGaussianSharpen.Value += 1;
            }
            else if (e.Delta < 0 && SliderGaussianSharpen.Value > SliderGaussianSharpen.Minimum)
            {
                SliderGaussianSharpen.Value -= 1;
            }
        }

        private void QualityImageCbo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var brightness = (int)SliderBrightness.Value;
            var contrast = (int)SliderContrast.Value;
            var saturation = (int)SliderSaturation.Value;
            var sharpen = (int)SliderGaussianSharpen.Value;
            // The event arguments are not used. GetCurrentQuality reads the newly selected item
            // from the combo box.
            var quality = GetCurrentQuality();
            var flipHorizontal = GetFlipHorizontal();

            ApplyFilter(brightness, contrast, saturation, sharpen, quality, CurrentDegrees, flipHorizontal);
        }

        private void BtnRotateRight_Click(object sender, RoutedEventArgs e)
        {
            // The angle cycles 90, 180, 270, 360 and then back to 90, because at 360 it is reset
            // to 0 before 90 is added. This button therefore never leaves it at 0, so after the
            // first click Rotate is always called.
            if(CurrentDegrees == 360F)
            {
                CurrentDegrees = 0F;
            }

            CurrentDegrees += 90F;

            var brightness = (int)SliderBrightness.Value;
            var contrast = (int)SliderContrast.Value;
            var saturation = (int)SliderSaturation.Value;
            var sharpen = (int)SliderGaussianSharpen.Value;
            var quality = GetCurrentQuality();
            var flipHorizontal = GetFlipHorizontal();

            ApplyFilter(brightness, contrast, saturation, sharpen, quality, CurrentDegrees, flipHorizontal);
        }

        private void BtnFlipHorizontal_Checked(object sender, RoutedEventArgs e)
        {
            var brightness = (int)SliderBrightness.Value;
            var contrast = (int)SliderContrast.Value;
            var saturation = (int)SliderSaturation.Value;
            var sharpen = (int)SliderGaussianSharpen.Value;
            var quality = GetCurrentQuality();
            // The flip state is read back from the button through GetFlipHorizontal, not from the
            // event arguments.
            var flipHorizontal = GetFlipHorizontal();

            ApplyFilter(brightness, contrast, saturation, sharpen, quality, CurrentDegrees, flipHorizontal);
        }

        private void BtnResetImage_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the bytes first makes any ApplyFilter call raised by the control resets
            // below return early, so the controls reset without rendering. LoadImages then reloads
            // the bytes from the temporary image.
            ImageUtil.PhotoBytes = null;
            SliderBrightness.Value = 0; 
            SliderContrast.Value = 0;
            SliderSaturation.Value = 0;
            SliderGaussianSharpen.Value = 0;
            // Selects the first quality entry as the reset state.
            QualityImageCbo.SelectedItem = QualityImageCbo.Items.GetItemAt(0);
            BtnFlipHorizontal.IsChecked = false;
            CurrentDegrees = 0F;
            LoadImages();
        }

        private void BtnAcceptChanges_Click(object sender, RoutedEventArgs e)
        {
            // The edited image is written to the temporary image before the dialog result is set,
            // so a caller that reads it after a true result sees the accepted version.
            AcceptChanges();

            DialogResult = true;

            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The temporary image is not written on this path, so the adjustments shown in the
            // preview are dropped.
            DialogResult = false;

            Close();
        }
    }
}
