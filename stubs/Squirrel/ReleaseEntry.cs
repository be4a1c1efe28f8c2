// Stand-in for the Squirrel (Squirrel.Windows) package: a release is only its version.
using System;

namespace Squirrel
{
    public class ReleaseEntry
    {
        public ReleaseEntry(Version version)
        {
            Version = version;
        }

        public Version Version { get; }
    }
}
