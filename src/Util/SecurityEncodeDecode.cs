using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Media.Imaging;

namespace FenleBex.Util
{
    /// <summary>
    /// Encrypts the passwords kept on this machine, and files the cards' photos in the local
    /// photo folder.
    /// </summary>
    public class SecurityEncodeDecode
    {
        private const string PHOTO_FOLDER = "Photos";

        /// <summary>
        /// A fixed key and IV: the same text always gives the same cipher, which the local store
        /// compares.
        /// </summary>
        private static readonly byte[] Key;
        private static readonly byte[] IV;

        static SecurityEncodeDecode()
        {
            using (var derive = new Rfc2898DeriveBytes("FenleBex.LocalStore", Encoding.UTF8.GetBytes("FenleBex.Salt"), 1000))
            {
                Key = derive.GetBytes(32);
                IV = derive.GetBytes(16);
            }
        }

        public static string Encrypt(string plainText)
        {
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(Key, IV))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(plainText);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        public static string Decrypt(string cipherText)
        {
            using (var aes = Aes.Create())
            using (var decryptor = aes.CreateDecryptor(Key, IV))
            {
                byte[] bytes = Convert.FromBase64String(cipherText);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        /// <summary>
        /// Reads a photo back as base64: a file name in the local photo folder when
        /// fromPhotoFolder is true, else a full path.
        /// </summary>
        public string GetBase64Photo(string fileName, bool fromPhotoFolder)
        {
            string path = fromPhotoFolder ? Path.Combine(GetPhotoDirectory(), fileName) : fileName;
            return Convert.ToBase64String(File.ReadAllBytes(path));
        }

        /// <summary>
        /// Writes the image as JPEG into the local photo folder as "id.jpg"; the ref arguments
        /// give back its size, name and format.
        /// </summary>
        public bool SavePhoto(BitmapSource image, string id, IMAGE_FORMAT format, ref long fileSize, ref string fileName, ref string fileFormat)
        {
            byte[] bytes = EncodePhoto(image, id, format, ref fileSize, ref fileName, ref fileFormat);
            File.WriteAllBytes(Path.Combine(GetPhotoDirectory(), fileName), bytes);
            return true;
        }

        /// <summary>
        /// The same JPEG as SavePhoto, given back as base64 for upload instead of written.
        /// </summary>
        public bool SaveRemotePhoto(BitmapSource image, string id, IMAGE_FORMAT format, ref long fileSize, ref string fileName, ref string fileFormat, ref string fileBase64)
        {
            byte[] bytes = EncodePhoto(image, id, format, ref fileSize, ref fileName, ref fileFormat);
            fileBase64 = Convert.ToBase64String(bytes);
            return true;
        }

        /// <summary>
        /// The image as JPEG bytes, with the size, file name ("id.jpg") and format to record.
        /// </summary>
        private static byte[] EncodePhoto(BitmapSource image, string id, IMAGE_FORMAT format, ref long fileSize, ref string fileName, ref string fileFormat)
        {
            byte[] bytes = Utilities.BitmapSourceToByte(image);
            fileName = id + ".jpg";
            fileFormat = format.ToString();
            fileSize = bytes.Length;
            return bytes;
        }

        public static string GetPhotoDirectory()
        {
            return Directory.CreateDirectory(Path.Combine(Utilities.GetDataDirectory(), PHOTO_FOLDER)).FullName;
        }
    }
}
