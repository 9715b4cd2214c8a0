/*
 * Resets the static lookup caches of GuildBridge and GroupBridge through reflection, so the next
 * call either scans for the mods again or reports that none are present.
 */
using System.Reflection;

namespace ValheimPortals.Tests
{
    // The bridges look the other mods up once; these make them look again, or find none.
    public static class Bridges
    {
        public static void Rescan() => Reset(false);

        public static void Uninstall() => Reset(true);

        private static void Reset(bool none)
        {
            foreach (System.Type bridge in new[] { typeof(GuildBridge), typeof(GroupBridge) })
                foreach (FieldInfo f in bridge.GetFields(BindingFlags.Static | BindingFlags.NonPublic))
                {
                    // Setting _init to true with the member handles nulled marks the lookup as
                    // done and empty; setting it to false lets the next call scan again. _cachedAt
                    // is overwritten with -10, so a time stored by an earlier scan no longer
                    // applies.
                    if (f.Name == "_init")
                        f.SetValue(null, none);
                    else if (typeof(MemberInfo).IsAssignableFrom(f.FieldType))
                        f.SetValue(null, null);
                    else if (f.Name == "_cachedAt")
                        f.SetValue(null, -10f);
                }
        }
    }
}
