// Stand-in for the Squirrel (Squirrel.Windows) package: UpdateManager only checks that the
// release folder exists. It never downloads or installs anything: UpdateApp always returns
// null (no newer release).
using System;
using System.IO;
using System.Threading.Tasks;

namespace Squirrel
{
    public class UpdateManager : IDisposable
    {
        private readonly string urlOrPath;

        public UpdateManager(string urlOrPath)
        {
            this.urlOrPath = urlOrPath;
        }

        public Task<ReleaseEntry> UpdateApp()
        {
            if (string.IsNullOrEmpty(urlOrPath) || !Directory.Exists(urlOrPath))
            {
                throw new DirectoryNotFoundException("No se encontró la carpeta de actualizaciones: " + urlOrPath);
            }
            return Task.FromResult<ReleaseEntry>(null);
        }

        public void Dispose()
        {
        }
    }
}
