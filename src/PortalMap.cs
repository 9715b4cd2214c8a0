/*
 * Turns the large minimap into a portal picker. PortalNetwork calls Show with the server's list,
 * and Show adds one pin per portal. The Minimap patches at the end of the file feed frame updates,
 * pin repaints and clicks back into this class while Active is set. A left click on a pin travels
 * through TeleportTo, which checks teleportability, cooldown and item cost in that order. A right
 * click toggles a favorite, and favorites can also be picked with the number keys in Tick. Clear
 * is the single reset point, and Tick keeps the map small while a teleport is running.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace ValheimPortals
{
    public static class PortalMap
    {
        /// <summary>
        /// True from a successful Show until the next Clear. Every handler below returns early
        /// while it is false, and the TeleportWorld patch does not request a new list while it is
        /// true.
        /// </summary>
        public static bool Active { get; private set; }

        /// <summary>
        /// One added pin together with the portal it stands for. Color is cached so OnUpdatePins
        /// can repaint without reparsing. Current marks the portal the player entered by.
        /// </summary>
        private class Entry
        {
            public PortalInfo Info;
            public Minimap.PinData Pin;
            public Color Color;
            public bool Current;
        }

        private static readonly List<Entry> _entries = new List<Entry>();
        /// <summary>
        /// Favorite portals in panel order. Index i is bound to number key i+1 in Tick.
        /// </summary>
        private static readonly List<PortalInfo> _favorites = new List<PortalInfo>();
        private static float _openedAt;
        /// <summary>
        /// Negative means no teleport is being watched. TeleportTo sets it, and Tick resets it to
        /// -1.
        /// </summary>
        private static float _teleportStartedAt = -1f;
        /// <summary>
        /// Starts far in the past, so the first teleport is not held back for any cooldown shorter
        /// than that gap.
        /// </summary>
        private static float _lastTeleport = -9999f;
        /// <summary>
        /// ScreenToWorldPoint is looked up once through reflection and then cached.
        /// </summary>
        private static MethodInfo _screenToWorld;

        /// <summary>
        /// Entering a portal before this time does not request the picker again. It is set one
        /// second ahead at teleport and pushed forward every frame while the player is teleporting,
        /// so arriving next to a portal does not immediately reopen the list.
        /// </summary>
        public static float BlockTeleportUntil;
        /// <summary>
        /// Makes the warning about an unknown cost item appear only once per session.
        /// </summary>
        private static bool _warnedCost;

        /// <summary>
        /// Needs the minimap and a local player. If switching to the large mode does not actually
        /// open the map, the player is told and Active stays false.
        /// </summary>
        public static void Show(ZDOID current, List<PortalInfo> list)
        {
            Minimap minimap = Minimap.instance;
            Player player = Player.m_localPlayer;
            if (minimap == null || player == null)
                return;

            // Clearing first keeps pins from an earlier list from piling up.
            Clear();
            minimap.SetMapMode(Minimap.MapMode.Large);
            // Resets the private pan offset so the large map opens unshifted.
            Traverse.Create(minimap).Field("m_mapOffset").SetValue(Vector3.zero);
            if (!Minimap.IsOpen())
            {
                player.Message(MessageHud.MessageType.Center, Texts.T("map_disabled"));
                return;
            }

            // Favorite positions are loaded once and matched against each portal by position.
            List<Vector3> favPositions = Favorites.Load();
            foreach (PortalInfo info in list)
            {
                bool isCurrent = info.Id == current;
                bool isFav = ServerSync.AllowFavorites && Favorites.Contains(favPositions, info.Pos);
                // Every portal gets the same base pin type. The sprite is then swapped when
                // IconRegistry has one for the portal's icon, and that lookup also depends on
                // whether the portal is the current one.
                Minimap.PinData pin = minimap.AddPin(info.Pos, Minimap.PinType.Icon3, PinLabel(info, isCurrent, isFav), false, false);
                Sprite sprite = IconRegistry.Get(info.Icon, isCurrent);
                if (sprite != null)
                    pin.m_icon = sprite;
                _entries.Add(new Entry { Info = info, Pin = pin, Color = info.GetColor(), Current = isCurrent });
            }

            if (ServerSync.AllowFavorites)
                RefreshFavorites();

            Active = true;
            _openedAt = Time.time;
            // Remembered so Tick can close the picker once the player walks more than
            // MapCloseDistance away.
            _openedPos = player.transform.position;

            // The server always keeps the entered portal in the list. One entry or none therefore
            // means there is no other destination.
            if (_entries.Count <= 1)
                player.Message(MessageHud.MessageType.Center, Texts.T("map_none"));
            else
                player.Message(MessageHud.MessageType.Center, Texts.T(ServerSync.AllowFavorites ? "map_hint_fav" : "map_hint"));
        }

        /// <summary>
        /// Removes only the pins this class added, then hides the favorites panel and drops Active.
        /// It is safe to call repeatedly.
        /// </summary>
        public static void Clear()
        {
            if (Minimap.instance != null)
            {
                foreach (Entry e in _entries)
                {
                    if (e.Pin != null)
                        Minimap.instance.RemovePin(e.Pin);
                }
            }
            _entries.Clear();
            _favorites.Clear();
            FavoritesPanel.Hide();
            Active = false;
        }

        /// <summary>
        /// Builds a label such as "* Base [&lt;type label&gt;] - &lt;here text&gt;" for a favorite
        /// that is also the current portal. A plain portal gets just "Base [&lt;type label&gt;]".
        /// </summary>
        private static string PinLabel(PortalInfo info, bool current, bool favorite)
        {
            string label = info.Name + " [" + PortalPerms.TypeLabel(info.Type) + "]";
            if (favorite)
                label = "* " + label;
            if (current)
                label += " - " + Texts.T("map_here");
            return label;
        }

        private static Vector3 _openedPos;

        /// <summary>
        /// The 0.25 s grace period after Show keeps a map that is still opening from being read as
        /// dismissed. After that, closing the map by any means clears the picker.
        /// </summary>
        public static void OnMinimapUpdate()
        {
            if (!Active || Time.time - _openedAt <= 0.25f)
                return;
            if (!Minimap.IsOpen())
                Clear();
        }

        public static void CloseMap()
        {
            Clear();
            if (Minimap.instance != null)
                Minimap.instance.SetMapMode(Minimap.MapMode.Small);
        }

        /// <summary>
        /// Runs after every game pin update. It reapplies each portal's color and scales the pins,
        /// 1.35 for the current portal and 1.1 for the others.
        /// </summary>
        public static void OnUpdatePins()
        {
            if (!Active)
                return;
            foreach (Entry e in _entries)
            {
                if (e.Pin == null || e.Pin.m_iconElement == null)
                    continue;
                e.Pin.m_iconElement.color = e.Color;
                if (e.Pin.m_uiElement != null)
                    e.Pin.m_uiElement.localScale = Vector3.one * (e.Current ? 1.35f : 1.1f);
            }
        }

        /// <summary>
        /// Converts the mouse position to a world point, then picks the nearest portal on the XZ
        /// plane within m_removeRadius × zoom × 2. A radius of 1 at zoom 0.5 gives 1 unit. maxDist
        /// shrinks to each hit so the closest one wins, and ties keep the earlier entry.
        /// </summary>
        private static Entry EntryUnderMouse()
        {
            if (!Active || _entries.Count == 0)
                return null;
            Minimap minimap = Minimap.instance;
            if (minimap == null)
                return null;

            if (_screenToWorld == null)
                _screenToWorld = AccessTools.Method(typeof(Minimap), "ScreenToWorldPoint", new[] { typeof(Vector3) });
            // Returns null rather than throwing if the method could not be found.
            if (_screenToWorld == null)
                return null;

            Vector3 point = (Vector3)_screenToWorld.Invoke(minimap, new object[] { Input.mousePosition });
            float largeZoom = Traverse.Create(minimap).Field("m_largeZoom").GetValue<float>();
            float maxDist = minimap.m_removeRadius * largeZoom * 2f;

            Entry best = null;
            foreach (Entry e in _entries)
            {
                float d = Utils.DistanceXZ(point, e.Info.Pos);
                if (d < maxDist)
                {
                    maxDist = d;
                    best = e;
                }
            }
            return best;
        }

        /// <summary>
        /// Returns true when a portal pin was under the mouse, which makes the prefix skip the
        /// game's own left-click handling. A click on the current portal only shows a message.
        /// </summary>
        public static bool HandleClick()
        {
            Entry target = EntryUnderMouse();
            if (target == null)
                return false;

            if (target.Current)
                Player.m_localPlayer?.Message(MessageHud.MessageType.Center, Texts.T("map_same"));
            else
                TravelTo(target.Info);
            return true;
        }

        /// <summary>
        /// With favorites disabled, or with no pin under the mouse, the game's normal right-click
        /// runs.
        /// </summary>
        public static bool HandleRightClick()
        {
            if (!ServerSync.AllowFavorites)
                return false;
            Entry target = EntryUnderMouse();
            if (target == null)
                return false;

            // Toggle returns the new state. Only this pin's label is rebuilt, and then the panel
            // is refreshed.
            bool on = Favorites.Toggle(target.Info.Pos);
            target.Pin.m_name = PinLabel(target.Info, target.Current, on);
            Player.m_localPlayer?.Message(MessageHud.MessageType.Center,
                Texts.T(on ? "fav_added" : "fav_removed", target.Info.Name));
            RefreshFavorites();
            return true;
        }

        /// <summary>
        /// Rebuilds the panel in saved order, matching each saved position to the first entry Near
        /// it. Positions with no portal in the current list are skipped, repeated portals are
        /// dropped, and the list is capped at MaxShown. current stays None unless a favorite is the
        /// entered portal.
        /// </summary>
        private static void RefreshFavorites()
        {
            _favorites.Clear();
            ZDOID current = ZDOID.None;
            foreach (Vector3 pos in Favorites.Load())
            {
                Entry e = _entries.Find(x => Favorites.Near(pos, x.Info.Pos));
                if (e != null && !_favorites.Contains(e.Info) && _favorites.Count < FavoritesPanel.MaxShown)
                {
                    _favorites.Add(e.Info);
                    if (e.Current)
                        current = e.Info.Id;
                }
            }
            FavoritesPanel.Show(_favorites, current);
        }

        /// <summary>
        /// The shared travel entry for clicks and number keys. It refuses the portal the player
        /// stands at, matched by Id among the current entries.
        /// </summary>
        public static void TravelTo(PortalInfo info)
        {
            Player player = Player.m_localPlayer;
            if (player == null || !Active)
                return;

            bool isCurrent = _entries.Exists(e => e.Current && e.Info.Id == info.Id);
            if (isCurrent)
            {
                player.Message(MessageHud.MessageType.Center, Texts.T("map_same"));
                return;
            }

            TeleportTo(player, info);
        }

        /// <summary>
        /// The item cost is checked last, so nothing is taken unless the teleportable and cooldown
        /// checks pass.
        /// </summary>
        private static void TeleportTo(Player player, PortalInfo info)
        {
            if (!player.IsTeleportable(AllowAllItems()))
            {
                player.Message(MessageHud.MessageType.Center, "$msg_noteleport");
                return;
            }

            // With a cooldown of 10 and a last teleport 4 s ago, wait is 6 and the message shows
            // 6. A wait of 0.2 rounds up to 1.
            float wait = ServerSync.Cooldown - (Time.time - _lastTeleport);
            if (ServerSync.Cooldown > 0f && wait > 0f)
            {
                player.Message(MessageHud.MessageType.Center, Texts.T("cooldown", Mathf.CeilToInt(wait)));
                return;
            }

            if (!PayCost(player))
                return;

            _lastTeleport = Time.time;
            Vector3 dir = info.Rot * Vector3.forward;
            // The exit is ExitDistance along the portal's facing, plus one unit up. A portal at
            // the origin facing +Z with ExitDistance 2 gives (0,1,2).
            Vector3 target = info.Pos + dir * ServerSync.ExitDistance + Vector3.up;
            // Active is dropped before the teleport, so the pins and the favorite keys stop
            // working at once.
            Clear();
            /* fecha o mapa na mesma hora, sem esperar a animacao */
            Minimap.instance.SetMapMode(Minimap.MapMode.Small);
            BlockTeleportUntil = Time.time + 1f;
            _teleportStartedAt = Time.time;
            player.TeleportTo(target, info.Rot, true);
        }

        /// <summary>
        /// Items normally barred from teleporting are allowed when the server setting is on or the
        /// world has the TeleportAll global key.
        /// </summary>
        private static bool AllowAllItems()
        {
            return ServerSync.AllowNonTeleportable ||
                   (ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(GlobalKeys.TeleportAll));
        }

        /// <summary>
        /// An empty item name or an amount of zero or less makes travel free. An unknown prefab is
        /// logged once and also leaves travel free. Items are matched by their shared internal
        /// name, so a cost of 5 with 3 in the inventory fails and removes nothing.
        /// </summary>
        private static bool PayCost(Player player)
        {
            string prefabName = ServerSync.CostItem;
            int amount = ServerSync.CostAmount;
            if (string.IsNullOrEmpty(prefabName) || amount <= 0)
                return true;

            GameObject prefab = ObjectDB.instance ? ObjectDB.instance.GetItemPrefab(prefabName) : null;
            ItemDrop drop = prefab ? prefab.GetComponent<ItemDrop>() : null;
            if (drop == null)
            {
                if (!_warnedCost)
                    Plugin.Log.LogWarning("ItemDeCusto '" + prefabName + "' não existe; viagem sem custo.");
                _warnedCost = true;
                return true;
            }

            string internalName = drop.m_itemData.m_shared.m_name;
            Inventory inv = player.GetInventory();
            if (inv.CountItems(internalName) < amount)
            {
                player.Message(MessageHud.MessageType.Center,
                    Texts.T("cost_missing", amount, Localization.instance.Localize(internalName)));
                return false;
            }
            inv.RemoveItem(internalName, amount, -1, true);
            return true;
        }

        /// <summary>
        /// Handles two separate jobs: keys and distance while the picker is open, and watching a
        /// running teleport. The second job runs even when Active is false.
        /// </summary>
        public static void Tick()
        {
            Player player = Player.m_localPlayer;
            if (player == null)
                return;

            if (Active && Time.time - _openedAt > 0.3f)
            {
                for (int i = 0; i < _favorites.Count; i++)
                {
                    // Number-row or keypad key i+1 travels to favorite i, so Alpha3 picks the
                    // third favorite.
                    if (Input.GetKeyDown((KeyCode)((int)KeyCode.Alpha1 + i)) ||
                        Input.GetKeyDown((KeyCode)((int)KeyCode.Keypad1 + i)))
                    {
                        PortalConfigUI.PlayClick();
                        TravelTo(_favorites[i]);
                        return;
                    }
                }

                // Space or Escape closes the picker, and so does walking beyond MapCloseDistance
                // in XZ from where it opened.
                bool escClose = Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Escape);
                bool moved = Utils.DistanceXZ(player.transform.position, _openedPos) > Plugin.MapCloseDistance.Value;
                if (escClose || moved)
                    CloseMap();
            }

            if (_teleportStartedAt < 0f)
                return;

            // While the game reports a teleport in progress, the block keeps moving forward and
            // the map is kept small. Once the teleport has ended and more than a second has passed
            // since it started, the watch stops.
            if (player.IsTeleporting())
            {
                BlockTeleportUntil = Time.time + 1f;
                if (Minimap.IsOpen())
                    Minimap.instance.SetMapMode(Minimap.MapMode.Small);
            }
            else if (Time.time - _teleportStartedAt > 1f)
            {
                // The !Active check keeps this from shrinking a picker that was reopened after
                // arrival.
                if (Minimap.IsOpen() && !Active)
                    Minimap.instance.SetMapMode(Minimap.MapMode.Small);
                _teleportStartedAt = -1f;
            }
        }
    }

    [HarmonyPatch(typeof(Minimap), "Update")]
    internal static class Minimap_Update_Patch
    {
        private static void Postfix()
        {
            PortalMap.OnMinimapUpdate();
        }
    }

    [HarmonyPatch(typeof(Minimap), "UpdatePins")]
    internal static class Minimap_UpdatePins_Patch
    {
        private static void Postfix()
        {
            PortalMap.OnUpdatePins();
        }
    }

    [HarmonyPatch(typeof(Minimap), "OnMapLeftClick")]
    internal static class Minimap_OnMapLeftClick_Patch
    {
        /// <summary>
        /// A Harmony prefix that returns false skips the original method. The game's click
        /// therefore runs only when HandleClick found no portal.
        /// </summary>
        private static bool Prefix()
        {
            return !PortalMap.HandleClick();
        }
    }

    [HarmonyPatch(typeof(Minimap), "OnMapRightClick")]
    internal static class Minimap_OnMapRightClick_Patch
    {
        /// <summary>
        /// Same pattern as the left click, using the favorite toggle.
        /// </summary>
        private static bool Prefix()
        {
            return !PortalMap.HandleRightClick();
        }
    }
}
