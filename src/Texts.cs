/*
 * Gives the English wording for each message key from one table that is fixed at start-up.
 */
using System.Collections.Generic;

namespace ValheimPortals
{
    // Player-facing texts by key; {0}, {1}... take the arguments in order.
    public static class Texts
    {
        /// <summary>
        /// Keys are compared case-sensitively, so "Cooldown" would not find "cooldown".
        /// </summary>
        private static readonly Dictionary<string, string> _texts = new Dictionary<string, string>
        {
            { "unknown", "unknown" },
            { "type_personal", "Personal" },
            { "type_public", "Public" },
            { "type_guild", "Guild" },
            { "type_group", "Group" },
            { "type_alliance", "Alliance" },
            { "type_guild_none", "Guild (no guild)" },
            { "type_alliance_none", "Alliance (no guild)" },
            { "type_group_none", "Group (no group mod)" },
            { "desc_personal", "Only you can travel here." },
            { "desc_public", "Everyone can travel here." },
            { "desc_guild", "Members of your guild can travel here." },
            { "desc_alliance", "Your guild and its allied guilds can travel here." },
            { "desc_group", "Members of your group can travel here." },
            { "map_here", "here" },
            { "map_none", "No other portal is open to you." },
            { "map_hint", "Click a portal to travel there." },
            { "map_hint_fav", "Click a portal to travel there; right-click to mark it as a favourite." },
            { "map_same", "You are already at this portal." },
            { "map_disabled", "The map is disabled on this server." },
            { "no_server", "The server did not answer." },
            { "version_mismatch", "Portal network version mismatch: yours is {0}, the server's is {1}." },
            { "cooldown", "The portals need {0} s more to recover." },
            { "cost_missing", "Travel costs {0} {1}." },
            { "fav_title", "Favourites" },
            { "fav_empty", "Right-click a portal on the map to add it here." },
            { "fav_added", "{0} added to favourites." },
            { "fav_removed", "{0} removed from favourites." },
            { "protect_terrain", "The ground near this portal is protected." },
            { "ui_title", "Portal" },
            { "ui_name", "Name" },
            { "ui_type", "Who can use it" },
            { "ui_color", "Colour" },
            { "ui_icon", "Icon" },
            { "ui_preview", "Preview" },
            { "ui_ok", "OK" },
            { "ui_cancel", "Cancel" },
            { "ui_need_guild", "You need a guild for this type." }
        };

        /// <summary>
        /// An unknown key returns the key itself, so a mistyped key appears on screen as raw text
        /// instead of throwing. With no arguments the text is returned untouched and any "{0}"
        /// stays literal. With arguments, string.Format fills the placeholders in the current
        /// culture: T("cooldown", 3.5f) gives "The portals need 3.5 s more to recover.", or "3,5"
        /// under a comma-decimal culture. Fewer arguments than the placeholders need throws
        /// FormatException.
        /// </summary>
        public static string T(string key, params object[] args)
        {
            if (!_texts.TryGetValue(key, out string text))
                return key;
            return args.Length == 0 ? text : string.Format(text, args);
        }
    }
}
