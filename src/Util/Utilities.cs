using FenleBex.Dto;
using FenleBex.Properties;
using log4net;
using Newtonsoft.Json;
using Squirrel;
using System;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FenleBex.Util
{
    public static class Utilities
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Looks for a newer release in the background, so the login window never waits; a
        /// failure is only logged.
        /// </summary>
        public static void CheckUpdates()
        {
            Task.Run(async () =>
            {
                try
                {
                    using (var manager = new UpdateManager(Path.Combine(GetDataDirectory(), Settings.Default.UpdateFolder)))
                    {
                        await manager.UpdateApp().ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    log.Error(ex.Message);
                }
            });
        }

        /// <summary>
        /// The program's version and the host of the API it talks to, e.g. "Versión 1.0.0.0
        /// (api.service.example)".
        /// </summary>
        public static string GetEnvironmentAndVersion()
        {
            return "Versión " + Assembly.GetExecutingAssembly().GetName().Version + " (" + new Uri(Settings.Default.ApiUrl).Host + ")";
        }

        public static async Task<bool> IsUserOrAdminRole(List<string> roles)
        {
            return await Task.FromResult(roles != null && (roles.Contains(AllRoles.ROLE_USER.ToString()) || roles.Contains(AllRoles.ROLE_ADMIN.ToString()))).ConfigureAwait(true);
        }

        /// <summary>
        /// One line per invalid property: entity, property and EF's message.
        /// </summary>
        public static string PrintDbEntityValidation(DbEntityValidationException dbEx)
        {
            var sb = new StringBuilder();
            foreach (var entityErrors in dbEx.EntityValidationErrors)
            {
                foreach (var error in entityErrors.ValidationErrors)
                {
                    sb.AppendLine(entityErrors.Entry.Entity.GetType().Name + "." + error.PropertyName + ": " + error.ErrorMessage);
                }
            }
            return sb.ToString();
        }

        public static SelfCaptureList DeserializeSelfCaptureList(string content)
        {
            return JsonConvert.DeserializeObject<SelfCaptureList>(content);
        }

        public static SelfCaptureStatusList DeserializeSelfCaptureStatusList(string content)
        {
            return JsonConvert.DeserializeObject<SelfCaptureStatusList>(content);
        }

        public static string SerializeList(List<DataItem> list)
        {
            return JsonConvert.SerializeObject(list);
        }

        public static List<DataItem> DeserializeDataItemList(string data)
        {
            return JsonConvert.DeserializeObject<List<DataItem>>(data);
        }

        /// <summary>
        /// MD5 of the filled fields, ordered by label id, as "labelId=text" lines. Blank fields
        /// count as absent, so a field never typed and one left empty give the same sum.
        /// </summary>
        public static string DataListCheckSum(List<DataItem> list)
        {
            var lines = list.Where(item => !string.IsNullOrEmpty(item.Text))
                            .OrderBy(item => item.LabelId, StringComparer.Ordinal)
                            .Select(item => item.LabelId + "=" + item.Text);
            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(string.Join("\n", lines)));
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }

        public static bool DataListFieldsAreBlank(List<DataItem> list)
        {
            return list.All(item => string.IsNullOrWhiteSpace(item.Text));
        }

        public static string GenerateGUID()
        {
            return Guid.NewGuid().ToString();
        }

        public static int GCD(int a, int b)
        {
            return b == 0 ? a : GCD(b, a % b);
        }

        public static byte[] Base64ToArray(string base64)
        {
            return Convert.FromBase64String(base64);
        }

        /// <summary>
        /// Decodes image bytes; a width or height above 0 decodes to that size.
        /// </summary>
        public static BitmapSource CreateImage(byte[] bytes, int width = 0, int height = 0)
        {
            var image = new BitmapImage();
            using (var stream = new MemoryStream(bytes))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.DecodePixelWidth = width;
                image.DecodePixelHeight = height;
                image.StreamSource = stream;
                image.EndInit();
            }
            image.Freeze();
            return image;
        }

        /// <summary>
        /// The room the panel leaves for an image, less the gap that keeps scroll bars away. A
        /// panel not laid out yet (a dialog still being built) is estimated from its window: half
        /// its width and RESIZE_PERCENTAGE of its height.
        /// </summary>
        public static void EstimateGuiPanelSize(ScrollViewer scrollViewer, ref double width, ref double height)
        {
            width = scrollViewer.ActualWidth;
            height = scrollViewer.ActualHeight;
            if (width == 0 || height == 0)
            {
                Window window = Window.GetWindow(scrollViewer) ?? Application.Current.MainWindow;
                width = (double.IsNaN(window.Width) ? window.ActualWidth : window.Width) / 2;
                height = (double.IsNaN(window.Height) ? window.ActualHeight : window.Height) * Constants.RESIZE_PERCENTAGE;
            }
            width = Math.Max(1, width - Constants.GAP_VIEWPORT_IMAGE);
            height = Math.Max(1, height - Constants.GAP_VIEWPORT_IMAGE);
        }

        /// <summary>
        /// Scales the bitmap to fit width x height, keeping its aspect ratio.
        /// </summary>
        public static BitmapSource ResizeBitmap(BitmapSource source, double width, double height)
        {
            double scale = Math.Min(width / source.PixelWidth, height / source.PixelHeight);
            var resized = new TransformedBitmap(source, new ScaleTransform(scale, scale));
            resized.Freeze();
            return resized;
        }

        public static byte[] BitmapSourceToByte(BitmapSource source)
        {
            var encoder = new JpegBitmapEncoder { QualityLevel = Constants.DEFAULT_IMAGE_OUTPUT_QUALITY };
            encoder.Frames.Add(BitmapFrame.Create(source));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The program's data folder: the DataFolder setting, or FenleBex in the user's local
        /// application data. Created when missing.
        /// </summary>
        public static string GetDataDirectory()
        {
            string folder = Settings.Default.DataFolder;
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FenleBex");
            }
            return Directory.CreateDirectory(folder).FullName;
        }

        public static string GetTempImageDirectory()
        {
            return Directory.CreateDirectory(Path.Combine(GetDataDirectory(), "Temp")).FullName;
        }
    }
}
