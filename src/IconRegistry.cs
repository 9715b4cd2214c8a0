using System.Collections.Generic;
using UnityEngine;

namespace ValheimPortals
{
    // Portal icons are the map's own pin icons, keyed "pin:" + the pin type's name.
    public static class IconRegistry
    {
        private const string Prefix = "pin:";

        public static List<string> Keys()
        {
            List<string> keys = new List<string>();
            if (Minimap.instance != null)
                foreach (Minimap.SpriteData icon in Minimap.instance.m_icons)
                    keys.Add(Prefix + icon.m_name);
            return keys;
        }

        // An unknown key gives the default icon when a sprite is always wanted, else null.
        public static Sprite Get(string key, bool orDefault)
        {
            Sprite sprite = Find(key);
            return sprite == null && orDefault ? Find(PortalInfo.DefaultIcon) : sprite;
        }

        private static Sprite Find(string key)
        {
            if (Minimap.instance == null || key == null || !key.StartsWith(Prefix))
                return null;
            string name = key.Substring(Prefix.Length);
            Minimap.SpriteData icon = Minimap.instance.m_icons.Find(i => i.m_name.ToString() == name);
            return icon != null ? icon.m_icon : null;
        }
    }
}
