// Stand-in for the Squirrel (Squirrel.Windows) package: the release that UpdateApp answers with;
// the program reads none of its members.
namespace Squirrel
{
    public class ReleaseEntry
    {
    }
}
