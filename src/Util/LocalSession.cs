using FenleBex.Dto;
using Newtonsoft.Json;
using System.IO;
using System.Windows.Media.Imaging;

namespace FenleBex.Util
{
    /// <summary>
    /// The state of the running session: the signed-in user, the current project, the image
    /// being edited, and the remembered login kept on disk between runs.
    /// </summary>
    public static class LocalSession
    {
        private const string LOGIN_FILE_NAME = "login.json";

        private static LoggedUser currentUser;
        private static ProjectDetail currentProject;
        private static ApiImageInfoPayload currentImageDetail;
        private static bool isLocalAuthentication;

        /// <summary>
        /// The bitmaps sit apart from the other fields, so LocalSession loads where WPF does not.
        /// </summary>
        private static class Images
        {
            public static BitmapSource Real;
            public static BitmapSource Crop;
        }

        public static void AddCurrentUser(LoggedUser user)
        {
            currentUser = user;
        }

        public static LoggedUser GetCurrentUser()
        {
            return currentUser;
        }

        public static ProjectDetail GetCurrentProject()
        {
            return currentProject;
        }

        public static void SetCurrentProject(ProjectDetail project)
        {
            currentProject = project;
        }

        public static ApiImageInfoPayload GetCurrentImageDetail()
        {
            return currentImageDetail;
        }

        public static void SetCurrentImageDetail(ApiImageInfoPayload imageDetail)
        {
            currentImageDetail = imageDetail;
        }

        public static BitmapSource GetImage(SIZE_IMAGE size)
        {
            return size == SIZE_IMAGE.REAL ? Images.Real : Images.Crop;
        }

        public static void SetImage(SIZE_IMAGE size, BitmapSource image)
        {
            if (size == SIZE_IMAGE.REAL)
            {
                Images.Real = image;
            }
            else
            {
                Images.Crop = image;
            }
        }

        public static void SetIsLocalAuthentication(bool isLocal)
        {
            isLocalAuthentication = isLocal;
        }

        public static bool GetIsLocalAuthenticate()
        {
            return isLocalAuthentication;
        }

        /// <summary>
        /// Forgets the user, project, image and sign-in mode. The remembered login stays on disk.
        /// </summary>
        public static void InvalidateSession()
        {
            currentUser = null;
            currentProject = null;
            currentImageDetail = null;
            isLocalAuthentication = false;
            Images.Real = null;
            Images.Crop = null;
        }

        /// <summary>
        /// Writes the e-mail and the encrypted password to the data folder; the session user
        /// itself keeps its plain password.
        /// </summary>
        public static void PersistLoginResponse(LoggedUser loginResponse)
        {
            var persisted = new LoggedUser
            {
                Email = loginResponse.Email,
                Password = SecurityEncodeDecode.Encrypt(loginResponse.Password)
            };
            File.WriteAllText(GetLoginFilePath(), JsonConvert.SerializeObject(persisted));
        }

        /// <summary>
        /// The remembered login with its password still encrypted, or null when there is none.
        /// </summary>
        public static LoggedUser RetrieveLoginResponsePersisted()
        {
            string path = GetLoginFilePath();
            return File.Exists(path) ? JsonConvert.DeserializeObject<LoggedUser>(File.ReadAllText(path)) : null;
        }

        public static void RemoveLoginResponsePersisted()
        {
            File.Delete(GetLoginFilePath());
        }

        private static string GetLoginFilePath()
        {
            return Path.Combine(Utilities.GetDataDirectory(), LOGIN_FILE_NAME);
        }
    }
}
