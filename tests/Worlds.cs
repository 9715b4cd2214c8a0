using System.IO;
using System.Linq;
using ValheimPortals.Example;

namespace ValheimPortals.Tests
{
    // A new stand-in world a test, started from the plug-in's config file as the game would.
    public static class Worlds
    {
        public static World Start(string config = "")
        {
            string dir = Path.Combine(Path.GetTempPath(), "vp-tests-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "valheimportals.cfg"), config);
            return new World(dir);
        }

        public static string Last(this World w) => w.TakeMessages().LastOrDefault();
    }
}
