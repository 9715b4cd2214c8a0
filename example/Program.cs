// Reads a player's actions from standard input, one a line, and prints what the player sees.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ValheimPortals.Example
{
    public static class Program
    {
        /// <summary>
        /// Main creates this once, and Run and Print read it from then on.
        /// </summary>
        private static World _world;

        /// <summary>
        /// Starts as player "Viking" and prints any messages from start-up. It then echoes and runs
        /// each input line, lets about a second of frames pass, and prints what appeared. It ends
        /// when standard input ends.
        /// </summary>
        public static void Main(string[] args)
        {
            _world = new World(args.Length > 0 ? args[0] : Path.Combine("BepInEx", "config"));
            _world.Become("Viking");
            Print();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Only spaces separate words, and repeated spaces are dropped, so "walk  3 4"
                // gives three parts. A tab does not split words.
                string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // Blank lines and lines starting with # are skipped with no echo, no frames and no
                // print.
                if (a.Length == 0 || a[0].StartsWith("#"))
                    continue;
                Console.WriteLine("> " + line);
                try
                {
                    // Returns false for an unknown command, and for "fav" or "ui" when no such row
                    // or control exists. The world still settles afterwards.
                    if (!Run(a))
                        Console.WriteLine("? unknown command or arguments: " + line);
                    // Inside the try, so a bad line skips the settling while Print below still
                    // runs.
                    _world.Settle();
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is System.Collections.Generic.KeyNotFoundException)
                {
                    Console.WriteLine("? " + (e is System.Collections.Generic.KeyNotFoundException ? "no such portal, player or item" : "bad arguments") + ": " + line);
                }
                Print();
            }
        }

        /// <summary>
        /// Invariant culture makes "2.5" read as two and a half on every machine, while "2,5"
        /// throws FormatException.
        /// </summary>
        private static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        private static bool Run(string[] a)
        {
            World w = _world;
            switch (a[0])
            {
                case "player": w.Become(a[1]); return true;
                case "admin": w.SetAdmin(a[1] == "on"); return true;
                // Takes an id, x and z, with an optional rotation in degrees that defaults to 0.
                case "portal": w.Build(a[1], F(a[2]), F(a[3]), a.Length > 4 ? F(a[4]) : 0f); return true;
                case "walk": w.Walk(F(a[1]), F(a[2])); return true;
                // Throws KeyNotFoundException for an item missing from ObjectDB, so the error
                // printed is the "no such" one rather than "bad arguments".
                case "give": w.Give(ObjectDB.instance.GetItemPrefab(a[1]) ? a[1] : throw new System.Collections.Generic.KeyNotFoundException(), int.Parse(a[2])); return true;
                case "wait": w.Wait(F(a[1])); return true;
                case "enter": w.Enter(a[1]); return true;
                case "click": w.Click(a[1]); return true;
                case "rclick": w.Click(a[1], true); return true;
                // The name must match a KeyCode member exactly, as in "key Escape".
                case "key": w.Key(Enum.Parse<KeyCode>(a[1])); return true;
                case "fav": return w.ClickFavorite(int.Parse(a[1]));
                case "edit": w.Edit(a[1]); return true;
                // The words after the control name are rejoined with single spaces, so any extra
                // spaces in typed text are lost.
                case "ui": return w.Ui(a[1], a.Length > 2 ? string.Join(" ", a.Skip(2)) : null);
                case "dig": Console.WriteLine(w.Dig(F(a[1]), F(a[2])) ? "  the ground was worked" : "  the work was undone"); return true;
                // The second word after "guild" is optional and becomes "" when missing.
                case "guild": ValheimNPCs.Server.JoinGuild(w.Me.GetPlayerID(), a[1], a.Length > 2 ? a[2] : ""); return true;
                case "ally": ValheimNPCs.Server.Ally(a[1], a[2]); return true;
                // Each named player's id is listed in order, with the local player's id appended
                // last. An unknown name throws KeyNotFoundException.
                case "party": ValheimNPCs.Server.FormParty(a.Skip(1).Select(n => w.Players[n].GetPlayerID()).Append(w.Me.GetPlayerID()).ToList()); return true;
                case "look": Look(w); return true;
                default: return false;
            }
        }

        /// <summary>
        /// TakeMessages empties the queue, so each message is printed exactly once.
        /// </summary>
        private static void Print()
        {
            foreach (string m in _world.TakeMessages())
                Console.WriteLine("  [message] " + Localization.instance.Localize(m));
        }

        /// <summary>
        /// Pins appear only while the map is open, and editor lines only while the editor exists.
        /// </summary>
        private static void Look(World w)
        {
            Console.WriteLine("  " + w.Me.GetPlayerName() + " at " + w.Me.transform.position + (PortalPerms.IsAdmin ? " (admin)" : ""));
            foreach (Minimap.PinData pin in w.Pins)
                Console.WriteLine("  pin: " + pin.m_name + "  icon " + pin.m_icon?.name + "  colour "
                    + (pin.m_iconElement ? "#" + ColorUtility.ToHtmlStringRGB(pin.m_iconElement.color) : "-"));
            foreach (string row in w.FavoriteRows())
                Console.WriteLine("  favourites: " + row);
            if (w.Editor)
            {
                foreach (TMP_InputField f in w.Editor.GetComponentsInChildren<TMP_InputField>())
                    Console.WriteLine("  editor " + f.name + ": " + f.text);
                foreach (Slider s in w.Editor.GetComponentsInChildren<Slider>())
                    Console.WriteLine("  editor slider: " + s.value);
                // Lists only buttons whose names start with "Btn_" and prints each name without
                // those four characters.
                foreach (Button b in w.Editor.GetComponentsInChildren<Button>().Where(b => b.name.StartsWith("Btn_")))
                    Console.WriteLine("  editor button: " + b.name.Substring(4) + (b.interactable ? "" : " (greyed)"));
            }
            foreach (ItemDrop.ItemData item in w.Me.GetInventory().GetAllItems())
                Console.WriteLine("  item: " + Localization.instance.Localize(item.m_shared.m_name) + " x" + item.m_stack);
        }
    }
}
