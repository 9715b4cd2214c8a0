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
            var world = new World(dir);
            Bridges.Rescan();
            ValheimNPCs.Client.GuestOnly = false;
            return world;
        }

        public static string Last(this World w) => w.TakeMessages().LastOrDefault();

        // Becomes that player and lets the guild mods' once-a-second read catch up.
        public static Player Play(this World w, string name)
        {
            Player p = w.Become(name);
            w.Settle();
            return p;
        }

        public static void SetType(this World w, string portal, PortalType type) => w.ZdoOf(portal).Set(PortalInfo.KType, (int)type);

        public static string[] Labels(this World w) => w.Pins.Select(p => p.m_name).OrderBy(n => n).ToArray();
    }
}
