/*
 * Holds a snapshot of one portal's data taken from its ZDO, carries that snapshot over the
 * network, and cleans up names and colors. FromZDO builds the snapshot where the world data lives.
 * Write and Read move it through a ZPackage one field at a time. The Harmony postfix on
 * Piece.SetCreator stamps the placing player's name and guild data onto a new portal's ZDO, under
 * the same keys that FromZDO later reads back.
 */
using HarmonyLib;
using UnityEngine;

namespace ValheimPortals
{
    /// <summary>
    /// A plain data carrier. Fields are public, and Read fills them exactly as they arrived in the
    /// package.
    /// </summary>
    public class PortalInfo
    {
        public ZDOID Id;
        public Vector3 Pos;
        public Quaternion Rot;
        public string Name;
        public PortalType Type;
        public string Color;
        public string Icon;
        public long Creator;
        public string CreatorName;
        public string CreatorRef;
        public string Guild;
        public string GuildName;

        /// <summary>
        /// ZDO keys for the extra portal data. The SetCreator postfix writes the creator name,
        /// guild, guild name and ref keys, and FromZDO reads all of them.
        /// </summary>
        public const string KName = "vp_name";
        public const string KType = "vp_type";
        public const string KColor = "vp_color";
        public const string KIcon = "vp_icon";
        public const string KCreatorName = "vp_cname";
        public const string KGuild = "vp_guild";
        public const string KGuildName = "vp_gname";
        public const string KCreatorRef = "vp_cref";

        /// <summary>
        /// Fallbacks that FromZDO uses when the ZDO has no color or icon. SanitizeColor also
        /// returns DefaultColor for text it cannot parse.
        /// </summary>
        public const string DefaultColor = "#FFFFFF";
        public const string DefaultIcon = "pin:Icon4";
        /// <summary>
        /// Length cap enforced by SanitizeName, which is applied to portal, creator and guild
        /// names.
        /// </summary>
        public const int MaxNameLength = 32;

        public static PortalInfo FromZDO(ZDO zdo)
        {
            PortalInfo info = new PortalInfo
            {
                Id = zdo.m_uid,
                Pos = zdo.GetPosition(),
                Rot = zdo.GetRotation(),
                Creator = zdo.GetLong(ZDOVars.s_creator),
                Color = zdo.GetString(KColor, DefaultColor),
                Icon = zdo.GetString(KIcon, DefaultIcon),
                CreatorName = zdo.GetString(KCreatorName),
                CreatorRef = zdo.GetString(KCreatorRef),
                Guild = zdo.GetString(KGuild),
                GuildName = zdo.GetString(KGuildName)
            };
            // A missing type key reads as -1, and that case falls back to ServerSync.LegacyType.
            // Any non-negative int is cast as is, so a number outside the enum lands in the
            // default branches of TypeLabel and CanUse.
            int type = zdo.GetInt(KType, -1);
            info.Type = (PortalType)(type < 0 ? (int)ServerSync.LegacyType : type);
            // The dedicated name key wins. If it is empty, the vanilla portal tag is used instead:
            // a portal tagged "home" with no vp_name shows "home".
            string name = zdo.GetString(KName);
            if (string.IsNullOrEmpty(name))
                name = zdo.GetString(ZDOVars.s_tag);
            name = SanitizeName(name);
            // A name that is empty after sanitizing, such as "<>" or "   ", becomes "Portal".
            info.Name = name.Length > 0 ? name : "Portal";
            // The creator name goes through the same cleanup and falls back to the localized
            // "unknown" text. GuildName may stay empty.
            info.CreatorName = SanitizeName(info.CreatorName);
            if (info.CreatorName.Length == 0)
                info.CreatorName = Texts.T("unknown");
            info.GuildName = SanitizeName(info.GuildName);
            return info;
        }

        /// <summary>
        /// The field order here must match Read exactly, because the package carries no field tags.
        /// A new field has to go in at the same position in both methods.
        /// </summary>
        public void Write(ZPackage pkg)
        {
            pkg.Write(Id);
            pkg.Write(Pos);
            pkg.Write(Rot);
            pkg.Write(Name);
            pkg.Write((int)Type);
            pkg.Write(Color);
            pkg.Write(Icon);
            pkg.Write(Creator);
            pkg.Write(CreatorName);
            pkg.Write(CreatorRef);
            pkg.Write(Guild);
            pkg.Write(GuildName);
        }

        /// <summary>
        /// Reads fields back in Write's order. Values are taken as sent, with no sanitizing.
        /// </summary>
        public static PortalInfo Read(ZPackage pkg)
        {
            return new PortalInfo
            {
                Id = pkg.ReadZDOID(),
                Pos = pkg.ReadVector3(),
                Rot = pkg.ReadQuaternion(),
                Name = pkg.ReadString(),
                Type = (PortalType)pkg.ReadInt(),
                Color = pkg.ReadString(),
                Icon = pkg.ReadString(),
                Creator = pkg.ReadLong(),
                CreatorName = pkg.ReadString(),
                CreatorRef = pkg.ReadString(),
                Guild = pkg.ReadString(),
                GuildName = pkg.ReadString()
            };
        }

        public Color GetColor()
        {
            return ParseColor(Color);
        }

        /// <summary>
        /// Accepts anything ColorUtility can parse, such as "#FF0000" or "red". Unparsable text
        /// gives white.
        /// </summary>
        public static Color ParseColor(string hex)
        {
            return ColorUtility.TryParseHtmlString(hex, out Color c) ? c : UnityEngine.Color.white;
        }

        /// <summary>
        /// Normalizes to "#RRGGBB" and drops alpha. "red" gives "#FF0000", and "#FF000080" also
        /// gives "#FF0000". Unparsable text gives DefaultColor.
        /// </summary>
        public static string SanitizeColor(string hex)
        {
            return ColorUtility.TryParseHtmlString(hex, out Color c) ? "#" + ColorUtility.ToHtmlStringRGB(c) : DefaultColor;
        }

        public static string SanitizeName(string name)
        {
            if (name == null)
                return "";
            // Angle brackets are removed so a name cannot carry Unity rich-text tags into pin
            // labels. The result is trimmed and then cut to MaxNameLength, so a 40-character name
            // keeps its first 32.
            name = name.Replace("<", "").Replace(">", "").Trim();
            if (name.Length > MaxNameLength)
                name = name.Substring(0, MaxNameLength);
            return name;
        }
    }

    [HarmonyPatch(typeof(Piece), "SetCreator")]
    internal static class Piece_SetCreator_Patch
    {
        /// <summary>
        /// Runs after the game records the creator. It acts only on pieces that have a
        /// TeleportWorld and a valid network view. All the stored values come from the local
        /// player, so they describe whoever runs this on their own client.
        /// </summary>
        private static void Postfix(Piece __instance)
        {
            ZNetView nview = __instance.GetComponent<ZNetView>();
            if (__instance.GetComponent<TeleportWorld>() == null || nview == null || !nview.IsValid() || Player.m_localPlayer == null)
                return;
            ZDO zdo = nview.GetZDO();
            zdo.Set(PortalInfo.KCreatorName, Player.m_localPlayer.GetPlayerName());
            zdo.Set(PortalInfo.KGuild, GuildBridge.MyGuild());
            zdo.Set(PortalInfo.KGuildName, GuildBridge.MyGuildName());
            zdo.Set(PortalInfo.KCreatorRef, GuildBridge.MyGuildsRef());
        }
    }
}
