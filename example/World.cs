// The host's world: what the mod loader and the game do around the plug-in, on the stand-ins.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ValheimPortals.Example
{
    /// <summary>
    /// Builds a server around the plug-in and acts as the current local player. Every action is
    /// followed by frames run through Frame.Step, so its effects take place before the caller reads
    /// the results.
    /// </summary>
    public class World
    {
        /// <summary>
        /// Seconds of game time per frame. Wait(1.2f) therefore runs about 24 frames.
        /// </summary>
        public const float FrameTime = 0.05f;

        /// <summary>
        /// Filled by Become and kept for the life of the world. An unknown name here throws
        /// KeyNotFoundException.
        /// </summary>
        public readonly Dictionary<string, Player> Players = new Dictionary<string, Player>();
        /// <summary>
        /// Keyed by the id given to Build. Building again with the same id replaces the entry but
        /// leaves the older portal in the scene.
        /// </summary>
        public readonly Dictionary<string, TeleportWorld> Portals = new Dictionary<string, TeleportWorld>();
        public readonly GameObject PortalPrefab;
        /// <summary>
        /// Static and never reset, so player ids keep growing across worlds built in one process.
        /// </summary>
        private static long _nextPlayerId = 1;

        public Player Me => Player.m_localPlayer;

        // Starts a server with the plug-in loaded: configDir holds valheimportals.cfg when there is
        // one. Any world before this one goes first.
        public World(string configDir)
        {
            // FindObjectsOfTypeAll also returns inactive objects, so inactive prefabs from the
            // earlier world are destroyed as well.
            foreach (Transform t in Resources.FindObjectsOfTypeAll(typeof(Transform)).Cast<Transform>())
                UnityEngine.Object.DestroyImmediate(t.gameObject);
            // The previous world's plug-in is unloaded with its patches.
            new HarmonyLib.Harmony("valheimportals").UnpatchAll("valheimportals");
            // These statics outlive the destroyed objects and would carry stale players, map state
            // and messages into the new world.
            Player.m_localPlayer = null;
            PortalMap.Clear();
            MessageHud.Shown.Clear();
            // The mod loader loads every installed mod's assembly before the game starts.
            Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "OtherMods.dll"));
            // Must be set before Plugin is added, because the BaseUnityPlugin constructor builds
            // the config path from it.
            Paths.ConfigPath = configDir;
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();

            // Set before ZNet exists, so IsServer is already true when anything first asks.
            ZNet.SetServer(true);
            new GameObject("_NetworkManager").AddComponent<ZNet>();
            ZoneSystem.instance = new ZoneSystem();
            new GameObject("_Minimap").AddComponent<Minimap>();

            // Prefab builds the portal inactive, so no Awake runs on the prefab itself; only the
            // instances made from it wake.
            PortalPrefab = Prefab("portal_wood", typeof(ZNetView), typeof(Piece), typeof(TeleportWorld));
            var odb = new GameObject("_ObjectDB").AddComponent<ObjectDB>();
            odb.m_items.Add(Item("Coins", "$item_coins", true));
            odb.m_items.Add(Item("CopperOre", "$item_copperore", false));
            Localization.instance.AddWord("item_coins", "Coins");
            Localization.instance.AddWord("item_copperore", "Copper ore");
            Localization.instance.AddWord("msg_noteleport", "You can't teleport carrying that.");
            Localization.instance.AddWord("piece_noaccess", "You have no access.");

            var sceneGo = new GameObject("_ZNetScene");
            // Kept inactive until its prefab list holds the portal and the items, so it becomes
            // ZNetScene.instance only once the list is complete.
            sceneGo.SetActive(false);
            ZNetScene scene = sceneGo.AddComponent<ZNetScene>();
            scene.m_prefabs.Add(PortalPrefab);
            scene.m_prefabs.AddRange(odb.m_items);
            sceneGo.SetActive(true);
            // Loading the world takes a while: any earlier cooldown or request has run out.
            Frame.Step(60f);
        }

        /// <summary>
        /// The object stays inactive while the components are added, so none of their Awake methods
        /// runs on it.
        /// </summary>
        private static GameObject Prefab(string name, params Type[] components)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            foreach (Type t in components)
                go.AddComponent(t);
            return go;
        }

        /// <summary>
        /// Coins are built as teleportable and copper ore as not teleportable.
        /// </summary>
        private static GameObject Item(string prefab, string sharedName, bool teleportable)
        {
            GameObject go = Prefab(prefab, typeof(ItemDrop));
            ItemDrop.ItemData.SharedData shared = go.GetComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_name = sharedName;
            shared.m_teleportable = teleportable;
            return go;
        }

        // Becomes that player, made on first use: another client, so this one's map and editor close.
        public Player Become(string name)
        {
            PortalMap.CloseMap();
            PortalConfigUI.Close();
            if (!Players.TryGetValue(name, out Player p))
            {
                p = new GameObject("Player_" + name).AddComponent<Player>();
                p.m_playerID = _nextPlayerId++;
                p.m_playerName = name;
                Players[name] = p;
            }
            // Switching player only changes m_localPlayer; this same process remains the server.
            Player.m_localPlayer = p;
            return p;
        }

        public void SetAdmin(bool admin) => ZNet.instance.SetLocalAdmin(admin);

        public TeleportWorld Build(string id, float x, float z, float deg = 0f)
        {
            // Placed as the current player at y = 0, rotated deg degrees around the vertical axis.
            // The tag is written only after placement.
            GameObject go = Me.PlacePiece(PortalPrefab, new Vector3(x, 0f, z), Quaternion.Euler(0f, deg, 0f));
            go.GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_tag, id);
            return Portals[id] = go.GetComponent<TeleportWorld>();
        }

        public ZDO ZdoOf(string id) => Portals[id].GetComponent<ZNetView>().GetZDO();

        /// <summary>
        /// Moves the player instantly with y always 0. No frames run here; Program settles
        /// afterwards.
        /// </summary>
        public void Walk(float x, float z) => Me.transform.position = new Vector3(x, 0f, z);

        public void Give(string item, int amount) => Me.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab(item), amount);

        /// <summary>
        /// Steps whole frames until the time is reached, so Wait(0.01f) still runs one frame and
        /// Wait(0) runs none.
        /// </summary>
        public void Wait(float seconds)
        {
            for (float t = 0f; t < seconds; t += FrameTime)
                Frame.Step(FrameTime);
        }

        // Runs frames after an action: a little over a second of game time.
        public void Settle() => Wait(1.2f);

        public void Enter(string id)
        {
            Portals[id].Teleport(Me);
            Settle();
        }

        public void Click(string id, bool right = false)
        {
            // Points the mouse at the portal's place on the minimap. Button 1 is the right button
            // and 0 the left. One frame lets the press register before the world settles.
            Input.mousePosition = Minimap.instance.WorldToScreenPoint(Portals[id].transform.position);
            Input.PressMouseButton(right ? 1 : 0);
            Frame.Step(FrameTime);
            Settle();
        }

        public void Key(KeyCode key)
        {
            Input.PressKey(key);
            Frame.Step(FrameTime);
            Settle();
        }

        public bool Edit(string id)
        {
            // Interacts as the current player and returns whether the interaction was used.
            bool used = Portals[id].Interact(Me, false, false);
            Settle();
            return used;
        }

        // A terrain tool working the ground; true when its work stood.
        public bool Dig(float x, float z)
        {
            var go = new GameObject("dig");
            // Kept inactive until TerrainOp is added and the position set, so its Awake sees the
            // final position.
            go.SetActive(false);
            go.AddComponent<TerrainOp>();
            go.transform.position = new Vector3(x, 0f, z);
            go.SetActive(true);
            Frame.Step(FrameTime);
            // Unity's object test turns false once the object is destroyed, so a tool destroyed
            // during the frame reports that its work was undone.
            return go;
        }

        public List<string> TakeMessages()
        {
            // Copied before clearing, so messages added later wait for the next call.
            var shown = MessageHud.Shown.ToList();
            MessageHud.Shown.Clear();
            return shown;
        }

        /// <summary>
        /// Gives an empty list whenever the map is closed.
        /// </summary>
        public List<Minimap.PinData> Pins => Minimap.IsOpen() ? Minimap.instance.GetPins() : new List<Minimap.PinData>();

        /// <summary>
        /// Also searches inactive objects and returns the first name match, or null when none
        /// matches.
        /// </summary>
        private static GameObject Find(string name) =>
            Resources.FindObjectsOfTypeAll(typeof(Transform)).Cast<Transform>().FirstOrDefault(t => t.name == name)?.gameObject;

        public GameObject Editor => Find("ValheimPortals_ConfigUI");

        /// <summary>
        /// Gives the texts of every TMP_Text under the panel in hierarchy order, or an empty list
        /// when there is no panel.
        /// </summary>
        public List<string> FavoriteRows()
        {
            GameObject panel = Find("ValheimPortals_Favorites");
            if (!panel)
                return new List<string>();
            return panel.GetComponentsInChildren<TMP_Text>().Select(t => t.text).ToList();
        }

        public bool ClickFavorite(int row)
        {
            // Rows are found by the object name "Fav_" plus the number, so a missing row gives
            // false and no frames run.
            GameObject fav = Find("Fav_" + row);
            if (!fav)
                return false;
            fav.GetComponent<Button>().Click();
            Settle();
            return true;
        }

        // In the open editor: a button by its label, an icon by its name, the R/G/B sliders, or
        // text typed into NameInput or HexInput.
        public bool Ui(string name, string text = null)
        {
            // Checks in order: a slider named R, G or B with text that parses as a number, then an
            // input field with that name when text is given, then a button. Nothing matching
            // returns false with no frames run. The number is parsed in the current culture,
            // unlike F in Program.
            GameObject ui = Editor;
            if (!ui)
                return false;
            Component[] all = ui.GetComponentsInChildren<Component>();
            // The index 0, 1 or 2 selects a slider by its position in hierarchy order.
            int slider = Array.IndexOf(new[] { "R", "G", "B" }, name);
            if (slider >= 0 && float.TryParse(text, out float v))
                ui.GetComponentsInChildren<Slider>()[slider].value = v;
            else if (all.OfType<TMP_InputField>().FirstOrDefault(f => f.name == name) is TMP_InputField field && text != null)
                field.text = text;
            else if (all.OfType<Button>().FirstOrDefault(b => b.name == "Btn_" + name
                         || (b.name == "Icon" && b.GetComponentsInChildren<Image>().Any(i => i.sprite != null && i.sprite.name == name))) is Button button)
                button.Click();
            else
                return false;
            // Frames run only after a control was actually used.
            Settle();
            return true;
        }
    }
}
