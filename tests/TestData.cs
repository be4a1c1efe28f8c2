using FenleBex.Properties;
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

namespace FenleBex.Tests
{
    /// <summary>
    /// Points the program's data folder (local store, photos, remembered login) at a new empty
    /// folder for one test. The folders stay until the next run, since EF keeps the first
    /// database path it initialised for the whole process.
    /// </summary>
    public class TestData : IDisposable
    {
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "fenlebex-tests");

        public string Folder { get; } = Path.Combine(Root, Guid.NewGuid().ToString("N"));

        static TestData()
        {
            if (Directory.Exists(Root))
            {
                Directory.Delete(Root, true);
            }
        }

        public TestData()
        {
            Directory.CreateDirectory(Folder);
            Settings.Default["DataFolder"] = Folder;
        }

        public virtual void Dispose()
        {
            Settings.Default["DataFolder"] = "";
        }
    }

    /// <summary>
    /// A test of the local store: skipped where the SQLite interop cannot load (it is served for
    /// x86_64 Linux only).
    /// </summary>
    public sealed class LocalStoreFactAttribute : FactAttribute
    {
        public LocalStoreFactAttribute()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && RuntimeInformation.ProcessArchitecture != Architecture.X64)
            {
                Skip = "No SQLite interop is served for " + RuntimeInformation.ProcessArchitecture + " Linux";
            }
        }
    }
}
